/*
 * Checks the dialer's number rules, the popup's sorting of calls into call lists, column sorting
 * in a call-list window, and contact lookup by folder setting. Each test builds fresh settings,
 * starts an ADialer, changes Config fields on the running instance between assertions, and stops
 * it in a finally block. The popup test drives calls with FarEnd commands and waits on the
 * dialer's state rather than sleeping.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Welralin.ADialer;
using Welralin.ATapiLib;
using Xunit;

namespace Welralin.Tests
{
	using ADialer = Welralin.ADialer.ADialer;

	/// <summary>
	/// The rules the dialer's jobs rest on.
	/// </summary>
	public class DialerRuleTests
	{
		[Fact]
		public void NumbersAreFilteredTranslatedAndStrippedOfTheAccessCode()
		{
			// The PBX base number lets TranslateNumber below shrink numbers inside the switch to
			// their extension.
			Configuration config = Dialer.Settings();
			config.m_pbxBaseNum = "+1 (425) 555";
			ADialer dialer = Dialer.Start(config);
			try
			{
				// FilterNumber drops the dash and the doubled space but keeps '+', parentheses and
				// digits. The second case keeps '*' and '#' but drops '/'.
				Assert.Equal("+1 (425) 5550100", dialer.FilterNumber("+1 (425)  555-0100"));
				Assert.Equal("*31#0800", dialer.FilterNumber("*31#0800/"));

				// the Office location: country 1, area 425, outside line 9
				Assert.Equal("123", dialer.TranslateNumber("123", false));
				// A number starting with the PBX base "+1 (425) 555" becomes the extension 0123.
				// Area code 206 becomes 9 (outside line), 1 (country) and the full number, and a
				// bare local number just gets the 9.
				Assert.Equal("0123", dialer.TranslateNumber("+1 (425) 5550123", false));
				Assert.Equal("912065550100", dialer.TranslateNumber("+1 (206) 5550100", false));
				Assert.Equal("95550100", dialer.TranslateNumber("5550100", false));
				dialer.Config.m_bTranslateAddress = false;
				Assert.Equal("5550100", dialer.TranslateNumber("5550100", false));

				// By default the leading 9 is stripped from the long number but the three-digit
				// 912 is kept. alwaysRemove strips it even there, and neverRemove keeps it.
				Assert.Equal("5550100", dialer.RemoveAccessCode("95550100", false));
				Assert.Equal("912", dialer.RemoveAccessCode("912", false));
				dialer.Config.m_removeAccessCode = Configuration.RemoveAccessCode.alwaysRemove;
				Assert.Equal("12", dialer.RemoveAccessCode("912", false));
				dialer.Config.m_removeAccessCode = Configuration.RemoveAccessCode.neverRemove;
				Assert.Equal("95550100", dialer.RemoveAccessCode("95550100", false));
			}
			finally
			{
				Dialer.Stop(dialer);
			}
		}

		private static int Count(ADialer dialer, CallList.CallListType type)
		{
			return dialer.GetCallsForCallList(type).Count;
		}

		[Fact]
		public void ThePopupPutsCallsInTheirListsByTheStatesTheyWentThrough()
		{
			ADialer dialer = Dialer.Start(Dialer.Settings());
			try
			{
				// offering, then idle: unanswered
				FarEnd.Send("ring 0 111");
				FarEnd.WaitFor(() => dialer.Line.CallCount == 1, "the offered call");
				FarEnd.Send("hangup 0");
				FarEnd.WaitFor(() => Count(dialer, CallList.CallListType.unansweredCalls) == 1, "the unanswered entry");

				// offering, then connected: answered, and not unanswered when it ends
				FarEnd.Send("ring 0 222");
				FarEnd.WaitFor(() => dialer.Line.GetActiveCall() != null, "the second call");
				Assert.Equal(LineErr.SUCCESS, dialer.AnswerCall(dialer.Line.GetActiveCall()));
				FarEnd.WaitFor(() => Count(dialer, CallList.CallListType.answeredCalls) == 1, "the answered entry");
				Assert.Equal(LineErr.SUCCESS, dialer.DropCall(dialer.Line.GetActiveCall()));
				FarEnd.WaitFor(() => dialer.Line.CallCount == 0, "the end of the call");
				// The answered call ended without adding an unanswered entry, so the count is
				// still the one from the first call.
				Assert.Equal(1, Count(dialer, CallList.CallListType.unansweredCalls));

				// ringback, then busy: one redial entry
				FarEnd.WaitFor(() => dialer.CheckMakeCall(), "the line to be free");
				dialer.MakeCallFromCallList("333");
				FarEnd.WaitFor(() => dialer.Line.GetActiveCall() != null && dialer.Line.GetActiveCall().State == LineCallState.LINECALLSTATE_RINGBACK, "RINGBACK");
				FarEnd.Send("busy 0");
				FarEnd.WaitFor(() => dialer.Line.GetActiveCall().State == LineCallState.LINECALLSTATE_BUSY, "BUSY");
				// Pumps pending window messages once so the dialer's handling of BUSY runs before
				// the redial list is counted.
				Application.DoEvents();
				Assert.Equal(1, Count(dialer, CallList.CallListType.redial));
				Assert.Equal("333", ((CallList.CallListItem)dialer.GetCallsForCallList(CallList.CallListType.redial)[0]).strNumber);
				FarEnd.Send("hangup 0");
			}
			finally
			{
				Dialer.Stop(dialer);
			}
		}

		[Fact]
		public void CallListsSortByTheClickedColumnBothWays()
		{
			ADialer dialer = Dialer.Start(Dialer.Settings());
			try
			{
				// The times are hour 1 for Bob, 3 for Ann and 2 for Cid, so newest first gives
				// Ann, Cid, Bob.
				foreach (string[] entry in new[] { new[] { "Bob", "300", "1" }, new[] { "Ann", "200", "3" }, new[] { "Cid", "100", "2" } })
				{
					CallList.CallListItem item = new CallList.CallListItem();
					item.strName = entry[0];
					item.strNumber = entry[1];
					item.dtTime = new DateTime(2026, 1, 1).AddHours(int.Parse(entry[2]));
					dialer.AddCallToCallList(CallList.CallListType.redial, item);
				}
				dialer.ShowCallList(CallList.CallListType.redial, true);
				CallList window = dialer.CallListWindow(CallList.CallListType.redial);
				ListView list = Dialer.Find<ListView>(window, "listCalls");
				Func<string> order = () => string.Join(",", list.Items.Cast<ListViewItem>().Select(i => i.Text));
				Assert.Equal("Ann,Cid,Bob", order());	// newest first
				// Clicking the number column sorts ascending (100, 200, 300 gives Cid, Ann, Bob),
				// and a second click reverses it. Clicking another column starts ascending again,
				// here on names.
				Dialer.Handle(window, "listCalls_ColumnClick", list, new ColumnClickEventArgs(1));
				Assert.Equal("Cid,Ann,Bob", order());
				Dialer.Handle(window, "listCalls_ColumnClick", list, new ColumnClickEventArgs(1));
				Assert.Equal("Bob,Ann,Cid", order());
				Dialer.Handle(window, "listCalls_ColumnClick", list, new ColumnClickEventArgs(0));
				Assert.Equal("Ann,Bob,Cid", order());
			}
			finally
			{
				Dialer.Stop(dialer);
			}
		}

		[Fact]
		public void ContactsAreSearchedInTheFoldersTheSettingsChoose()
		{
			// Dan sits in a subfolder of the personal Contacts and Eve in a public folder. Their
			// stored numbers contain spaces that the lookup must ignore.
			File.WriteAllLines(Folder("Personal Folders/Contacts/Friends") + "/dan.contact", new[] { "FullName=Dan Friend", "MobileTelephoneNumber=555 98 76" });
			File.WriteAllLines(Folder("Public Folders/Team") + "/eve.contact", new[] { "FullName=Eve Team", "BusinessTelephoneNumber=555 43 21" });
			ADialer dialer = Dialer.Start(Dialer.Settings());
			try
			{
				// With the default search setting Dan is not found. searchPrivate reaches his
				// subfolder but not the public folder.
				Assert.Null(dialer.FindContact("", "5559876"));
				dialer.Config.m_outlookSearch = Configuration.EOutlookSearch.searchPrivate;
				Assert.Equal("Dan Friend", dialer.FindContact("", "5559876").fullName);
				Assert.Null(dialer.FindContact("", "5554321"));

				// The folders form starts with none chosen. Checking the public Team folder marks
				// it changed, and its Folders list becomes the searched set.
				using (FoldersForm form = new FoldersForm(dialer))
				{
					form.Folders = new string[0];
					CheckedListBox list = form.Controls.OfType<CheckedListBox>().Single();
					list.SetItemChecked(list.Items.IndexOf("\\\\Public Folders\\Team"), true);
					Assert.True(form.Changed);
					dialer.Config.m_folders = form.Folders;
				}
				// With searchAll over only the chosen folder, Eve is found and Dan, outside it, is
				// not.
				dialer.Config.m_outlookSearch = Configuration.EOutlookSearch.searchAll;
				Assert.Equal("Eve Team", dialer.FindContact("", "5554321").fullName);
				Assert.Null(dialer.FindContact("", "5559876"));
			}
			finally
			{
				Dialer.Stop(dialer);
			}
		}

		/// <summary>
		/// Creates the folder under the Outlook directory if needed and returns its path, so
		/// contact files can be written straight into it.
		/// </summary>
		private static string Folder(string path)
		{
			string dir = Path.Combine(Dialer.OutlookDir, path);
			Directory.CreateDirectory(dir);
			return dir;
		}
	}
}
