using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Welralin.ADialer;
using Welralin.AUtils;
using Xunit;

namespace Welralin.Tests
{
	using ADialer = Welralin.ADialer.ADialer;

	/// <summary>
	/// Starts the dialer as its Main does, with its settings, data and Outlook folders in
	/// temporary places.
	/// </summary>
	internal static class Dialer
	{
		public static readonly string DataHome = Path.Combine(Path.GetTempPath(), "edial-tests-" + Guid.NewGuid().ToString("N"));
		public static readonly string OutlookDir = Path.Combine(DataHome, "outlook");

		static Dialer()
		{
			Directory.CreateDirectory(OutlookDir);
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", DataHome);
			Environment.SetEnvironmentVariable("OUTLOOK_STUB_DIR", OutlookDir);
		}

		public static void ClearSettings()
		{
			Registry.CurrentUser.DeleteSubKeyTree(Configuration.APPL_MAIN_KEY, false);
		}

		/// <summary>
		/// Settings for line 201 (device 0), saved as the settings dialog saves them.
		/// </summary>
		public static Configuration Settings()
		{
			ClearSettings();
			File.Delete(CallListFile);
			Configuration config = new Configuration();
			config.m_deviceID = 0x1001;
			config.m_lineNumber = "201";
			config.m_lineProviderInfo = "Simulated Switch TSP";
			config.m_tcpPort = FarEnd.FreePort();
			config.m_autoCloseIdleTime = 1;
			config.m_bAutoStart = false;
			return config;
		}

		public static ADialer Start(Configuration config)
		{
			if (config != null)
				config.Save();
			int port = FarEnd.Port;	// the TAPI stand-in's far end is set up before the dialer starts TAPI
			ADialer dialer = new ADialer();
			dialer.Start();
			return dialer;
		}

		/// <summary>
		/// Exits the dialer; its Application.ExitThread ends the message loop that Main runs,
		/// which here returns at once.
		/// </summary>
		public static void Stop(ADialer dialer)
		{
			dialer.Exit();
			Application.Run();
		}

		public static string CallListFile
		{
			get { return Path.Combine(Path.Combine(Path.Combine(DataHome, "Welralin"), "eDial"), "calllists.dat"); }
		}

		public static T Find<T>(Control parent, string name) where T : Control
		{
			return (T)parent.Controls.Find(name, true)[0];
		}

		/// <summary>
		/// Calls a form's own event handler, as the control it is wired to does.
		/// </summary>
		public static void Handle(object target, string handler, params object[] args)
		{
			target.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
		}

		/// <summary>
		/// Closes each message box the dialer shows on this thread, as its user would with OK,
		/// and keeps its caption and, when asked, its text.
		/// </summary>
		public static System.Windows.Forms.Timer CloseMessageBoxes(List<string> captions, List<string> texts = null)
		{
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 100;
			timer.Tick += delegate
			{
				foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
				{
					captions.Add(box.Text);
					if (texts != null)
						texts.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box));
					box.Close();
				}
			};
			timer.Start();
			return timer;
		}
	}
}
