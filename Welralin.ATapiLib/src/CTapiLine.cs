/*
 * Wraps one TAPI line device, from version negotiation through open, call tracking and close. The
 * constructor negotiates an API version with the parent application, then reads the device
 * capabilities and builds one address object per address the line reports. Open obtains the line
 * handle, refreshes line and address status and collects calls already on the line. Calls live in
 * a hashtable keyed by their TAPI handle, added through CreateNewCall and dropped by RemoveCall
 * once idle or unknown. Variable-size TAPI structures are read into unmanaged buffers that are
 * enlarged and refetched until the reported needed size fits.
 */
using System;
using System.Collections;
using System.Text;
using System.Runtime.InteropServices;

using Welralin.AUtils;

namespace Welralin.ATapiLib
{
	/// <summary>
	/// CTapiLine class. 
	/// </summary>
	public class CTapiLine
	{		
		#region Internal Members

		// logging object
		internal CLog log;

		#endregion

		#region Member variables

		/// <summary>
		/// Backed by m_bRemoved, which the field comment ties to dynamic line removal; setting it
		/// changes no other state in this class.
		/// </summary>
		protected internal bool Removed
		{
			get { return  m_bRemoved; }
			set { m_bRemoved = value; }
		}
		
		// parent tapi application
		private CTapiAppl m_tapiAppl;
		// line handle
		private IntPtr m_hLine = IntPtr.Zero;
		// device id
		private uint m_deviceID = 0xFFFFFFFF;
		// negotiated api version
		private uint m_apiVersion = 0;
		// negotiated extension version
		private uint m_extVersion = 0;
		// flag, whether is line open
		private bool m_bIsOpen = false;
		// flag, whether line is ready
		private bool m_bIsReady = false;
		// flag, whether the line was removed (dynamic lines)
		private bool m_bRemoved = false;
		// number of addresses on line
		private uint m_numAddresses = 0;
		// line device capabilities
		private linedevcaps m_devCaps;
		// line device status
		private linedevstatus m_devStatus;

		// addresses
		private CTapiAddress[] m_arrAddresses = new CTapiAddress[0];
		// collection of calls
		private Hashtable m_calls;

		// line info
		private string m_strProviderInfo = "";
		/// <summary>
		/// Read from the caps buffer by UpdateDeviceCaps; stays empty when the provider reports no
		/// switch info or the caps could not be read.
		/// </summary>
		private string m_strSwitchInfo = "";
		/// <summary>
		/// Line name from the caps; ToString appends it after the first address.
		/// </summary>
		private string m_strName = "";

		#endregion

		#region Properties

		/// <summary>
		/// Zero until Open succeeds, and reset to zero by Close or by a failed open.
		/// </summary>
		public IntPtr Handle { get { return  m_hLine; }}
		public uint DeviceID { get { return  m_deviceID; }}
		public uint AddressCount { get { return  m_numAddresses; }}
		public CTapiAddress[] Addresses { get { return  m_arrAddresses; }}
		public linedevcaps DeviceCaps { get { return  m_devCaps; }}
		public linedevstatus DeviceStatus { get { return  m_devStatus; }}
		public uint PermanentLineID
		{ 
			get 
			{ 
				// Caps stay null when version negotiation failed in the constructor, so the ID
				// then reads as 0.
				return  m_devCaps != null ? m_devCaps.dwPermanentLineID : 0;
			}
		}

		public string Name { get { return  m_strName; }}
		public string ProviderInfo { get { return  m_strProviderInfo; }}
		public string SwitchInfo { get { return  m_strSwitchInfo; }}
		/// <summary>
		/// Needs both the flag and a live handle, so a line whose open failed never reports open.
		/// </summary>
		public bool IsOpen { get { return  m_bIsOpen && m_hLine != IntPtr.Zero; }}
		/// <summary>
		/// Set true by Open, then recomputed by UpdateDeviceStatus from the connected and
		/// in-service status flags.
		/// </summary>
		public bool IsReady { get { return  m_bIsReady; }}
		/// <summary>
		/// Filled by lineNegotiateAPIVersion in the constructor and used by the caps, translate and
		/// default open calls.
		/// </summary>
		public uint NegotiatedApiVersion { get { return  m_apiVersion; }}
		public uint NegotiatedExtVersion { get { return  m_extVersion; }}
		public int CallCount { get { return  m_calls.Count; }}
		/// <summary>
		/// Returns a snapshot copy in hashtable enumeration order, which is unspecified; later
		/// additions or removals do not show in an array already returned.
		/// </summary>
		public CTapiCall[] Calls { get { return (CTapiCall[])(new ArrayList(m_calls.Values).ToArray(typeof(CTapiCall))); }}
		public CTapiAppl TapiAppl { get { return  m_tapiAppl; }}

