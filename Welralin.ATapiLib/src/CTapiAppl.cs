/*
 * Wraps one TAPI line application. Init calls lineInitializeEx, which reports the device count and
 * the negotiated API version, and then builds one CTapiLine per device ID. TAPI messages arrive in
 * one of two ways: through the callback delegate, or, with the event option, through a background
 * thread that polls lineGetMessage. Both paths end in OnLineEvent, which packs the raw parameters
 * into event-args objects and routes them to the On...Event methods. Those methods refresh the
 * affected line, address or call, raise the public event, and then forward the message to the
 * line. ShutDown, also reached through Dispose, completes pending requests, closes open lines,
 * calls lineShutdown and stops the event thread.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Collections;
using System.Text;
using System.Threading;
using System.Reflection;

namespace Welralin.ATapiLib
{
	/// <summary>
	/// Owns the TAPI application handle. Init must succeed before Lines, GetTranslateCaps,
	/// GetCountry or SetCurrentLocation return useful data, and ShutDown or Dispose releases the
	/// handle.
	/// </summary>
	public class CTapiAppl : IDisposable
	{
		/// <summary>
		/// Internal so that other classes in this assembly can write to the same log. The
		/// constructor creates it, so it is set for the object's whole life.
		/// </summary>
		internal Welralin.AUtils.CLog log;

		/// <summary>
		/// Application handle filled by lineInitializeEx. Zero means not initialised: Init uses
		/// that to refuse a second initialisation, and ShutDown uses it to skip lineShutdown.
		/// </summary>
		private IntPtr m_hLineApp = IntPtr.Zero;
		/// <summary>
		/// Handle given to Init and passed unchanged to lineInitializeEx.
		/// </summary>
		private IntPtr m_hAppl = IntPtr.Zero;
		private string m_strApplName = "";
		/// <summary>
		/// Device count reported by lineInitializeEx. It sizes m_arrLines in InitLines and is not
		/// changed later when LINE_CREATE appends lines.
		/// </summary>
		private uint m_numDevices = 0;
		/// <summary>
		/// Passed by ref to lineInitializeEx. Init first overwrites it with the caller's requested
		/// version, and TAPI then replaces it with the negotiated one, which is used later for
		/// translate caps and country queries.
		/// </summary>
		private uint m_apiVersion = 0x00020000;

		/// <summary>
		/// Set only when Init uses the event option. LineEventProc clears it when its loop ends.
		/// </summary>
		private Thread m_eventThread = null;

		/// <summary>
		/// Index equals device ID. It starts as an empty array so that ShutDown and the lookup
		/// methods can loop over it before Init.
		/// </summary>
		private CTapiLine[] m_arrLines = new CTapiLine[0];

		/// <summary>
		/// Maps a boxed UInt32 request ID to its CTapiRequest. Caller threads write it through
		/// AddRequest and the event thread writes it through OnLineReplyEvent.
		/// </summary>
		private Hashtable m_requests;

		//delegate instance for lineinitializeEx callback
		private Tapi32.LineCallBack m_callback;

		// cache of the current location
		private LineLocationEntry m_currLocation = null;

		//
		// public constructors/destructors.
		//

		public CTapiAppl()
		{
			// Created first so that every later method can log without a null check.
			log = new Welralin.AUtils.CLog();
			
			// Created here, so Requests and ShutDown find a table even when Init was never called.
			this.m_requests = new Hashtable();
		}

		// Destructor (finalizer).
		~CTapiAppl()
		{
			// Passes false, so the finalizer never calls ShutDown. Only an explicit Dispose()
			// shuts TAPI down.
			Dispose(false);
		}


		//
		// Public methods.
		//

		public void InitLogging(Welralin.AUtils.CLog.TraceLevel level, string fileName)
		{
			// Starts the log with header lines that carry this assembly's version and a separator.
			log.Init(level, fileName,
				"Galdavan TAPI library version " + 
				Assembly.GetExecutingAssembly().GetName().Version.ToString(),
				"----------------------------------------");
		}

		/// <summary>
		/// Changes the trace level of an already initialised log without reopening it.
		/// </summary>
		public void SetLogLevel(Welralin.AUtils.CLog.TraceLevel newLevel)
		{
			if( log != null )
				this.log.Level = newLevel;
		}

		public void StopLogging()
		{
			if (log != null)
				log.StopLogging();
		}

		/// <summary>
		/// Count from initialisation only. Lines.Length can be larger after LINE_CREATE events.
		/// </summary>
		public uint LineDeviceCount
		{
			get { return m_numDevices;}
		}

		public IntPtr Handle
		{
			get { return m_hLineApp; }
		}

		/// <summary>
		/// Returns the live array, not a copy. Array.Resize in OnLineCreateEvent allocates a new
		/// array, so a reference taken earlier keeps the shorter one.
		/// </summary>
		public CTapiLine[] Lines
		{
			get { return m_arrLines; }
		}

		public UInt32 ApiVersion
		{
			get { return this.m_apiVersion; }
		}

		/// <summary>
		/// Builds a new array from the table's values on each call, so later additions do not
		/// appear in a snapshot already returned.
		/// </summary>
		public CTapiRequest[] Requests
		{ 
			get 
			{ 
				if( this.m_requests != null )
				{
					ArrayList list = new ArrayList(this.m_requests.Values);
					// Hashtable values come out in hash order, not in request-ID or creation
					// order.
					return ((CTapiRequest[])list.ToArray(typeof(CTapiRequest)));
				}
				return null;
			} 
		}

		#region Call Backs

		/// <summary>
		/// When instance of TAPI application is initialized using 
		/// lineInitializeEx with option LINEINITIALIZEEXOPTION_USEEVENT, it is
		/// possible to wait for the messages from the line using message loop.
		/// Messages are send using lineMessage - structure which contains
		/// information about the line and event which happened.
		/// </summary>
		private void LineEventProc()
		{
			// Thread body used only with the event option. It polls TAPI until the application
			// handle becomes invalid, which happens once lineShutdown has run.
			log.Entry( Welralin.AUtils.CLog.TraceLevel.Info, "Starting event thread...");
			linemessage message;
			LineErr tapiErr = LineErr.SUCCESS;
			do
			{
				// Waits up to 5000 ms per call. A timeout or any other error other than
				// LINEERR_INVALAPPHANDLE just repeats the loop, so the thread survives transient
				// failures.
				tapiErr = (LineErr)Tapi32.lineGetMessage(m_hLineApp, out message, 5000);

				if( tapiErr == LineErr.SUCCESS )
				{
					// The message fields are narrowed through int to 32 bits before being passed
					// as UInt32, so values above 32 bits lose their high part.
					OnLineEvent(message.hDevice, message.dwMessageID, 
						(UInt32)(int)message.dwCallbackInstance, 
						(UInt32)(int)message.dwParam1, 
						(UInt32)(int)message.dwParam2, 
						(UInt32)(int)message.dwParam3);
				}
			}
			while(tapiErr != LineErr.LINEERR_INVALAPPHANDLE);

			log.Entry( Welralin.AUtils.CLog.TraceLevel.Info, "Stopping event thread...");		
			// Cleared so that ShutDown's IsAlive check finds no thread to abort once the loop has
			// ended on its own.
			m_eventThread = null;
		}

		/// <summary>
		/// If there were no problems initializing the TAPI application instance
		/// then this funtion can handle messages that are comming from the line
		/// device providers.
		/// </summary>
		/// <param name="dwDevice"></param>
		/// <param name="dwMessage"></param>
		/// <param name="dwInstance"></param>
		/// <param name="dwParam1"></param>
		/// <param name="dwParam2"></param>
		/// <param name="dwParam3"></param>
		private void OnLineEvent(UInt32 dwDevice, UInt32 dwMessage, 
									UInt32 dwInstance, UInt32 dwParam1,
									UInt32 dwParam2, UInt32 dwParam3)
		{
			// Logs the message name and the hexadecimal parameters before dispatch, so every
			// message is recorded, including those ignored below.
			log.Entry( Welralin.AUtils.CLog.TraceLevel.Verbose, "TAPI Message received: [" + (TapiEvent)dwMessage + "] device [" + dwDevice.ToString("x") + "] param1 [" + dwParam1.ToString("x") + "] param2 [" + dwParam2.ToString("x") + "] param3 [" + dwParam3.ToString("x") + "] callBackInst [" + dwInstance + "]");

			// Runs on the event thread, or on whatever thread TAPI uses for the callback. Every
			// handler below, and every public event, therefore runs off the caller's thread.
			switch (dwMessage)
			{
					//line event, used for intializaion using lineinitializeex (off course this only for lineProc)
				case (int)TapiEvent.LINE_ADDRESSSTATE:
					// For this message the device field is a line handle. dwParam1 is the address
					// ID and dwParam2 the address state bits. An unknown handle yields a null
					// line.
					this.OnAddressStateEvent(new AddressStateEventArgs(GetLineByHandle(dwDevice), dwParam1, dwParam2));
					break;
				case (int)TapiEvent.LINE_CALLINFO:
					// The device field is a call handle, so the line is chosen by using
					// dwCallbackInstance as an index into m_arrLines. An instance value at or past
					// the array length throws IndexOutOfRangeException.
					this.OnCallInfoEvent(new CallInfoEventArgs(
						m_arrLines[dwInstance], dwDevice, dwParam1));
					break;
				// Same lookup as LINE_CALLINFO. dwParam1 to dwParam3 carry the state, its detail
				// and the privilege, and the args constructor creates the call object if the
				// handle is new.
				case (int)TapiEvent.LINE_CALLSTATE:
					this.OnCallStateEvent(new CallStateEventArgs( 
						m_arrLines[dwInstance], dwDevice, dwParam1, dwParam2, dwParam3));
					break;
				// LINE_CLOSE carries the line handle. GetLineByHandle returns null for a handle
				// that matches no line, and the args then carry a null line.
				case (int)TapiEvent.LINE_CLOSE:
					this.OnLineCloseEvent(new LineCloseEventArgs(GetLineByHandle(dwDevice)));
					break;
				// dwParam1 holds the device state bits; dwParam2 and dwParam3 carry detail values
				// passed through unchanged.
				case (int)TapiEvent.LINE_LINEDEVSTATE:
					this.OnLineDevStateEvent(new LineDevStateEventArgs(GetLineByHandle(dwDevice),
						    dwParam1, dwParam2, dwParam3));
					break;
				// dwParam1 is the request ID returned by an earlier asynchronous call, and
				// dwParam2 is its LineErr result.
				case (int)TapiEvent.LINE_REPLY:
					this.OnLineReplyEvent(new LineReplyEventArgs(dwParam1, dwParam2));
					break;
				// dwParam1 is the device ID of the newly added line. There is no line handle yet.
				case (int)TapiEvent.LINE_CREATE:
					this.OnLineCreateEvent(new LineCreateEventArgs(dwParam1));
					break;
				case (int)TapiEvent.LINE_APPNEWCALL:
					// the new call is created inside the event, so it is
					// available in the event args.
					this.OnAppNewCallEvent(new AppNewCallEventArgs(GetLineByHandle(dwDevice), dwParam1,
						dwParam2, dwParam3));
					break;
				// Every message from here to LINE_PROXYREQUEST is logged above but raises no
				// event.
				case (int)TapiEvent.LINE_DEVSPECIFIC:
				case (int)TapiEvent.LINE_DEVSPECIFICFEATURE:
				case (int)TapiEvent.LINE_GATHERDIGITS:
				case (int)TapiEvent.LINE_GENERATE:
				case (int)TapiEvent.LINE_MONITORDIGITS:
				case (int)TapiEvent.LINE_MONITORMEDIA:
				case (int)TapiEvent.LINE_MONITORTONE:
				case (int)TapiEvent.LINE_REQUEST:
				case (int)TapiEvent.PHONE_BUTTON:
				case (int)TapiEvent.PHONE_CLOSE:
				case (int)TapiEvent.PHONE_DEVSPECIFIC:
				case (int)TapiEvent.PHONE_REPLY:
				case (int)TapiEvent.PHONE_STATE:
				case (int)TapiEvent.PHONE_CREATE:
				case (int)TapiEvent.LINE_AGENTSPECIFIC:
				case (int)TapiEvent.LINE_AGENTSTATUS:
				case (int)TapiEvent.LINE_PROXYREQUEST:
					break;
				// dwParam1 is the device ID of the removed line, which is also its index in
				// m_arrLines.
				case (int)TapiEvent.LINE_REMOVE:
					this.OnLineRemoveEvent(new LineRemoveEventArgs(dwParam1));
					break;
				default:
					break;

			}
		}

		#endregion

		/// <summary>
		/// Initializes new tapi line device.
		///   LINEINITIALIZEOPTION_USEEVENT - Using this option will cause TSPI_lineEvent messages
		///   to be sent through messageloop.It suits our application the best. His lineMessage gives you event,
		///   parameters and callbackinstance handler and they will be used to handle events.
		///   LINEINITIALIZEOPTION_USECOMPLETIONPORT - this is not a allowed option
		///   LINEINITIALIZEOPTION_USEHIDDENWINDOW - Using this option will cause TSPI_lineEvent messages to be sent using callback functionality.
		///   We can read these events in callback function and process them there.
		/// </summary>
		public LineErr Init(string applName, IntPtr applHandle, uint apiVersion, 
						LineInitializeExOptions initOption)
		{
			// Returns the first failure among option checking, lineInitializeEx, exceptions and
			// InitLines. On SUCCESS the handle, device count and version are set and the lines
			// exist.
			this.log.Entry( Welralin.AUtils.CLog.TraceLevel.Info, "Initialising TAPI application...");		

			LineErr tapiErr = LineErr.SUCCESS;

			// we don't allow lineInitiazeExOption_UseCompletionPort
			if (initOption == LineInitializeExOptions.LINEINITIALIZEEXOPTION_USECOMPLETIONPORT)
				return LineErr.LINEERR_INVALPARAM;

			// A second Init while a handle is held changes nothing and returns
			// LINEERR_NOMULTIPLEINSTANCE. Call ShutDown first to re-initialise.
			if (m_hLineApp != IntPtr.Zero)
				tapiErr = LineErr.LINEERR_NOMULTIPLEINSTANCE;
			else
			{
				m_apiVersion = apiVersion;
				m_hAppl = applHandle;
				m_strApplName = applName;

				lineinitializeexparams lineInitExParams = new lineinitializeexparams();
				// TAPI reads dwTotalSize to learn how large the caller's structure is, so all
				// three size fields are set to the managed struct's marshalled size.
				lineInitExParams.dwTotalSize = (UInt32)Marshal.SizeOf(lineInitExParams);
				lineInitExParams.dwNeededSize = lineInitExParams.dwTotalSize;
				lineInitExParams.dwUsedSize = lineInitExParams.dwTotalSize;
				lineInitExParams.dwOptions = initOption;

				try
				{
					// The delegate is kept in a field, not a local, so it stays reachable for the
					// garbage collector while TAPI holds its function pointer. With the event
					// option no callback is passed, and messages are pulled by LineEventProc
					// instead.
					if (initOption != LineInitializeExOptions.LINEINITIALIZEEXOPTION_USEEVENT)
					{
						//init delegates
						m_callback = new Tapi32.LineCallBack(this.OnLineEvent);
					}else
					{
						m_callback = null;
					}

					// init the application
					tapiErr = (LineErr)Tapi32.lineInitializeEx(out m_hLineApp, 
						m_hAppl, m_callback, applName, out m_numDevices, ref m_apiVersion, 
						ref lineInitExParams);

					// lineInitializeEx has already filled m_hLineApp, m_numDevices and
					// m_apiVersion through out and ref, so the log below shows the negotiated
					// values.
					if (tapiErr == LineErr.SUCCESS)
					{
						this.log.Entry( Welralin.AUtils.CLog.TraceLevel.Info, "...TAPI initialised successfully. Lines [" + m_numDevices + "], API version [" + m_apiVersion.ToString("x8") + "]");		

						// Start thread proc for TAPI service
						if (initOption == LineInitializeExOptions.LINEINITIALIZEEXOPTION_USEEVENT)
						{
							// the custom thread bahaves better than the GC thread
							m_eventThread = new Thread(new ThreadStart(LineEventProc));
							// The name identifies this thread in debugger and log output.
							m_eventThread.Name = "ATapiLibEventThread";
							// a background thread does not keep the process alive without ShutDown
							m_eventThread.IsBackground = true;
							// Started only after a successful initialisation, because
							// lineGetMessage needs the valid handle in m_hLineApp.
							m_eventThread.Start();
						}
					}
					else
					{
						// On failure no thread starts and InitLines is skipped, so Lines stays as
						// it was.
						log.Entry(Welralin.AUtils.CLog.TraceLevel.Error, "...error when initialising TAPI application: " + tapiErr);	
					}	
				}
				catch(Exception eX)
				{
					// Any managed exception, for example from marshalling or from creating the
					// thread, is logged and reported as LINEERR_OPERATIONFAILED.
					log.Exception(eX);
					tapiErr = LineErr.LINEERR_OPERATIONFAILED;
				}

				// init line devices for our application
				if (tapiErr == LineErr.SUCCESS) 
					tapiErr = this.InitLines();
			}		
			// With the event option the thread may already be delivering messages when this
			// returns, and even before InitLines has filled m_arrLines.
			return tapiErr;
		}


		/// <summary>
		/// After a successful initialisation the number of line devices is known.
		/// The dwDevice ID is in range 0 to lpNumLines - 1, and a line object
		/// is set up for each dwDevice ID.
		/// </summary>
		private LineErr InitLines()
		{
			// Builds the objects only. Opening each line is left to the callers.
			this.log.Entry( Welralin.AUtils.CLog.TraceLevel.Info, "Initialising available lines...");		

			// Initialize lines...
			m_arrLines = new CTapiLine[m_numDevices];
			// just setup the array - init methods are called afterwards
			for (uint i = 0; i < m_numDevices; ++i)
			{
				// Each line receives its own device ID, so m_arrLines[i] is the line for device i.
				// OnLineRemoveEvent relies on that.
				CTapiLine line = new CTapiLine(this, i);
				m_arrLines[i] = line;
			}

			// Always SUCCESS as written. Init still routes its result through here.
			return LineErr.SUCCESS;
		}

		/// <summary>
		/// Deinitializeds the application, shuts down all services/lines it uses.
		/// If there is problem it is logged.
		/// </summary>
		/// <returns>the result of lineShutdown, SUCCESS if there was nothing to shut down</returns>
		public LineErr ShutDown()
		{
			// Order matters: requests are completed first, then lines are closed while the
			// application handle is still valid, then lineShutdown runs, and the thread is aborted
			// last.
			this.log.Entry( Welralin.AUtils.CLog.TraceLevel.Info, "Shutting down TAPI application...");		

			LineErr result = LineErr.SUCCESS;
			try
			{
				// complete any outstanding async. routines before closing
				foreach (CTapiRequest r in this.m_requests.Values)
				{
					// Only unfinished requests are touched. They are completed with
					// LINEERR_OPERATIONFAILED, because no LINE_REPLY will arrive after shutdown.
					if (!r.IsCompleted())
						r.CompleteRequest(LineErr.LINEERR_OPERATIONFAILED);
				}

				// Each open line is closed before lineShutdown, while the handle is still valid.
				foreach(CTapiLine line in m_arrLines)
				{
					if (line.IsOpen)
						line.Close();
				}

				if (m_hLineApp != IntPtr.Zero)
				{
					// After this, lineGetMessage returns LINEERR_INVALAPPHANDLE, which ends the
					// LineEventProc loop.
					result = (LineErr)Tapi32.lineShutdown(m_hLineApp);
					this.log.Entry( Welralin.AUtils.CLog.TraceLevel.Info, "lineShutdown called with result: " + result);		
					// Zeroed so that a repeated ShutDown, such as Dispose after an explicit
					// ShutDown, skips lineShutdown and lets Init run again.
					m_hLineApp = IntPtr.Zero;
				}

				// The thread may already have left its loop and cleared the field. The check
				// avoids aborting a finished thread.
				if (m_eventThread != null && m_eventThread.IsAlive)
				{
					try
					{
						m_eventThread.Abort();
					}
					catch(Exception eX)
					{
						log.Exception(eX);
					}
				}
			}
			catch(Exception eX)
			{
				// One exception ends the remaining steps. It is logged, and the lineShutdown
				// result, if one was obtained, is still returned.
				log.Exception(eX);
			}

			return result;
		}

		/// <summary>
		/// Finds the line by its handle
		/// </summary>
		/// <param name="handle"></param>
		/// <returns>
		/// Returns CTapiLine object if found, otherwise returns null.
		/// </returns>
		public CTapiLine GetLineByHandle(UInt32 handle)
		{
			// Linear search comparing the lower 32 bits of each line handle with the message
			// value. The first match wins, and null means no line matched.
			foreach(CTapiLine line in m_arrLines)
			{
				if (line.Handle.ToInt32() == (int)handle) 
					return line;
			}
			return null;
		}

		/// <summary>
		/// Linear search over all lines, including those marked Removed. Returns the first match,
		/// or null.
		/// </summary>
		public CTapiLine GetLineByPermanentID(UInt32 permID)
		{
			foreach(CTapiLine line in m_arrLines)
			{
				if (line.PermanentLineID == permID) 
					return line;
			}
			return null;
		}

		/// <summary>
		/// Returns the first line with the first address that matches to the destination. 
		/// This way we can eliminate direct provider access.
		/// </summary>
		/// <param name="number"></param>
		/// <param name="providerInfo"></param>
		/// <returns></returns>
		public CTapiLine GetLineByNumber(string number, string providerInfo)
		{
			// Compares only each line's first address. Both the number and the provider string
			// must match exactly, case included. Lines without addresses are skipped.
			foreach(CTapiLine line in m_arrLines)
			{
				if (line.Addresses.Length > 0 && 
					line.Addresses[0].DialableAddress == number &&
					line.ProviderInfo == providerInfo)
					return line;
			}
			return null;
		}

		/// <summary>
		/// Returns the existing request when the ID is already known, so a caller and a LINE_REPLY
		/// that race each other end up sharing one CTapiRequest.
		/// </summary>
		public CTapiRequest AddRequest(UInt32 reqID)
		{
			this.log.Entry( Welralin.AUtils.CLog.TraceLevel.Info, "Creating request with ID [" + reqID + "]...");		

			CTapiRequest request;

			// Keys must stay UInt32. Hashtable compares boxed keys with Equals, so a boxed int of
			// the same value would not match. A request stored earlier by OnLineReplyEvent is
			// returned as it is. The lock keeps the event thread's reply, which comes through here
			// too, from adding the same ID in between.
			lock (this.m_requests)
			if (!this.m_requests.Contains(reqID))
			{
				// New request for an ID not seen before. It stays in the table for the life of
				// this object.
				request = new CTapiRequest(this, reqID);
				this.m_requests.Add(reqID, request);
			}
			else
			{
				// Request created earlier, possibly already completed by OnLineReplyEvent.
				request = (CTapiRequest)this.m_requests[reqID];
			}
			return request;
		}

		/// <summary>
		/// Not locked. The Hashtable indexer yields null for an unknown ID, so the cast returns
		/// null rather than throwing.
		/// </summary>
		public CTapiRequest GetRequest(UInt32 reqID)
		{
			return (CTapiRequest)this.m_requests[reqID];
		}

		/// <summary>
		/// Returns all lines that support voice bearer mode and interactive voice media mode.
		/// </summary>
		public CTapiLine[] GetVoiceLines()
		{
			// Both the voice bearer bit and the interactive-voice media bit are required. Lines
			// whose DeviceCaps is null are left out.
			this.log.Entry( Welralin.AUtils.CLog.TraceLevel.Info, "Getting list of voice lines...");

			ArrayList list = new ArrayList();
			foreach(CTapiLine line in m_arrLines)
			{
				if (line.DeviceCaps != null &&
					(line.DeviceCaps.dwBearerModes & LineBearerMode.LINEBEARERMODE_VOICE) != 0 &&
					(line.DeviceCaps.dwMediaModes & LineMediaMode.LINEMEDIAMODE_INTERACTIVEVOICE) != 0)
					list.Add(line);
			}

			this.log.Entry( Welralin.AUtils.CLog.TraceLevel.Info, "...returning list of voice lines. Count: " + list.Count);
			return ((CTapiLine[])list.ToArray(typeof(CTapiLine)));
		}

		#region Events
		//
		// Events ([delegate,] event declaration) 
		//

		// Define the event handlers.
		public event AddressStateEventHandler AddressStateEvent;
		/// <summary>
		/// Each event is raised by its matching On...Event method, on the thread that delivered the
		/// TAPI message, before the affected line's own handler runs.
		/// </summary>
		public event AppNewCallEventHandler AppNewCallEvent;
		public event CallInfoEventHandler CallInfoEvent;
		public event CallStateEventHandler CallStateEvent;
		public event LineCloseEventHandler LineCloseEvent;
		public event LineCreateEventHandler LineCreateEvent;
		public event LineDevStateEventHandler LineDevStateEvent;
		public event LineRemoveEventHandler LineRemoveEvent;
		public event LineReplyEventHandler LineReplyEvent;

		/// <summary>
		/// Declared with the other handler delegates so that subscribers can attach methods with
		/// this signature.
		/// </summary>
		public delegate void AddressStateEventHandler(object sender, AddressStateEventArgs e);
	
		public struct LineAppInfo
		{
			public string machineName;
			public string userName;
			public string moduleFilename;
			public string friendlyName;
			public LineMediaMode dwMediaModes;
			public UInt32 dwAddressID;
		};

		#region Event handler delegates
		public delegate void AppNewCallEventHandler(object sender, AppNewCallEventArgs e);
		public delegate void LineRequestEventHandler(object sender, LineRequestEventArgs e);
		public delegate void CallInfoEventHandler(object sender, CallInfoEventArgs e);
		public delegate void CallStateEventHandler(object sender, CallStateEventArgs e);
		public delegate void LineCloseEventHandler(object sender, LineCloseEventArgs e);
		public delegate void LineCreateEventHandler(object sender, LineCreateEventArgs e);
		public delegate void LineDevStateEventHandler(object sender, LineDevStateEventArgs e);
		public delegate void LineRemoveEventHandler(object sender, LineRemoveEventArgs e);
		public delegate void LineReplyEventHandler(object sender, LineReplyEventArgs e);
		#endregion

		/// <summary>
		/// Fills caps from TAPI's variable-size LINETRANSLATECAPS. It starts with a buffer 1024
		/// bytes larger than the fixed struct, and if dwNeededSize is larger, for example 3000, it
		/// frees the buffer, allocates 3000 and calls again.
		/// </summary>
		public LineErr GetTranslateCaps(UInt32 apiVersion, out LineTranslateCaps caps)
		{
			this.log.Entry( Welralin.AUtils.CLog.TraceLevel.Info, "Getting translate caps...");		

			LineErr result = LineErr.SUCCESS;
			// On any failure caps is still non-null, but its location and card lists stay null.
			// Callers must check the result before reading the lists.
			caps = new LineTranslateCaps();
			try
			{
				linetranslatecaps ltc = new linetranslatecaps();
				// 1024 spare bytes let typical location and card data fit on the first try.
				UInt32 curr_size = (UInt32)(Marshal.SizeOf(ltc)+1024);
				bool exit = false;
				while (!exit)
				{
					// working variables
					IntPtr linetranslatecaps_ptr = Marshal.AllocHGlobal((int)curr_size);				
					// dwTotalSize tells TAPI how much memory it may write into.
					ltc.dwTotalSize = curr_size;
					Marshal.StructureToPtr(ltc, linetranslatecaps_ptr, true);

					// let's get the translate caps
					result = (LineErr)Tapi32.lineGetTranslateCaps(m_hLineApp, apiVersion, linetranslatecaps_ptr);
					// Copies the header back, so that dwNeededSize and the list counts and offsets
					// written by TAPI can be read.
					Marshal.PtrToStructure(linetranslatecaps_ptr, ltc);

					if (result == LineErr.SUCCESS)
					{
						// SUCCESS alone does not mean all data fit. TAPI can succeed with a
						// truncated result and report the full size in dwNeededSize.
						if (ltc.dwNeededSize <= curr_size)
						{
							caps.dwCurrentLocationID = ltc.dwCurrentLocationID;
							caps.dwCurrentPreferredCardID = ltc.dwCurrentPreferredCardID;

							// get location list
							caps.locationList = new LineLocationEntry[ltc.dwNumLocations];
							caps.cardList = new LineCardEntry[ltc.dwNumCards];

							// Offsets are measured from the start of the buffer, so each address
							// is the buffer base plus the offset.
							IntPtr tempPtr = new IntPtr(linetranslatecaps_ptr.ToInt64() + ltc.dwLocationListOffset);
							for(int i=0; i<ltc.dwNumLocations; ++i)
							{
								linelocationentry lle = new linelocationentry();
								Marshal.PtrToStructure(tempPtr, lle);

								caps.locationList[i] = new LineLocationEntry();
								caps.locationList[i].dwPermanentLocationID = lle.dwPermanentLocationID;
								caps.locationList[i].dwCountryCode = lle.dwCountryCode;
								caps.locationList[i].dwCountryID = lle.dwCountryID;
								caps.locationList[i].dwOptions = lle.dwOptions;
								caps.locationList[i].dwPreferredCardID = lle.dwPreferredCardID;
								
								// A string field is read only when its size is non-zero. Otherwise
								// it stays null.
								if (lle.dwCancelCallWaitingSize != 0)
									caps.locationList[i].cancelCallWaiting = Tapi32.GetString(
										new IntPtr(linetranslatecaps_ptr.ToInt64() + lle.dwCancelCallWaitingOffset),
										(int)lle.dwCancelCallWaitingSize, 
										StringFormat.STRINGFORMAT_UNICODE);

								if (lle.dwCityCodeSize != 0) 
									caps.locationList[i].cityCode = Tapi32.GetString(new IntPtr(linetranslatecaps_ptr.ToInt64()
																					 + lle.dwCityCodeOffset),
																					  (int)lle.dwCityCodeSize, 
																					  StringFormat.STRINGFORMAT_UNICODE);

								if (lle.dwLocalAccessCodeSize != 0) 
									caps.locationList[i].localAccessCode = Tapi32.GetString(new IntPtr(linetranslatecaps_ptr.ToInt64()
										+ lle.dwLocalAccessCodeOffset),
										(int)lle.dwLocalAccessCodeSize, 
										StringFormat.STRINGFORMAT_UNICODE);

								if (lle.dwLocationNameSize != 0) 
									caps.locationList[i].locationName = Tapi32.GetString(new IntPtr(linetranslatecaps_ptr.ToInt64()
										+ lle.dwLocationNameOffset),
										(int)lle.dwLocationNameSize, 
										StringFormat.STRINGFORMAT_UNICODE);

								if (lle.dwLongDistanceAccessCodeSize != 0) 
									caps.locationList[i].longDistanceAccessCode = Tapi32.GetString(new IntPtr(linetranslatecaps_ptr.ToInt64()
															 + lle.dwLongDistanceAccessCodeOffset),
															(int)lle.dwLongDistanceAccessCodeSize, 
															StringFormat.STRINGFORMAT_UNICODE);

								if (lle.dwTollPrefixListSize != 0) 
									caps.locationList[i].tollPrefixList = Tapi32.GetString(new IntPtr(linetranslatecaps_ptr.ToInt64()
									  + lle.dwTollPrefixListOffset),
									(int)lle.dwTollPrefixListSize, 
									StringFormat.STRINGFORMAT_UNICODE);

								// Location entries are laid out back to back, so the next entry
								// starts one struct size further on.
								tempPtr = new IntPtr(tempPtr.ToInt64() + Marshal.SizeOf(typeof(linelocationentry)));
							}

							// Get Card List 
							tempPtr = new IntPtr(linetranslatecaps_ptr.ToInt64() + ltc.dwCardListOffset);
							for( int i = 0; i < ltc.dwNumCards; ++i)
							{
								linecardentry ce = new linecardentry();
								Marshal.PtrToStructure(tempPtr, ce);

								caps.cardList[i] = new LineCardEntry();
								caps.cardList[i].dwCardNumberDigits = ce.dwCardNumberDigits;
								caps.cardList[i].dwOptions = (LineCardOption)ce.dwOptions;
								caps.cardList[i].dwPermanentCardID = ce.dwPermanentCardID;

								if (ce.dwCardNameSize != 0) 
									caps.cardList[i].cardName = Tapi32.GetString(new IntPtr(linetranslatecaps_ptr.ToInt64()
																				+ ce.dwCardNameOffset),
																				(int)ce.dwCardNameSize, 
																				StringFormat.STRINGFORMAT_UNICODE);

								if (ce.dwInternationalRuleSize != 0) 
									caps.cardList[i].internationalRule = Tapi32.GetString(new IntPtr(linetranslatecaps_ptr.ToInt64()
																				+ce.dwInternationalRuleOffset),
																				(int)ce.dwInternationalRuleSize, 
																				StringFormat.STRINGFORMAT_UNICODE);

								if (ce.dwLongDistanceRuleSize != 0) 
									caps.cardList[i].longDistanceRule = Tapi32.GetString(new IntPtr(linetranslatecaps_ptr.ToInt64()
																				+ce.dwLongDistanceRuleOffset),
																  (int)ce.dwLongDistanceRuleSize, 
																  StringFormat.STRINGFORMAT_UNICODE);


								if (ce.dwSameAreaRuleSize != 0) 
									caps.cardList[i].sameAreaRule = Tapi32.GetString(new IntPtr(linetranslatecaps_ptr.ToInt64()
																				+ce.dwSameAreaRuleOffset),
																			  (int)ce.dwSameAreaRuleSize, 
																			  StringFormat.STRINGFORMAT_UNICODE);

								// Card entries are also contiguous and are stepped by the
								// marshalled struct size.
								tempPtr = new IntPtr(tempPtr.ToInt64() + Marshal.SizeOf(typeof(linecardentry)));
							}
							// Exits only after a parse in which the buffer was large enough. A
							// too-small buffer loops again with the size TAPI asked for.
							exit = true;
						}
						else
						{
							//reallocate memory and try again
							curr_size = ltc.dwNeededSize;
						}
					}
					else
					{
						log.Entry( Welralin.AUtils.CLog.TraceLevel.Error, "...failed to get translate caps. Error: [" + result + "]");	
						exit = true;
					}
					// Freed on every pass, so each retry allocates a fresh buffer of the new size.
					Marshal.FreeHGlobal(linetranslatecaps_ptr);	
				}
			}
			catch (Exception eX)
			{
				log.Exception(eX);
			}

			return result;
		}

		/// <summary>
		/// Same grow-and-retry scheme as GetTranslateCaps, applied to LINECOUNTRYLIST for the given
		/// country ID.
		/// </summary>
		public LineErr GetCountry(UInt32 countryID, UInt32 apiVersion, out LineCountryEntry[] countries)
		{
			this.log.Entry( Welralin.AUtils.CLog.TraceLevel.Info, "Getting country entry for countryID [" + countryID + "]...");		

			LineErr result = LineErr.SUCCESS;
			// Empty rather than null on failure, so callers can check Length without a null test.
			countries = new LineCountryEntry[0];
			try
			{
				linecountrylist lcl = new linecountrylist();
				UInt32 curr_size = (UInt32)(Marshal.SizeOf(lcl)+1024);
				bool exit = false;
				while (!exit)
				{
					// working variables
					IntPtr linecountrylist_ptr = Marshal.AllocHGlobal((int)curr_size);				
					lcl.dwTotalSize = curr_size;
					Marshal.StructureToPtr(lcl, linecountrylist_ptr, true);

					// let's get the country list
					result = (LineErr)Tapi32.lineGetCountry(countryID, apiVersion, linecountrylist_ptr);
					Marshal.PtrToStructure(linecountrylist_ptr, lcl);

					if (result == LineErr.SUCCESS)
					{
						if (lcl.dwNeededSize <= curr_size)
						{
							// get country list
							countries = new LineCountryEntry[lcl.dwNumCountries];

							// The country list offset is relative to the buffer start, like every
							// string offset below.
							IntPtr tempPtr = new IntPtr(linecountrylist_ptr.ToInt64() + lcl.dwCountryListOffset);
							for(int i=0; i<lcl.dwNumCountries; ++i)
							{
								linecountryentry lce = new linecountryentry();
								Marshal.PtrToStructure(tempPtr, lce);
								countries[i] = new LineCountryEntry();
								countries[i].dwCountryID = lce.dwCountryID;
								countries[i].dwCountryCode = lce.dwCountryCode;
								countries[i].dwNextCountryID = lce.dwNextCountryID;

								if (lce.dwCountryNameSize != 0) 
									countries[i].countryName = Tapi32.GetString(new IntPtr(linecountrylist_ptr.ToInt64()	+
										lce.dwCountryNameOffset),
										(int)lce.dwCountryNameSize, 
										StringFormat.STRINGFORMAT_UNICODE);

								if (lce.dwSameAreaRuleSize != 0) 
									countries[i].sameAreaRule = Tapi32.GetString(new IntPtr(linecountrylist_ptr.ToInt64()	+
										lce.dwSameAreaRuleOffset),
										(int)lce.dwSameAreaRuleSize, 
										StringFormat.STRINGFORMAT_UNICODE);
								
								if (lce.dwLongDistanceRuleSize != 0) 
									countries[i].longDistanceRule = Tapi32.GetString(new IntPtr(linecountrylist_ptr.ToInt64()+
										lce.dwLongDistanceRuleOffset), 
										(int)lce.dwLongDistanceRuleSize, 
										StringFormat.STRINGFORMAT_UNICODE);
								
								if (lce.dwInternationalRuleSize != 0) 
									countries[i].internationalRule = Tapi32.GetString(new IntPtr(linecountrylist_ptr.ToInt64()
										+ lce.dwInternationalRuleOffset),
										(int)lce.dwInternationalRuleSize, 
										StringFormat.STRINGFORMAT_UNICODE);
								// Country entries are contiguous and are stepped by the marshalled
								// struct size.
								tempPtr = new IntPtr(tempPtr.ToInt64() + Marshal.SizeOf(typeof(linecountryentry)));
							}
							exit = true;
						}
						else
						{
							//reallocate memory and try again
							curr_size = lcl.dwNeededSize;
						}
					}
					else
					{
						log.Entry( Welralin.AUtils.CLog.TraceLevel.Error, "...failed to get country. Error: [" + result + "]");		
						exit = true;
					}
					// Freed before the next attempt or before leaving the loop.
					Marshal.FreeHGlobal(linecountrylist_ptr);	
				}
			}
			catch (Exception eX)
			{
				log.Exception(eX);
			}
			return result;
		}


		//
		// Events - ([delegate,] event callback)
		//
		public virtual void OnAddressStateEvent(AddressStateEventArgs e)
		{
			// Refreshes the address from TAPI before subscribers and the line see the event, so
			// their reads find current data.
			if (e.m_addr != null)
			{
				if((e.m_addrState & LineAddressState.LINEADDRESSSTATE_CAPSCHANGE | LineAddressState.LINEADDRESSSTATE_OTHER) != 0)
				{
					e.m_addr.UpdateAddressCaps();
				}
				// Status is refreshed for every address state message whose address is known.
				e.m_addr.UpdateAddressStatus();
			}
			if (AddressStateEvent != null)
				AddressStateEvent(this, e);
			if (e.m_line != null)
				e.m_line.OnAddressStateEvent (e);
		}

		/// <summary>
		/// Provides information about the current location.
		/// Update provides a forced update to be used when a location change message
		/// is received.
		/// </summary>
		public LineLocationEntry GetCurrentLocation(bool update)
		{
			// Cached. TAPI is queried only when nothing is cached yet or when update is true. If
			// the query fails, the previous value, possibly null, is returned.
			try
			{
				if (m_currLocation == null || update)
				{
					this.log.Entry( Welralin.AUtils.CLog.TraceLevel.Info, "Updating current location settings...");		

					//get the translate caps
					LineTranslateCaps caps = null;
					if (GetTranslateCaps(this.m_apiVersion, out caps) == LineErr.SUCCESS)
					{
						// Scans all locations for the one whose permanent ID equals TAPI's current
						// location ID. m_currLocation is replaced only when such an entry exists.
						foreach(LineLocationEntry entry in caps.locationList)
						{
							// get the current location
							if (entry.dwPermanentLocationID == caps.dwCurrentLocationID)
							{
								// A fresh object is built instead of reusing the entry, so later
								// updates replace the cached reference rather than changing one
								// the caller already holds.
								m_currLocation = new LineLocationEntry();
								m_currLocation.cancelCallWaiting = entry.cancelCallWaiting;
								m_currLocation.cityCode = entry.cityCode;
								m_currLocation.dwCountryCode = entry.dwCountryCode;
								m_currLocation.dwCountryID = entry.dwCountryID;
								m_currLocation.dwOptions = entry.dwOptions;
								m_currLocation.dwPermanentLocationID = entry.dwPermanentLocationID;
								m_currLocation.dwPreferredCardID = entry.dwPreferredCardID;
								m_currLocation.localAccessCode = entry.localAccessCode;
								m_currLocation.locationName = entry.locationName;
								m_currLocation.longDistanceAccessCode = entry.longDistanceAccessCode;
								m_currLocation.tollPrefixList = entry.tollPrefixList;

								LineCountryEntry[] arrCount = null;
								// Uses the location's country ID to fetch the country's dialing
								// rules.
								if (GetCountry(entry.dwCountryID, this.m_apiVersion, out arrCount) == LineErr.SUCCESS)
								{				
									// the array only has one entry returned
									m_currLocation.country = arrCount[0];

									// extract the prefix codes from the rules
									m_currLocation.sameAreaPrefix = ExtractPrefix(m_currLocation.country.sameAreaRule);
									// Each prefix is the digits of the matching country rule. For
									// example, the rule "1FG" gives "1".
									m_currLocation.longDistancePrefix = ExtractPrefix(m_currLocation.country.longDistanceRule);
									m_currLocation.internationalPrefix = ExtractPrefix(m_currLocation.country.internationalRule);
								}
							}
						}
					}
				}
			}
			catch( Exception eX )
			{
				log.Exception(eX);
			}
			return this.m_currLocation;
		}

		public LineLocationEntry GetCurrentLocation()
		{
			// Returns the cached location, querying TAPI only on first use.
			return this.GetCurrentLocation(false);
		}

		/// <summary>
		/// Set the current location to that with ID 'location'.
		/// </summary>
		/// <param name="location"></param>
		/// <returns></returns>
		public LineErr SetCurrentLocation(uint location)
		{
			this.log.Entry( Welralin.AUtils.CLog.TraceLevel.Info, "Setting current location to ID [" + location + "]...");		

			try
			{
				// The TAPI call changes the current location itself. The cache is refreshed only
				// when it succeeds, so GetCurrentLocation() then reports the new location.
				LineErr res = (LineErr)Tapi32.lineSetCurrentLocation(m_hLineApp, location);
				if (res == LineErr.SUCCESS)
				{
					this.GetCurrentLocation(true);
				}
				// Returns TAPI's own result, whether or not it is SUCCESS.
				return res;
			}
			catch( Exception eX )
			{
				this.log.Exception(eX);
			}
			// Reached only when an exception was thrown and logged.
			return LineErr.LINEERR_OPERATIONFAILED;
		}

		/// <summary>
		/// Search through the rule for all digits to return just the prefix.
		/// </summary>
		/// <param name="rule"></param>
		/// <returns></returns>
		public static string ExtractPrefix(string rule)
		{
			// Keeps only the ASCII digits '0' to '9', in order, so "00EG" gives "00". A null or
			// digit-free rule gives an empty string.
			string prefix = "";
			if (rule != null)
			{
				foreach(char c in rule)
					if(c>='0' && c<='9')
						prefix+=c;
			}
			return prefix;
		}

		/// <summary>
		/// The call object is created before any listener runs, so e.m_call is already set when
		/// AppNewCallEvent fires. When the line is unknown, m_call stays null.
		/// </summary>
		public virtual void OnAppNewCallEvent(AppNewCallEventArgs e)
		{
			if (e.m_line != null)
			{
				CTapiCall call = e.m_line.CreateNewCall( e.m_hCall, e.m_addrID);
				e.SetCall(call);
			}

			if (AppNewCallEvent != null)
				AppNewCallEvent(this, e);
			if (e.m_line != null)
				e.m_line.OnAppNewCallEvent (e);
		}

		/// <summary>
		/// When no call matches the handle, nothing is refreshed and neither the public event nor
		/// the line handler fires.
		/// </summary>
		public virtual void OnCallInfoEvent(CallInfoEventArgs e)
		{	
			CTapiCall call = e.m_call;
			if (call != null)
			{	
				// Call info is refreshed before subscribers run, so they read current data.
				call.UpdateCallInfo();
				if (CallInfoEvent != null)
					CallInfoEvent(this, e);
				if (e.m_line != null)
					e.m_line.OnCallInfoEvent (e);
			}
		}

		/// <summary>
		/// The args constructor already created any unknown call, so the call is null here only
		/// when the line was not found.
		/// </summary>
		public virtual void OnCallStateEvent(CallStateEventArgs e)
		{
			CTapiCall call = e.m_call;
			if (call != null)
			{
				// Call status is refreshed before subscribers run, so they read the new state.
				call.UpdateCallStatus();
				
				if (CallStateEvent != null)
					CallStateEvent(this, e);
				if (e.m_line != null)
					e.m_line.OnCallStateEvent (e);
			}

			
		}

		/// <summary>
		/// The public event fires first, then the line's own handler. Neither changes the line
		/// array.
		/// </summary>
		public virtual void OnLineCloseEvent(LineCloseEventArgs e)
		{
			if (LineCloseEvent != null)
				LineCloseEvent(this, e);
			if (e.m_line != null)
				e.m_line.OnLineCloseEvent (e);
		}

		/// <summary>
		/// Subscribers can read the new line through Lines while LineCreateEvent runs, but
		/// OnDynamicLineCreate on the line has not run yet.
		/// </summary>
		public virtual void OnLineCreateEvent(LineCreateEventArgs e)
		{
			// if the line could not be found, TAPI has added a new line, so we must create it
			CTapiLine line = null;
			// A line object is built only for a device ID at or past the end of m_arrLines. TAPI
			// gives a new line the next device ID, so it is appended and its index still equals
			// its device ID. Listeners run before OnDynamicLineCreate.
			if (m_arrLines.Length <= e.m_deviceID)
			{
				line = new CTapiLine(this, e.m_deviceID);
				// Array.Resize allocates a new, longer array. For example, with 3 lines and device
				// ID 3 the array becomes 4 long and the new line sits at index 3.
				Array.Resize(ref m_arrLines, m_arrLines.Length + 1);
				m_arrLines[m_arrLines.Length - 1] = line;
			}

			if (LineCreateEvent != null)
				LineCreateEvent(this, e);

			if (line != null)
				line.OnDynamicLineCreate();
		}

		/// <summary>
		/// Capabilities are re-read only when the caps-change bit is set. Status is re-read for
		/// every device state message on a known line.
		/// </summary>
		public virtual void OnLineDevStateEvent(LineDevStateEventArgs e)
		{
			if (e.m_line != null)
			{
				if((e.m_devState & LineDevState.LINEDEVSTATE_CAPSCHANGE) != 0)
				{
					e.m_line.UpdateDeviceCaps();
				}
				e.m_line.UpdateDeviceStatus();
			}
	
			if (LineDevStateEvent != null)
				LineDevStateEvent(this, e);
			if (e.m_line != null)
				e.m_line.OnLineDevStateEvent (e);
		}

		/// <summary>
		/// The line object stays in the array, marked Removed, so indices keep matching device IDs.
		/// An ID outside the array raises the event with no line cleanup.
		/// </summary>
		public virtual void OnLineRemoveEvent(LineRemoveEventArgs e)
		{
			// the line was removed by TAPI, clean up
			CTapiLine line = null;
			if (e.m_deviceID < m_arrLines.Length)
			{
				line = m_arrLines[e.m_deviceID];
				// Closed before being flagged, so listeners see a closed, removed line.
				line.Close();
				line.Removed = true;
			}

			if (LineRemoveEvent != null)
				LineRemoveEvent(this, e);

			if (line != null)
				line.OnDynamicLineRemove();
		}

		/// <summary>
		/// LineReplyEvent. If the request does not already exists it generates the request
		/// </summary>
		/// <param name="e"></param>
		public virtual void OnLineReplyEvent(LineReplyEventArgs e)
		{
			// A reply can arrive on the event thread before the caller of the asynchronous
			// function has called AddRequest. Creating the request here through AddRequest keeps
			// the result, and the caller's AddRequest later finds it already completed.
			CTapiRequest request = this.AddRequest(e.m_requestID);

			// The request may have been created just above, in which case a later AddRequest by
			// the caller returns it already completed with this status.
			request.CompleteRequest(e.m_status);

			if (LineReplyEvent != null)
				LineReplyEvent(this, e);
		}

		#endregion

		#region Event arg class definitions
		/// <summary>
		/// The address is looked up by indexing the line's Addresses with the address ID from the
		/// message. An ID outside that array throws in this constructor.
		/// </summary>
		public class AddressStateEventArgs : EventArgs
		{
			public readonly CTapiLine m_line;
			public readonly CTapiAddress m_addr;
			public readonly LineAddressState m_addrState;
			public readonly UInt32 m_addrID;

			public AddressStateEventArgs(CTapiLine line, UInt32 addrID, UInt32 addrState)
			{
				m_line = line;
				m_addrID = addrID;
				m_addrState = (LineAddressState)addrState;
				if( m_line != null )
					m_addr = m_line.Addresses[m_addrID];
			}
		}
		/// <summary>
		/// The call is filled in later, through SetCall, by OnAppNewCallEvent.
		/// </summary>
		public class AppNewCallEventArgs : EventArgs
		{
			public readonly CTapiLine m_line;
			public readonly CTapiAddress m_addr;
			/// <summary>
			/// Left writable so that SetCall can set it after construction.
			/// </summary>
			public CTapiCall m_call;

			public readonly UInt32 m_addrID;
			public readonly IntPtr m_hCall;
			public readonly LineCallPrivilege m_privilege;

			public AppNewCallEventArgs(CTapiLine line, UInt32 addrID, UInt32 hCall, UInt32 priv)
			{
				m_line = line;
				m_addrID = addrID;
				// The 32-bit call handle is widened to IntPtr to match the type CTapiLine uses for
				// lookups.
				m_hCall = (IntPtr)hCall;
				m_privilege = (LineCallPrivilege)priv;
				if( m_line != null )
					m_addr = m_line.Addresses[m_addrID];
			}

			/// <summary>
			/// Internal so that only code in this assembly can attach the call.
			/// </summary>
			internal void SetCall(CTapiCall call)
			{
				m_call = call;
			}
		}
		public class AppNewCallHubEventArgs : EventArgs
		{
			public AppNewCallHubEventArgs()
			{
			}
		}
		/// <summary>
		/// The call is null when the line is unknown or does not know the handle.
		/// </summary>
		public class CallInfoEventArgs : EventArgs
		{
			public readonly CTapiLine m_line;
			public readonly CTapiAddress m_addr;
			public CTapiCall m_call;
			public readonly IntPtr m_hCall;
			public readonly LineCallInfoState m_callInfo;

			public CallInfoEventArgs(CTapiLine line, UInt32 hCall, UInt32 callInfo)
			{
				m_line = line;
				m_hCall = (IntPtr)hCall;
				m_callInfo = (LineCallInfoState)callInfo;
				// Unlike CallStateEventArgs, this never creates a call.
				if( m_line != null )
					m_call = m_line.GetCallByHandle(m_hCall);
			}
		}
		public class CallHubCloseEventArgs : EventArgs
		{
			public CallHubCloseEventArgs()
			{
			}
		}
		/// <summary>
		/// An unknown call handle is registered on the line here with address ID 0, so state
		/// messages for calls not seen before still produce a call object.
		/// </summary>
		public class CallStateEventArgs : EventArgs
		{
			public readonly CTapiLine m_line;
			public readonly CTapiAddress m_addr;
			public CTapiCall m_call;
			public readonly IntPtr m_hCall;
			public readonly LineCallState m_callState;
			public readonly UInt32 m_callStateDetail;
			public readonly LineCallPrivilege m_privilege;

			public CallStateEventArgs(CTapiLine line, UInt32 hCall, UInt32 callState, UInt32 callStateDetail, UInt32 privilege)
			{
				m_line = line;
				m_hCall = (IntPtr)hCall;
				m_callState = (LineCallState)callState;
				m_callStateDetail = callStateDetail;
				m_privilege = (LineCallPrivilege)privilege;
				if( m_line != null )
				{
					m_call = m_line.GetCallByHandle(m_hCall);
					// Call creation happens inside this constructor, before OnCallStateEvent runs.
					if( m_call == null )
						m_call = m_line.CreateNewCall(m_hCall, 0);
				}
			}
		}

		public class LineCloseEventArgs : EventArgs
		{
			public readonly CTapiLine m_line;
			public LineCloseEventArgs(CTapiLine line)
			{
				m_line = line;
			}
		}
		/// <summary>
		/// Carries only the new device ID, because no line object exists when the message arrives.
		/// </summary>
		public class LineCreateEventArgs : EventArgs
		{
			public readonly UInt32 m_deviceID;
			public LineCreateEventArgs(UInt32 deviceID)
			{
				m_deviceID = deviceID;
			}
		}
		public class DevSpecificEventArgs : EventArgs
		{
			public DevSpecificEventArgs()
			{
			}
			
		}
		public class DevSpecificFeatureEventArgs : EventArgs
		{
			public DevSpecificFeatureEventArgs()
			{
			}
			
		}
		public class GatherDigitsEventArgs : EventArgs
		{
			public GatherDigitsEventArgs()
			{
			}
			
		}
		public class LineGenerateEventArgs : EventArgs
		{
			public LineGenerateEventArgs()
			{
			}
			
		}
		public class LineDevStateEventArgs : EventArgs
		{
			public readonly CTapiLine m_line;
			public readonly LineDevState m_devState;
			public readonly UInt32 m_devStateDetail1;
			public readonly UInt32 m_devStateDetail2;

			public LineDevStateEventArgs(CTapiLine line, UInt32 devState, 
				UInt32 devStateDetail1, UInt32 devStateDetail2)
			{
				this.m_line = line;
				this.m_devState = (LineDevState)devState;
				this.m_devStateDetail1 = devStateDetail1;
				this.m_devStateDetail2 = devStateDetail2;
			}
		}
		public class MonitorDigitsEventArgs : EventArgs
		{
			public MonitorDigitsEventArgs()
			{
			}
			
		}
		public class MonitorMediaEventArgs : EventArgs
		{
			public MonitorMediaEventArgs()
			{
			}
			
		}
		public class MonitorToneEventArgs : EventArgs
		{
			public MonitorToneEventArgs()
			{
			}

		}
		/// <summary>
		/// Carries only the device ID. OnLineRemoveEvent resolves it to a line by array index.
		/// </summary>
		public class LineRemoveEventArgs : EventArgs
		{
			public readonly UInt32 m_deviceID;
			public LineRemoveEventArgs(UInt32 deviceID)
			{
				m_deviceID = deviceID;
			}
		}
		/// <summary>
		/// The status is cast straight to LineErr, so SUCCESS means the asynchronous request
		/// finished without error.
		/// </summary>
		public class LineReplyEventArgs : EventArgs
		{
			public readonly UInt32 m_requestID;
			public readonly LineErr m_status;
			public LineReplyEventArgs(UInt32 requestID, UInt32 status)
			{
				m_requestID = requestID;
				m_status = (LineErr)status;
			}
		}
		public class LineRequestEventArgs : EventArgs
		{
			public LineRequestEventArgs()
			{
			}

		}
		public class AgentSessionStatusEventArgs : EventArgs
		{	
			public AgentSessionStatusEventArgs()
			{
			}
			
		}
		public class AgentSpecificEventArgs : EventArgs
		{
			public AgentSpecificEventArgs()
			{
			}
			
		}
		public class AgentStatusEventArgs : EventArgs
		{
			public AgentStatusEventArgs()
			{
			}
			
		}
		public class AgentStatusExEventArgs : EventArgs
		{
			public AgentStatusExEventArgs()
			{
			}
			
		}
		public class GroupStatusEventArgs : EventArgs
		{
			public GroupStatusEventArgs()
			{
			}
			
		}
		public class ProxyRequestEventArgs : EventArgs
		{
			public ProxyRequestEventArgs()
			{
			}
			
		}
		public class ProxyStatusEventArgs : EventArgs
		{
			public ProxyStatusEventArgs()
			{
			}
		}
		public class QueueStatusEventArgs : EventArgs
		{
			public QueueStatusEventArgs()
			{
			}
		}
		/// <summary>
		/// Filled by GetTranslateCaps. The lists stay null when the query failed.
		/// </summary>
		public class LineTranslateCaps
		{
			public LineLocationEntry[] locationList;
			public UInt32 dwCurrentLocationID;
			public LineCardEntry[] cardList;
			public UInt32 dwCurrentPreferredCardID;
		}
		/// <summary>
		/// Fields mirror the fixed and string parts of one card entry. String fields stay null when
		/// TAPI reported a size of zero.
		/// </summary>
		public class LineCardEntry
		{
			public UInt32 dwPermanentCardID;
			public string cardName;
			public UInt32 dwCardNumberDigits;
			public string sameAreaRule;
			public string longDistanceRule;
			public string internationalRule;
			public LineCardOption dwOptions;
		}

		/// <summary>
		/// GetTranslateCaps fills the TAPI fields. Country and the three prefix fields are set only
		/// on the copy made by GetCurrentLocation.
		/// </summary>
		public class LineLocationEntry
		{
			public UInt32 dwPermanentLocationID;
			public string locationName;
			public UInt32 dwCountryCode;
			public string cityCode;
			public UInt32 dwPreferredCardID;
			public string localAccessCode;
			public string longDistanceAccessCode;
			public string tollPrefixList;
			public UInt32 dwCountryID;
			public UInt32 dwOptions;
			public string cancelCallWaiting;
			public LineCountryEntry country;
			public string sameAreaPrefix;
			public string longDistancePrefix;
			public string internationalPrefix;

			public override string ToString()
			{
				// Lets lists display the location by name. It returns null when TAPI reported an
				// empty name.
				return locationName;
			}
		}
		/// <summary>
		/// Fields copied from one TAPI country entry. Rule strings stay null when their size was
		/// zero.
		/// </summary>
		public class LineCountryEntry
		{
			public UInt32 dwCountryID;
			public UInt32 dwCountryCode;
			public UInt32 dwNextCountryID;
			public string countryName;
			public string sameAreaRule;
			public string longDistanceRule;
			public string internationalRule;
		}
		#endregion Event arg class definitions

		#region  IDisposable Support
		/// <summary>
		/// Finalization is suppressed before shutting down, so the finalizer does not run
		/// afterwards even if ShutDown fails.
		/// </summary>
		public void Dispose()
		{
			GC.SuppressFinalize(this);
			Dispose(true);
		}

		private void Dispose(bool disposing)
		{
			// Locks on this instance, so two Dispose calls made at the same moment run ShutDown
			// one after the other rather than interleaved.
			lock(this)
			{
				if(disposing)
				{
					ShutDown();
				}
			}
		}

		#endregion
	}
}
