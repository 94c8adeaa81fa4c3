using System;
using Welralin.AUtils;

namespace Welralin.ATapiLib
{
	public class CTapiCall
	{
		/// <summary>
		/// The log used by this call
		/// </summary>
		internal CLog log;

		/// <summary>
		/// The handle of this call
		/// </summary>
		IntPtr m_hCall = IntPtr.Zero;

		/// <summary>
		/// A reference to the parent line, for convenience
		/// </summary>
        CTapiLine m_line;

		/// <summary>
		/// The parent address of this call
		/// </summary>
        CTapiAddress m_addr;

		/// <summary>
		/// The call state
		/// </summary>
		LineCallState m_state;

		/// <summary>
		/// The Call Information (dwCallInfoState flags and/or the call's caller-ID and associated
		/// parties' phone numbers and HLINECALL handles)
		/// </summary>
		linecallinfo m_callInfo;

		/// <summary>
		/// The Call Status (dwCallState, dwCallFeatures, and the supplementary service features associated
		/// with the call's address) related to the specified call
		/// </summary>
		linecallstatus m_callStatus;

		/// <summary>
		/// The remote party name, number, subaddress information
		/// </summary>
		partnerinfo m_callerID = new partnerinfo("", "");

		/// <summary>
		/// The dialed party name, number, subaddress information
		/// </summary>
		partnerinfo m_calledID = new partnerinfo("", "");

		/// <summary>
		/// The connected party name, number, subaddress information
		/// </summary>
		partnerinfo m_connectedID = new partnerinfo("", "");

		/// <summary>
		/// The redirecting party name, number, subaddress information
		/// </summary>
		partnerinfo m_redirectingID = new partnerinfo("", "");
		
		/// <summary>
		/// The redirection party name, number, subaddress information
		/// </summary>
        partnerinfo m_redirectionID = new partnerinfo("", "");

		/// <summary>
		/// The charging information
		/// </summary>
		string m_chargingInfo;
		
		/// <summary>
		/// The call data
		/// </summary>
		byte[] m_callData = new byte[0];

		/// <summary>
		/// Object constructor
		/// </summary>
		/// <param name="parentLine">The parent line</param>
        /// <param name="parentAddress">The parent address</param>
		/// <param name="handle">Call handle. Pass IntPtr.Zero if this is a new outgoing call.</param>
		public CTapiCall(CTapiLine parentLine, CTapiAddress parentAddress, IntPtr handle)
		{
            // parentAddress must not be null: its log is taken before anything else, and the call
            // logs through it from then on.
            log = parentAddress.log;
			// The handle is logged in hex.
			log.Entry(CLog.TraceLevel.Verbose, "Creating CTapiCall instance on line [" + parentLine.DeviceID + "], handle [" + ((uint)handle).ToString("x") + "]");

			// Store the parent line.
			m_line = parentLine;
			// Store the parent address.
			m_addr = parentAddress;
			// A zero handle marks a new outgoing call whose handle is assigned later through
			// SetHandle.
			m_hCall = handle;
		}

		/// <summary>
		/// Sets the state of the call
		/// </summary>
		/// <param name="state">The new state of the call</param>
		internal protected void SetState(LineCallState state)
		{
			// This sets the cache only; TAPI is not told about the change.
			m_state = state;
		}

		/// <summary>
		/// Sets the hadle of the call
		/// </summary>
		/// <param name="handle">The new handle of the call</param>
		internal protected void SetHandle(IntPtr handle)
		{
			// Replacing the handle does not release the previous one. Any TAPI call made
			// afterwards targets the new handle.
			m_hCall = handle;
		}

		/// <summary>
		/// Sets the parent address of the call
		/// </summary>
		/// <param name="addr">The new parent address of the call</param>
		internal protected void SetParentAddress(CTapiAddress addr)
		{
            // ParentAddressID reads through this reference, so calls created later by transfer or
            // conference use the new address.
            m_addr = addr;
		}

