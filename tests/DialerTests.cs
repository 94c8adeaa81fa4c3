/*
 * Runs the dialer's user-facing jobs end to end: a first start without settings, incoming and
 * outgoing calls through the popup and tray menu, call lists that outlive a restart, the settings
 * form, contacts and global hotkeys. Each test starts an ADialer through the Dialer helper, drives
 * the far end with FarEnd.Send, waits on the resulting UI or line state with FarEnd.WaitFor, and
 * stops the dialer in a finally block. Private handlers and fields are reached by reflection where
 * no public member exposes them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Welralin.ADialer;
using Welralin.ATapiLib;
using Welralin.AUtils;
using Welralin.EdialIntf;
using Xunit;

namespace Welralin.Tests
{
	using ADialer = Welralin.ADialer.ADialer;

	/// <summary>
	/// The dialer's jobs, through ADialer as its Main joins the parts.
	/// </summary>
	public class DialerTests
	{
		/// <summary>
		/// The popup holds exactly one ImageButton, whose caption switches between Answer, Dial and
		/// Hang up with the call's state. Single throws if there is not exactly one.
		/// </summary>
		private static ImageButton Button(ADialer dialer)
		{
			return dialer.PopupWindow.Controls.OfType<ImageButton>().Single();
		}

		private static DialKit Kit(ADialer dialer)
		{
			return dialer.PopupWindow.Controls.OfType<DialKit>().Single();
		}

		private static CTapiCall ActiveCall(ADialer dialer)
		{
			return dialer.Line.GetActiveCall();
		}

		/// <summary>
		/// Writes one contact as key=value lines under the Outlook folder. The random file name
		/// lets several contacts share a folder.
		/// </summary>
		private static void AddContact(string folder, string name, string number, string company)
		{
			string dir = Path.Combine(Dialer.OutlookDir, folder);
			Directory.CreateDirectory(dir);
			File.WriteAllLines(Path.Combine(dir, Guid.NewGuid().ToString("N") + ".contact"),
				new[] { "FullName=" + name, "BusinessTelephoneNumber=" + number, "CompanyName=" + company });
		}

		[Fact]
		public void FirstStartUsesDefaultsAndExitShutsAllDown()
		{
			// With the settings key gone, Start(null) saves nothing and the dialer takes its
			// first-start path, which must show exactly one message box.
			Dialer.ClearSettings();
			List<string> boxes = new List<string>();
			ADialer dialer;
			using (Dialer.CloseMessageBoxes(boxes))
				dialer = Dialer.Start(null);
			Assert.Equal(new[] { "Office eDial" }, boxes);
			// Without saved settings the endpoint is expected on port 19444. The proxy is kept to
			// show the endpoint is gone after Stop.
			IEdialIntf remote = (IEdialIntf)Activator.GetObject(typeof(IEdialIntf), "tcp://127.0.0.1:19444/eDialComm");
			try
			{
				Assert.NotNull(Registry.CurrentUser.OpenSubKey(Configuration.APPL_MAIN_KEY));
				Assert.True(dialer.TapiAppl.Lines.Length >= 2);
				// No line is chosen yet, so Line is null and the first tray item stays disabled.
				Assert.Null(dialer.Line);
				Assert.Equal(8, dialer.TrayIcon.ContextMenu.MenuItems.Count);
				Assert.False(dialer.TrayIcon.ContextMenu.MenuItems[0].Enabled);
				Assert.False(dialer.PopupWindow.Visible);
				Assert.True(remote.IsAlive());
			}
			finally
			{
				Dialer.Stop(dialer);
			}
			// After Stop the TAPI handle is cleared, the remoting endpoint no longer answers, and
			// the log beside the call-list file records the exit.
			Assert.Equal(IntPtr.Zero, dialer.TapiAppl.Handle);
			Assert.ThrowsAny<Exception>(() => remote.IsAlive());
			Assert.Contains("ADialer: exited", File.ReadAllText(Path.Combine(Path.GetDirectoryName(Dialer.CallListFile), "edial.log")));
		}

		[Fact]
		public void IncomingCallShowsTheContactRingsAndGoesToItsList()
		{
			AddContact("Personal Folders/Contacts", "Ann Smith", "+1 (425) 555-0199", "Contoso");
			Configuration config = Dialer.Settings();
			// The ringing tone is a real WAV file so the popup can play it while the call is
			// offered.
			config.m_bUseRingingTone = true;
			config.m_ringingTone = Wav.Create();
			ADialer dialer = Dialer.Start(config);
			try
			{
				Popup popup = dialer.PopupWindow;
				// The caller ID name is "A Smith", but the number matches Ann's stored +1 (425)
				// 555-0199, so the popup shows the contact's name and company.
				FarEnd.Send("ring 0 4255550199 A Smith");
				FarEnd.WaitFor(() => popup.Visible && popup.ContentText.Contains("Ann Smith"), "the popup with the contact");
				Assert.Contains("Contoso", popup.ContentText);
				Assert.Equal(ADialer.strIncomingCall, popup.TitleText);
				Assert.Equal(ADialer.strBtnAnswerText, Button(dialer).Caption);
				Assert.True(Ringing(popup));

				FarEnd.Send("hangup 0");
				// Hanging up unanswered puts the call in the unanswered list under the contact's
				// name and ID, and stops the ring.
				FarEnd.WaitFor(() => dialer.GetCallsForCallList(CallList.CallListType.unansweredCalls).Count == 1, "the unanswered call");
				CallList.CallListItem item = (CallList.CallListItem)dialer.GetCallsForCallList(CallList.CallListType.unansweredCalls)[0];
				Assert.Equal("Ann Smith", item.strName);
				Assert.NotNull(item.strContactID);
				Assert.False(Ringing(popup));

				// Bob has no contact, so his answered entry keeps the caller ID name.
				FarEnd.Send("ring 0 5550123 Bob");
				FarEnd.WaitFor(() => Button(dialer).Enabled && Button(dialer).Caption == ADialer.strBtnAnswerText, "the Answer button");
				Button(dialer).PerformClick();
				FarEnd.WaitFor(() => dialer.GetCallsForCallList(CallList.CallListType.answeredCalls).Count == 1, "the answered call");
				Assert.Equal("Bob", ((CallList.CallListItem)dialer.GetCallsForCallList(CallList.CallListType.answeredCalls)[0]).strName);
				FarEnd.Send("hangup 0");
			}
			finally
			{
				Dialer.Stop(dialer);
			}
		}

		private static bool Ringing(Popup popup)
		{
			return (bool)typeof(Popup).GetField("m_bIsRinging", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(popup);
		}

		[Fact]
		public void ManualDialFromTheTrayReachesRingbackAndTheRedialList()
		{
			ADialer dialer = Dialer.Start(Dialer.Settings());
			try
			{
				dialer.TrayIcon.ContextMenu.MenuItems[0].PerformClick();
				FarEnd.WaitFor(() => dialer.PopupWindow.Visible && Kit(dialer).Visible, "the dial kit");
				Assert.Equal(ADialer.strBtnDialText, Button(dialer).Caption);

				// a number with nothing to dial gives ResMsg31 and no call
				Kit(dialer).Number = "abc";
				List<string> boxes = new List<string>();
				using (Dialer.CloseMessageBoxes(boxes))
					Button(dialer).PerformClick();
				Assert.Equal(new[] { ADialer.strCaptionInfo }, boxes);
				Assert.Null(ActiveCall(dialer));

				// In the home area 425 the number is dialed as 9 plus the local part, while the
				// redial entry keeps it without the 9.
				Kit(dialer).Number = "+1 (425) 555-0100";
				Button(dialer).PerformClick();
				FarEnd.WaitFor(() => ActiveCall(dialer) != null && ActiveCall(dialer).State == LineCallState.LINECALLSTATE_RINGBACK &&
					ActiveCall(dialer).CalledID.number == "95550100", "RINGBACK to the translated number");
				FarEnd.WaitFor(() => dialer.GetCallsForCallList(CallList.CallListType.redial).Count == 1, "the redial entry");
				Assert.Equal("5550100", ((CallList.CallListItem)dialer.GetCallsForCallList(CallList.CallListType.redial)[0]).strNumber);
				// While the call is up, no second call may be made.
				Assert.False(dialer.CheckMakeCall());
				FarEnd.Send("hangup 0");
			}
			finally
			{
				Dialer.Stop(dialer);
			}
		}

		[Fact]
		public void HangUpFromThePopupEndsTheCallAndThePopupHides()
		{
			ADialer dialer = Dialer.Start(Dialer.Settings());
			try
			{
				// The far end answers the outgoing call, which turns the popup button into Hang
				// up. Clicking it drops the call.
				dialer.MakeCallFromCallList("300");
				FarEnd.WaitFor(() => ActiveCall(dialer) != null && ActiveCall(dialer).State == LineCallState.LINECALLSTATE_RINGBACK, "RINGBACK");
				FarEnd.Send("answer 0");
				FarEnd.WaitFor(() => Button(dialer).Enabled && Button(dialer).Caption == ADialer.strBtnHangUpText, "the Hang up button");
				Button(dialer).PerformClick();
				FarEnd.WaitFor(() => dialer.Line.CallCount == 0, "the call's end");
				// The settings set the idle time to 1, so the popup hides soon after the call ends
				// and the line is free again.
				FarEnd.WaitFor(() => !dialer.PopupWindow.Visible, "the popup to hide after the idle time");
				Assert.True(dialer.CheckMakeCall());
			}
			finally
			{
				Dialer.Stop(dialer);
			}
		}

		/// <summary>
		/// dtTime counts back from now, so an entry made fewer minutes ago sorts higher in the
		/// newest-first list.
		/// </summary>
		private static CallList.CallListItem Item(string name, string number, int minutesAgo)
		{
			CallList.CallListItem item = new CallList.CallListItem();
			item.strName = name;
			item.strNumber = number;
			item.dtTime = DateTime.Now.AddMinutes(-minutesAgo);
			return item;
		}

		/// <summary>
		/// Clicks the toolbar button whose Tag matches by calling the window's private handler.
		/// These tests use 0 to dial, 1 to add a contact and 2 to delete.
		/// </summary>
		private static void Toolbar(CallList window, int tag)
		{
			ToolBar toolBar = window.Controls.OfType<ToolBar>().Single();
			ToolBarButton button = toolBar.Buttons.Cast<ToolBarButton>().Single(b => (int)b.Tag == tag);
			Dialer.Handle(window, "toolBar_ButtonClick", toolBar, new ToolBarButtonClickEventArgs(button));
		}

		[Fact]
		public void CallListsAreKeptAcrossRestartsAndWorkedFromTheirWindow()
		{
			// Stopping the first dialer writes the two entries to the call-list file. Start(null)
			// keeps the saved settings and reads the entries back.
			File.Delete(Dialer.CallListFile);
			Configuration config = Dialer.Settings();
			ADialer dialer = Dialer.Start(config);
			dialer.AddCallToCallList(CallList.CallListType.answeredCalls, Item("Ann", "100", 20));
			dialer.AddCallToCallList(CallList.CallListType.answeredCalls, Item("Bob", "200", 10));
			Dialer.Stop(dialer);

			dialer = Dialer.Start(null);
			try
			{
				Assert.Equal(2, dialer.GetCallsForCallList(CallList.CallListType.answeredCalls).Count);
				dialer.ShowCallList(CallList.CallListType.answeredCalls, true);
				CallList window = dialer.CallListWindow(CallList.CallListType.answeredCalls);
				ListView list = Dialer.Find<ListView>(window, "listCalls");
				// Bob is ten minutes old and Ann twenty, so Bob is listed first.
				Assert.Equal("Bob", list.Items[0].Text);

				// delete Bob
				list.Items[0].Selected = true;
				Toolbar(window, 2);
				Assert.Equal("Ann", ((CallList.CallListItem)Assert.Single(dialer.GetCallsForCallList(CallList.CallListType.answeredCalls))).strName);

				// add a contact for Ann, then dial her
				list.Items[0].Selected = true;
				// Adding a contact for Ann makes her number 100 findable. Dialing it from the list
				// sends 100 unchanged.
				Toolbar(window, 1);
				Assert.NotNull(dialer.FindContact("", "100"));
				Toolbar(window, 0);
				FarEnd.WaitFor(() => ActiveCall(dialer) != null && ActiveCall(dialer).CalledID.number == "100", "the call from the list");
				FarEnd.Send("hangup 0");

				// the buttons follow the selection; deleting the last entry disables them all
				ToolBarButton[] buttons = window.Controls.OfType<ToolBar>().Single().Buttons.Cast<ToolBarButton>().ToArray();
				list.Items[0].Selected = true;
				Assert.All(buttons, b => Assert.True(b.Enabled));
				Toolbar(window, 2);
				Assert.Empty(list.Items);
				Assert.All(buttons, b => Assert.False(b.Enabled));

				dialer.ShowCallList(CallList.CallListType.answeredCalls, false);
				Assert.Null(dialer.CallListWindow(CallList.CallListType.answeredCalls));
			}
			finally
			{
				Dialer.Stop(dialer);
			}
		}

		[Fact]
		public void SettingsAreSavedLoadedAndApplied()
		{
			ADialer dialer = Dialer.Start(Dialer.Settings());
			try
			{
				ConfigForm form = new ConfigForm(dialer, dialer.Config);
				form.Show();
				Assert.Equal(5, Dialer.Find<TreeView>(form, "treeConfig").Nodes.Count);
				ComboBox lines = Dialer.Find<ComboBox>(form, "comboLine");
				Assert.Equal("201", ((CTapiLine)lines.SelectedItem).Addresses[0].DialableAddress);
				lines.SelectedItem = lines.Items.Cast<CTapiLine>().Single(l => l.Addresses[0].DialableAddress == "202");
				Dialer.Find<ComboBox>(form, "comboLogLevel").SelectedIndex = 1;
				Dialer.Find<NumericUpDown>(form, "editAutoCloseTime").Value = 7;
				Dialer.Find<CheckBox>(form, "checkAutoStart").Checked = true;
				Dialer.Find<TextBox>(form, "editSound").Text = Wav.Create();
				Dialer.Find<Button>(form, "btnPlaySound").PerformClick();
				Dialer.Find<Button>(form, "btnLocDetails").PerformClick();
				List<string> boxes = new List<string>();
				// Changing the language shows exactly one info box.
				using (Dialer.CloseMessageBoxes(boxes))
					Dialer.Find<ComboBox>(form, "comboLanguage").SelectedIndex = (int)Configuration.Language.langGerman;
				Assert.Equal(new[] { ADialer.strCaptionInfo }, boxes);

				Assert.True(Dialer.Find<Button>(form, "btnApply").Enabled);
				Dialer.Find<Button>(form, "btnApply").PerformClick();
				Assert.Equal("202", dialer.Line.Addresses[0].DialableAddress);
				Assert.True(dialer.Line.IsOpen);
				Assert.Equal(CLog.TraceLevel.Error, ADialer.log.Level);
				Assert.NotNull(Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run").GetValue("Welralin eDial"));
				// Cancel after Apply leaves the applied settings saved, as the fresh Load below
				// shows.
				Dialer.Find<Button>(form, "btnCancel").PerformClick();

				Configuration saved = new Configuration();
				Assert.True(saved.Load());
				Assert.Equal("202", saved.m_lineNumber);
				Assert.Equal(7, saved.m_autoCloseTime);
				Assert.Equal(CLog.TraceLevel.Error, saved.m_logging.traceLevel);
				Assert.Equal(Configuration.Language.langGerman, saved.m_language);
			}
			finally
			{
				Dialer.Stop(dialer);
			}
			// the language takes effect at the next start
			dialer = Dialer.Start(null);
			try
			{
				Assert.Equal("Wählen", ADialer.strBtnDialText);
			}
			finally
			{
				Dialer.Stop(dialer);
				// Starts and stops once more with fresh settings, so the saved German setting is
				// replaced before the test ends.
				Dialer.Stop(Dialer.Start(Dialer.Settings()));
			}
		}

		[Fact]
		public void ContactsAreCreatedFoundShownAndClosedAgain()
		{
			Configuration config = Dialer.Settings();
			config.m_bAutoCloseContact = true;
			config.m_autoCloseContactTime = 1;
			ADialer dialer = Dialer.Start(config);
			try
			{
				// The stored number +49 (89) 123456 is found by its 00-prefixed form 004989123456.
				Assert.True(dialer.CheckOutlookInstalled());
				dialer.CreateContact("Carol Jones", "+49 (89) 123456");
				ADialer.Contact contact = dialer.FindContact("", "004989123456");
				Assert.Equal("Carol Jones", contact.fullName);
				// Closes the forms titled with the contact's name, so the assertion below sees
				// only the one ShowContact opens.
				foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Text == "Carol Jones").ToList())
					f.Close();

				dialer.ShowContact(contact.entryID, true);
				Assert.Contains(Application.OpenForms.Cast<Form>(), f => f.Text == "Carol Jones");
				// Auto-close with a time of 1 closes the shown contact without any user action.
				FarEnd.WaitFor(() => !Application.OpenForms.Cast<Form>().Any(f => f.Text == "Carol Jones"), "the contact to close");
			}
			finally
			{
				Dialer.Stop(dialer);
			}
		}

		[Fact]
		public void HotkeysDialAnswerAndHangUpUntilTurnedOff()
		{
			Configuration config = Dialer.Settings();
			config.m_bUseHotkeys = true;
			config.m_hotkeys.makeCall = Keys.Control | Keys.Alt | Keys.D;
			config.m_hotkeys.answerCall = Keys.Control | Keys.Alt | Keys.A;
			config.m_hotkeys.dropCall = Keys.Control | Keys.Alt | Keys.H;
			ADialer dialer = Dialer.Start(config);
			try
			{
				// Ctrl+Alt+D, the makeCall hotkey, opens the dial kit. The popup is then hidden so
				// the incoming call's popup starts from a hidden state.
				FarEnd.Xdotool("key ctrl+alt+d");
				FarEnd.WaitFor(() => dialer.PopupWindow.Visible && Kit(dialer).Visible, "the dial kit from the hotkey");
				dialer.PopupWindow.Hide();

				FarEnd.Send("ring 0 5550123");
				FarEnd.WaitFor(() => ActiveCall(dialer) != null && ActiveCall(dialer).State == LineCallState.LINECALLSTATE_OFFERING, "the offered call");
				// Ctrl+Alt+A answers the offered call, and Ctrl+Alt+H below drops it.
				FarEnd.Xdotool("key ctrl+alt+a");
				FarEnd.WaitFor(() => ActiveCall(dialer) != null && ActiveCall(dialer).State == LineCallState.LINECALLSTATE_CONNECTED, "the answered call");
				FarEnd.Xdotool("key ctrl+alt+h");
				FarEnd.WaitFor(() => dialer.Line.CallCount == 0, "the dropped call");
				FarEnd.WaitFor(() => !dialer.PopupWindow.Visible, "the popup to hide");

				ConfigForm form = new ConfigForm(dialer, dialer.Config);
				form.Show();
				// OK saves hotkeys as off, so the same key must leave the popup hidden while
				// messages are pumped for a second.
				Dialer.Find<CheckBox>(form, "checkUseHotkeys").Checked = false;
				Dialer.Find<Button>(form, "btnOK").PerformClick();
				FarEnd.Xdotool("key ctrl+alt+d");
				DateTime until = DateTime.Now.AddSeconds(1);
				while (DateTime.Now < until)
					Application.DoEvents();
				Assert.False(dialer.PopupWindow.Visible);
			}
			finally
			{
				Dialer.Stop(dialer);
			}
		}
	}

	/// <summary>
	/// A short WAV file for the ringing tone.
	/// </summary>
	internal static class Wav
	{
		/// <summary>
		/// Writes a RIFF/WAVE header for 8-bit mono PCM at 8000 samples per second, followed by 800
		/// zero bytes, a tenth of a second. 36 + 800 is the RIFF size after its own size field.
		/// Each call overwrites the same ring.wav in the data folder.
		/// </summary>
		public static string Create()
		{
			string file = Path.Combine(Dialer.DataHome, "ring.wav");
			using (BinaryWriter w = new BinaryWriter(File.Create(file)))
			{
				w.Write("RIFF".ToCharArray()); w.Write(36 + 800); w.Write("WAVEfmt ".ToCharArray());
				w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(8000); w.Write((short)1); w.Write((short)8);
				w.Write("data".ToCharArray()); w.Write(800); w.Write(new byte[800]);
			}
			return file;
		}
	}
}
