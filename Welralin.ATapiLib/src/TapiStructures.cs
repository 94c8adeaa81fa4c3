/*
 * Mirrors the fixed parts of the TAPI variable-size structures so that blocks filled by the Tapi32
 * query functions can be sized and read field by field. Most top-level ones begin with
 * dwTotalSize, which the caller sets to the block length, followed by dwNeededSize and dwUsedSize,
 * which TAPI fills. Text and arrays live after the fixed part and are located through Size and
 * Offset pairs counted in bytes. The entry classes have no size header and lie back to back in an
 * array inside their list structure, with their own offsets counting from the start of that
 * enclosing block.
 */
using System;
using System.Runtime.InteropServices;

namespace Welralin.ATapiLib
{
    // The variable-size TAPI structures. They are classes so that Marshal.PtrToStructure can fill
    // an existing object, and they hold TAPI's whole fixed part in its field order, because
    // Marshal.SizeOf of them sizes the buffers and steps through the entry arrays. Embedded
    // LINEDIALPARAMS, GUID and SYSTEMTIME members are spelled out field by field.

    /// <summary>
    /// LINEDEVCAPS: the capabilities of a line device (TAPI 2.2 layout).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class linedevcaps
    {
        /// <summary>
        /// Set by the caller to the length of the whole block before the call; TAPI writes no
        /// further than this.
        /// </summary>
        public uint dwTotalSize;
        /// <summary>
        /// Filled by TAPI with the length the complete result needs. When it exceeds dwTotalSize,
        /// the variable part was not filled, and the call has to be repeated with a block at least
        /// this large.
        /// </summary>
        public uint dwNeededSize;
        /// <summary>
        /// How much of the block TAPI actually wrote.
        /// </summary>
        public uint dwUsedSize;
        /// <summary>
        /// Like every string in this block, provider text is read with GetString at the block
        /// address plus its offset, using dwStringFormat.
        /// </summary>
        public uint dwProviderInfoSize;
        public uint dwProviderInfoOffset;
        public uint dwSwitchInfoSize;
        public uint dwSwitchInfoOffset;
        public uint dwPermanentLineID;
        /// <summary>
        /// For a Unicode line name of five characters this is 12 with the NUL included; GetString
        /// then reads 6 characters and drops the last.
        /// </summary>
        public uint dwLineNameSize;
        public uint dwLineNameOffset;
        /// <summary>
        /// Selects the Unicode or ANSI branch of GetString for every string in this block.
        /// </summary>
        public uint dwStringFormat;
        public uint dwAddressModes;
        /// <summary>
        /// Addresses on this line are numbered from 0 up to this count minus one. Those numbers are
        /// the addressID passed to lineGetAddressCaps and lineGetAddressStatus.
        /// </summary>
        public uint dwNumAddresses;
        public LineBearerMode dwBearerModes;
        public uint dwMaxRate;
        public LineMediaMode dwMediaModes;
        public uint dwGenerateToneModes;
        public uint dwGenerateToneMaxNumFreq;
        public uint dwGenerateDigitModes;
        public uint dwMonitorToneMaxNumFreq;
        public uint dwMonitorToneMaxNumEntries;
        public uint dwMonitorDigitModes;
        public uint dwGatherDigitsMinTimeout;
        public uint dwGatherDigitsMaxTimeout;
        public uint dwMedCtlDigitMaxListSize;
        public uint dwMedCtlMediaMaxListSize;
        public uint dwMedCtlToneMaxListSize;
        public uint dwMedCtlCallStateMaxListSize;
        public uint dwDevCapFlags;
        public uint dwMaxNumActiveCalls;
        public uint dwAnswerMode;
        public uint dwRingModes;
        public uint dwLineStates;
        public uint dwUUIAcceptSize;
        public uint dwUUIAnswerSize;
        public uint dwUUIMakeCallSize;
        public uint dwUUIDropSize;
        public uint dwUUISendUserUserInfoSize;
        public uint dwUUICallInfoSize;
        public uint dwMinDialPause;
        public uint dwMinDialSpeed;
        public uint dwMinDigitDuration;
        public uint dwMinWaitForDialtone;
        public uint dwMaxDialPause;
        public uint dwMaxDialSpeed;
        public uint dwMaxDigitDuration;
        public uint dwMaxWaitForDialtone;
        public uint dwDefaultDialPause;
        public uint dwDefaultDialSpeed;
        public uint dwDefaultDigitDuration;
        public uint dwDefaultWaitForDialtone;
        public uint dwNumTerminals;
        public uint dwTerminalCapsSize;
        public uint dwTerminalCapsOffset;
        public uint dwTerminalTextEntrySize;
        public uint dwTerminalTextSize;
        public uint dwTerminalTextOffset;
        public uint dwDevSpecificSize;
        public uint dwDevSpecificOffset;
        public uint dwLineFeatures;
        public uint dwSettableDevStatus;
        public uint dwDeviceClassesSize;
        public uint dwDeviceClassesOffset;
        /// <summary>
        /// The permanent line GUID, spelled out as four 32-bit parts totalling 16 bytes, closes the
        /// fixed part.
        /// </summary>
        public uint PermanentLineGuid0;
        public uint PermanentLineGuid1;
        public uint PermanentLineGuid2;
        public uint PermanentLineGuid3;
    }