		/// <summary>
		/// Queries for and refresh the cached call information
		/// </summary>
		public LineErr UpdateCallInfo()
		{
            // The info is re-queried from scratch.
            log.Entry(CLog.TraceLevel.Verbose, "Updating CallInfo for call [" + ((uint)m_hCall).ToString("x") + "]...");
			// Default result.
			LineErr result = LineErr.SUCCESS;
            try
            {
                // The cached info object is replaced before the query, so a failed query leaves
                // CallInfo holding a partly filled structure rather than the previous one.
                m_callInfo = new linecallinfo();
                // The buffer starts at the fixed structure size plus 1024 bytes for the
                // variable-length strings and call data that TAPI appends after it. If that is too
                // small, the loop below retries with the size TAPI reports.
                uint neededSize = (uint)System.Runtime.InteropServices.Marshal.SizeOf(m_callInfo) + 1024;
                // Query at least once.
                bool doQuery = true;

                // Each pass allocates a fresh unmanaged buffer of neededSize and frees it at the
                // end of the pass. The loop ends on success with enough room, or on any error.
                // Each retry uses the dwNeededSize from the previous attempt.
                while (doQuery)
                {
                    // Allocate the appropriate amount of memory for linecallinfo structure
                    IntPtr pLpTempCallInfo = System.Runtime.InteropServices.Marshal.AllocHGlobal((int)neededSize);

                    // Setup values
                    m_callInfo.dwTotalSize = neededSize;
                    // Copy the header to unmanaged memory.
                    System.Runtime.InteropServices.Marshal.StructureToPtr(m_callInfo, pLpTempCallInfo, true);
                    // TAPI reads dwTotalSize from the buffer to learn how much room it may write
                    // into. That is why the structure is copied in before the call and not only
                    // read back afterwards.
                    result = (LineErr)Tapi32.lineGetCallInfo(m_hCall, pLpTempCallInfo);

                    // Convert linecallinfo back to structure
                    System.Runtime.InteropServices.Marshal.PtrToStructure(pLpTempCallInfo, m_callInfo);

                    // Only SUCCESS is checked here, because lineGetCallInfo is synchronous.
                    if (result == LineErr.SUCCESS)
                    {
                        // dwNeededSize may exceed dwTotalSize even when the call succeeds. The
                        // offsets read below are only valid when the whole structure fits in the
                        // buffer, so anything larger is retried with the reported size. For
                        // example, if the first pass offers 1024 bytes more than the structure and
                        // TAPI reports 1500 needed, the second pass allocates exactly 1500.
                        if (m_callInfo.dwNeededSize <= neededSize)
                        {
                            // Each party field is read only when its flag says the address or name
                            // is present and its size is non-zero. Offsets are counted from the
                            // start of the unmanaged buffer, not from the managed copy. A field
                            // that is absent this time keeps the value cached by an earlier
                            // update, so stale numbers or names can survive a refresh.
                            if (((m_callInfo.dwCallerIDFlags & LineCallPartyID.LINECALLPARTYID_ADDRESS) != 0) && (m_callInfo.dwCallerIDSize > 0))
                            {
                                m_callerID.number = Tapi32.GetString((IntPtr)((long)pLpTempCallInfo + m_callInfo.dwCallerIDOffset), (int)m_callInfo.dwCallerIDSize, StringFormat.STRINGFORMAT_UNICODE);
                            }

                            if (((m_callInfo.dwCallerIDFlags & LineCallPartyID.LINECALLPARTYID_NAME) != 0) && (m_callInfo.dwCallerIDNameSize > 0))
                            {
                                m_callerID.name = Tapi32.GetString((IntPtr)((long)pLpTempCallInfo + m_callInfo.dwCallerIDNameOffset), (int)m_callInfo.dwCallerIDNameSize, StringFormat.STRINGFORMAT_UNICODE);
                            }

                            if (((m_callInfo.dwCalledIDFlags & LineCallPartyID.LINECALLPARTYID_ADDRESS) != 0) && (m_callInfo.dwCalledIDSize > 0))
                            {
                                m_calledID.number = Tapi32.GetString((IntPtr)((long)pLpTempCallInfo + m_callInfo.dwCalledIDOffset), (int)m_callInfo.dwCalledIDSize, StringFormat.STRINGFORMAT_UNICODE);
                            }

                            if (((m_callInfo.dwCalledIDFlags & LineCallPartyID.LINECALLPARTYID_NAME) != 0) && (m_callInfo.dwCalledIDNameSize > 0))
                            {
                                m_calledID.name = Tapi32.GetString((IntPtr)((long)pLpTempCallInfo + m_callInfo.dwCalledIDNameOffset), (int)m_callInfo.dwCalledIDNameSize, StringFormat.STRINGFORMAT_UNICODE);
                            }

                            if (((m_callInfo.dwConnectedIDFlags & LineCallPartyID.LINECALLPARTYID_ADDRESS) != 0) && (m_callInfo.dwConnectedIDSize > 0))
                            {
                                m_connectedID.number = Tapi32.GetString((IntPtr)((long)pLpTempCallInfo + m_callInfo.dwConnectedIDOffset), (int)m_callInfo.dwConnectedIDSize, StringFormat.STRINGFORMAT_UNICODE);
                            }

                            if (((m_callInfo.dwConnectedIDFlags & LineCallPartyID.LINECALLPARTYID_NAME) != 0) && (m_callInfo.dwConnectedIDNameSize > 0))
                            {
                                m_connectedID.name = Tapi32.GetString((IntPtr)((long)pLpTempCallInfo + m_callInfo.dwConnectedIDNameOffset), (int)m_callInfo.dwConnectedIDNameSize, StringFormat.STRINGFORMAT_UNICODE);
                            }

                            if (((m_callInfo.dwRedirectingIDFlags & LineCallPartyID.LINECALLPARTYID_ADDRESS) != 0) && (m_callInfo.dwRedirectingIDSize > 0))
                            {
                                m_redirectingID.number = Tapi32.GetString((IntPtr)((long)pLpTempCallInfo + m_callInfo.dwRedirectingIDOffset), (int)m_callInfo.dwRedirectingIDSize, StringFormat.STRINGFORMAT_UNICODE);
                            }

                            if (((m_callInfo.dwRedirectingIDFlags & LineCallPartyID.LINECALLPARTYID_NAME) != 0) && (m_callInfo.dwRedirectingIDNameSize > 0))
                            {
                                m_redirectingID.name = Tapi32.GetString((IntPtr)((long)pLpTempCallInfo + m_callInfo.dwRedirectingIDNameOffset), (int)m_callInfo.dwRedirectingIDNameSize, StringFormat.STRINGFORMAT_UNICODE);
                            }

                            if (((m_callInfo.dwRedirectionIDFlags & LineCallPartyID.LINECALLPARTYID_ADDRESS) != 0) && (m_callInfo.dwRedirectionIDSize > 0))
                            {
                                m_redirectionID.number = Tapi32.GetString((IntPtr)((long)pLpTempCallInfo + m_callInfo.dwRedirectionIDOffset), (int)m_callInfo.dwRedirectionIDSize, StringFormat.STRINGFORMAT_UNICODE);
                            }

                            if (((m_callInfo.dwRedirectionIDFlags & LineCallPartyID.LINECALLPARTYID_NAME) != 0) && (m_callInfo.dwRedirectionIDNameSize > 0))
                            {
                                m_redirectionID.name = Tapi32.GetString((IntPtr)((long)pLpTempCallInfo + m_callInfo.dwRedirectionIDNameOffset), (int)m_callInfo.dwRedirectionIDNameSize, StringFormat.STRINGFORMAT_UNICODE);
                            }

                            // Charging info has no presence flag, so only its size is checked.
                            // Like the party fields, it keeps its previous value when the size is
                            // zero.
                            if (m_callInfo.dwChargingInfoSize > 0)
                            {
                                m_chargingInfo = Tapi32.GetString((IntPtr)((long)pLpTempCallInfo + m_callInfo.dwChargingInfoOffset), (int)m_callInfo.dwChargingInfoSize, StringFormat.STRINGFORMAT_UNICODE);
                            }

                            // Call data is copied into a new managed array because the unmanaged
                            // buffer is freed at the end of this pass. When the size is zero, the
                            // previous array stays in place. Before the first non-empty read it is
                            // the empty array from the field initializer.
                            if (m_callInfo.dwCallDataSize > 0)
                            {
                                m_callData = new byte[m_callInfo.dwCallDataSize];
                                System.Runtime.InteropServices.Marshal.Copy((IntPtr)((long)pLpTempCallInfo + m_callInfo.dwCallDataOffset), m_callData, 0, (int)m_callInfo.dwCallDataSize);
                            }

                            // Each party is logged as number/name.
                            log.Entry(CLog.TraceLevel.Verbose, "...callerID [" + m_callerID.number + "/" + m_callerID.name + "]");
                            log.Entry(CLog.TraceLevel.Verbose, "...calledID [" + m_calledID.number + "/" + m_calledID.name + "]");
                            log.Entry(CLog.TraceLevel.Verbose, "...connectedID [" + m_connectedID.number + "/" + m_connectedID.name + "]");
                            log.Entry(CLog.TraceLevel.Verbose, "...redirectingID [" + m_redirectingID.number + "/" + m_redirectingID.name + "]");
                            log.Entry(CLog.TraceLevel.Verbose, "...redirectionID [" + m_redirectionID.number + "/" + m_redirectionID.name + "]");
                            log.Entry(CLog.TraceLevel.Verbose, "...charging info [" + m_chargingInfo + "]");

                            // Done.
                            doQuery = false;
                        }
                        else
                        {
                            // The buffer was too small. Retry with the size TAPI reported; the
                            // buffer for this pass is still freed below.
                            neededSize = m_callInfo.dwNeededSize;
                        }
                    }
                    else
                    {
                        // On failure the cached party details from earlier updates are left
                        // untouched, and the TAPI error code is returned.
                        log.Entry(CLog.TraceLevel.Error, "ERROR: failed to get call info for call [" + ((uint)m_hCall).ToString("x") + "]. Error: [" + result + "]");
                        doQuery = false;
                    }

                    // Release temporary buffer
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(pLpTempCallInfo);
                }
            }
            catch (Exception x)
            {
                // An exception here returns whatever result was last set, which may still be
                // SUCCESS. If the exception is thrown between AllocHGlobal and FreeHGlobal, the
                // buffer of that pass is not freed.
                log.Exception(x);
            }
			// Return the last result.
			return result;
		}

