using System;

namespace Welralin.EdialIntf
{
	/// <summary>
	/// The remoting contract of the running dialer, served as "eDialComm" on its TCP port.
	/// </summary>
	public interface IEdialIntf
	{
		/// <summary>
		/// Answers when the dialer is running.
		/// </summary>
		bool IsAlive();

		/// <summary>
		/// Tells whether a call can be made now.
		/// </summary>
		bool CanDial();

		/// <summary>
		/// Dials the number.
		/// </summary>
		void Dial(string number);
	}
}
