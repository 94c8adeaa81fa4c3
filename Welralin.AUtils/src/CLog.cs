using System;
using System.IO;
using System.Threading;

namespace Welralin.AUtils
{
	/// <summary>
	/// File log shared by the library and the dialer. Entries at or below the set level are
	/// written with a time stamp; nothing is written before Init or after StopLogging.
	/// </summary>
	public class CLog
	{
		public enum TraceLevel
		{
			Off = 0,
			Error = 1,
			Warning = 2,
			Info = 3,
			Verbose = 4
		}

		private readonly object m_lock = new object();
		private StreamWriter m_writer;
		private TraceLevel m_level = TraceLevel.Off;

		public TraceLevel Level
		{
			get { return m_level; }
			set { m_level = value; }
		}

		public void Init(TraceLevel level, string fileName, string header, string separator)
		{
			lock (m_lock)
			{
				StopLogging();
				string dir = Path.GetDirectoryName(Path.GetFullPath(fileName));
				Directory.CreateDirectory(dir);
				m_writer = new StreamWriter(fileName, true);
				m_writer.AutoFlush = true;
				m_level = level;
				m_writer.WriteLine(header);
				m_writer.WriteLine(separator);
			}
		}

		public void Entry(TraceLevel level, string text)
		{
			if (level == TraceLevel.Off || level > m_level)
				return;
			lock (m_lock)
			{
				if (m_writer != null)
					m_writer.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" +
						Thread.CurrentThread.ManagedThreadId + "] " + (int)level + " " + text);
			}
		}

		public void Exception(System.Exception e)
		{
			Entry(TraceLevel.Error, "Exception: " + e);
		}

		public void StopLogging()
		{
			lock (m_lock)
			{
				if (m_writer != null)
				{
					m_writer.Close();
					m_writer = null;
				}
			}
		}
	}
}
