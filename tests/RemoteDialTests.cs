/*
 * Covers two ways other programs dial through the dialer: a remoting proxy on the configured TCP
 * port, and the smart-tag recognizer and action that find phone numbers in text and hand them to
 * that endpoint. Proxy calls run off the UI thread while it is pumped, because the dialer serves
 * them on the thread the test runs on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Win32;
using AddinExpress.SmartTag;
using Welralin.ADialer;
using Welralin.ADialer.OfficeSmartTag;
using Welralin.ATapiLib;
using Welralin.EdialIntf;
using Xunit;

namespace Welralin.Tests
{
	using ADialer = Welralin.ADialer.ADialer;

	/// <summary>
	/// The remote dial endpoint and the smart-tag plug-in.
	/// </summary>
	public class RemoteDialTests
	{
		/// <summary>
		/// Reading task.Result after completion returns the value or rethrows the call's failure
		/// wrapped in an AggregateException.
		/// </summary>
		private static T Remote<T>(Func<T> call)
		{
			// the dialer answers on its UI thread, which is this one: pump it meanwhile
			Task<T> task = Task.Run(call);
			FarEnd.WaitFor(() => task.IsCompleted, "the remote call");
			return task.Result;
		}

		[Fact]
		public void ARemoteDialReachesTheLineAndCanDialIsFalseWhileACallIsUp()
		{
			Configuration config = Dialer.Settings();
			ADialer dialer = Dialer.Start(config);
			try
			{
				IEdialIntf remote = (IEdialIntf)Activator.GetObject(typeof(IEdialIntf), "tcp://127.0.0.1:" + config.m_tcpPort + "/eDialComm");
				Assert.True(Remote(() => remote.IsAlive()));
				Assert.True(Remote(() => remote.CanDial()));
				// Dial returns nothing, so the lambda returns a value to fit Remote. The number
				// goes out translated as 9, 1, 206 and the local part.
				Remote(() => { remote.Dial("+1 (206) 555-0100"); return true; });
				FarEnd.WaitFor(() => dialer.Line.GetActiveCall() != null && dialer.Line.GetActiveCall().State == LineCallState.LINECALLSTATE_RINGBACK &&
					dialer.Line.GetActiveCall().CalledID.number == "912065550100", "RINGBACK to the translated number");
				Assert.False(Remote(() => remote.CanDial()));
				FarEnd.Send("hangup 0");
			}
			finally
			{
				Dialer.Stop(dialer);
			}
		}

		[Fact]
		public void TheRecognizerCommitsTheNumbersOfATextAtTheirPositions()
		{
			SmartTagRecognizerImpl recognizer = new SmartTagRecognizerImpl();
			recognizer.SmartTagInitialize("Welralin.Tests");
			try
			{
				// Start is 1-based: 555-1234 begins at the sixth character and is 8 long, and +49
				// (89) 123456 begins at the eighteenth and is 15 long, spaces and parentheses
				// included.
				IList<ADXSmartTagTerm> numbers = recognizer.Recognize("Call 555-1234 or +49 (89) 123456 now");
				Assert.Equal(new[] { "6/8", "18/15" }, numbers.Select(n => n.Start + "/" + n.Length).ToArray());
				Assert.Empty(recognizer.Recognize("no number here"));
			}
			finally
			{
				recognizer.SmartTagFinalize();
			}
		}

		[Fact]
		public void CallUsingEdialDialsThroughTheDialerOnThePortInTheRegistry()
		{
			Configuration config = Dialer.Settings();
			ADialer dialer = Dialer.Start(config);
			try
			{
				// The host finds the number in "Please call 300 today" at 1-based position 13,
				// then dials it through the dialer whose port Start saved in the registry.
				Process host = Process.Start(new ProcessStartInfo("mono", "SmartTagHost.exe \"Please call 300 today\"")
					{ UseShellExecute = false, RedirectStandardOutput = true });
				FarEnd.WaitFor(() => host.HasExited, "the smart tag host");
				Assert.Contains("phone number at 13, length 3: 300", host.StandardOutput.ReadToEnd());
				Assert.Equal(0, host.ExitCode);
				FarEnd.WaitFor(() => dialer.Line.GetActiveCall() != null && dialer.Line.GetActiveCall().CalledID.number == "300", "the call from the smart tag");
				FarEnd.Send("hangup 0");
			}
			finally
			{
				Dialer.Stop(dialer);
			}
		}

		[Fact]
		public void WithNoDialerReachableTheActionSaysTheConnectionIsNotAvailable()
		{
			Configuration config = Dialer.Settings();
			// The settings are saved, so a port is known, but no dialer listens on it. The
			// action's message text is collected and its caption ignored.
			config.Save();
			SmartTagRecognizerImpl recognizer = new SmartTagRecognizerImpl();
			SmartTagActionImpl action = new SmartTagActionImpl();
			recognizer.SmartTagInitialize("Welralin.Tests");
			List<string> texts = new List<string>();
			try
			{
				using (Dialer.CloseMessageBoxes(new List<string>(), texts))
					action.InvokeVerb(1, "300");
				Assert.Equal(new[] { "Connection to Welralin eDial is not available" }, texts);
			}
			finally
			{
				recognizer.SmartTagFinalize();
			}
		}
	}
}
