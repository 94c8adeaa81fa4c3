/*
 * Checks the TAPI wrapper's building blocks without the dialer: dialing-rule prefixes, request
 * completion across threads, single-instance initialization, call-info buffers, call creation from
 * events, and line removal. Tests that need the line service initialize it through FarEnd.Init
 * with event notification. They shut the application down in finally, so the event thread it
 * starts does not outlive the test.
 */
using System;
using System.IO;
using System.Threading;
using Welralin.ATapiLib;
using Welralin.AUtils;
using Xunit;

namespace Welralin.Tests
{
	/// <summary>
	/// The rules the library's jobs rest on.
	/// </summary>
	public class TapiLibRuleTests
	{
		private const LineInitializeExOptions EVENT = LineInitializeExOptions.LINEINITIALIZEEXOPTION_USEEVENT;

		[Fact]
		public void ExtractPrefixKeepsOnlyTheDigitsOfARule()
		{
			// Every digit of the rule is kept in order, even digits after letters, and null gives
			// an empty string.
			Assert.Equal("011", CTapiAppl.ExtractPrefix("011EFG"));
			Assert.Equal("01", CTapiAppl.ExtractPrefix("0E1F"));
			Assert.Equal("", CTapiAppl.ExtractPrefix(null));
		}

		[Fact]
		public void RequestsCompleteFromAnotherThreadAndRepliesMayComeFirst()
		{
			CTapiAppl appl = new CTapiAppl();
			CTapiRequest request = appl.AddRequest(41);
			// The waiter blocks until the other thread completes the request about 50 ms later,
			// and it receives the error the request was completed with.
			new Thread(() => { Thread.Sleep(50); request.CompleteRequest(LineErr.LINEERR_OPERATIONFAILED); }).Start();
			Assert.Equal(LineErr.LINEERR_OPERATIONFAILED, request.WaitToComplete());

			// a LINE_REPLY that arrives before AddRequest keeps its result for the later waiter
			appl.OnLineReplyEvent(new CTapiAppl.LineReplyEventArgs(42, 0));
			Assert.True(appl.AddRequest(42).IsCompleted());
			Assert.Equal(LineErr.SUCCESS, appl.AddRequest(42).WaitToComplete());

			// replies on the event thread race the callers adding the same request IDs, in step
			Barrier together = new Barrier(2);
			Exception failure = null;
			Action<Action<uint>> inStep = act => { for (uint id = 100; id < 20100; id++) { if (id % 10 == 0 && !together.SignalAndWait(1000)) return; act(id); } };
			Thread replies = new Thread(() => { try { inStep(id => appl.OnLineReplyEvent(new CTapiAppl.LineReplyEventArgs(id, 0))); } catch (Exception x) { failure = x; } });
			replies.Start();
			try { inStep(id => appl.AddRequest(id)); } catch (Exception x) { failure = x; }
			replies.Join();
			Assert.Null(failure);
			// IDs 100 to 20099 give 20000 requests, plus 41 and 42. Because 42 counts once after
			// its early reply and two AddRequest calls, duplicate IDs share one entry, and 41
			// stays after completing.
			Assert.Equal(20002, appl.Requests.Length);
		}

		[Fact]
		public void ASecondInitIsRefusedAndShutDownEndsTheEventThread()
		{
			CTapiAppl appl = FarEnd.Init(EVENT);
			// A second Init on the same instance is refused while the first is live. After
			// ShutDown the event thread ends and Init succeeds again.
			Assert.Equal(LineErr.LINEERR_NOMULTIPLEINSTANCE, appl.Init("again", IntPtr.Zero, 0x00020000, EVENT));
			Thread eventThread = (Thread)typeof(CTapiAppl).GetField("m_eventThread",
				System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(appl);
			Assert.True(eventThread.IsAlive);
			Assert.Equal(LineErr.SUCCESS, appl.ShutDown());
			FarEnd.WaitFor(() => !eventThread.IsAlive, "the event thread's end");
			Assert.Equal(LineErr.SUCCESS, appl.Init("again", IntPtr.Zero, 0x00020000, EVENT));
			appl.ShutDown();
		}

		[Fact]
		public void ALongCallerNameIsReadAfterTheBufferGrows()
		{
			CTapiAppl appl = FarEnd.Init(EVENT);
			try
			{
				CTapiLine line = FarEnd.Open(appl, 1);
				CTapiCall call = null;
				line.AppNewCallEvent += delegate(object s, CTapiAppl.AppNewCallEventArgs e) { call = e.m_call; };
				string name = new string('N', 700);
				FarEnd.Send("ring 1 777 " + name);
				FarEnd.WaitFor(() => call != null && call.CallerID.name == name, "the long caller name");
				// A dwNeededSize above 1024 shows the call info outgrew 1024 bytes, yet the full
				// 700-character name was read.
				Assert.True(call.CallInfo.dwNeededSize > 1024);
				FarEnd.Send("hangup 1");
			}
			finally
			{
				appl.ShutDown();
			}
		}

		[Fact]
		public void CallInfoForAnUnknownCallIsDroppedWhileCallStateCreatesIt()
		{
			CTapiAppl appl = FarEnd.Init(EVENT);
			try
			{
				CTapiLine line = appl.Lines[0];
				int infos = 0;
				appl.CallInfoEvent += delegate { infos++; };
				// Call info for a handle no call has raises no event and creates no call, while a
				// call-state event for the same handle does create it.
				appl.OnCallInfoEvent(new CTapiAppl.CallInfoEventArgs(line, 0x7777, (uint)LineCallInfoState.LINECALLINFOSTATE_CALLERID));
				Assert.Equal(0, infos);
				Assert.Equal(0, line.CallCount);
				appl.OnCallStateEvent(new CTapiAppl.CallStateEventArgs(line, 0x7777, (uint)LineCallState.LINECALLSTATE_OFFERING, 0, 4));
				Assert.NotNull(line.GetCallByHandle(new IntPtr(0x7777)));
			}
			finally
			{
				appl.ShutDown();
			}
		}

		[Fact]
		public void ARemovedLineIsMarkedRemovedAndClosed()
		{
			string added = FarEnd.Send("addline");
			CTapiAppl appl = FarEnd.Init(EVENT);
			try
			{
				// The new line's device ID is parsed from the addline reply after its first three
				// characters.
				CTapiLine line = FarEnd.Open(appl, int.Parse(added.Substring(3)));
				bool removed = false;
				appl.LineRemoveEvent += delegate { removed = true; };
				Assert.Equal("OK", FarEnd.Send("removeline " + line.DeviceID));
				FarEnd.WaitFor(() => removed, "LINE_REMOVE");
				Assert.False(line.IsOpen);
				Assert.True(line.Removed);
			}
			finally
			{
				appl.ShutDown();
			}
		}
	}
}
