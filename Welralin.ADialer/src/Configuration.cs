/*
 * Holds the dialer's user settings in memory and persists them under APPL_MAIN_KEY in the current
 * user's registry hive. The constructor sets defaults. Load overwrites each persisted field with
 * its stored value, or with a fallback when that value is absent. Save writes the same fields
 * back, creating the key if needed. Flags are stored as DWORD 0 or 1, enums and Keys as their
 * integer values, and the folder list as a multi-string. Other code reads and changes the internal
 * fields directly between Load and Save.
 */
using System.Windows.Forms;

using Microsoft.Win32;
using Welralin.AUtils;

namespace Welralin.ADialer
{
	public class Configuration
	{
		/// <summary>
		/// The numeric value is what gets persisted under VAL_OUTL_SEARCH, so reordering members
		/// changes the meaning of stored settings.
		/// </summary>
		public enum EOutlookSearch
		{ 
			searchDefault = 0,
			searchPrivate,
			searchAll
		};

		/// <summary>
		/// Persisted as an integer under VAL_LANGUAGE. langUndef is both the constructor default
		/// and the Load fallback when nothing is stored.
		/// </summary>
		public enum Language
		{
			langEnglish = 0,
			langGerman,
			langFrench,
			langItalian,
			langSpanish,
			langUndef
		};

        /// <summary>
        /// Persisted as an integer. auto, which is 0, is the default and the fallback.
        /// </summary>
        public enum RemoveAccessCode
        {
            auto = 0,
            alwaysRemove,
            neverRemove
        }

		/// <summary>
		/// Keys.None, which is 0, is both the constructor value and the Load fallback for each
		/// hotkey.
		/// </summary>
		public struct hotkeys
		{
			public Keys makeCall;
			public Keys answerCall;
			public Keys dropCall;
		};

        /// <summary>
        /// Only bActive, bTapiLibDebug and traceLevel round-trip through the registry. The two file
        /// names always keep their constructor values.
        /// </summary>
        public struct loggingsettings
        {
            public bool bActive;
            public bool bTapiLibDebug;
            public string strDialerLogFile;
            public string strTapiLibLogFile;
            public CLog.TraceLevel traceLevel;
        };

		/// <summary>
		/// Every default here equals the fallback Load passes to GetValue, so a fresh object and a
		/// registry key with missing values end up with the same settings.
		/// </summary>
		public Configuration()
		{
			m_bInCalls = m_bOutCalls = true;
			m_deviceID = 0;
            m_lineNumber = "";
			m_bUseHotkeys = false;
			m_hotkeys.makeCall = m_hotkeys.answerCall = m_hotkeys.dropCall = Keys.None;
            m_bTranslateAddress = true;
			m_bConnOutlookIn = m_bConnOutlookOut = true;
			m_bAutoOpenContact = false;
			m_bAutoCloseContact = true;
			m_autoCloseContactTime = 60;	// seconds
			m_bAutoStart = true;
			m_outlookSearch = EOutlookSearch.searchDefault;
			m_bUseAutoClose = true;
			m_autoCloseTime = 20;
			m_bUseAutoCloseIdle = true;
			m_autoCloseIdleTime = 3;
			m_bUseRingingTone = false;
			m_ringingTone = "";
            m_locationID = 0;
            m_intNumLen = 6;
            m_pbxBaseNum = "";
            m_lineProviderInfo = "";
            m_language = Language.langUndef;
            // An empty array rather than null, matching the Load fallback.
            m_folders = new string[0];
            m_logging.bActive = true;
            // The log file names begin with a backslash and are neither read from nor written to
            // the registry.
            m_logging.strDialerLogFile = "\\edial.log";
            m_logging.strTapiLibLogFile = "\\atapilib.log";
            m_logging.bTapiLibDebug = true;
            m_logging.traceLevel = CLog.TraceLevel.Verbose;
            m_tcpPort = 19444;
            m_removeAccessCode = RemoveAccessCode.auto;
		}