		#endregion

		#region CTapiLine events

		// events
		public event CTapiAppl.AddressStateEventHandler		AddressStateEvent;
		public event CTapiAppl.AppNewCallEventHandler		AppNewCallEvent;
		public event CTapiAppl.CallInfoEventHandler			CallInfoEvent;
		public event CTapiAppl.CallStateEventHandler		CallStateEvent;
		public event CTapiAppl.LineCloseEventHandler		LineCloseEvent;
		public event CTapiAppl.LineDevStateEventHandler		DevStateEvent;

		// virtual functions (event methods)
		public virtual void OnAddressStateEvent(CTapiAppl.AddressStateEventArgs e)
		{
			// Close sets all six events back to null, so the null check is what keeps raising
			// after a close from throwing.
			if(AddressStateEvent != null)
				AddressStateEvent(this, e);
		}
		
		public virtual void OnAppNewCallEvent(CTapiAppl.AppNewCallEventArgs e)
		{
			if(AppNewCallEvent != null)
				AppNewCallEvent(this, e); 
		}

		/// <summary>
		/// Line subscribers hear the call info change before the call object named in the arguments
		/// handles it.
		/// </summary>
		public virtual void OnCallInfoEvent(CTapiAppl.CallInfoEventArgs e)
		{
			if(CallInfoEvent != null)
				CallInfoEvent(this, e); 

			// notify call object
			if(e.m_call != null)
				e.m_call.OnCallInfoEvent(e);
		}

		/// <summary>
		/// Same order as for call info: line event first, then the affected call object, if any.
		/// </summary>
		public virtual void OnCallStateEvent(CTapiAppl.CallStateEventArgs e)
		{
			if(CallStateEvent != null)
				CallStateEvent(this, e); 

			// notify call object
			if(e.m_call != null)
				e.m_call.OnCallStateEvent(e);
		}

		/// <summary>
		/// Subscribers get the close notice first; the Close that follows detaches every handler,
		/// so anything listening must subscribe again after reopening.
		/// </summary>
		public virtual void OnLineCloseEvent(CTapiAppl.LineCloseEventArgs e)
		{
			if(LineCloseEvent != null)
				LineCloseEvent(this, e); 

			// automatically close the line
			Close();
		}

		public virtual void OnLineDevStateEvent(CTapiAppl.LineDevStateEventArgs e)
		{
			if(DevStateEvent != null)
				DevStateEvent(this, e); 
		}

		/// <summary>
		/// Empty hooks for subclasses; the base class does nothing on dynamic line creation or
		/// removal.
		/// </summary>
		public virtual void OnDynamicLineCreate()
		{
		}

		public virtual void OnDynamicLineRemove()
		{
		}

		#endregion

		#region Constructors and destructors

		// constructor
		public CTapiLine(CTapiAppl tapiAppl, uint deviceID)
		{
			// The parent's logger is taken first because every method in this class writes to it.
			log = tapiAppl.log;
			log.Entry(CLog.TraceLevel.Verbose, "Creating and initialising CTapiLine object ID [" + deviceID + "]...");

			// assign tapiAppl and id
			m_tapiAppl = tapiAppl;
			m_deviceID = deviceID;

			// initialise the collection of calls
			m_calls = new Hashtable();
			
			// negotiate best tapi version
			
			m_apiVersion = tapiAppl.ApiVersion;
			// The extension version stays 0; only the API version comes back from the negotiation
			// below.
			m_extVersion = 0;
			lineextensionid extensionId;
			extensionId =  new lineextensionid();
			LineErr err;
			// TAPI picks a version within the range bounded by the two constants and writes it
			// over the parent's version in m_apiVersion.
			err = Tapi32.lineNegotiateAPIVersion(m_tapiAppl.Handle
				, m_deviceID
				, 0x00010003
				, 0x00020002
				, out m_apiVersion
				, out extensionId);
			
			// get device capabilities
			if(err == LineErr.SUCCESS)
			{
				// Caps must be read before InitAddresses, because the address count comes from
				// them; if either step fails the line keeps an empty address array.
				err = UpdateDeviceCaps();
				if(err == LineErr.SUCCESS)
					// initialise device addresses
					InitAddresses();
			}
		}