    /// <summary>
    /// LINEDEVSTATUS: the current status of a line device.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class linedevstatus
    {
        public uint dwTotalSize;
        public uint dwNeededSize;
        public uint dwUsedSize;
        public uint dwNumOpens;
        public uint dwOpenMediaModes;
        public uint dwNumActiveCalls;
        public uint dwNumOnHoldCalls;
        public uint dwNumOnHoldPendCalls;
        public LineFeature dwLineFeatures;
        public uint dwNumCallCompletions;
        public uint dwRingMode;
        public uint dwSignalLevel;
        public uint dwBatteryLevel;
        public uint dwRoamMode;
        public LineDevStatus dwDevStatusFlags;
        public uint dwTerminalModesSize;
        public uint dwTerminalModesOffset;
        public uint dwDevSpecificSize;
        public uint dwDevSpecificOffset;
        public uint dwAvailableMediaModes;
        public uint dwAppInfoSize;
        public uint dwAppInfoOffset;
    }

    /// <summary>
    /// LINECALLINFO: the fixed information about a call (TAPI 2.2 layout).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class linecallinfo
    {
        public uint dwTotalSize;
        public uint dwNeededSize;
        public uint dwUsedSize;
        public IntPtr hLine;
        public uint dwLineDeviceID;
        public uint dwAddressID;
        public uint dwBearerMode;
        public uint dwRate;
        public uint dwMediaMode;
        public uint dwAppSpecific;
        /// <summary>
        /// Provider-assigned identifier of the call, the same for every application that sees it,
        /// unlike the call handle.
        /// </summary>
        public uint dwCallID;
        public uint dwRelatedCallID;
        public uint dwCallParamFlags;
        public uint dwCallStates;
        public uint dwMonitorDigitModes;
        public uint dwMonitorMediaModes;
        public uint dwDialPause;
        public uint dwDialSpeed;
        public uint dwDigitDuration;
        public uint dwWaitForDialtone;
        public uint dwOrigin;
        public uint dwReason;
        public uint dwCompletionID;
        public uint dwNumOwners;
        public uint dwNumMonitors;
        public uint dwCountryCode;
        public uint dwTrunk;
        /// <summary>
        /// Flags telling which parts of the caller's identity are known; the number and name pairs
        /// below are read only as far as these flags report them.
        /// </summary>
        public LineCallPartyID dwCallerIDFlags;
        /// <summary>
        /// Size in bytes of the caller number; a size of zero makes GetString return an empty
        /// string.
        /// </summary>
        public uint dwCallerIDSize;
        public uint dwCallerIDOffset;
        public uint dwCallerIDNameSize;
        public uint dwCallerIDNameOffset;
        /// <summary>
        /// The called, connected, redirection and redirecting parties repeat the same flags, number
        /// and name layout as the caller.
        /// </summary>
        public LineCallPartyID dwCalledIDFlags;
        public uint dwCalledIDSize;
        public uint dwCalledIDOffset;
        public uint dwCalledIDNameSize;
        public uint dwCalledIDNameOffset;
        public LineCallPartyID dwConnectedIDFlags;
        public uint dwConnectedIDSize;
        public uint dwConnectedIDOffset;
        public uint dwConnectedIDNameSize;
        public uint dwConnectedIDNameOffset;
        public LineCallPartyID dwRedirectionIDFlags;
        public uint dwRedirectionIDSize;
        public uint dwRedirectionIDOffset;
        public uint dwRedirectionIDNameSize;
        public uint dwRedirectionIDNameOffset;
        public LineCallPartyID dwRedirectingIDFlags;
        public uint dwRedirectingIDSize;
        public uint dwRedirectingIDOffset;
        public uint dwRedirectingIDNameSize;
        public uint dwRedirectingIDNameOffset;
        public uint dwAppNameSize;
        public uint dwAppNameOffset;
        public uint dwDisplayableAddressSize;
        public uint dwDisplayableAddressOffset;
        public uint dwCalledPartySize;
        public uint dwCalledPartyOffset;
        public uint dwCommentSize;
        public uint dwCommentOffset;
        public uint dwDisplaySize;
        public uint dwDisplayOffset;
        public uint dwUserUserInfoSize;
        public uint dwUserUserInfoOffset;
        public uint dwHighLevelCompSize;
        public uint dwHighLevelCompOffset;
        public uint dwLowLevelCompSize;
        public uint dwLowLevelCompOffset;
        public uint dwChargingInfoSize;
        public uint dwChargingInfoOffset;
        public uint dwTerminalModesSize;
        public uint dwTerminalModesOffset;
        public uint dwDevSpecificSize;
        public uint dwDevSpecificOffset;
        public uint dwCallTreatment;
        /// <summary>
        /// Call data set through lineSetCallData appears in this pair.
        /// </summary>
        public uint dwCallDataSize;
        public uint dwCallDataOffset;
        public uint dwSendingFlowspecSize;
        public uint dwSendingFlowspecOffset;
        public uint dwReceivingFlowspecSize;
        public uint dwReceivingFlowspecOffset;
    }

