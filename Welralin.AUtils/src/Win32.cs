/*
 * Holds Windows API declarations for global hotkeys, plus flag values for sounds and call origins.
 * Winmm.PlaySound takes the SoundFlags values.
 */
using System;
using System.Runtime.InteropServices;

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

		// hotkeys
		public const int WM_HOTKEY = 0x0312;
		public const uint MOD_ALT = 0x0001;
		public const uint MOD_CONTROL = 0x0002;
		public const uint MOD_SHIFT = 0x0004;

		/// <summary>
		/// Windows sends WM_HOTKEY with this id to the given window, and UnregisterHotKey needs the
		/// same handle and id.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

		[DllImport("user32.dll")]
		public static extern bool UnregisterHotKey(IntPtr hWnd, int id);

		// LINECALLORIGIN_XXXXX
		public const uint LINECALLORIGIN_OUTBOUND = 0x00000001;
		public const uint LINECALLORIGIN_INBOUND = 0x00000080;
	}
}
