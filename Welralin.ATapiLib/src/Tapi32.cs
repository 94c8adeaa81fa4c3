/*
 * Declares the tapi32.dll entry points the library calls, plus a helper that reads strings out of
 * the memory blocks they fill. A line app handle from lineInitializeEx feeds the device-level
 * calls. A line handle from lineOpen feeds the address and status calls. Call handles from
 * lineMakeCall, a lineGetNewCalls list or the transfer and conference setups feed the call-level
 * calls. Query functions take an IntPtr to a caller-allocated block whose first field the caller
 * sets to its length, and GetString then pulls text from that block at the offsets it reports.
 */
using System;
using System.Runtime.InteropServices;

namespace Welralin.ATapiLib
{
	/// <summary>
	/// The TAPI 2.x functions of tapi32.dll that the library calls. Strings pass as UTF-16 through
	/// the W entry points.
	/// </summary>
	internal class Tapi32
	{
		/// <summary>
		/// The library name shared by every import in this class.
		/// </summary>
		private const string TAPI = "tapi32.dll";

		/// <summary>
		/// The LINECALLBACK of hidden-window mode.
		/// </summary>
		internal delegate void LineCallBack(uint dwDevice, uint dwMessage, uint dwInstance,
			uint dwParam1, uint dwParam2, uint dwParam3);

		/// <summary>
		/// Reads a string of size bytes, trailing NUL dropped, from a TAPI buffer.
		/// </summary>
		internal static string GetString(IntPtr ptr, int size, StringFormat format)
		{
			// A null block or a zero or negative size gives an empty string, so a field TAPI left
			// empty needs no check by the caller.
			if (ptr == IntPtr.Zero || size <= 0)
				return "";
			// Sizes are in bytes. For Unicode the count is halved into characters, so a size of 12
			// reads 6 characters, the last one being the NUL. Any other format reads size
			// single-byte characters.
			string s = format == StringFormat.STRINGFORMAT_UNICODE
				? Marshal.PtrToStringUni(ptr, size / 2)
				: Marshal.PtrToStringAnsi(ptr, size);
			// The terminator counted in the size comes back as a trailing NUL and is dropped here;
			// NULs inside the text stay.
			return s.TrimEnd('\0');
		}

		/// <summary>
		/// The callback delegate must stay referenced from managed code for as long as TAPI may
		/// call it, since a collected delegate leaves TAPI holding a dead pointer. apiVersion goes
		/// in as the highest version asked for and comes back as the one granted.
		/// </summary>
		[DllImport(TAPI, EntryPoint = "lineInitializeExW", CharSet = CharSet.Unicode)]
		internal static extern int lineInitializeEx(out IntPtr hLineApp, IntPtr hInstance, LineCallBack callback,
			string appName, out uint numDevs, ref uint apiVersion, ref lineinitializeexparams initParams);

		/// <summary>
		/// Waits up to timeout milliseconds for the next queued message when lineInitializeEx chose
		/// event notification instead of a callback.
		/// </summary>
		[DllImport(TAPI)]
		internal static extern int lineGetMessage(IntPtr hLineApp, out linemessage msg, uint timeout);

		[DllImport(TAPI)]
		internal static extern int lineShutdown(IntPtr hLineApp);

		[DllImport(TAPI, EntryPoint = "lineGetTranslateCapsW")]
		internal static extern int lineGetTranslateCaps(IntPtr hLineApp, uint apiVersion, IntPtr translateCaps);

		[DllImport(TAPI, EntryPoint = "lineGetCountryW")]
		internal static extern int lineGetCountry(uint countryID, uint apiVersion, IntPtr countryList);

		[DllImport(TAPI)]
		internal static extern int lineSetCurrentLocation(IntPtr hLineApp, uint location);

		[DllImport(TAPI, EntryPoint = "lineGetCallInfoW")]
		internal static extern int lineGetCallInfo(IntPtr hCall, IntPtr callInfo);

		[DllImport(TAPI)]
		internal static extern int lineGetCallStatus(IntPtr hCall, IntPtr callStatus);

		/// <summary>
		/// The version agreed here is the one to pass as apiVersion to lineOpen, lineGetDevCaps and
		/// lineGetAddressCaps for the same device.
		/// </summary>
		[DllImport(TAPI)]
		internal static extern LineErr lineNegotiateAPIVersion(IntPtr hLineApp, uint deviceID, uint apiLowVersion,
			uint apiHighVersion, out uint apiVersion, out lineextensionid extensionID);

		/// <summary>
		/// callParams is a formatted class, so it is marshaled as a pointer to its fields, and null
		/// passes a NULL pointer.
		/// </summary>
		[DllImport(TAPI, EntryPoint = "lineOpenW")]
		internal static extern LineErr lineOpen(IntPtr hLineApp, uint deviceID, out IntPtr hLine, uint apiVersion,
			uint extVersion, IntPtr callbackInstance, LineCallPrivilege privileges, LineMediaMode mediaModes,
			linecallparams callParams);

		[DllImport(TAPI)]
		internal static extern LineErr lineClose(IntPtr hLine);

		[DllImport(TAPI, EntryPoint = "lineGetDevCapsW")]
		internal static extern LineErr lineGetDevCaps(IntPtr hLineApp, uint deviceID, uint apiVersion,
			uint extVersion, IntPtr lineDevCaps);