		/// <summary>
		/// Queries for and refresh the cached call status information
		/// </summary>
		public LineErr UpdateCallStatus()
		{
            // The status is re-queried from scratch.
            log.Entry(CLog.TraceLevel.Verbose, "Updating CallStatus for call [" + ((uint)m_hCall).ToString("x") + "]...");
			// Default result.
			LineErr result = LineErr.SUCCESS;
            try
            {
                // As with call info, CallStatus is replaced before the query. IsFeatureSet and
                // IsFeature2Set read this object, so they reflect only the latest attempt.
                m_callStatus = new linecallstatus();
                // Same growing-buffer pattern as UpdateCallInfo. The initial slack is only 512
                // bytes, because the status structure carries less variable-length data.
                uint neededSize = (uint)System.Runtime.InteropServices.Marshal.SizeOf(m_callStatus) + 512;
                // Query at least once.
                bool doQuery = true;

                while (doQuery)
                {
                    // Allocate the appropriate amount of memory for linecallstatus structure
                    IntPtr pLpTempCallStatus = System.Runtime.InteropServices.Marshal.AllocHGlobal((int)neededSize);

                    // Setup values
                    m_callStatus.dwTotalSize = neededSize;
                    // Copy the header to unmanaged memory.
                    System.Runtime.InteropServices.Marshal.StructureToPtr(m_callStatus, pLpTempCallStatus, true);
                    // Synchronous query.
                    result = (LineErr)Tapi32.lineGetCallStatus(m_hCall, pLpTempCallStatus);

                    // Convert linecallstatus back to structure
                    System.Runtime.InteropServices.Marshal.PtrToStructure(pLpTempCallStatus, m_callStatus);

                    // Only SUCCESS is checked here, because lineGetCallStatus is synchronous.
                    if (result == LineErr.SUCCESS)
                    {
                        // This loop finishes once the needed size fits the offered size. When
                        // it does, the cached call state is refreshed from the status. m_state
                        // is otherwise changed only through SetState.
                        if (m_callStatus.dwNeededSize <= neededSize)
                        {
                            log.Entry(CLog.TraceLevel.Verbose, "...new call state [" + m_callStatus.dwCallState + "]");
                            // Refreshing m_state here also changes what IsActive and ToString
                            // report.
                            m_state = m_callStatus.dwCallState;
                            doQuery = false;
                        }
                        else
                        {
                            // Grow the buffer and retry.
                            neededSize = m_callStatus.dwNeededSize;
                        }
                    }
                    else
                    {
                        log.Entry(CLog.TraceLevel.Error, "ERROR: failed to get call status for call [" + ((uint)m_hCall).ToString("x") + "]. Error: [" + result + "]");
                        // Stop the loop on error.
                        doQuery = false;
                    }

                    // Release temporary buffer
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(pLpTempCallStatus);
                }
            }
            catch (Exception x)
            {
                // Exceptions are logged only.
                log.Exception(x);
            }
			// Return the last result.
			return result;
		}

