using System;
using System.Runtime.InteropServices;

namespace Welralin.AUtils
{
	/// <summary>
	/// The sound function of winmm.dll.
	/// </summary>
	public class Winmm
	{
		[DllImport("winmm.dll", EntryPoint = "PlaySoundW", CharSet = CharSet.Unicode)]
		public static extern bool PlaySound(string sound, IntPtr hmod, Win32.SoundFlags flags);
	}
}