		#endregion

		#region Line functions

		/// <summary>
		/// An apiVersion of 0 means the version negotiated in the constructor; on success the
		/// handle is stored in m_hLine, and every failure comes back as a LineErr rather than an
		/// exception.
		/// </summary>
		public LineErr Open(LineCallPrivilege privilege, LineMediaMode mediaMode, uint apiVersion, uint extVersion, linecallparams callParams)
		{
			log.Entry(CLog.TraceLevel.Verbose, "Opening line with ID [" + m_deviceID + "]...");
			LineErr err;

			err = LineErr.SUCCESS;

			try
			{
				// A second Open on an open line returns SUCCESS and keeps the existing handle and
				// privileges.
				if(!m_bIsOpen)
				{
					// negotiate tapi version
					if(apiVersion == 0)
						apiVersion = m_apiVersion;

					// open the line
					err = Tapi32.lineOpen(m_tapiAppl.Handle, m_deviceID, out m_hLine, 
							apiVersion, extVersion, new IntPtr(m_deviceID), 
							privilege, mediaMode, callParams);

					// lineOpen has already written the new handle into m_hLine, and the device ID
					// passed as callback instance comes back with this line's TAPI messages.
					if(err == LineErr.SUCCESS)
					{
						// Ready is set optimistically; UpdateDeviceStatus below clears it unless
						// the status shows the line connected and in service, and leaves it true
						// if the status fetch fails.
						m_bIsReady = true;

						//check device caps, to get all recent information
						if(m_devCaps == null)
							UpdateDeviceCaps();

						// Status, address status and GetNewCalls all use the handle just opened,
						// while m_bIsOpen is set only after them, so SetStatusMessages still
						// refuses during this step.
						UpdateDeviceStatus();

						// Each address refreshes its own status now that a line handle exists.
						foreach(CTapiAddress address in m_arrAddresses)
							address.UpdateAddressStatus();

						// request any pending calls
						GetNewCalls();

						// mark as open  
						m_bIsOpen = true;

						log.Entry(CLog.TraceLevel.Verbose, "...line opened successfully");
					}
					else
					{
						log.Entry(CLog.TraceLevel.Error, "...failed to open the line with ID [" + m_deviceID + "]. Error code: " + err);
						// Clearing the handle keeps IsOpen false and stops later TAPI calls from
						// using whatever lineOpen left.
						m_hLine = IntPtr.Zero;
					}
				}
				else
					log.Entry(CLog.TraceLevel.Verbose, "...the line is already open");
			}
			catch(Exception e)
			{
				log.Exception(e);
				// Any exception, from TAPI interop or call setup, is logged and reported as a
				// generic failure.
				err = LineErr.LINEERR_OPERATIONFAILED;
			}

			return err;
		}
		
		/// <summary>
		/// Teardown of handlers, handle and flags runs even when the line was not open or lineClose
		/// failed, so the object always ends closed.
		/// </summary>
		public LineErr Close()
		{
			log.Entry(CLog.TraceLevel.Verbose, "Closing line with ID [" + m_deviceID + "]...");
			LineErr err;

			err = LineErr.SUCCESS;

			try
			{
				// Calls are deallocated before the line handle goes away; the call objects
				// themselves stay in the hashtable.
				if(m_bIsOpen)
				{
					// deallocate all calls
					foreach(CTapiCall call in m_calls.Values)
						call.Deallocate();

					// close line
					err = Tapi32.lineClose(m_hLine);

					if(err != LineErr.SUCCESS)
						log.Entry(CLog.TraceLevel.Error, "...failed to close line with ID [" + m_deviceID + "]. Error code: " + err);
				}
			}
			catch(Exception e)
			{
				log.Exception(e);
			}

			// remove all handlers
			LineCloseEvent = null;
			// All six events are detached, so a reopened line starts with no subscribers.
			AddressStateEvent = null;
			AppNewCallEvent = null;
			CallInfoEvent = null;
			DevStateEvent = null;
			CallStateEvent = null;

			// clear handles
			m_hLine = IntPtr.Zero;
			// Both flags drop together; a fresh Open is needed before status or call functions
			// work again.
			m_bIsOpen = false;
			m_bIsReady = false;

			return err;
		}