		/// <summary>
		/// Releases ownership of this call back to the service provider.
		/// </summary>
		public LineErr Deallocate()
		{
			// The handle is logged before it is released.
			log.Entry(CLog.TraceLevel.Verbose, "Deallocating call on line [" + m_line.DeviceID + "], handle [" + ((uint)m_hCall).ToString("x") + "]");
			try
			{
                // The call is removed from the line's collection before its handle is released.
                // The line therefore stops tracking it even if lineDeallocateCall then fails.
                m_line.RemoveCall(this);
				// Release the handle.
				LineErr result = Tapi32.lineDeallocateCall(m_hCall);
				// The raw TAPI result is returned; an exception path returns
				// LINEERR_OPERATIONFAILED instead.
				return result;
			}
			catch (Exception x)
			{
				// Exceptions are logged only.
				log.Exception(x);
			}
			return LineErr.LINEERR_OPERATIONFAILED;
		}

		/// <summary>
		/// Change the privilege associated with this call.
		/// </summary>
		/// <param name="priv">The new privilege for this call</param>
		public LineErr SetCallPrivilege(LineCallPrivilege priv)
		{
			// The privilege change takes effect synchronously.
			log.Entry(CLog.TraceLevel.Verbose, "Setting call privilege on line [" + m_line.DeviceID + "], handle [" + ((uint)m_hCall).ToString("x") + "], privilege [" + priv + "]");
			try
			{
				// This is a synchronous TAPI call, so no request is registered.
				LineErr result = Tapi32.lineSetCallPrivilege(m_hCall, priv);
				return result;
			}
			catch (Exception x)
			{
				log.Exception(x);
			}
			return LineErr.LINEERR_OPERATIONFAILED;
		}

		/// <summary>
		/// Indicates what media mode a call uses.
		/// </summary>
		/// <param name="mediaMode">The new media mode</param>
		public LineErr SetMediaMode(LineMediaMode mediaMode)
		{
			// The media mode is passed through unchanged.
			log.Entry(CLog.TraceLevel.Verbose, "Setting media mode for call on line [" + m_line.DeviceID + "], handle [" + ((uint)m_hCall).ToString("x") + "], media mode [" + mediaMode + "]");
			try
			{
				// This is synchronous as well; the result is returned unchanged.
				LineErr result = Tapi32.lineSetMediaMode(m_hCall, mediaMode);
				return result;
			}
			catch (Exception x)
			{
				log.Exception(x);
			}
			return LineErr.LINEERR_OPERATIONFAILED;
		}

		/// <summary>
		/// Sets the application-specific 32-bit value stored in the call's context
		/// </summary>
        /// <param name="data">The new contents for the application-specific 32-bit field</param>
		public LineErr SetApplSpecific(uint data)
		{
			log.Entry(CLog.TraceLevel.Verbose, "Setting appl specific for a call on line [" + m_line.DeviceID + "], handle [" + ((uint)m_hCall).ToString("x") + "], applSpecific [" + data.ToString("x8") + "]");
			try
			{
				// The 32-bit value is passed as is; the log shows it as eight hex digits.
				LineErr result = Tapi32.lineSetAppSpecific(m_hCall, data);
				return result;
			}
			catch (Exception x)
			{
				log.Exception(x);
			}
			return LineErr.LINEERR_OPERATIONFAILED;
		}