    /// <summary>
    /// LINECALLSTATUS: the current status of a call; the w fields are tStateEntryTime.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class linecallstatus
    {
        public uint dwTotalSize;
        public uint dwNeededSize;
        public uint dwUsedSize;
        /// <summary>
        /// Current state of the call; dwCallStateMode refines it, and its meaning depends on this
        /// state.
        /// </summary>
        public LineCallState dwCallState;
        public uint dwCallStateMode;
        public LineCallPrivilege dwCallPrivilege;
        /// <summary>
        /// The operations allowed on the call in its present state.
        /// </summary>
        public LineCallFeature dwCallFeatures;
        public uint dwDevSpecificSize;
        public uint dwDevSpecificOffset;
        public LineCallFeature2 dwCallFeatures2;
        /// <summary>
        /// Eight 16-bit fields in SYSTEMTIME order, 16 bytes in all, with wDayOfWeek between month
        /// and day.
        /// </summary>
        public ushort wYear;
        public ushort wMonth;
        public ushort wDayOfWeek;
        public ushort wDay;
        public ushort wHour;
        public ushort wMinute;
        public ushort wSecond;
        public ushort wMilliseconds;
    }

    /// <summary>
    /// LINECALLPARAMS: parameters for opening a line or making a call.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class linecallparams
    {
        /// <summary>
        /// Must equal the block length. The 44 uint fields give 176 bytes for the fixed part alone,
        /// and the value is larger when variable data follows.
        /// </summary>
        public uint dwTotalSize;
        public uint dwBearerMode;
        public uint dwMinRate;
        public uint dwMaxRate;
        public uint dwMediaMode;
        public uint dwCallParamFlags;
        public uint dwAddressMode;
        public uint dwAddressID;
        public uint dwDialPause;
        public uint dwDialSpeed;
        public uint dwDigitDuration;
        public uint dwWaitForDialtone;
        /// <summary>
        /// Each Size and Offset pair here locates variable data after the fixed part, counted from
        /// the start of the block; a zero size means nothing is supplied.
        /// </summary>
        public uint dwOrigAddressSize;
        public uint dwOrigAddressOffset;
        public uint dwDisplayableAddressSize;
        public uint dwDisplayableAddressOffset;
        public uint dwCalledPartySize;
        public uint dwCalledPartyOffset;
        public uint dwCommentSize;
        public uint dwCommentOffset;
        public uint dwUserUserInfoSize;
        public uint dwUserUserInfoOffset;
        public uint dwHighLevelCompSize;
        public uint dwHighLevelCompOffset;
        public uint dwLowLevelCompSize;
        public uint dwLowLevelCompOffset;
        public uint dwDevSpecificSize;
        public uint dwDevSpecificOffset;
        public uint dwPredictiveAutoTransferStates;
        public uint dwTargetAddressSize;
        public uint dwTargetAddressOffset;
        public uint dwSendingFlowspecSize;
        public uint dwSendingFlowspecOffset;
        public uint dwReceivingFlowspecSize;
        public uint dwReceivingFlowspecOffset;
        public uint dwDeviceClassSize;
        public uint dwDeviceClassOffset;
        public uint dwDeviceConfigSize;
        public uint dwDeviceConfigOffset;
        public uint dwCallDataSize;
        public uint dwCallDataOffset;
        public uint dwNoAnswerTimeout;
        public uint dwCallingPartyIDSize;
        public uint dwCallingPartyIDOffset;
    }