		/// <summary>
		/// Reads the variable-size caps structure, retrying with a larger buffer until the
		/// provider's needed size fits, then pulls the provider, switch and line name strings out
		/// of the same buffer.
		/// </summary>
		public LineErr UpdateDeviceCaps( )
		{
			log.Entry(CLog.TraceLevel.Verbose, "Updating device caps for line ID [" + m_deviceID + "]");
			LineErr err;

			err = LineErr.SUCCESS;

			try
			{
				// A new object each call, so on failure m_devCaps holds whatever the failed call
				// left in it rather than the previous caps.
				m_devCaps = new linedevcaps();

				// estimate total size
				uint allocSize = (uint)Marshal.SizeOf(m_devCaps) + 1024;
	
				bool bQuit;
				bQuit = false;
				while(!bQuit)
				{
					IntPtr pBuffer;
					pBuffer = Marshal.AllocHGlobal((int)allocSize);
		
					// marshal empty structure to buffer
					m_devCaps.dwTotalSize = allocSize;
					// dwTotalSize tells TAPI how many bytes it may write; the fixed part is copied
					// in so the provider sees that size.
					Marshal.StructureToPtr(m_devCaps, pBuffer, true);

					// get device caps
					err = Tapi32.lineGetDevCaps(m_tapiAppl.Handle, m_deviceID, m_apiVersion, m_extVersion, pBuffer);

					// unmarshal
					Marshal.PtrToStructure(pBuffer, m_devCaps);

					if(err == LineErr.SUCCESS)
					{
						// Example: the first pass allocates SizeOf plus 1024 bytes; if the
						// provider then reports a needed size of 3000, the next pass allocates
						// exactly 3000 and the strings are read.
						if(m_devCaps.dwNeededSize <= allocSize)
						{
							// get strings
							if(m_devCaps.dwProviderInfoSize > 0)
							{
								// The strings sit after the fixed part, located by byte offset
								// from the buffer start, so they must be copied out before the
								// buffer is freed below.
								m_strProviderInfo = Tapi32.GetString(new IntPtr(pBuffer.ToInt64() + m_devCaps.dwProviderInfoOffset)
									, (int)m_devCaps.dwProviderInfoSize, (StringFormat)m_devCaps.dwStringFormat);
							}
							log.Entry(CLog.TraceLevel.Verbose, "...provider info [" + m_strProviderInfo + "]");

							if(m_devCaps.dwSwitchInfoSize > 0)
							{
								m_strSwitchInfo = Tapi32.GetString(new IntPtr(pBuffer.ToInt64() + m_devCaps.dwSwitchInfoOffset)
									, (int)m_devCaps.dwSwitchInfoSize, (StringFormat)m_devCaps.dwStringFormat);
							}
							log.Entry(CLog.TraceLevel.Verbose, "...switch info [" + m_strSwitchInfo  + "]");

							if(m_devCaps.dwLineNameSize > 0)
							{
								m_strName = Tapi32.GetString(new IntPtr(pBuffer.ToInt64() + m_devCaps.dwLineNameOffset)
									, (int)m_devCaps.dwLineNameSize, (StringFormat)m_devCaps.dwStringFormat);
							}
							log.Entry(CLog.TraceLevel.Verbose, "...line name [" + m_strName  + "]");

							bQuit = true;
						}
						else
							// reallocate memory for the actual size
							allocSize = m_devCaps.dwNeededSize;
					}
					else
					{
						log.Entry(CLog.TraceLevel.Error, "...failed to get device caps for line [" + m_deviceID
							+ "]. Error code: [" + err + "]");
						
						bQuit = true;
					}

					// Freed on every pass, including the passes that only learned the needed size.
					Marshal.FreeHGlobal(pBuffer);
				}
				
			}
			catch(Exception e)
			{
				log.Exception(e);
				err = LineErr.LINEERR_OPERATIONFAILED;
			}

			return err;
		}
		