		/// <summary>
		/// Asynchronously disconnects (aka hangs up) or cancels the call.
		/// </summary>
        /// <param name="userInfo">The user information to send to the remote party during the call disconnect process.</param>
        /// <param name="size">The size of the buffer pointed to by userUserInfo</param>
		public LineErr Drop(byte[] userInfo, uint size)
		{
			// Only the request ID is returned; the drop completes later.
			log.Entry(CLog.TraceLevel.Verbose, "lineDropCall request on line [" + m_line.DeviceID + "], handle [" + ((uint)m_hCall).ToString("x") + "]");
			try
			{
				// userInfo and size go straight to TAPI, so size must not exceed the length of
				// userInfo.
				LineErr result = Tapi32.lineDrop(m_hCall, userInfo, size);
				
				// If no error, add this request to our list of pending requests
				if ((int)result > 0)
				{
					// TAPI asynchronous functions return a positive request ID when the request
					// was accepted, and a negative value on immediate failure. Only positive
					// values are registered, so the completion reply can be matched later. The
					// returned value is that request ID, not SUCCESS, so callers must not treat
					// only SUCCESS as acceptance.
					m_line.TapiAppl.AddRequest((uint)result);
				}
				// Request ID or error.
				return result;
			}
			catch (Exception x)
			{
				log.Exception(x);
			}
			return LineErr.LINEERR_OPERATIONFAILED;
		}

		/// <summary>
		/// Asynchronously answers a new and still ringing inbound call.
		/// </summary>
        /// <param name="userInfo">The user information to send to the remote party during the call answer process.</param>
        /// <param name="size">The size of the buffer pointed to by userUserInfo</param>
		public LineErr Answer(byte[] userInfo, uint size)
		{
			// Only the request ID is returned; the answer completes later.
			log.Entry(CLog.TraceLevel.Verbose, "lineAnswer request on line [" + m_line.DeviceID + "], handle [" + ((uint)m_hCall).ToString("x") + "]");
			try
			{
				// The same size rule as Drop applies to userInfo here.
				LineErr result = Tapi32.lineAnswer(m_hCall, userInfo, size);
				
				// If no error, add this request to our list of pending requests
				if ((int)result > 0)
				{
					// Track the request.
					m_line.TapiAppl.AddRequest((uint)result);
				}
				// Request ID or error.
				return result;
			}
			catch (Exception x)
			{
				log.Exception(x);
			}
			return LineErr.LINEERR_OPERATIONFAILED;
		}

		/// <summary>
		/// Asynchronously performs a blind or operator assisted transfer of the specified call.
		/// </summary>
        /// <param name="destAddress">The destination address to transfer the call</param>
        /// <param name="countryCode">The country code of the called party, which is used to select the proper dialing plan for the call being transferred</param>
		public LineErr BlindTransfer(string destAddress, uint countryCode)
		{
			// The transfer completes asynchronously.
			log.Entry(CLog.TraceLevel.Verbose, "lineBlindTransfer request on line [" + m_line.DeviceID + "], handle [" + ((uint)m_hCall).ToString("x") + "], dest address [" + destAddress + "]");
			try
			{
				// countryCode selects the dialing plan. The destination string is passed through
				// unchanged.
				LineErr result = Tapi32.lineBlindTransfer(m_hCall, destAddress, countryCode);
				
				// If no error, add this request to our list of pending requests
				if ((int)result > 0)
				{
					// Track the request.
					m_line.TapiAppl.AddRequest((uint)result);
				}
				// Request ID or error.
				return result;
			}
			catch (Exception x)
			{
				log.Exception(x);
			}
			return LineErr.LINEERR_OPERATIONFAILED;
		}

		/// <summary>
		/// Controls the generation of DTMF tones.
		/// </summary>
        /// <param name="digitMode">The mode of the Digits for this call</param>
		/// <param name="digits">The string containing the digits, which can be chosen from the following Dual Tone Multiple-Frequency (DTMF) characters: "0"-"9", "A"-"D", "#", and "*". Additional characters, such as "!" and ",", depending on digitModes passed in on the linePrepareAddToConference request, are allowed.</param>
        /// <param name="duration">The duration, in milliseconds, for which each DTMF is to be played if digitMode is LINEDIGITMODE_DTMF or LINEDIGITMODE_DTMFEND</param>
		public LineErr GenerateDigits(LineDigitMode digitMode, string digits, uint duration)
		{
			log.Entry(CLog.TraceLevel.Verbose, "lineGenerateDigits request on line [" + m_line.DeviceID + "], handle [" + ((uint)m_hCall).ToString("x") + "], digits [" + digits + "], mode [" + digitMode + "]");
			try
			{
				// The digit mode is passed as its raw unsigned value. duration applies per tone
				// only in the DTMF modes.
				LineErr result = Tapi32.lineGenerateDigits(m_hCall, (uint)digitMode, digits, duration);
				
				// If no error, add this request to our list of pending requests
				if ((int)result > 0)
				{
					// Track the request.
					m_line.TapiAppl.AddRequest((uint)result);
				}
				// Request ID or error.
				return result;
			}
			catch (Exception x)
			{
				log.Exception(x);
			}
			return LineErr.LINEERR_OPERATIONFAILED;
		}

