/*
 * Publishes a CommObject over .NET Remoting at the URI eDialComm, on a TCP channel that rejects
 * requests from other machines, and removes that publication again. Init registers the channel and
 * marshals the object. Shutdown disconnects the object and unregisters the channel, using the two
 * fields Init stores.
 */
using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
 
using Welralin.AUtils;

namespace Welralin.ADialer
{
	public class EdialCommServer
	{
		public EdialCommServer()
		{
		}

		/// <summary>
		/// Failures such as a port already in use are logged, not thrown, so callers cannot tell
		/// whether the server started.
		/// </summary>
		public void Init( CommObject commObj, int tcpPort )
		{
			try
			{
				ADialer.log.Entry(CLog.TraceLevel.Verbose, "> EdialCommServer.Init");
				IDictionary props = new Hashtable();
				props["port"] = tcpPort;
				props["rejectRemoteRequests"] = true;
				_channel = new TcpChannel(props, null, null);
				ChannelServices.RegisterChannel(_channel, false);

				_commObjRef = RemotingServices.Marshal(commObj, "eDialComm");
				ADialer.log.Entry(CLog.TraceLevel.Verbose, "< EdialCommServer.Init");
			}
			catch( Exception _e )
			{
				ADialer.log.Entry(CLog.TraceLevel.Error, "Failed to initilize eDial communicaton server");
				ADialer.log.Exception(_e);
			}
		}

		public void Shutdown()
		{
			ADialer.log.Entry(CLog.TraceLevel.Verbose, "> EdialCommServer.Shutdown");
			if( null!=_commObjRef )
			{
				// Unmarshal turns the stored ObjRef back into the local object so that Disconnect
				// can stop remote calls to it before the channel is removed.
				RemotingServices.Disconnect( (MarshalByRefObject)RemotingServices.Unmarshal( _commObjRef ) );
				_commObjRef = null;
			}
			if( null!=_channel )
			{
				ChannelServices.UnregisterChannel( _channel );
				_channel = null;
			}
		}

		// members
		private TcpChannel _channel = null;
		// registered remoting object
		private ObjRef _commObjRef = null;
	}
}