		/// <summary>
		/// Rebuilds the address array from the caps count; each address gets its index as its TAPI
		/// address ID, so address i sits at slot i.
		/// </summary>
		private LineErr InitAddresses()
		{
			log.Entry(CLog.TraceLevel.Verbose, "Initialising available addresses for line [" 
				+ m_deviceID + "]...");

			// initialise the addresses we have available
			m_numAddresses = m_devCaps.dwNumAddresses;
			m_arrAddresses = new CTapiAddress[m_numAddresses];
			for(uint i = 0; i < m_numAddresses; i++)
			{
				CTapiAddress address;
				address = new CTapiAddress(this, i);
				m_arrAddresses[i] = address;
			}

			return LineErr.SUCCESS;
		}

		/// <summary>
		/// Needs the open line handle, so it only gives results after a successful lineOpen; uses
		/// the same grow-and-retry buffer loop as UpdateDeviceCaps.
		/// </summary>
		public LineErr UpdateDeviceStatus()
		{
			log.Entry(CLog.TraceLevel.Verbose, "Updating device status for line [" + m_deviceID 
				+ "]...");
			LineErr err;

			err = LineErr.SUCCESS;

			try
			{
				m_devStatus = new linedevstatus();

				bool bQuit;
				uint allocSize = (uint)Marshal.SizeOf(m_devStatus) + 1024;

				bQuit = false;
				while(!bQuit)
				{
					IntPtr pBuffer;
					pBuffer = Marshal.AllocHGlobal((int)allocSize);
					m_devStatus.dwTotalSize = allocSize;
					Marshal.StructureToPtr(m_devStatus, pBuffer, true);

					err = Tapi32.lineGetLineDevStatus(m_hLine, pBuffer);
					Marshal.PtrToStructure(pBuffer, m_devStatus);

					if(err == LineErr.SUCCESS)
					{
						// The line counts as ready only when both the connected and the in-service
						// flag are set; either one alone leaves it not ready.
						if(m_devStatus.dwNeededSize <= allocSize)
						{
							// process status
							m_bIsReady = ((m_devStatus.dwDevStatusFlags & LineDevStatus.LINEDEVSTATUSFLAGS_CONNECTED) != 0) 
								&& ((m_devStatus.dwDevStatusFlags & LineDevStatus.LINEDEVSTATUSFLAGS_INSERVICE) != 0);
							
							bQuit = true;
						}
						else
							// reallocate memory for the actual size
							allocSize = m_devStatus.dwNeededSize;
					}
					else
					{
						log.Entry(CLog.TraceLevel.Error, "...failed to get device status for line [" + m_deviceID 
							+ "]. Error: [" +  err + "]");
						
						bQuit = true;
					}

					Marshal.FreeHGlobal(pBuffer);
				}
				
			}
			catch(Exception e)
			{
				log.Exception(e);
				err = LineErr.LINEERR_OPERATIONFAILED;
			}

			return err;
		}

		#endregion

		#region Internal call functions
		
		/// <summary>
		/// Returns one call object per handle: a new one is created and stored on first sight, and
		/// later requests for the same handle get that object back. addrID must be below the
		/// address count, or indexing the address array throws.
		/// </summary>
		protected internal CTapiCall CreateNewCall(IntPtr handle, uint addrID)
		{
			CTapiCall call = null;
			
			// MakeCall and the event thread may both create the call of a new handle
			lock(m_calls)
			// check, if the call already exist
			if(!m_calls.Contains(handle))
			{
				log.Entry(CLog.TraceLevel.Verbose, "Creating new call on line [" + m_deviceID.ToString("x")  
					+ "], handle [" + handle + "], addressID [" + addrID + "]");

				// create the call
				call = new CTapiCall(this, m_arrAddresses[addrID], handle);

				// put it into the collection, by SENT handle. 
				// we can't know at this point, whether it's the "active" or "held" party handle
				m_calls.Add(handle, call);
			}
			else
			{
				call = (CTapiCall)(m_calls[handle]);
				// A known call reported on a different address is moved to that address instead of
				// being duplicated.
				if(call.ParentAddressID != addrID)
					// set parent address
					call.SetParentAddress(m_arrAddresses[addrID]);
			}

			return call;
		}

		// remove call from the collection and reset it
		protected internal void RemoveCall(CTapiCall call)
		{
			// Only idle or unknown calls leave the collection; for a call in any other state this
			// only logs.
			log.Entry(CLog.TraceLevel.Verbose, "Removing call on line [" + m_deviceID.ToString("x")  
				+ "], handle [" + call.Handle + "]");
			// remove it from the collection, only if it's in the IDLE state
			if(call.State == LineCallState.LINECALLSTATE_IDLE || call.State == LineCallState.LINECALLSTATE_UNKNOWN)
			{
				if(m_calls.Contains(call.Handle))
					m_calls.Remove(call.Handle);
			}
		}