		/// <summary>
		/// Asynchronously redirects a ringing call to another destination.
		/// </summary>
        /// <param name="destAddress">The destination address to transfer the call</param>
        /// <param name="countryCode">The country code of the called party, which is used to select the proper dialing plan for the call being redirected</param>
		public LineErr Redirect(string destAddress, uint countryCode)
		{
			// The redirect completes asynchronously.
			log.Entry(CLog.TraceLevel.Verbose, "lineRedirect request on line [" + m_line.DeviceID + "], handle [" + ((uint)m_hCall).ToString("x") + "], dest address [" + destAddress + "]");
			try
			{
				// This is meant for a call that is still ringing. The request is registered like
				// the other asynchronous calls.
				LineErr result = Tapi32.lineRedirect(m_hCall, destAddress, countryCode);
				
				// If no error, add this request to our list of pending requests
				if ((int)result > 0)
				{
					// Track the request.
					m_line.TapiAppl.AddRequest((uint)result);
				}
				// Request ID or error.
				return result;
			}
			catch (Exception x)
			{
				log.Exception(x);
			}
			return LineErr.LINEERR_OPERATIONFAILED;
		}

		/// <summary>
		/// Sets up the necessary resources for a call transfer.
		/// </summary>
        /// <param name="consCall">(out) The created TAPI Call object.</param>
		/// <param name="callParams">Pointer to a LINECALLPARAMS structure or NULL</param>
		public LineErr SetupTransfer(out CTapiCall consCall, IntPtr callParams)
		{
			// Filled by TAPI.
			IntPtr hConsCall = IntPtr.Zero;
            consCall = null;
			// This blocks until the request completes.
			log.Entry(CLog.TraceLevel.Verbose, "lineSetupTransfer request on line [" + m_line.DeviceID + "], handle [" + ((uint)m_hCall).ToString("x") + "]");
			try
			{
				// The consultation call handle written by lineSetupTransfer is valid only once the
				// asynchronous request completes successfully. That is why this method blocks on
				// the request before wrapping the handle in a call object. consCall stays null on
				// any failure.
				LineErr err = Tapi32.lineSetupTransfer(m_hCall, out hConsCall, callParams);

				// If no error, add this request to our list of pending requests
				if ((int)err > 0)
				{
					// Track the request.
					CTapiRequest req = m_line.TapiAppl.AddRequest((uint)err);
					// WaitToComplete turns the request ID into the final result. From here on, err
					// is a real completion code rather than a request ID.
					err = req.WaitToComplete();
					if (err == LineErr.SUCCESS)
					{
                        // The new call inherits this call's address ID.
                        consCall = m_line.CreateNewCall(hConsCall, ParentAddressID);
					}
				}
				// A negative or zero err from the initial call is returned without waiting.
				return err;
			}
			catch (Exception x)
			{
				log.Exception(x);
			}
			return LineErr.LINEERR_OPERATIONFAILED;
		}

		/// <summary>
		/// Completes the transfer of the specified call to the party connected in the consultation call
		/// </summary>
        /// <param name="consCall">The consultation call object</param>
        /// <param name="confCall">(out) If transferMode is TRANSFER_MODE_CONFERENCE, and if this is not NULL when the lineCompleteTransfer function returns, the function returns here the call created when the consultation and parent calls are joined by the completion.</param>
		/// <param name="transferMode">The completion mode</param>
		public LineErr CompleteTransfer(CTapiCall consCall, out CTapiCall confCall, LineTransferMode transferMode)
		{
			// Filled by TAPI.
			IntPtr hConfCall = IntPtr.Zero;
            confCall = null;			
			// consCall must not be null: its handle is read here for logging, outside the try
			// block.
			log.Entry(CLog.TraceLevel.Verbose, "lineCompleteTransfer request on line [" + m_line.DeviceID + "], handle [" + ((uint)m_hCall).ToString("x") + "], cons call handle [" + ((uint)consCall.Handle).ToString("x") + "], transfer mode [" + transferMode + "]");
			try
			{
				LineErr err = Tapi32.lineCompleteTransfer(m_hCall, consCall.Handle, out hConfCall, (uint)transferMode);
				
				// If no error, add this request to our list of pending requests
				if ((int)err > 0)
				{
					// Track the request.
					CTapiRequest req = m_line.TapiAppl.AddRequest((uint)err);
					// Only conference mode produces a new call handle, so only that mode blocks
					// for completion. In transfer mode the positive request ID is returned
					// immediately and confCall stays null.
					if (transferMode == LineTransferMode.LINETRANSFERMODE_CONFERENCE)
					{
						// Final result.
						err = req.WaitToComplete();
						if (err == LineErr.SUCCESS)
						{
							// The conference call wrapper shares this call's address ID.
							confCall = m_line.CreateNewCall(hConfCall, ParentAddressID);
						}
					}
				}
				// Request ID or completion code.
				return err;
			}
			catch (Exception x)
			{
				log.Exception(x);
			}
			return LineErr.LINEERR_OPERATIONFAILED;
		}