		/// <summary>
		/// Returns true when the key exists, after replacing every persisted field. When the key is
		/// missing, it shows a message, returns false and leaves the defaults in place. The direct
		/// casts expect the registry types Save writes: DWORD for numbers and flags, string for
		/// text.
		/// </summary>
		internal bool Load()
		{
			RegistryKey key = Registry.CurrentUser.OpenSubKey(APPL_MAIN_KEY);

			if (key != null)
			{
				// Any nonzero DWORD reads as true, so a stored 2 gives true. Only 0 gives false.
				m_bAutoStart = (int)key.GetValue(VAL_AUTOSTART, 1) != 0;
				m_bInCalls = (int)key.GetValue(VAL_INCOMING_CALLS, 1) != 0;
				m_bOutCalls = (int)key.GetValue(VAL_OUTGOING_CALLS, 1) != 0;
				m_bConnOutlookIn = (int)key.GetValue(VAL_OUTLOOK_CONN_IN, 1) != 0;
				m_bConnOutlookOut = (int)key.GetValue(VAL_OUTLOOK_CONN_OUT, 1) != 0;
				m_bAutoOpenContact = (int)key.GetValue(VAL_AUTO_OPEN_CONTACT, 0) != 0;
				m_bAutoCloseContact = (int)key.GetValue(VAL_AUTO_CLOSE_CONTACT, 1) != 0;
				m_autoCloseContactTime = (int)key.GetValue(VAL_AUTO_CLOSE_CONTACT_TIME, 60);
				m_deviceID = (int)key.GetValue(VAL_LINE_ID, 0);
				m_locationID = (int)key.GetValue(VAL_LOCATION_ID, 0);
				m_bUseHotkeys = (int)key.GetValue(VAL_USE_HOTKEYS, 0) != 0;
				// A Keys value can carry modifier bits, so Control plus F9 is stored as the single
				// integer 0x20000 + 0x78 = 131192 and restored unchanged.
				m_hotkeys.makeCall = (Keys)(int)key.GetValue(VAL_HOTKEY_DIAL, 0);
				m_hotkeys.answerCall = (Keys)(int)key.GetValue(VAL_HOTKEY_ANSWER, 0);
				m_hotkeys.dropCall = (Keys)(int)key.GetValue(VAL_HOTKEY_DROP, 0);
				m_logging.bActive = (int)key.GetValue(VAL_USE_LOGGING, 1) != 0;
				m_logging.bTapiLibDebug = (int)key.GetValue(VAL_LOG_TAPI, 1) != 0;
                m_logging.traceLevel = (CLog.TraceLevel)key.GetValue(VAL_LOG_LEVEL, (int)CLog.TraceLevel.Verbose);
                m_outlookSearch = (EOutlookSearch)key.GetValue(VAL_OUTL_SEARCH, 0);
				m_bUseAutoClose = (int)key.GetValue(VAL_USE_AUTO_CLOSE, 1) != 0;
				m_autoCloseTime = (int)key.GetValue(VAL_AUTO_CLOSE_TIME, 20);
				m_bUseAutoCloseIdle = (int)key.GetValue(VAL_USE_AUTO_CLOSE_IDLE, 1) != 0;
				m_autoCloseIdleTime = (int)key.GetValue(VAL_AUTO_CLOSE_IDLE_TIME, 3);
				m_bUseRingingTone = (int)key.GetValue(VAL_USE_RING_TONE, 0) != 0;
				m_ringingTone = (string)key.GetValue(VAL_RING_TONE, "");
				m_bTranslateAddress = (int)key.GetValue(VAL_TRANSLATE_ADDR, 1) != 0;
				m_intNumLen = (int)key.GetValue(VAL_INT_NUM_LENGTH, 6);
				m_pbxBaseNum = (string)key.GetValue(VAL_PBX_BASE, "");
				// An out-of-range stored number is not rejected. The cast yields a Language value
				// with no named member.
				m_language = (Language)((int)key.GetValue(VAL_LANGUAGE, (int)Language.langUndef));
                // Read back as a multi-string. A missing value yields an empty array.
                m_folders = (string[])(key.GetValue(VAL_OUTL_FOLDERS, new string[0]));
                m_lineNumber = (string)key.GetValue(VAL_LINE_NUMBER, "");
                m_lineProviderInfo = (string)key.GetValue(VAL_LINE_PROVIDER_INFO, "");
                // Convert.ToInt32 is used instead of a cast, so a port stored as the string
                // "19444" is accepted as well as a DWORD.
                m_tcpPort = System.Convert.ToInt32(key.GetValue(VAL_TCP_PORT, 19444));
                m_removeAccessCode = (RemoveAccessCode)key.GetValue(VAL_REMOVE_ACCESS_CODE, (int)RemoveAccessCode.auto);
				
				key.Close();
				return true;
			}
			else
				MessageBox.Show(ADialer.m_resMan.GetString("ResMsg28"), "Office eDial");
			return false;
		}

