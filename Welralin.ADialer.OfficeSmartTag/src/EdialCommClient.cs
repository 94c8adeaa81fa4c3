/*
 * Wraps a .NET Remoting TCP client proxy to a dialer service on the local machine. Init registers
 * the channel and builds the proxy, and Shutdown drops both. Between those two calls, IsAlive,
 * CanDial and Dial forward to the proxy. Failures in Init, Shutdown, IsAlive and CanDial are
 * traced and become false or nothing, while Dial lets them through.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

using Microsoft.Win32;							// Registry
using System.Collections;						// HashTable
using System.Text.RegularExpressions;			// RegularExpression

using System.Runtime.Remoting.Channels;			// Channels
using System.Runtime.Remoting.Channels.Tcp;		// TcpClientChannel
using System.Runtime.Remoting;					// RemotingConfiguration
using Welralin.EdialIntf;							// EdialIntf


namespace Welralin.ADialer.OfficeSmartTag
{
  public class EdialCommClient
	{
		private TcpChannel				_channel;
		private int						_tcpPort;
		private IEdialIntf				_eDialIntf;
		public EdialCommClient()
		{
		}

		public void Init(int tcpPort)
		{
			try 
			{
				_tcpPort = tcpPort;
				_channel = new TcpChannel();

				ChannelServices.RegisterChannel(_channel, false);

				string wellKnownUrl = "tcp://127.0.0.1:" + _tcpPort + "/eDialComm";
				Trace.WriteLine("EdialCommClient.Init - connecting to: " + wellKnownUrl);

				// GetObject only builds a proxy, and the server is first reached on a call, so an
				// absent dialer shows up in IsAlive rather than here.
				_eDialIntf = (IEdialIntf) Activator.GetObject(typeof(IEdialIntf), wellKnownUrl);
			}
			catch (Exception ex) 
			{
				// After a failure _eDialIntf may stay null, so later calls throw and IsAlive
				// reports false.
				Trace.WriteLine("Exception in EdialCommClient constructor: " + ex.Message + ex.StackTrace);
			}
		}
		public void Shutdown()
		{
			try 
			{
				Trace.WriteLine("EdialCommClient.Shutdown");
				_eDialIntf = null;
				ChannelServices.UnregisterChannel(_channel);
				_channel = null;
			}
			catch 
			{
			}
		}
		public bool IsAlive()
		{
			Trace.WriteLine("EdialCommClient.IsAlive");
			try 
			{
				// The result is ignored, and completing the remote call without an exception is
				// what counts as alive.
				_eDialIntf.IsAlive();
			}
			catch (Exception ex) 
			{
				Trace.WriteLine("Exception in EdialCommClient.IsAlive: " + ex.Message + ex.StackTrace);
				return false;
			}
			return true;
		}
		public bool CanDial()
		{
			Trace.WriteLine("EdialComm.CanDial");
			bool b = false;

			try 
			{
				// A failed call leaves b false; callers ask IsAlive first to tell a missing
				// dialer from a busy one.
				b = _eDialIntf.CanDial();
			}
			catch (Exception ex) 
			{
				Trace.WriteLine("Exception in EdialCommClient.CanDial: " + ex.Message + ex.StackTrace);
			}

			Trace.WriteLine("...EdialComm.CanDial returned " + b);

			return b;
		}

		public void Dial(string number)
		{
			if (number != null)
			{
				Trace.WriteLine("EdialComm.Dial: " + number);
				// Exceptions from the proxy reach the caller here.
				_eDialIntf.Dial(number);
			}
		}
	}
}
