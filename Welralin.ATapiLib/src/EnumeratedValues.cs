/*
 * Declares 32-bit unsigned enumerations for line-device constants. The first five carry [Flags],
 * with one bit per member, so values can be combined with bitwise OR and tested with masks. The
 * rest are plain value sets, compared by equality. The uint base type lets a value be cast to and
 * from the raw uint fields of the interop structures.
 */
using System;


namespace Welralin.ATapiLib
{
    #region Flags    

    /// <summary>
    /// Each member is a distinct bit, so a combined value keeps every part; for example NOCIRCUIT |
    /// REORDER = 0x5.
    /// </summary>
    [Flags]
    public enum LineSpecialInfo : uint
    {
        LINESPECIALINFO_NOCIRCUIT = 0x00000001,
        LINESPECIALINFO_CUSTIRREG = 0x00000002,
        LINESPECIALINFO_REORDER = 0x00000004,
        LINESPECIALINFO_UNKNOWN = 0x00000008,
        LINESPECIALINFO_UNAVAIL = 0x00000010
    }

    [Flags]
    public enum LineTermDev : uint
    {
        LINETERMDEV_PHONE = 0x00000001,
        LINETERMDEV_HEADSET = 0x00000002,
        LINETERMDEV_SPEAKER = 0x00000004
    }

    /// <summary>
    /// Test with a mask: BUTTONS | DISPLAY = 0x05, and (mode &amp; LINETERMMODE_DISPLAY) != 0
    /// holds.
    /// </summary>
    [Flags]
    public enum LineTermMode : uint
    {
        LINETERMMODE_BUTTONS = 0x00000001,
        LINETERMMODE_LAMPS = 0x00000002,
        LINETERMMODE_DISPLAY = 0x00000004,
        LINETERMMODE_RINGER = 0x00000008,
        LINETERMMODE_HOOKSWITCH = 0x00000010,
        LINETERMMODE_MEDIATOLINE = 0x00000020,
        LINETERMMODE_MEDIAFROMLINE = 0x00000040,
        LINETERMMODE_MEDIABIDIRECT = 0x00000080
    }

    [Flags]
    public enum LineTranslateOption : uint
    {
        LINETRANSLATEOPTION_CARDOVERRIDE = 0x00000001,
        LINETRANSLATEOPTION_CANCELCALLWAITING = 0x00000002,
        LINETRANSLATEOPTION_FORCELOCAL = 0x00000004,
        LINETRANSLATEOPTION_FORCELD = 0x00000008
    }

    [Flags]
    public enum LineTranslateResult : uint
    {
        LINETRANSLATERESULT_CANONICAL = 0x00000001,
        LINETRANSLATERESULT_INTERNATIONAL = 0x00000002,
        LINETRANSLATERESULT_LONGDISTANCE = 0x00000004,
        LINETRANSLATERESULT_LOCAL = 0x00000008,
        LINETRANSLATERESULT_INTOLLLIST = 0x00000010,
        LINETRANSLATERESULT_NOTINTOLLLIST = 0x00000020,
        LINETRANSLATERESULT_DIALBILLING = 0x00000040,
        LINETRANSLATERESULT_DIALQUIET = 0x00000080,
        LINETRANSLATERESULT_DIALDIALTONE = 0x00000100,
        LINETRANSLATERESULT_DIALPROMPT = 0x00000200,
        LINETRANSLATERESULT_VOICEDETECT = 0x00000400,
        LINETRANSLATERESULT_NOTRANSLATION = 0x00000800
    }

    #endregion


    #region NotFlags    

    /// <summary>
    /// Without [Flags], ANY (3) equals NONE | LAST numerically, so compare with ==.
    /// HasFlag(LINEREMOVEFROMCONF_LAST) is also true for ANY.
    /// </summary>
    public enum LineRemoveFromConf : uint
    {
        LINEREMOVEFROMCONF_NONE = 0x00000001,
        LINEREMOVEFROMCONF_LAST = 0x00000002,
        LINEREMOVEFROMCONF_ANY = 0x00000003
    }

    /// <summary>
    /// The values are powers of two, but the enum lacks [Flags], so ToString prints a combined
    /// value as a bare number.
    /// </summary>
    public enum LineTermSharing : uint
    {
        LINETERMSHARING_PRIVATE = 0x00000001,
        LINETERMSHARING_SHAREDEXCL = 0x00000002,
        LINETERMSHARING_SHAREDCONF = 0x00000004
    }

    public enum LineToneMode : uint
    {
        LINETONEMODE_CUSTOM = 0x00000001,
        LINETONEMODE_RINGBACK = 0x00000002,
        LINETONEMODE_BUSY = 0x00000004,
        LINETONEMODE_BEEP = 0x00000008,
        LINETONEMODE_BILLING = 0x00000010
    }

    public enum LineTransferMode : uint
    {
        LINETRANSFERMODE_TRANSFER = 0x00000001,
        LINETRANSFERMODE_CONFERENCE = 0x00000002
    }


    /// <summary>
    /// The values run 1 to 4 rather than bits, so BINARY (4) is not a mask and a field holding one
    /// format is compared with ==.
    /// </summary>
    public enum StringFormat : uint
    {
        STRINGFORMAT_ASCII = 0x00000001,
        STRINGFORMAT_DBCS = 0x00000002,
        STRINGFORMAT_UNICODE = 0x00000003,
        STRINGFORMAT_BINARY = 0x00000004
    }

    #endregion
}
