using System;

namespace Welralin.AUtils
{
	/// <summary>
	/// Windows constants used by the dialer.
	/// </summary>
	public class Win32
	{
		[Flags]
		public enum SoundFlags : uint
		{
			SND_SYNC = 0x0000,
			SND_ASYNC = 0x0001,
			SND_LOOP = 0x0008,
			SND_FILENAME = 0x00020000
		}

		// LINECALLORIGIN_XXXXX
		public const uint LINECALLORIGIN_OUTBOUND = 0x00000001;
		public const uint LINECALLORIGIN_INBOUND = 0x00000080;
	}
}
