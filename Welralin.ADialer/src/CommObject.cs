using System;
using System.Windows.Forms;
using Welralin.EdialIntf;

namespace Welralin.ADialer
{
	/// <summary>
	/// The running dialer as EdialCommServer serves it to other programs ("eDialComm").
	/// </summary>
	public class CommObject : MarshalByRefObject, IEdialIntf
	{
		private ADialer m_appl;

		public CommObject(ADialer appl)
		{
			m_appl = appl;
		}

		/// <summary>
		/// Served as long as the dialer runs.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		public bool IsAlive()
		{
			return true;
		}

		public bool CanDial()
		{
			return (bool)m_appl.Invoke(new Func<bool>(m_appl.CheckMakeCall));
		}

		/// <summary>
		/// Dials on the dialer's UI thread, as a number dialed from a call list.
		/// </summary>
		public void Dial(string number)
		{
			ADialer.log.Entry(Welralin.AUtils.CLog.TraceLevel.Info, "CommObject: dial request for [" + number + "]");
			m_appl.BeginInvoke(new Action<string>(m_appl.MakeCallFromCallList), number);
		}
	}
}