		[DllImport(TAPI, EntryPoint = "lineGetLineDevStatusW")]
		internal static extern LineErr lineGetLineDevStatus(IntPtr hLine, IntPtr lineDevStatus);

		[DllImport(TAPI)]
		internal static extern LineErr lineSetStatusMessages(IntPtr hLine, LineDevState lineStates,
			LineAddressState addressStates);

		[DllImport(TAPI)]
		internal static extern LineErr lineGetStatusMessages(IntPtr hLine, out LineDevState lineStates,
			out LineAddressState addressStates);

		[DllImport(TAPI)]
		internal static extern LineErr lineGetNewCalls(IntPtr hLine, uint addressID, uint select, IntPtr callList);

		[DllImport(TAPI, EntryPoint = "lineTranslateAddressW", CharSet = CharSet.Unicode)]
		internal static extern LineErr lineTranslateAddress(IntPtr hLineApp, uint deviceID, uint apiVersion,
			string addressIn, uint card, uint translateOptions, IntPtr translateOutput);

		[DllImport(TAPI, EntryPoint = "lineTranslateDialogW", CharSet = CharSet.Unicode)]
		internal static extern LineErr lineTranslateDialog(IntPtr hLineApp, uint deviceID, uint apiVersion,
			IntPtr hwndOwner, string addressIn);

		/// <summary>
		/// A positive return is a request ID rather than an error; hCall becomes valid only when
		/// the matching LINE_REPLY reports success.
		/// </summary>
		[DllImport(TAPI, EntryPoint = "lineMakeCallW", CharSet = CharSet.Unicode)]
		internal static extern LineErr lineMakeCall(IntPtr hLine, out IntPtr hCall, string destAddress,
			uint countryCode, IntPtr callParams);

		[DllImport(TAPI)]
		internal static extern LineErr lineSwapHold(IntPtr hActiveCall, IntPtr hHeldCall);

		/// <summary>
		/// Frees the call handle, which must not be passed to any other function afterwards.
		/// </summary>
		[DllImport(TAPI)]
		internal static extern LineErr lineDeallocateCall(IntPtr hCall);

		[DllImport(TAPI)]
		internal static extern LineErr lineSetCallPrivilege(IntPtr hCall, LineCallPrivilege privilege);

		[DllImport(TAPI)]
		internal static extern LineErr lineSetMediaMode(IntPtr hCall, LineMediaMode mediaModes);

		[DllImport(TAPI)]
		internal static extern LineErr lineSetAppSpecific(IntPtr hCall, uint appSpecific);

		/// <summary>
		/// userUserInfo may be null with size 0 when no user-to-user information is sent, here and
		/// in lineAnswer.
		/// </summary>
		[DllImport(TAPI)]
		internal static extern LineErr lineDrop(IntPtr hCall, byte[] userUserInfo, uint size);

		[DllImport(TAPI)]
		internal static extern LineErr lineAnswer(IntPtr hCall, byte[] userUserInfo, uint size);

		[DllImport(TAPI, EntryPoint = "lineBlindTransferW", CharSet = CharSet.Unicode)]
		internal static extern LineErr lineBlindTransfer(IntPtr hCall, string destAddress, uint countryCode);

		[DllImport(TAPI, EntryPoint = "lineGenerateDigitsW", CharSet = CharSet.Unicode)]
		internal static extern LineErr lineGenerateDigits(IntPtr hCall, uint digitMode, string digits, uint duration);

		[DllImport(TAPI, EntryPoint = "lineRedirectW", CharSet = CharSet.Unicode)]
		internal static extern LineErr lineRedirect(IntPtr hCall, string destAddress, uint countryCode);

		[DllImport(TAPI, EntryPoint = "lineSetupTransferW")]
		internal static extern LineErr lineSetupTransfer(IntPtr hCall, out IntPtr hConsultCall, IntPtr callParams);

		/// <summary>
		/// hConsultCall is the one returned by lineSetupTransfer for the same hCall.
		/// </summary>
		[DllImport(TAPI)]
		internal static extern LineErr lineCompleteTransfer(IntPtr hCall, IntPtr hConsultCall, out IntPtr hConfCall,
			uint transferMode);

		[DllImport(TAPI, EntryPoint = "lineSetupConferenceW")]
		internal static extern LineErr lineSetupConference(IntPtr hCall, IntPtr hLine, out IntPtr hConfCall,
			out IntPtr hConsultCall, uint numParties, IntPtr callParams);

		[DllImport(TAPI)]
		internal static extern LineErr lineAddToConference(IntPtr hConfCall, IntPtr hConsultCall);

		[DllImport(TAPI, EntryPoint = "linePrepareAddToConferenceW")]
		internal static extern LineErr linePrepareAddToConference(IntPtr hConfCall, out IntPtr hConsultCall,
			IntPtr callParams);

		[DllImport(TAPI)]
		internal static extern LineErr lineSetCallData(IntPtr hCall, byte[] callData, uint size);

		[DllImport(TAPI, EntryPoint = "lineGetAddressCapsW")]
		internal static extern LineErr lineGetAddressCaps(IntPtr hLineApp, uint deviceID, uint addressID,
			uint apiVersion, uint extVersion, IntPtr addressCaps);

		[DllImport(TAPI, EntryPoint = "lineGetAddressStatusW")]
		internal static extern LineErr lineGetAddressStatus(IntPtr hLine, uint addressID, IntPtr addressStatus);
	}
}
