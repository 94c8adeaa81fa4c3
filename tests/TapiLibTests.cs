/*
 * These tests drive CTapiAppl, CTapiLine and CTapiCall against a simulated TAPI switch whose far
 * end is controlled through FarEnd. Each test initializes an application, opens lines with
 * FarEnd.Open, and makes the switch ring, answer, hang up or add lines by sending it text
 * commands. Results from the library arrive as events or state changes, which FarEnd.WaitFor polls
 * for while pumping window messages. ShutDown runs in every finally block, and the tests run one
 * at a time, so each test starts with no application left over from another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Welralin.ATapiLib;
using Welralin.AUtils;
using Xunit;

namespace Welralin.Tests
{
	/// <summary>
	/// The library's jobs, run against the TAPI stand-in.
	/// </summary>
	public class TapiLibTests
	{
		/// <summary>
		/// Event mode: the library learns of TAPI messages through an event handle instead of a
		/// window.
		/// </summary>
		private const LineInitializeExOptions EVENT = LineInitializeExOptions.LINEINITIALIZEEXOPTION_USEEVENT;
		/// <summary>
		/// Hidden-window mode: messages go through a window on this thread, so they are only
		/// handled while WaitFor pumps messages.
		/// </summary>
		private const LineInitializeExOptions HIDDEN = LineInitializeExOptions.LINEINITIALIZEEXOPTION_USEHIDDENWINDOW;

		[Fact]
		public void ListsVoiceLinesWithTheirAddresses()
		{
			CTapiAppl appl = FarEnd.Init(EVENT);
			try
			{
				CTapiLine[] voice = appl.GetVoiceLines();
				Assert.True(voice.Length >= 2);
				// Lines is indexed by device ID, so index 1 is the second device.
				CTapiLine second = appl.Lines[1];
				Assert.Equal("Simulated Line 202", second.Name);
				Assert.Equal("202", second.Addresses[0].DialableAddress);
				Assert.Equal("Simulated Switch TSP", second.ProviderInfo);
				Assert.Same(second, appl.GetLineByPermanentID(second.PermanentLineID));
				// A lookup must match both the number and the provider, so the same number under
				// another provider gives null.
				Assert.Same(second, appl.GetLineByNumber("202", second.ProviderInfo));
				Assert.Null(appl.GetLineByNumber("202", "other provider"));
				// The line gets a handle only when it is opened, so it must be opened before
				// GetLineByHandle can find it.
				FarEnd.Open(appl, 1);
				Assert.Same(second, appl.GetLineByHandle((uint)second.Handle.ToInt64()));
				// ToString gives the first address, then " / ", then the line name.
				Assert.Equal("202 / Simulated Line 202", second.ToString());
			}
			finally
			{
				// Only this test asserts the result of ShutDown, so a failed shutdown fails it.
				Assert.Equal(LineErr.SUCCESS, appl.ShutDown());
			}
		}

		[Fact]
		public void LineEventsReachBothListenerLevelsInCallbackMode()
		{
			CTapiAppl appl = FarEnd.Init(HIDDEN);
			try
			{
				CTapiLine line = FarEnd.Open(appl, 0);
				Assert.True(line.IsOpen);
				// Requests ringing device-state and call-count address-state messages; the
				// line:dev and line:addr entries checked below depend on these.
				Assert.Equal(LineErr.SUCCESS, line.SetStatusMessages(LineDevState.LINEDEVSTATE_RINGING, LineAddressState.LINEADDRESSSTATE_NUMCALLS));
				LineDevState devStates; LineAddressState addrStates;
				Assert.Equal(LineErr.SUCCESS, line.GetStatusMessages(out devStates, out addrStates));
				Assert.Equal(LineDevState.LINEDEVSTATE_RINGING, devStates);

				// Every handler locks the list because events may be raised on a thread other than
				// the test's.
				List<string> seen = new List<string>();
				appl.AppNewCallEvent += delegate { lock (seen) seen.Add("appl:newcall"); };
				appl.CallStateEvent += delegate(object s, CTapiAppl.CallStateEventArgs e) { lock (seen) seen.Add("appl:state:" + e.m_callState); };
				appl.LineCreateEvent += delegate { lock (seen) seen.Add("appl:create"); };
				appl.LineRemoveEvent += delegate { lock (seen) seen.Add("appl:remove"); };
				line.AppNewCallEvent += delegate { lock (seen) seen.Add("line:newcall"); };
				line.CallInfoEvent += delegate { lock (seen) seen.Add("line:info"); };
				line.DevStateEvent += delegate(object s, CTapiAppl.LineDevStateEventArgs e) { lock (seen) seen.Add("line:dev:" + e.m_devState); };
				line.AddressStateEvent += delegate(object s, CTapiAppl.AddressStateEventArgs e) { lock (seen) seen.Add("line:addr:" + e.m_addrState); };

				// The command is "ring <device> <number> <name>", and the switch replies "OK" when
				// it accepts.
				Assert.Equal("OK", FarEnd.Send("ring 0 5550123 Caller"));
				// The call-info event is waited for as the last of the burst; the other entries
				// are then expected to be present already.
				FarEnd.WaitFor(() => { lock (seen) return seen.Contains("line:info"); }, "the call's events");
				lock (seen)
				{
					Assert.Contains("appl:newcall", seen);
					Assert.Contains("line:newcall", seen);
					Assert.Contains("appl:state:LINECALLSTATE_OFFERING", seen);
					Assert.Contains("line:dev:LINEDEVSTATE_RINGING", seen);
					Assert.Contains("line:addr:LINEADDRESSSTATE_NUMCALLS", seen);
				}

				// a second application opening the line picks the call up with GetNewCalls
				CTapiAppl monitor = FarEnd.Init(EVENT);
				// Opening the line runs GetNewCalls, so the second application already sees the
				// call that is still ringing.
				FarEnd.Open(monitor, 0);
				Assert.Equal(1, monitor.Lines[0].CallCount);
				monitor.ShutDown();

				// The reply is "OK <id>"; for example "OK 3" gives Substring(3) = "3", the new
				// device ID.
				string added = FarEnd.Send("addline");
				Assert.StartsWith("OK ", added);
				int id = int.Parse(added.Substring(3));
				FarEnd.WaitFor(() => { lock (seen) return seen.Contains("appl:create"); }, "LINE_CREATE");
				// After LINE_CREATE the new device appears in Lines at its own device ID.
				Assert.Equal((uint)id, appl.Lines[id].DeviceID);
				CTapiLine addedLine = FarEnd.Open(appl, id);
				Assert.Equal("OK", FarEnd.Send("ring " + id + " 5550155"));
				FarEnd.WaitFor(() => addedLine.CallCount == 1 && addedLine.Calls[0].State == LineCallState.LINECALLSTATE_OFFERING, "the call offered on the added line");
				Assert.Equal("OK", FarEnd.Send("removeline " + id));
				FarEnd.WaitFor(() => { lock (seen) return seen.Contains("appl:remove"); }, "LINE_REMOVE");
				FarEnd.Send("hangup 0");
			}
			finally
			{
				appl.ShutDown();
			}
		}

		[Fact]
		public void OutgoingCallProgressesToRingbackAndConnects()
		{
			CTapiAppl appl = FarEnd.Init(EVENT);
			try
			{
				CTapiLine line = FarEnd.Open(appl, 0);
				List<LineCallState> states = new List<LineCallState>();
				line.CallStateEvent += delegate(object s, CTapiAppl.CallStateEventArgs e) { lock (states) states.Add(e.m_callState); };
				CTapiCall call;
				// MakeCall returns SUCCESS at once with the call object, and its progress arrives
				// afterwards as call-state events.
				Assert.Equal(LineErr.SUCCESS, line.MakeCall(out call, "5550100", 0, IntPtr.Zero));
				Assert.NotNull(call);
				// Exactly four states are expected, in the order asserted below.
				FarEnd.WaitFor(() => { lock (states) return states.Count == 4; }, "the call states up to RINGBACK");
				Assert.Equal("5550100", call.CalledID.number);
				lock (states)
					Assert.Equal(new[] { LineCallState.LINECALLSTATE_DIALTONE, LineCallState.LINECALLSTATE_DIALING,
						LineCallState.LINECALLSTATE_PROCEEDING, LineCallState.LINECALLSTATE_RINGBACK }, states.ToArray());

				// The switch answers at the called end of the call on device 0.
				Assert.Equal("OK", FarEnd.Send("answer 0"));
				FarEnd.WaitFor(() => call.ConnectedID.number == "5550100", "the connected ID");
				Assert.Equal(LineCallState.LINECALLSTATE_CONNECTED, call.State);
				// Asynchronous requests return a positive request ID, while errors are negative,
				// hence the cast and the test for > 0.
				Assert.True((int)call.Drop(null, 0) > 0);
				// The call leaves the line's list once it reaches IDLE, so CallCount falling to
				// zero shows that it was removed.
				FarEnd.WaitFor(() => line.CallCount == 0, "the call's removal");
			}
			finally
			{
				appl.ShutDown();
			}
		}

		[Fact]
		public void IncomingCallIsAnsweredDroppedAndRemoved()
		{
			CTapiAppl appl = FarEnd.Init(EVENT);
			try
			{
				CTapiLine line = FarEnd.Open(appl, 0);
				CTapiCall call = null;
				line.AppNewCallEvent += delegate(object s, CTapiAppl.AppNewCallEventArgs e) { call = e.m_call; };
				Assert.Equal("OK", FarEnd.Send("ring 0 4255550199 Ann Smith"));
				// The wait includes the caller name because caller ID can arrive in a call-info
				// event after the new-call event.
				FarEnd.WaitFor(() => call != null && call.CallerID.name == "Ann Smith", "the offered call");
				Assert.Equal("4255550199", call.CallerID.number);
				FarEnd.WaitFor(() => call.State == LineCallState.LINECALLSTATE_OFFERING, "OFFERING");
				// Answering is offered as a feature only while the call is in OFFERING.
				Assert.True(call.IsFeatureSet(LineCallFeature.LINECALLFEATURE_ANSWER));

				Assert.True((int)call.Answer(null, 0) > 0);
				FarEnd.WaitFor(() => call.State == LineCallState.LINECALLSTATE_CONNECTED, "CONNECTED");
				// A connected call can't be answered again; the error comes back synchronously,
				// with no request ID.
				Assert.Equal(LineErr.LINEERR_INVALCALLSTATE, call.Answer(null, 0));
				Assert.True((int)call.Drop(null, 0) > 0);
				FarEnd.WaitFor(() => line.CallCount == 0, "the call's removal");
				// The handle was released when the call was removed, so deallocating it again
				// fails.
				Assert.Equal(LineErr.LINEERR_INVALCALLHANDLE, call.Deallocate());
			}
			finally
			{
				appl.ShutDown();
			}
		}

		/// <summary>
		/// Puts an open line into a connected call: it dials, waits for RINGBACK, has the switch
		/// answer on the line's device and waits for CONNECTED.
		/// </summary>
		private static CTapiCall ConnectedCall(CTapiLine line, string number)
		{
			CTapiCall call;
			Assert.Equal(LineErr.SUCCESS, line.MakeCall(out call, number, 0, IntPtr.Zero));
			FarEnd.WaitFor(() => call.State == LineCallState.LINECALLSTATE_RINGBACK, "RINGBACK");
			Assert.Equal("OK", FarEnd.Send("answer " + line.DeviceID));
			FarEnd.WaitFor(() => call.State == LineCallState.LINECALLSTATE_CONNECTED, "CONNECTED");
			return call;
		}

		private static void WaitState(CTapiCall call, LineCallState state)
		{
			// The call status is re-read from TAPI on every poll, so the wait does not depend only
			// on state events arriving.
			FarEnd.WaitFor(() => { call.UpdateCallStatus(); return call.State == state; }, state.ToString());
		}

		[Fact]
		public void TransferRedirectAndCallSettings()
		{
			CTapiAppl appl = FarEnd.Init(EVENT);
			try
			{
				CTapiLine line = FarEnd.Open(appl, 0);
				CTapiCall call = ConnectedCall(line, "300");
				Assert.Equal(LineErr.SUCCESS, call.SetCallPrivilege(LineCallPrivilege.LINECALLPRIVILEGE_OWNER));
				Assert.Equal(LineErr.SUCCESS, call.SetMediaMode(LineMediaMode.LINEMEDIAMODE_INTERACTIVEVOICE));
				Assert.Equal(LineErr.SUCCESS, call.SetApplSpecific(0x1234));
				// Setting call data is asynchronous, so success shows as a positive request ID.
				Assert.True((int)call.SetCallData(new byte[] { 1, 2, 3 }, 3) > 0);
				Assert.Equal(LineErr.SUCCESS, call.GenerateDigits(LineDigitMode.LINEDIGITMODE_DTMF, "12#", 100));
				// Pulse dialing can't produce "#", so it is rejected, while the same kind of
				// string in DTMF mode succeeds.
				Assert.Equal(LineErr.LINEERR_INVALDIGITS, call.GenerateDigits(LineDigitMode.LINEDIGITMODE_PULSE, "#", 100));
				// CallInfo is read from a copy cached by the library, so it has to be refreshed
				// before it can show the new app-specific value and data size.
				call.UpdateCallInfo();
				Assert.Equal(0x1234u, call.CallInfo.dwAppSpecific);
				Assert.Equal(3u, call.CallInfo.dwCallDataSize);

				// consultation transfer
				CTapiCall consult, conf;
				Assert.Equal(LineErr.SUCCESS, call.SetupTransfer(out consult, IntPtr.Zero));
				WaitState(call, LineCallState.LINECALLSTATE_ONHOLDPENDTRANSFER);
				// The consultation call is still at dial tone, so blind-transferring it fails with
				// a negative error.
				Assert.True((int)consult.BlindTransfer("301", 0) < 0);
				Assert.True((int)call.CompleteTransfer(consult, out conf, LineTransferMode.LINETRANSFERMODE_TRANSFER) > 0);
				// A plain transfer creates no conference call, so conf comes back null.
				Assert.Null(conf);
				FarEnd.WaitFor(() => line.CallCount == 0, "both calls idle");

				// blind transfer, then redirect of an offered call
				call = ConnectedCall(line, "302");
				Assert.True((int)call.BlindTransfer("303", 0) > 0);
				FarEnd.WaitFor(() => line.CallCount == 0, "the transferred call idle");
				// After a blind transfer the call's redirection ID holds the target number.
				Assert.Equal("303", call.RedirectionID.number);
				CTapiCall offered = null;
				// The handler is added to the line, and it stays attached to the line until
				// ShutDown.
				line.AppNewCallEvent += delegate(object s, CTapiAppl.AppNewCallEventArgs e) { offered = e.m_call; };
				FarEnd.Send("ring 0 304");
				FarEnd.WaitFor(() => offered != null, "the offered call");
				Assert.True((int)offered.Redirect("305", 0) > 0);
				FarEnd.WaitFor(() => line.CallCount == 0, "the redirected call idle");
			}
			finally
			{
				appl.ShutDown();
			}
		}

		[Fact]
		public void ConferencesAreBuiltAndHeldCallsSwapped()
		{
			CTapiAppl appl = FarEnd.Init(EVENT);
			try
			{
				CTapiLine line = FarEnd.Open(appl, 0);
				CTapiCall call = ConnectedCall(line, "310");
				CTapiCall consult, conf;
				Assert.Equal(LineErr.SUCCESS, call.SetupTransfer(out consult, IntPtr.Zero));
				WaitState(consult, LineCallState.LINECALLSTATE_DIALTONE);
				// SwapHold makes the first call the held one and the second the active one, so the
				// original call becomes CONNECTED again.
				Assert.True((int)line.SwapHold(consult, call) > 0);
				WaitState(call, LineCallState.LINECALLSTATE_CONNECTED);
				WaitState(consult, LineCallState.LINECALLSTATE_ONHOLDPENDTRANSFER);
				Assert.True((int)line.SwapHold(call, consult) > 0);
				WaitState(consult, LineCallState.LINECALLSTATE_CONNECTED);
				// Completing in conference mode returns the new conference call synchronously, and
				// the original call becomes a conference member.
				Assert.Equal(LineErr.SUCCESS, call.CompleteTransfer(consult, out conf, LineTransferMode.LINETRANSFERMODE_CONFERENCE));
				Assert.NotNull(conf);
				WaitState(call, LineCallState.LINECALLSTATE_CONFERENCED);
				WaitState(conf, LineCallState.LINECALLSTATE_CONNECTED);
				Assert.True((int)conf.Drop(null, 0) > 0);
				FarEnd.WaitFor(() => line.CallCount == 0, "the conference ended");

				call = ConnectedCall(line, "320");
				// The 4 is the conference size, which is what later makes PrepareAddToConference
				// report CONFERENCEFULL.
				Assert.Equal(LineErr.SUCCESS, call.SetupConference(out conf, out consult, 4, IntPtr.Zero));
				WaitState(conf, LineCallState.LINECALLSTATE_ONHOLDPENDCONF);
				Assert.True((int)conf.AddToConference(consult) > 0);
				WaitState(conf, LineCallState.LINECALLSTATE_CONNECTED);
				WaitState(consult, LineCallState.LINECALLSTATE_CONFERENCED);
				CTapiCall third;
				Assert.Equal(LineErr.SUCCESS, conf.PrepareAddToConference(out third, IntPtr.Zero));
				WaitState(third, LineCallState.LINECALLSTATE_DIALTONE);
				Assert.True((int)conf.AddToConference(third) > 0);
				WaitState(third, LineCallState.LINECALLSTATE_CONFERENCED);
				Assert.Equal(LineErr.LINEERR_CONFERENCEFULL, conf.PrepareAddToConference(out third, IntPtr.Zero));
				Assert.True((int)conf.Drop(null, 0) > 0);
				FarEnd.WaitFor(() => line.CallCount == 0, "the conference ended");
			}
			finally
			{
				appl.ShutDown();
			}
		}

		[Fact]
		public void DialingLocationsCountriesAndTranslation()
		{
			CTapiAppl appl = FarEnd.Init(EVENT);
			try
			{
				CTapiAppl.LineTranslateCaps caps;
				// The same API version is passed here as in Init.
				Assert.Equal(LineErr.SUCCESS, appl.GetTranslateCaps(0x00020000, out caps));
				Assert.Equal(2, caps.locationList.Length);
				Assert.Equal(2, caps.cardList.Length);
				Assert.Equal("Office", caps.locationList[0].locationName);
				Assert.Equal("Operator Assisted", caps.cardList[1].cardName);

				CTapiAppl.LineCountryEntry[] countries;
				// Country 0 lists every country the switch knows, while 49 selects a single entry.
				Assert.Equal(LineErr.SUCCESS, appl.GetCountry(0, 0x00020000, out countries));
				Assert.Equal(3, countries.Length);
				Assert.Equal(LineErr.SUCCESS, appl.GetCountry(49, 0x00020000, out countries));
				Assert.Equal("00EFG", Assert.Single(countries).internationalRule);
				Assert.Equal("Germany", countries[0].countryName);

				CTapiAppl.LineLocationEntry loc = appl.GetCurrentLocation();
				Assert.Equal("425", loc.cityCode);
				Assert.Equal("011", loc.internationalPrefix);
				// Location IDs are those of the switch: 2 is "Home", and 99 matches none.
				Assert.Equal(LineErr.SUCCESS, appl.SetCurrentLocation(2));
				Assert.Equal("Home", appl.GetCurrentLocation().locationName);
				Assert.Equal("00", appl.GetCurrentLocation().internationalPrefix);
				Assert.Equal(LineErr.LINEERR_INVALLOCATION, appl.SetCurrentLocation(99));

				CTapiLine line = appl.Lines[0];
				string dial, display;
				linetranslateoutput output;
				// The location is now Home, with "00" as its international prefix, so +1 (425)
				// 5550100 becomes "00" + "1" + "4255550100" = "0014255550100".
				Assert.Equal(LineErr.SUCCESS, line.TranslateAddress("+1 (425) 5550100", 0, 0, out dial, out display, out output));
				Assert.Equal("0014255550100", dial);
				IntPtr buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(1024);
				// The first DWORD of the buffer is its total size, which tells TAPI how much room
				// it may fill.
				System.Runtime.InteropServices.Marshal.WriteInt32(buffer, 1024);
				Assert.Equal(LineErr.SUCCESS, line.TranslateAddress("+49 (89) 123", 0, 0, buffer));
				System.Runtime.InteropServices.Marshal.FreeHGlobal(buffer);
				Assert.Equal(LineErr.SUCCESS, line.TranslateDialog(IntPtr.Zero, ""));
			}
			finally
			{
				// The current location is shared by every test, so it is put back to location 1
				// even when the test fails.
				appl.SetCurrentLocation(1);
				appl.ShutDown();
			}
		}

		[Fact]
		public void LoggingWritesTheLibraryLogAtTheSetLevel()
		{
			// A GUID name keeps the log apart from any other file in the temp folder.
			string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".log");
			CTapiAppl appl = new CTapiAppl();
			appl.InitLogging(CLog.TraceLevel.Info, file);
			appl.AddRequest(7);
			// Once the level is raised to Error, the Info-level message for request 8 is not
			// written.
			appl.SetLogLevel(CLog.TraceLevel.Error);
			appl.AddRequest(8);
			// Logging is stopped before the file is read so that the log is complete.
			appl.StopLogging();
			string text = File.ReadAllText(file);
			Assert.Contains("TAPI library version", text);
			Assert.Contains("Creating request with ID [7]", text);
			Assert.DoesNotContain("Creating request with ID [8]", text);
			File.Delete(file);
		}
	}
}