		/// <summary>
		/// Returns the first call whose state has any bit of the mask; held and idle calls fall
		/// outside it. With several matches the choice follows hashtable order, which is
		/// unspecified.
		/// </summary>
		public CTapiCall GetActiveCall()
		{
			foreach(CTapiCall call in m_calls.Values)
			{
				if((call.State & (LineCallState.LINECALLSTATE_OFFERING
					| LineCallState.LINECALLSTATE_ACCEPTED
					| LineCallState.LINECALLSTATE_DIALTONE 
					| LineCallState.LINECALLSTATE_DIALING 
					| LineCallState.LINECALLSTATE_RINGBACK 
					| LineCallState.LINECALLSTATE_BUSY 
					| LineCallState.LINECALLSTATE_CONNECTED 
					| LineCallState.LINECALLSTATE_PROCEEDING 
					| LineCallState.LINECALLSTATE_DISCONNECTED)) != 0)
					return call;
			}

			return null;
		}

		#endregion

		#region Misc line functions

		/// <summary>
		/// Refuses with INVALLINEHANDLE before Open has completed, without calling TAPI.
		/// </summary>
		public LineErr SetStatusMessages(LineDevState lineStates, LineAddressState addressStates)
		{
			if(!m_bIsOpen)
				return LineErr.LINEERR_INVALLINEHANDLE;

			log.Entry(CLog.TraceLevel.Verbose, "Setting status messages for line [" + m_deviceID.ToString("x")  
				+ "], line states [" + lineStates + "], address states [" + addressStates + "]");
			
			try
			{
				return Tapi32.lineSetStatusMessages(m_hLine, lineStates, addressStates);
			}
			catch(Exception e)
			{
				log.Exception(e);
			}

			return LineErr.LINEERR_OPERATIONFAILED;
		}

		public LineErr GetStatusMessages(out LineDevState lineStates, out LineAddressState addressStates)
		{
			// Outputs are zeroed first so they are defined on every early return, including the
			// not-open and exception paths.
			lineStates = 0;
			addressStates = 0;
			if(!m_bIsOpen)
				return LineErr.LINEERR_INVALLINEHANDLE;

			try
			{
				return Tapi32.lineGetStatusMessages(m_hLine, out lineStates, out addressStates);
			}
			catch(Exception e)
			{
				log.Exception(e);
			}

			return LineErr.LINEERR_OPERATIONFAILED;
		}

		/// <summary>
		/// -1 selects every call on the line rather than on one address.
		/// </summary>
		public LineErr GetNewCalls()
		{
			return GetNewCalls(-1);
		}