    /// <summary>
    /// LINETRANSLATEOUTPUT: the result of an address translation.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class linetranslateoutput
    {
        public uint dwTotalSize;
        public uint dwNeededSize;
        public uint dwUsedSize;
        /// <summary>
        /// The dialable string is the form to dial. The displayable one is meant for the user and
        /// may show a calling card by name instead of its digits.
        /// </summary>
        public uint dwDialableStringSize;
        public uint dwDialableStringOffset;
        public uint dwDisplayableStringSize;
        public uint dwDisplayableStringOffset;
        public uint dwCurrentCountry;
        public uint dwDestCountry;
        /// <summary>
        /// Flags describing what kind of number the input turned out to be.
        /// </summary>
        public uint dwTranslateResults;
    }

    /// <summary>
    /// LINECALLLIST: a list of call handles.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class linecalllist
    {
        public uint dwTotalSize;
        public uint dwNeededSize;
        public uint dwUsedSize;
        /// <summary>
        /// Number of call handles in the array that starts dwCallsOffset bytes into the block.
        /// </summary>
        public uint dwCallsNumEntries;
        public uint dwCallsSize;
        public uint dwCallsOffset;
    }

    /// <summary>
    /// LINETRANSLATECAPS: the dialing locations and calling cards.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class linetranslatecaps
    {
        public uint dwTotalSize;
        public uint dwNeededSize;
        public uint dwUsedSize;
        /// <summary>
        /// dwNumLocations linelocationentry records start at dwLocationListOffset and follow at
        /// Marshal.SizeOf steps. Their 17 uint fields make 68 bytes, so entry 2 starts at the list
        /// offset plus 136.
        /// </summary>
        public uint dwNumLocations;
        public uint dwLocationListSize;
        public uint dwLocationListOffset;
        /// <summary>
        /// Matches the dwPermanentLocationID of one entry; lineSetCurrentLocation takes such an ID.
        /// </summary>
        public uint dwCurrentLocationID;
        /// <summary>
        /// Calling cards follow the same pattern at dwCardListOffset, 44 bytes per linecardentry.
        /// </summary>
        public uint dwNumCards;
        public uint dwCardListSize;
        public uint dwCardListOffset;
        public uint dwCurrentPreferredCardID;
    }

    /// <summary>
    /// LINELOCATIONENTRY: one dialing location.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class linelocationentry
    {
        /// <summary>
        /// Offsets in this entry count from the start of the enclosing linetranslatecaps block, not
        /// from the entry itself.
        /// </summary>
        public uint dwPermanentLocationID;
        public uint dwLocationNameSize;
        public uint dwLocationNameOffset;
        public uint dwCountryCode;
        public uint dwCityCodeSize;
        public uint dwCityCodeOffset;
        /// <summary>
        /// Matches the dwPermanentCardID of one linecardentry in the same block.
        /// </summary>
        public uint dwPreferredCardID;
        public uint dwLocalAccessCodeSize;
        public uint dwLocalAccessCodeOffset;
        public uint dwLongDistanceAccessCodeSize;
        public uint dwLongDistanceAccessCodeOffset;
        public uint dwTollPrefixListSize;
        public uint dwTollPrefixListOffset;
        public uint dwCountryID;
        public uint dwOptions;
        public uint dwCancelCallWaitingSize;
        public uint dwCancelCallWaitingOffset;
    }

    /// <summary>
    /// LINECARDENTRY: one calling card.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class linecardentry
    {
        public uint dwPermanentCardID;
        public uint dwCardNameSize;
        public uint dwCardNameOffset;
        /// <summary>
        /// Only the count of digits in the card number is given; the digits themselves are not part
        /// of this structure.
        /// </summary>
        public uint dwCardNumberDigits;
        public uint dwSameAreaRuleSize;
        public uint dwSameAreaRuleOffset;
        public uint dwLongDistanceRuleSize;
        public uint dwLongDistanceRuleOffset;
        public uint dwInternationalRuleSize;
        public uint dwInternationalRuleOffset;
        public uint dwOptions;
    }

    /// <summary>
    /// LINECOUNTRYLIST: a list of countries.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class linecountrylist
    {
        public uint dwTotalSize;
        public uint dwNeededSize;
        public uint dwUsedSize;
        /// <summary>
        /// Entries of linecountryentry, 11 uint fields or 44 bytes each, start at
        /// dwCountryListOffset.
        /// </summary>
        public uint dwNumCountries;
        public uint dwCountryListSize;
        public uint dwCountryListOffset;
    }

