using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Welralin.ATapiLib;
using Xunit;

// The TAPI stand-in, the registry and the windows are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Welralin.Tests
{
	/// <summary>
	/// The far end of the TAPI stand-in: its control port, set up before the first TAPI call.
	/// </summary>
	internal static class FarEnd
	{
		public static readonly int Port;

		static FarEnd()
		{
			Port = FreePort();
			Environment.SetEnvironmentVariable("TAPI32_STUB_PORT", Port.ToString());
		}

		public static int FreePort()
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		public static string Send(string command)
		{
			using (TcpClient c = new TcpClient("127.0.0.1", Port))
			{
				NetworkStream s = c.GetStream();
				StreamWriter w = new StreamWriter(s);
				w.Write(command + "\n");
				w.Flush();
				return new StreamReader(s).ReadLine();
			}
		}

		public static CTapiAppl Init(LineInitializeExOptions mode)
		{
			CTapiAppl appl = new CTapiAppl();
			Assert.Equal(LineErr.SUCCESS, appl.Init("Welralin.Tests", IntPtr.Zero, 0x00020000, mode));
			return appl;
		}

		public static CTapiLine Open(CTapiAppl appl, int device)
		{
			CTapiLine line = appl.Lines[device];
			Assert.Equal(LineErr.SUCCESS, line.Open(LineCallPrivilege.LINECALLPRIVILEGE_OWNER,
				LineMediaMode.LINEMEDIAMODE_INTERACTIVEVOICE, 0, 0, null));
			return line;
		}

		/// <summary>
		/// Runs xdotool on the display, as a person's keyboard and mouse; with no window manager
		/// here, keys go to the window under the mouse.
		/// </summary>
		public static void Xdotool(string arguments)
		{
			System.Diagnostics.Process p = System.Diagnostics.Process.Start("xdotool", arguments);
			p.WaitForExit();
			Assert.Equal(0, p.ExitCode);
		}

		/// <summary>
		/// Waits for a condition, pumping this thread's window messages meanwhile.
		/// </summary>
		public static void WaitFor(Func<bool> condition, string what)
		{
			DateTime end = DateTime.Now.AddSeconds(10);
			while (!condition())
			{
				Assert.True(DateTime.Now < end, "timed out waiting for " + what);
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}
	}
}