		public LineErr GetNewCalls(int addressID)
		{
			log.Entry(CLog.TraceLevel.Verbose, "Getting new calls...");
			LineErr err;

			err = LineErr.SUCCESS;
			
			try
			{

				linecalllist callList = new linecalllist();

				// estimate buffer size
				uint allocSize = (uint)Marshal.SizeOf(callList) + 1024;

				LineCallSelect dwSelect;
				dwSelect = addressID == -1 ? LineCallSelect.LINECALLSELECT_LINE : LineCallSelect.LINECALLSELECT_ADDRESS;
				
				bool bQuit;
				bQuit = false;
				while(!bQuit)
				{
					IntPtr pBuffer;
					pBuffer = Marshal.AllocHGlobal((int)allocSize);

					// marshall structure to buffer
					callList.dwTotalSize = allocSize;
					Marshal.StructureToPtr(callList, pBuffer, true);

					// get new calls
					err = Tapi32.lineGetNewCalls(m_hLine, 
						addressID == -1 ? 0 : (uint)addressID, 
						(uint)dwSelect, pBuffer);

					// unmarshal structure
					Marshal.PtrToStructure(pBuffer, callList);

					if(err == LineErr.SUCCESS)
					{
						if(callList.dwNeededSize <= allocSize)
						{
							//unmarshal each call
							IntPtr pCallHandle   = new IntPtr(pBuffer.ToInt64() + callList.dwCallsOffset);
							int i;
							// Handles are read as a packed array of pointer-sized values; with
							// three entries and 8-byte pointers they sit at the offset, offset
							// plus 8 and offset plus 16.
							for (i=0; i < callList.dwCallsNumEntries; i++)
							{
								// unmarshal call handle
								IntPtr callHandle = Marshal.ReadIntPtr(pCallHandle);

								// create the call object
								CTapiCall call;
								// For a whole-line query each call is filed under address 0, since
								// the call list itself carries no address.
								call = CreateNewCall(callHandle, addressID == -1 ? 0 : (uint)addressID);

								// set privilege
								call.SetCallPrivilege(LineCallPrivilege.LINECALLPRIVILEGE_MONITOR | LineCallPrivilege.LINECALLPRIVILEGE_OWNER);
						
								// update call status
								call.UpdateCallStatus();

								// update call info
								call.UpdateCallInfo();

								// Calls already idle or unknown are dropped again at once, after
								// status and info have been read.
								if(call.State == LineCallState.LINECALLSTATE_IDLE || call.State == LineCallState.LINECALLSTATE_UNKNOWN)
									RemoveCall(call);
								
								// jump to the next call handle
								pCallHandle = new IntPtr(pCallHandle.ToInt64() + Marshal.SizeOf(typeof(IntPtr)));
							}


							bQuit = true;
						}
						else
							// reallocate memory for the actual size
							allocSize = callList.dwNeededSize;
					}
					else
					{
						log.Entry(CLog.TraceLevel.Error, "...failed to get new calls. Error: [" + err + "]");
						
						bQuit = true;
					}

					Marshal.FreeHGlobal(pBuffer);
				}
				
			}
			catch(Exception e)
			{
				log.Exception(e);
				err = LineErr.LINEERR_OPERATIONFAILED;
			}

			return err;
		}

		/// <summary>
		/// Raw form: the caller supplies and sizes the output buffer and reads the result from it.
		/// </summary>
		public LineErr TranslateAddress(string addressIn, uint card, uint translOptions, IntPtr output)
		{
			log.Entry(CLog.TraceLevel.Verbose, "Translating address [" + addressIn + "] with translate options [" + translOptions.ToString("x8") + "]");

			try
			{
				// call tapi
				return Tapi32.lineTranslateAddress(m_tapiAppl.Handle, m_deviceID, m_apiVersion, addressIn, card, translOptions, output);
			}
			catch(Exception e)
			{
				log.Exception(e);
			}

			return LineErr.LINEERR_OPERATIONFAILED;
		}

		/// <summary>
		/// Shows the system dialog for the location settings used when this line translates
		/// addresses, owned by the given window.
		/// </summary>
		public LineErr TranslateDialog(IntPtr hwndOwner, string addressIn)
		{
			try
			{
				return Tapi32.lineTranslateDialog(m_tapiAppl.Handle, m_deviceID, m_apiVersion, hwndOwner, addressIn);
			}
			catch(Exception e)
			{
				log.Exception(e);
			}

			return LineErr.LINEERR_OPERATIONFAILED;
		}

		#endregion

		#region Tapi function overloads

		public CTapiCall GetCallByHandle(IntPtr handle)
		{
			// The Hashtable indexer yields null for a handle never added or already removed.
			return (CTapiCall)m_calls[handle];
		}

		/// <summary>
		/// On success call holds the tracked call object for the new handle; on any failure it
		/// stays null.
		/// </summary>
		public LineErr MakeCall(out CTapiCall call, string destAddress, uint countryCode, IntPtr callParams)
		{
			IntPtr callHandle = IntPtr.Zero;
			call = null;
			
			log.Entry(CLog.TraceLevel.Verbose, "lineMakeCall request on line [" + m_deviceID 
				+ "], dest address [" + destAddress + "]");
			try
			{
				// make the call through TAPI line
				LineErr resultCode;
				resultCode = Tapi32.lineMakeCall(m_hLine, out callHandle, destAddress
					, countryCode, callParams);

				// check for pending request
				if((int)resultCode > 0)
				{
					// add pending request to a tapi application
					CTapiRequest request = m_tapiAppl.AddRequest((uint)resultCode);
					// Blocks until the asynchronous request completes, so MakeCall returns the
					// final result rather than the request ID.
					resultCode = request.WaitToComplete();

					// request complete
					log.Entry(CLog.TraceLevel.Verbose, "lineMakeCall request on line [" + m_deviceID 
						+ "], completed. Result [" + resultCode + "]");
				}

				// The new call is filed under address 0.
				if(resultCode == LineErr.SUCCESS)
					call = CreateNewCall(callHandle, 0);

				return resultCode;
			}
			catch(Exception e)
			{
				log.Exception(e);
			}

			return LineErr.LINEERR_OPERATIONFAILED;
		}
		