		/// <summary>
		/// Opens the key writable or creates it, then writes every field Load reads, so a following
		/// Load restores the same values. If the key can be neither opened nor created, it shows an
		/// error and writes nothing.
		/// </summary>
		internal void Save()
		{
			RegistryKey key = Registry.CurrentUser.OpenSubKey(APPL_MAIN_KEY, true);

			if (key == null)
				key = Registry.CurrentUser.CreateSubKey(APPL_MAIN_KEY);

			if (key != null)
			{
				// Flags are written as DWORD 1 or 0, the form that Load's nonzero test expects.
				key.SetValue(VAL_AUTOSTART, m_bAutoStart ? 1 : 0);
				key.SetValue(VAL_INCOMING_CALLS, m_bInCalls ? 1 : 0);
				key.SetValue(VAL_OUTGOING_CALLS, m_bOutCalls ? 1 : 0);
				key.SetValue(VAL_OUTLOOK_CONN_IN, m_bConnOutlookIn ? 1 : 0);
				key.SetValue(VAL_OUTLOOK_CONN_OUT, m_bConnOutlookOut ? 1 : 0);
				key.SetValue(VAL_AUTO_OPEN_CONTACT, m_bAutoOpenContact ? 1 : 0);
				key.SetValue(VAL_AUTO_CLOSE_CONTACT, m_bAutoCloseContact ? 1 : 0);
				key.SetValue(VAL_AUTO_CLOSE_CONTACT_TIME, m_autoCloseContactTime);
				key.SetValue(VAL_LINE_ID, m_deviceID);
				key.SetValue(VAL_LOCATION_ID, m_locationID);
				key.SetValue(VAL_USE_HOTKEYS, m_bUseHotkeys ? 1 : 0);
				key.SetValue(VAL_HOTKEY_DIAL, (int)m_hotkeys.makeCall);
				key.SetValue(VAL_HOTKEY_ANSWER, (int)m_hotkeys.answerCall);
				key.SetValue(VAL_HOTKEY_DROP, (int)m_hotkeys.dropCall);
				key.SetValue(VAL_USE_LOGGING, m_logging.bActive ? 1 : 0);
				key.SetValue(VAL_LOG_TAPI, m_logging.bTapiLibDebug ? 1 : 0);
                key.SetValue(VAL_LOG_LEVEL, (int)m_logging.traceLevel);
				key.SetValue(VAL_OUTL_SEARCH, (int)m_outlookSearch);
				key.SetValue(VAL_USE_AUTO_CLOSE, m_bUseAutoClose ? 1 : 0);
				key.SetValue(VAL_AUTO_CLOSE_TIME, m_autoCloseTime);
				key.SetValue(VAL_USE_AUTO_CLOSE_IDLE, m_bUseAutoCloseIdle ? 1 : 0);
				key.SetValue(VAL_AUTO_CLOSE_IDLE_TIME, m_autoCloseIdleTime);
				key.SetValue(VAL_USE_RING_TONE, m_bUseRingingTone ? 1 : 0);
				// RegistryKey.SetValue throws on a null value, so the string fields must be
				// non-null when Save runs.
				key.SetValue(VAL_RING_TONE, m_ringingTone);
				key.SetValue(VAL_LANGUAGE, (int)m_language);
				key.SetValue(VAL_TRANSLATE_ADDR, m_bTranslateAddress ? 1 : 0);
				key.SetValue(VAL_INT_NUM_LENGTH, m_intNumLen);
				key.SetValue(VAL_PBX_BASE, m_pbxBaseNum);
				// A string array is written as a multi-string value.
				key.SetValue(VAL_OUTL_FOLDERS, m_folders);
                key.SetValue(VAL_LINE_NUMBER, m_lineNumber);
                key.SetValue(VAL_LINE_PROVIDER_INFO, m_lineProviderInfo);
                key.SetValue(VAL_TCP_PORT, m_tcpPort);
                key.SetValue(VAL_REMOVE_ACCESS_CODE, (int)m_removeAccessCode);

				key.Close();
			}
			else
				MessageBox.Show(ADialer.m_resMan.GetString("ResMsg29"), ADialer.strCaptionError);
		}