    /// <summary>
    /// LINECOUNTRYENTRY: one country and its dialing rules.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class linecountryentry
    {
        /// <summary>
        /// String offsets in this entry count from the start of the enclosing linecountrylist
        /// block.
        /// </summary>
        public uint dwCountryID;
        public uint dwCountryCode;
        /// <summary>
        /// ID of the following country in TAPI's list, zero for the last one, so the whole list can
        /// be walked by repeated lineGetCountry calls.
        /// </summary>
        public uint dwNextCountryID;
        public uint dwCountryNameSize;
        public uint dwCountryNameOffset;
        public uint dwSameAreaRuleSize;
        public uint dwSameAreaRuleOffset;
        public uint dwLongDistanceRuleSize;
        public uint dwLongDistanceRuleOffset;
        public uint dwInternationalRuleSize;
        public uint dwInternationalRuleOffset;
    }

    /// <summary>
    /// LINEADDRESSCAPS: the capabilities of one address of a line (TAPI 2.2 layout).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class lineaddresscaps
    {
        /// <summary>
        /// The 57 uint fields make a 228-byte fixed part, the smallest dwTotalSize that holds it.
        /// </summary>
        public uint dwTotalSize;
        public uint dwNeededSize;
        public uint dwUsedSize;
        public uint dwLineDeviceID;
        /// <summary>
        /// The address string, read with GetString like the other strings.
        /// </summary>
        public uint dwAddressSize;
        public uint dwAddressOffset;
        public uint dwDevSpecificSize;
        public uint dwDevSpecificOffset;
        public uint dwAddressSharing;
        public uint dwAddressStates;
        public uint dwCallInfoStates;
        public uint dwCallerIDFlags;
        public uint dwCalledIDFlags;
        public uint dwConnectedIDFlags;
        public uint dwRedirectionIDFlags;
        public uint dwRedirectingIDFlags;
        public uint dwCallStates;
        public uint dwDialToneModes;
        public uint dwBusyModes;
        public uint dwSpecialInfo;
        public uint dwDisconnectModes;
        public uint dwMaxNumActiveCalls;
        public uint dwMaxNumOnHoldCalls;
        public uint dwMaxNumOnHoldPendingCalls;
        public uint dwMaxNumConference;
        public uint dwMaxNumTransConf;
        public uint dwAddrCapFlags;
        public uint dwCallFeatures;
        public uint dwRemoveFromConfCaps;
        public uint dwRemoveFromConfState;
        public uint dwTransferModes;
        public uint dwParkModes;
        public uint dwForwardModes;
        public uint dwMaxForwardEntries;
        public uint dwMaxSpecificEntries;
        public uint dwMinFwdNumRings;
        public uint dwMaxFwdNumRings;
        public uint dwMaxCallCompletions;
        public uint dwCallCompletionConds;
        public uint dwCallCompletionModes;
        public uint dwNumCompletionMessages;
        public uint dwCompletionMsgTextEntrySize;
        public uint dwCompletionMsgTextSize;
        public uint dwCompletionMsgTextOffset;
        public uint dwAddressFeatures;
        public uint dwPredictiveAutoTransferStates;
        public uint dwNumCallTreatments;
        public uint dwCallTreatmentListSize;
        public uint dwCallTreatmentListOffset;
        public uint dwDeviceClassesSize;
        public uint dwDeviceClassesOffset;
        public uint dwMaxCallDataSize;
        public uint dwCallFeatures2;
        public uint dwMaxNoAnswerTimeout;
        public uint dwConnectedModes;
        public uint dwOfferingModes;
        public uint dwAvailableMediaModes;
    }

    /// <summary>
    /// LINEADDRESSSTATUS: the current status of one address.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class lineaddressstatus
    {
        public uint dwTotalSize;
        public uint dwNeededSize;
        public uint dwUsedSize;
        public uint dwNumInUse;
        public uint dwNumActiveCalls;
        public uint dwNumOnHoldCalls;
        public uint dwNumOnHoldPendCalls;
        public uint dwAddressFeatures;
        public uint dwNumRingsNoAnswer;
        /// <summary>
        /// Number of forwarding entries in the array at dwForwardOffset.
        /// </summary>
        public uint dwForwardNumEntries;
        public uint dwForwardSize;
        public uint dwForwardOffset;
        public uint dwTerminalModesSize;
        public uint dwTerminalModesOffset;
        public uint dwDevSpecificSize;
        public uint dwDevSpecificOffset;
    }
}