		/// <summary>
		/// Sets up a three-way conference call: one in which the user participates
		/// </summary>
        /// <param name="confCall">(out) The created TAPI Call object for this conference call</param>
        /// <param name="consCall">(out) The created TAPI Call object for the consultation call</param>
        /// <param name="numParties">The estimated number of parties to be in the conference (including the user and the consultation party)</param>
		/// <param name="callParams">Pointer to a LINECALLPARAMS structure or NULL</param>
		public LineErr SetupConference(out CTapiCall confCall, out CTapiCall consCall, uint numParties, IntPtr callParams)
		{
			// Filled by TAPI.
			IntPtr hConsCall = IntPtr.Zero;
			// Filled by TAPI.
			IntPtr hConfCall = IntPtr.Zero;
            confCall = null;
            consCall = null;
			// This blocks until the request completes.
			log.Entry(CLog.TraceLevel.Verbose, "lineSetupConference request on line [" + m_line.DeviceID + "], handle [" + ((uint)m_hCall).ToString("x") + "], num parties [" + numParties + "]");
			try
			{
				// Both the conference and the consultation handle come from a single asynchronous
				// request. They are wrapped only after it succeeds, and both stay null otherwise.
				LineErr err = Tapi32.lineSetupConference(m_hCall, m_line.Handle, out hConfCall, out hConsCall, numParties, callParams);

				// If no error, add this request to our list of pending requests
				if ((int)err > 0)
				{
					// The request is registered before waiting, so its completion reply has
					// somewhere to land.
					CTapiRequest req = m_line.TapiAppl.AddRequest((uint)err);
					// Final result.
					err = req.WaitToComplete();
					if (err == LineErr.SUCCESS)
					{
                        // Both new calls are created on this call's line and address ID. The
                        // conference call is created before the consultation call.
                        confCall = m_line.CreateNewCall(hConfCall, ParentAddressID);
                        // Wrap the consultation call.
                        consCall = m_line.CreateNewCall(hConsCall, ParentAddressID);
					}
				}
				// Completion code.
				return err;
			}
			catch (Exception x)
			{
				log.Exception(x);
			}
			return LineErr.LINEERR_OPERATIONFAILED;
		}

		/// <summary>
		/// Adds a consultation call to a conference call
		/// </summary>
        /// <param name="consCall">The consultation call object</param>
		public LineErr AddToConference(CTapiCall consCall)
		{
			// consCall must not be null; it is dereferenced here before the try block.
			log.Entry(CLog.TraceLevel.Verbose, "lineAddToConference request on line [" + m_line.DeviceID + "], handle [" + ((uint)m_hCall).ToString("x") + "], cons call handle [" + ((uint)consCall.Handle).ToString("x") + "]");
			try
			{
				// No new call object is created here. The consultation call keeps its own wrapper.
				LineErr result = Tapi32.lineAddToConference(m_hCall, consCall.Handle);

				// If no error, add this request to our list of pending requests
				if ((int)result > 0)
				{
					// Track the request.
					m_line.TapiAppl.AddRequest((uint)result);
				}
				// Request ID or error.
				return result;
			}
			catch (Exception x)
			{
				log.Exception(x);
			}
			return LineErr.LINEERR_OPERATIONFAILED;
		}

		/// <summary>
		/// Reserve the resources required for a three-way conference, enabling the user to add a new (third) party to a set of parties
		/// </summary>
        /// <param name="consCall">(out) The created TAPI Call object for the consultation call</param>
		/// <param name="callParams">Pointer to a LINECALLPARAMS structure or NULL</param>
		public LineErr PrepareAddToConference(out CTapiCall consCall, IntPtr callParams)
		{
			// Filled by TAPI.
			IntPtr hConsCall = IntPtr.Zero;
            consCall = null;			
			// This blocks until the request completes.
			log.Entry(CLog.TraceLevel.Verbose, "linePrepareAddToConference request on line [" + m_line.DeviceID + "], handle [" + ((uint)m_hCall).ToString("x") + "]");
			try
			{
				// As with SetupTransfer, the consultation handle is used only after the request
				// completes with SUCCESS.
				LineErr err = Tapi32.linePrepareAddToConference(m_hCall, out hConsCall, callParams);

				// If no error, add this request to our list of pending requests
				if ((int)err > 0)
				{
					// Track the request.
					CTapiRequest req = m_line.TapiAppl.AddRequest((uint)err);
					// Final result.
					err = req.WaitToComplete();
					if (err == LineErr.SUCCESS)
					{
                        // The wrapper is created through the line, which keeps track of it.
                        consCall = m_line.CreateNewCall(hConsCall, ParentAddressID);
					}
				}
				// Completion code.
				return err;
			}
			catch (Exception x)
			{
				log.Exception(x);
			}
			return LineErr.LINEERR_OPERATIONFAILED;
		}

        /// <summary>
		/// Sets the associated call data of a call
		/// </summary>
		/// <param name="callData">The new data for this call.</param>
        /// <param name="size">Size of callData</param>
		public LineErr SetCallData(byte[] callData, uint size)
		{
			// The data size is logged, but not the contents.
			log.Entry(CLog.TraceLevel.Verbose, "lineSetCallData request on line [" + m_line.DeviceID + "], handle [" + ((uint)m_hCall).ToString("x") + "], data size [" + size + "]");
			try
			{
				// size must match the usable length of callData. The cached m_callData changes
				// only on the next UpdateCallInfo.
				LineErr result = Tapi32.lineSetCallData(m_hCall, callData, size);
				
				// If no error, add this request to our list of pending requests
				if ((int)result > 0)
				{
					// Track the request.
					m_line.TapiAppl.AddRequest((uint)result);
				}
				// Request ID or error.
				return result;
			}
			catch (Exception x)
			{
				log.Exception(x);
			}
			return LineErr.LINEERR_OPERATIONFAILED;
		}