		/// <summary>
		/// Unlike MakeCall this does not wait: a positive result is the pending request ID,
		/// registered with the application and returned to the caller as is.
		/// </summary>
		public LineErr SwapHold(CTapiCall activeCall, CTapiCall heldCall)
		{
			log.Entry(CLog.TraceLevel.Verbose, "lineSwapHold request on line [" + m_deviceID 
				+ "], handle active call [" + activeCall.Handle 
				+ "], handle held call [" + heldCall.Handle + "]");
			
			try
			{
				LineErr resultCode;
				resultCode = Tapi32.lineSwapHold(activeCall.Handle , heldCall.Handle);
				
				// check for pending request
				if((int)resultCode > 0)
				{
					// add pending request to a tapi application
					m_tapiAppl.AddRequest((uint)resultCode);
				}

				return resultCode;
			}
			catch(Exception e)
			{
				log.Exception(e);
			}

			return LineErr.LINEERR_OPERATIONFAILED;
		}

		#endregion

		#region Misc tapi function helpers

		/// <summary>
		/// Single attempt with a fixed 1024-byte buffer, with no grow-and-retry loop; both strings
		/// are read as Unicode whatever format the provider used.
		/// </summary>
		public LineErr TranslateAddress(string addrIn, uint dwCard, LineTranslateOption dwTranslateOptions
			, out string dialString, out string displString
			, out linetranslateoutput translOut)
		{
			translOut = new linetranslateoutput();
			translOut.dwTotalSize = 1024; // try with the estimated size
			dialString = "";
			displString = "";

			try
			{
				// allocate buffer
				IntPtr pBuffer;
				pBuffer = Marshal.AllocHGlobal((int)translOut.dwTotalSize);
				Marshal.StructureToPtr(translOut, pBuffer, true);

				LineErr err;
				err = Tapi32.lineTranslateAddress(m_tapiAppl.Handle, m_deviceID, m_apiVersion, addrIn, dwCard, 
					(uint)dwTranslateOptions, pBuffer);

				// unmarshal
				Marshal.PtrToStructure(pBuffer, translOut);
				// Strings are read only on success; on failure both outputs stay empty strings.
				if(err == LineErr.SUCCESS)
				{
					// get strings
					dialString = Tapi32.GetString(new IntPtr(pBuffer.ToInt64() + translOut.dwDialableStringOffset)
						, (int)translOut.dwDialableStringSize, StringFormat.STRINGFORMAT_UNICODE);
					displString = Tapi32.GetString(new IntPtr(pBuffer.ToInt64() + translOut.dwDisplayableStringOffset)
						, (int)translOut.dwDisplayableStringSize, StringFormat.STRINGFORMAT_UNICODE);
				}
				else
					log.Entry(CLog.TraceLevel.Error, "ERROR: failed to translate address [" + addrIn + "]. Error: [" + err + "]");

				Marshal.FreeHGlobal(pBuffer);

				return err;
			}
			catch(Exception e)
			{
				log.Exception(e);
			}

			return LineErr.LINEERR_OPERATIONFAILED;
		}
		#endregion

		public override string ToString()
		{
			string strRes = "";

			if(m_arrAddresses.Length > 0)
				strRes = strRes + m_arrAddresses[0].DialableAddress + " / ";

			strRes += m_strName;

			return strRes;
		}

		/// <summary>
		/// Determines if the give LineFeature is supported on the line
		/// </summary>
		/// <param name="feature">Feature to check for</param>
		/// <returns>bool; true if feature is set; else false</returns>
		public bool IsFeatureSet(LineFeature feature)
		{
			// False until UpdateDeviceStatus has run, since m_devStatus is null before that.
			bool blnReturn = false;

			if (null != m_devStatus)
			{
				// Determine if the feature is implemented
				blnReturn = (0 != (m_devStatus.dwLineFeatures & feature));
			}

			return blnReturn;
		}
	}

}