		// members
		internal int m_deviceID;
        internal string m_lineNumber;
        internal string m_lineProviderInfo;
		internal bool m_bInCalls, m_bOutCalls;
		internal loggingsettings m_logging;
        internal hotkeys m_hotkeys;
		internal bool m_bTranslateAddress;
		internal bool m_bUseHotkeys;
		internal bool m_bConnOutlookIn, m_bConnOutlookOut;
		internal bool m_bAutoStart;
		internal int m_locationID;
		internal EOutlookSearch m_outlookSearch;
		internal bool m_bUseAutoClose;
		internal bool m_bUseAutoCloseIdle;
		internal int m_autoCloseTime;				// auto close time (in second)
		internal int m_autoCloseIdleTime;
		internal bool m_bUseRingingTone;
		internal string m_ringingTone;
		internal Language m_language;
		internal bool m_bAutoOpenContact;
		internal bool m_bAutoCloseContact;
		internal int m_autoCloseContactTime;		// in seconds
		internal int m_intNumLen;
		internal string m_pbxBaseNum;
		internal string[] m_folders;
        internal int m_tcpPort;
        internal RemoveAccessCode m_removeAccessCode;

        /// <summary>
        /// The path is relative to HKEY_CURRENT_USER. Each VAL_ constant below names one value
        /// under it, and renaming a constant makes Load fall back to the default for that setting.
        /// </summary>
        public const string APPL_MAIN_KEY = @"Software\Welralin\eDial";
		public const string VAL_AUTOSTART = @"AutoStart";
		public const string VAL_INCOMING_CALLS = @"IncomingCalls";
		public const string VAL_OUTGOING_CALLS = @"OutgoingCalls";
		public const string VAL_OUTLOOK_CONN_IN = @"OutlookConnIncoming";
		public const string VAL_OUTLOOK_CONN_OUT = @"OutlookConnOutgoing";
		public const string VAL_AUTO_OPEN_CONTACT = @"AutoOpenContact";
		public const string VAL_AUTO_CLOSE_CONTACT = @"AutoCloseContact";
		public const string VAL_AUTO_CLOSE_CONTACT_TIME = @"AutoCloseContactTime";
		/// <summary>
		/// This value holds m_deviceID.
		/// </summary>
		public const string VAL_LINE_ID = @"PermLineID";
        public const string VAL_LINE_NUMBER = @"LineNumber";
		public const string VAL_LINE_PROVIDER_INFO = @"ProviderInfo";
		public const string VAL_TRANSLATE_ADDR = @"TranslateAddress";
        public const string VAL_LOCATION_ID = @"LocationID";

		public const string VAL_USE_HOTKEYS = @"HotkeysActive";
		public const string VAL_HOTKEY_DIAL = @"HotkeyDial";
		public const string VAL_HOTKEY_ANSWER = @"HotkeyAnswer";
		public const string VAL_HOTKEY_DROP = @"HotkeyDrop";

		public const string VAL_USE_LOGGING = @"LoggingActive";
		public const string VAL_LOG_LEVEL = @"LogLevel";
        public const string VAL_LOG_TAPI = @"LogTapi";

		public const string VAL_OUTL_SEARCH = @"OutlookSearch";
		public const string VAL_USE_RING_TONE = @"UseRingingTone";
		public const string VAL_RING_TONE = @"RingingTone";
		public const string VAL_USE_AUTO_CLOSE = @"UseAutoClose";
		public const string VAL_AUTO_CLOSE_TIME = @"AutoCloseTime";
		public const string VAL_USE_AUTO_CLOSE_IDLE = @"UseAutoCloseIdle";
		public const string VAL_AUTO_CLOSE_IDLE_TIME = @"AutoCloseIdleTime";
		public const string VAL_INT_NUM_LENGTH = @"IntNumbLength";
		public const string VAL_PBX_BASE = @"PbxBase";
		public const string VAL_LANGUAGE = @"Language";
		public const string VAL_OUTL_FOLDERS = @"OutlookFolders";
        public const string VAL_TCP_PORT = @"TcpPort";
        public const string VAL_REMOVE_ACCESS_CODE = @"RemoveAccessCode";
        
	}
}