		/// <summary>
		/// Determines if a line call feature is set for this call.
		/// </summary>
        /// <param name="feature">The feature to check if it is set or not</param>
		public bool IsFeatureSet(LineCallFeature feature) 
		{
			// The result defaults to false, so a missing status reads as "feature not set".
			bool result = false;
			// Before UpdateCallStatus has run, no feature is reported as set.
			if (m_callStatus != null)
			{
				// Bit test on the feature mask.
				result = ((m_callStatus.dwCallFeatures & feature) != 0);
			}
			return result;
		}
		
		/// <summary>
		/// Determines if a extended line call feature is set for this call.
		/// </summary>
        /// <param name="feature">The extended feature to check if it is set or not</param>
		public bool IsFeature2Set(LineCallFeature2 feature) 
		{
            // Defaults to false.
            bool result = false;
            // Null until the status has been queried.
            if (m_callStatus != null)
			{
                // This tests the extended feature mask, dwCallFeatures2, not dwCallFeatures.
                result = ((m_callStatus.dwCallFeatures2 & feature) != 0);
			}
			return result;
		}

		/// <summary>
		/// Converts the current state of this device to a string
		/// </summary>
		/// <param name="type">The type of description to return</param>
		/// <returns>A string with the current state</returns>
		public string ToString(int type)
		{
			// Type is compared against ToStringType values. Any other value yields an empty string
			// rather than an exception.
			switch (type)
			{
				case (int)ToStringType.TOSTRING_HANDLE:
					// The handle is shown in hex.
					return ((uint)m_hCall).ToString("x");
				case (int)ToStringType.TOSTRING_STATE:
					// The state shown is the cached m_state, which may lag behind the real call
					// until UpdateCallStatus or SetState refreshes it.
					return ((uint)m_hCall).ToString("x") + " / " + m_state;
				default:
					// Unknown type.
					return "";
			}
		}

		/// <summary>
		/// Called when a CallInfo event occurs on this call
		/// </summary>
		public virtual void OnCallInfoEvent(CTapiAppl.CallInfoEventArgs e)
		{

		}

		/// <summary>
		/// Called when a CallState event occurs on this call
		/// </summary>
		public virtual void OnCallStateEvent(CTapiAppl.CallStateEventArgs e)
		{
			// Is the call done?
			if (e.m_callState == LineCallState.LINECALLSTATE_IDLE)
			{
				// Get rid of the call
				Deallocate();
			}
		}

        /// <summary>
        /// The current state of this call
        /// </summary>
        public LineCallState State { get { return m_state; } }
		
		/// <summary>
		/// The handle of this call
		/// </summary>
        public IntPtr Handle { get { return m_hCall; } }
		
		/// <summary>
		/// The Call Information
		/// </summary>
		public linecallinfo CallInfo { get { return m_callInfo; } }
		
		/// <summary>
		/// The Call Status
		/// </summary>
		public linecallstatus CallStatus { get { return m_callStatus; } }
		
		/// <summary>
		/// A reference to the parent line, for convenience
		/// </summary>
        public CTapiLine ParentLine { get { return m_line; } }
		
		/// <summary>
		/// The parent Address of this call
		/// </summary>
        public CTapiAddress ParentAddress { get { return m_addr; } }
		
		/// <summary>
		/// The parent Address ID of this call
		/// </summary>
        public uint ParentAddressID { get { return m_addr.AddressID; } }
		
		/// <summary>
		/// The caller-ID of the remote party
		/// </summary>
        public partnerinfo CallerID { get { return m_callerID; } }
		
		/// <summary>
		/// The called-ID of the local party
		/// </summary>
        public partnerinfo CalledID { get { return m_calledID; } }
		
		/// <summary>
		/// The connected-ID of the local party
		/// </summary>
        public partnerinfo ConnectedID { get { return m_connectedID; } }
		
		/// <summary>
		/// The redirecting-ID of the local party
		/// </summary>
        public partnerinfo RedirectingID { get { return m_redirectingID; } }
		
		/// <summary>
		/// The redirection-ID of the remote party
		/// </summary>
        public partnerinfo RedirectionID { get { return m_redirectionID; } }
		
		/// <summary>
		/// True if this call is considered active, false otherwise
		/// </summary>
        public bool IsActive { get { return ((m_state & (LineCallState.LINECALLSTATE_OFFERING | LineCallState.LINECALLSTATE_ACCEPTED | LineCallState.LINECALLSTATE_DIALTONE | LineCallState.LINECALLSTATE_DIALING |
					LineCallState.LINECALLSTATE_RINGBACK | LineCallState.LINECALLSTATE_BUSY | LineCallState.LINECALLSTATE_CONNECTED | LineCallState.LINECALLSTATE_PROCEEDING | 
					LineCallState.LINECALLSTATE_DISCONNECTED)) != 0); } }
	}
}
