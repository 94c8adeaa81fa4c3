/*
 * Declares fixed, sequential memory layouts for exchanging line data with unmanaged code.
 * Variable-length text is not stored inline; size/offset pairs locate it. With no string or char
 * fields, CharSet.Auto changes nothing. Several headers begin with total, needed and used size
 * counters ahead of their variable part.
 */
using System;
using System.Runtime.InteropServices;

namespace Welralin.ATapiLib
{
    /// <summary>
    /// Four uints form a 16-byte identifier.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct lineextensionid
    {
        public uint dwExtensionID0;
        public uint dwExtensionID1;
        public uint dwExtensionID2;
        public uint dwExtensionID3;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct lineforward
    {
        public LineForwardMode dwForwardMode;
        public uint dwCallerAddressSize;
        public uint dwCallerAddressOffset;
        public uint dwDestCountryCode;
        public uint dwDestAddressSize;
        public uint dwDestAddressOffset;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct lineforwardlist
    {
        public uint dwTotalSize;
        public uint dwNumEntries;
        /// <summary>
        /// This field has no access modifier, so it is private, but it still takes part in the
        /// layout, directly after the two counters.
        /// </summary>
        lineforward ForwardList;
    }


    /// <summary>
    /// The header is six uints (24 bytes), followed by 1024 inline bytes, so Marshal.SizeOf gives
    /// 1048.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct varstring
    {
        public uint dwTotalSize;
        public uint dwNeededSize;
        public uint dwUsedSize;
        public uint dwStringFormat;
        public uint dwStringSize;
        public uint dwStringOffset;
        /// <summary>
        /// ByValArray copies exactly SizeConst bytes inline. The managed array should therefore
        /// hold 1024 elements before marshaling.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
        public byte[] buffer;
    }


    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct linetermcaps
    {
        /// <summary>
        /// These fields are raw uints, not enum types, so callers cast them before testing enum
        /// members.
        /// </summary>
        public uint dwTermDev;
        public uint dwTermModes;
        public uint dwTermSharing;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct lineproviderentry
    {
        public uint dwPermanentProviderID;
        public uint dwProviderFilenameSize;
        public uint dwProviderFilenameOffset;
    }

    /// <summary>
    /// This is only the header. The dwNumProviders entries are located through
    /// dwProviderListOffset. Each lineproviderentry is three uints (12 bytes), so 3 entries span 36
    /// bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct lineproviderlist
    {
        public uint dwTotalSize;
        public uint dwNeededSize;
        public uint dwUsedSize;
        public uint dwNumProviders;
        public uint dwProviderListSize;
        public uint dwProviderListOffset;
    } 
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct linegeneratetone
    {
        public uint dwFrequency;
        public uint dwCadenceOn;
        public uint dwCadenceOff;
        public uint dwVolume;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct linemonitortone
    {
        public uint dwAppSpecific;
        public uint dwDuration;
        public uint dwFrequency1;
        public uint dwFrequency2;
        public uint dwFrequency3;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct linedialparams
    {
        public uint dwDialPause;
        public uint dwDialSpeed;
        public uint dwDigitDuration;
        public uint dwWaitForDialtone;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct linecalltreatmententry
    {
        public LineCallTreatment dwCallTreatmentID;
        public uint dwCallTreatmentNameSize;
        public uint dwCallTreatmentNameOffset;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct linemessage
    {
        /// <summary>
        /// The two uints fill 8 bytes. The four IntPtr fields that follow make the struct 24 bytes
        /// in a 32-bit process and 40 bytes in a 64-bit one.
        /// </summary>
        public uint hDevice;
        public uint dwMessageID;
        public IntPtr dwCallbackInstance;
        public IntPtr dwParam1;
        public IntPtr dwParam2;
        public IntPtr dwParam3;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct lineappinfo
    {
        public uint dwMachineNameSize;
        public uint dwMachineNameOffset;
        public uint dwUserNameSize;
        public uint dwUserNameOffset;
        public uint dwModuleFilenameSize;
        public uint dwModuleFilenameOffset;
        public uint dwFriendlyNameSize;
        public uint dwFriendlyNameOffset;
        public LineMediaMode dwMediaModes;
        public uint dwAddressID;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct lineinitializeexparams
    {
        public uint dwTotalSize;
        public uint dwNeededSize;
        public uint dwUsedSize;
        public LineInitializeExOptions dwOptions;
        /// <summary>
        /// Because hEvent is an IntPtr, this struct's size and the offset of dwCompletionKey depend
        /// on process bitness.
        /// </summary>
        public IntPtr hEvent;
        public uint dwCompletionKey;
    }
}
