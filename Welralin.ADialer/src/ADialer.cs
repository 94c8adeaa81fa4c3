using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Outlook = Microsoft.Office.Interop.Outlook;
using Welralin.AUtils;
using Welralin.ATapiLib;

namespace Welralin.ADialer
{
	/// <summary>
	/// The tray dialer: it owns the settings, the TAPI line, the popup, the call lists and the
	/// remoting endpoint. Its window is never shown; it receives the TAPI events handed over
	/// from the library's event thread, and the hotkeys.
	/// </summary>
	public class ADialer : Form
	{
		/// <summary>
		/// An Outlook contact found for a number.
		/// </summary>
		public class Contact
		{
			public string fullName;
			public string number;
			public string companyName;
			public string entryID;
		}

		#region static members

		public static CLog log = new CLog();
		public static ResourceManager m_resMan = new ResourceManager("ADialer.Resources.Strings", typeof(ADialer).Assembly);

		public static string strIdle, strOffering, strDialtone, strDialing, strProceeding, strAlerting, strBusy,
			strConnected, strHeld, strOnHold, strDisconnected, strIncomingCall, strOutgoingCall,
			strBtnAnswerText, strBtnDialText, strBtnHangUpText, strCaptionError, strCaptionInfo;

		// the cultures of Configuration.Language, in its order
		private static readonly string[] CULTURES = { "en", "de", "fr", "it", "es" };

		private const string APPL_NAME = "Welralin eDial";
		private const string RUN_KEY = @"Software\Microsoft\Windows\CurrentVersion\Run";
		private const string CALL_LIST_FILE = "calllists.dat";

		#endregion

		#region private fields

		private Configuration m_config = new Configuration();
		private CTapiAppl m_tapiAppl = new CTapiAppl();
		private CTapiLine m_line;
		private Popup m_popup;
		private ConfigForm m_configForm;
		private CallList[] m_callListForms = new CallList[3];
		private ArrayList[] m_callLists = { new ArrayList(), new ArrayList(), new ArrayList() };
		private EdialCommServer m_commServer;
		private NotifyIcon m_notifyIcon;
		private MenuItem m_menuDial, m_menuSettings;
		private Icon m_iconIdle, m_iconActive;
		private Outlook.Application m_outlook;
		private Outlook.NameSpace m_mapi;
		private string m_dataDir;

		#endregion

		public int m_defaultCultureIdx;

		public Configuration Config { get { return m_config; } }
		public CTapiAppl TapiAppl { get { return m_tapiAppl; } }
		public CTapiLine Line { get { return m_line; } }
		internal Popup PopupWindow { get { return m_popup; } }
		internal NotifyIcon TrayIcon { get { return m_notifyIcon; } }

		[STAThread]
		public static void Main()
		{
			Application.EnableVisualStyles();
			ADialer dialer = new ADialer();
			dialer.Start();
			Application.Run();
		}

		public ADialer()
		{
			ShowInTaskbar = false;
			Text = APPL_NAME;
			m_dataDir = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Welralin"), "eDial");
			Directory.CreateDirectory(m_dataDir);
		}

		#region start and exit

		/// <summary>
		/// Starts the dialer: settings, language, logging, TAPI and the line, tray icon, popup,
		/// call lists and the remoting endpoint.
		/// </summary>
		public void Start()
		{
			CreateHandle();

			string uiLanguage = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
			m_defaultCultureIdx = Math.Max(0, Array.IndexOf(CULTURES, uiLanguage));
			SetLanguage(m_defaultCultureIdx);
			if (!m_config.Load())
				m_config.Save();
			if (m_config.m_language != Configuration.Language.langUndef)
				SetLanguage((int)m_config.m_language);

			ApplyLogging();
			log.Entry(CLog.TraceLevel.Info, "ADialer: starting...");

			LineErr err = m_tapiAppl.Init(APPL_NAME, Handle, 0x00020000, LineInitializeExOptions.LINEINITIALIZEEXOPTION_USEEVENT);
			if (err != LineErr.SUCCESS)
			{
				log.Entry(CLog.TraceLevel.Error, "ADialer: TAPI could not be initialised: " + err);
			}
			m_tapiAppl.AppNewCallEvent += new CTapiAppl.AppNewCallEventHandler(OnAppNewCall);
			m_tapiAppl.CallStateEvent += new CTapiAppl.CallStateEventHandler(OnCallState);
			m_tapiAppl.CallInfoEvent += new CTapiAppl.CallInfoEventHandler(OnCallInfo);

			m_popup = new Popup(this);
			CreateTrayIcon();
			LoadCallLists();
			if (err == LineErr.SUCCESS)
				OpenLine();

			m_commServer = new EdialCommServer();
			m_commServer.Init(new CommObject(this), m_config.m_tcpPort);
			RegisterHotkeys();
			UpdateMenuItems(true);
			log.Entry(CLog.TraceLevel.Info, "ADialer: started");
		}

		/// <summary>
		/// Shuts everything down, saves the settings and the call lists and ends the program.
		/// </summary>
		public void Exit()
		{
			log.Entry(CLog.TraceLevel.Info, "ADialer: exiting...");
			UnregisterHotkeys();
			m_commServer.Shutdown();
			for (int i = 0; i < m_callListForms.Length; i++)
				if (m_callListForms[i] != null)
					m_callListForms[i].Close();
			if (m_configForm != null)
				m_configForm.Close();
			m_popup.Dispose();
			m_notifyIcon.Visible = false;
			m_notifyIcon.Dispose();
			CloseLine();
			m_tapiAppl.ShutDown();
			m_config.Save();
			SaveCallLists();
			log.Entry(CLog.TraceLevel.Info, "ADialer: exited");
			m_tapiAppl.StopLogging();
			log.StopLogging();
			Dispose();
			Application.ExitThread();
		}

		private void SetLanguage(int idx)
		{
			Thread.CurrentThread.CurrentUICulture = new CultureInfo(CULTURES[idx]);
			strIdle = m_resMan.GetString("ResStateIdle");
			strOffering = m_resMan.GetString("ResStateOffering");
			strDialtone = m_resMan.GetString("ResStateDialtone");
			strDialing = m_resMan.GetString("ResStateDialing");
			strProceeding = m_resMan.GetString("ResStateProceeding");
			strAlerting = m_resMan.GetString("ResStateAlerting");
			strBusy = m_resMan.GetString("ResStateBusy");
			strConnected = m_resMan.GetString("ResStateConnected");
			strHeld = m_resMan.GetString("ResStateHeld");
			strOnHold = m_resMan.GetString("ResStateOnHold");
			strDisconnected = m_resMan.GetString("ResStateDisconnected");
			strIncomingCall = m_resMan.GetString("ResTitleIncomingCall");
			strOutgoingCall = m_resMan.GetString("ResTitleOutgoingCall");
			strBtnAnswerText = m_resMan.GetString("ResBtnAnswer");
			strBtnDialText = m_resMan.GetString("ResBtnDial");
			strBtnHangUpText = m_resMan.GetString("ResBtnHangUp");
			strCaptionError = m_resMan.GetString("ResCaptionError");
			strCaptionInfo = m_resMan.GetString("ResCaptionInfo");
		}

		private string DataFile(string name)
		{
			return Path.Combine(m_dataDir, name.TrimStart('\\', '/'));
		}

		private void ApplyLogging()
		{
			Configuration.loggingsettings logging = m_config.m_logging;
			log.StopLogging();
			m_tapiAppl.StopLogging();
			if (!logging.bActive)
				return;
			string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
			log.Init(logging.traceLevel, DataFile(logging.strDialerLogFile), APPL_NAME + " version " + version,
				"----------------------------------------");
			if (logging.bTapiLibDebug)
				m_tapiAppl.InitLogging(logging.traceLevel, DataFile(logging.strTapiLibLogFile));
		}

		#endregion

		#region line

		/// <summary>
		/// The configured line: the permanent line ID, and the number and provider info when they
		/// are stored, which tell lines with the same ID apart.
		/// </summary>
		private CTapiLine FindConfiguredLine()
		{
			if (m_config.m_deviceID == 0)
				return null;
			CTapiLine line = m_tapiAppl.GetLineByPermanentID((uint)m_config.m_deviceID);
			if (m_config.m_lineNumber.Length > 0 && m_config.m_lineProviderInfo.Length > 0)
			{
				CTapiLine byNumber = m_tapiAppl.GetLineByNumber(m_config.m_lineNumber, m_config.m_lineProviderInfo);
				if (byNumber != null && (int)byNumber.PermanentLineID == m_config.m_deviceID)
					line = byNumber;
			}
			return line;
		}

		private void OpenLine()
		{
			m_line = FindConfiguredLine();
			if (m_line == null)
			{
				log.Entry(CLog.TraceLevel.Warning, "ADialer: no line configured or the configured line is missing");
				return;
			}
			LineErr err = m_line.Open(LineCallPrivilege.LINECALLPRIVILEGE_OWNER, LineMediaMode.LINEMEDIAMODE_INTERACTIVEVOICE, 0, 0, null);
			if (err != LineErr.SUCCESS)
			{
				log.Entry(CLog.TraceLevel.Error, "ADialer: the line could not be opened: " + err);
			}
		}

		private void CloseLine()
		{
			if (m_line != null && m_line.IsOpen)
				m_line.Close();
			m_line = null;
		}

		// TAPI events arrive on the library's event thread and go on to the popup on the UI thread.
		private void OnAppNewCall(object sender, CTapiAppl.AppNewCallEventArgs e)
		{
			if (e.m_line != m_line || e.m_call == null)
				return;
			CTapiCall call = e.m_call;
			BeginInvoke(new MethodInvoker(delegate { m_popup.OnNewCall(call); }));
		}

		private void OnCallState(object sender, CTapiAppl.CallStateEventArgs e)
		{
			if (e.m_line != m_line || e.m_call == null)
				return;
			CTapiCall call = e.m_call;
			LineCallState state = e.m_callState;
			BeginInvoke(new MethodInvoker(delegate
			{
				m_popup.OnCallStateChanged(call, state);
				if (call.IsActive && ((m_popup.IsIncomingCall() && m_config.m_bInCalls) || (m_popup.IsOutgoingCall() && m_config.m_bOutCalls)))
					m_popup.ShowWindow(null);
			}));
		}

		private void OnCallInfo(object sender, CTapiAppl.CallInfoEventArgs e)
		{
			if (e.m_line != m_line || e.m_call == null)
				return;
			CTapiCall call = e.m_call;
			LineCallInfoState info = e.m_callInfo;
			BeginInvoke(new MethodInvoker(delegate { m_popup.OnCallInfoChanged(call, info); }));
		}

		#endregion

		#region calls

		/// <summary>
		/// Places a call and waits until TAPI has taken it.
		/// </summary>
		public LineErr MakeCall(out CTapiCall call, string number)
		{
			call = null;
			if (m_line == null || !m_line.IsOpen)
				return LineErr.LINEERR_INVALLINEHANDLE;
			log.Entry(CLog.TraceLevel.Info, "ADialer: making call to [" + number + "]");
			return m_line.MakeCall(out call, number, 0, IntPtr.Zero);
		}

		/// <summary>
		/// Answers a call; SUCCESS when TAPI took the request.
		/// </summary>
		public LineErr AnswerCall(CTapiCall call)
		{
			LineErr err = call.Answer(null, 0);
			return (int)err > 0 ? LineErr.SUCCESS : err;
		}

		/// <summary>
		/// Hangs a call up; SUCCESS when TAPI took the request.
		/// </summary>
		public LineErr DropCall(CTapiCall call)
		{
			LineErr err = call.Drop(null, 0);
			return (int)err > 0 ? LineErr.SUCCESS : err;
		}

		/// <summary>
		/// Whether a call can be made now: the line is open, outgoing calls are on and no call is up.
		/// </summary>
		public bool CheckMakeCall()
		{
			return m_line != null && m_line.IsOpen && m_config.m_bOutCalls && m_line.GetActiveCall() == null;
		}

		/// <summary>
		/// Dials a number as the popup's Dial button does.
		/// </summary>
		public void MakeCallFromCallList(string number)
		{
			if (!CheckMakeCall())
				return;
			m_popup.SetManualMode(true, number);
			m_popup.ShowWindow(null);
			string strNumber = TranslateNumber(FilterNumber(number), false);
			if (strNumber.Length == 0)
			{
				MessageBox.Show(m_resMan.GetString("ResMsg31"), strCaptionInfo);
				return;
			}
			m_popup.CallDirection = Popup.Direction.outgoing;
			CTapiCall call;
			if (MakeCall(out call, strNumber) != LineErr.SUCCESS)
			{
				MessageBox.Show(m_resMan.GetString("ResMsg34"), strCaptionError);
				m_popup.Hide();
				UpdateMenuItems(true);
			}
		}

		private void ShowDialKit()
		{
			if (!CheckMakeCall())
				return;
			m_popup.SetManualMode(true, "");
			m_popup.ShowWindow(null);
		}

		private static string Digits(string number)
		{
			string digits = "";
			foreach (char c in number ?? "")
				if (c >= '0' && c <= '9')
					digits += c;
			return digits;
		}

		/// <summary>
		/// Keeps the characters of a number that can be dialed, with the spaces and parentheses
		/// of the canonical form.
		/// </summary>
		public string FilterNumber(string number)
		{
			string filtered = "";
			foreach (char c in number ?? "")
				if ("0123456789+*#() ".IndexOf(c) >= 0 && !(c == ' ' && filtered.EndsWith(" ")))
					filtered += c;
			return filtered.Trim();
		}

		/// <summary>
		/// The number to dial: internal numbers (up to m_intNumLen digits) as they are, numbers of
		/// the own PBX (starting with m_pbxBaseNum) as extensions, canonical numbers as TAPI
		/// translates them for the current location, other external numbers behind the location's
		/// outside-line access code.
		/// </summary>
		public string TranslateNumber(string number, bool displayable)
		{
			if (number.Length == 0 || !m_config.m_bTranslateAddress || m_line == null)
				return number;
			string digits = Digits(number);
			string pbxBase = Digits(m_config.m_pbxBaseNum);
			if (pbxBase.Length > 0 && digits.Length > pbxBase.Length && digits.StartsWith(pbxBase))
				return digits.Substring(pbxBase.Length);
			if (!number.StartsWith("+"))
			{
				CTapiAppl.LineLocationEntry location = m_tapiAppl.GetCurrentLocation();
				if (digits.Length <= m_config.m_intNumLen || location == null)
					return number;
				return location.localAccessCode + number;
			}
			string dial, display;
			linetranslateoutput output;
			if (m_line.TranslateAddress(number, 0, 0, out dial, out display, out output) != LineErr.SUCCESS)
				return number;
			return displayable ? display : dial;
		}

		/// <summary>
		/// Strips the current location's outside-line access code from a number: always, never,
		/// or (auto) when the rest is longer than an internal number.
		/// </summary>
		public string RemoveAccessCode(string number, bool forceUpdate)
		{
			if (string.IsNullOrEmpty(number) || m_config.m_removeAccessCode == Configuration.RemoveAccessCode.neverRemove)
				return number;
			CTapiAppl.LineLocationEntry location = m_tapiAppl.GetCurrentLocation(forceUpdate);
			if (location == null)
				return number;
			foreach (string code in new string[] { location.localAccessCode, location.longDistanceAccessCode })
			{
				if (string.IsNullOrEmpty(code) || !number.StartsWith(code))
					continue;
				string rest = number.Substring(code.Length);
				if (m_config.m_removeAccessCode == Configuration.RemoveAccessCode.alwaysRemove || Digits(rest).Length > m_config.m_intNumLen)
					return rest;
			}
			return number;
		}

		#endregion

		#region tray icon and menu

		private void CreateTrayIcon()
		{
			m_iconIdle = global::ADialer.Properties.Resources.trayIdle;
			m_iconActive = global::ADialer.Properties.Resources.trayActive;
			ContextMenu menu = new ContextMenu();
			m_menuDial = menu.MenuItems.Add(m_resMan.GetString("ResMenuDial"), delegate { ShowDialKit(); });
			menu.MenuItems.Add("-");
			menu.MenuItems.Add(m_resMan.GetString("ResMenuAnswered"), delegate { ShowCallList(CallList.CallListType.answeredCalls, true); });
			menu.MenuItems.Add(m_resMan.GetString("ResMenuUnanswered"), delegate { ShowCallList(CallList.CallListType.unansweredCalls, true); });
			menu.MenuItems.Add(m_resMan.GetString("ResMenuRedial"), delegate { ShowCallList(CallList.CallListType.redial, true); });
			menu.MenuItems.Add("-");
			m_menuSettings = menu.MenuItems.Add(m_resMan.GetString("ResMenuSettings"), delegate { ShowConfigDialog(); });
			menu.MenuItems.Add(m_resMan.GetString("ResMenuExit"), delegate { Exit(); });
			m_notifyIcon = new NotifyIcon();
			m_notifyIcon.Text = APPL_NAME;
			m_notifyIcon.ContextMenu = menu;
			m_notifyIcon.Icon = m_iconIdle;
			m_notifyIcon.Visible = true;
		}

		/// <summary>
		/// Switches the tray icon between idle and a call.
		/// </summary>
		public void SetIcon(bool bCall)
		{
			m_notifyIcon.Icon = bCall ? m_iconActive : m_iconIdle;
		}

		/// <summary>
		/// Enables dialing and the settings while no call is up.
		/// </summary>
		public void UpdateMenuItems(bool bIdle)
		{
			m_menuDial.Enabled = bIdle && m_line != null && m_line.IsOpen && m_config.m_bOutCalls;
			m_menuSettings.Enabled = bIdle;
		}

		private void ShowConfigDialog()
		{
			if (m_configForm == null)
			{
				m_configForm = new ConfigForm(this, m_config);
				m_configForm.Show();
			}
			else
				m_configForm.Activate();
		}

		public void CloseConfigDialog()
		{
			m_configForm = null;
		}

		/// <summary>
		/// Applies a saved configuration: the line, the location, logging, auto start and hotkeys.
		/// </summary>
		public void ApplyConfigChanges()
		{
			log.Entry(CLog.TraceLevel.Info, "ADialer: applying configuration changes...");
			if (FindConfiguredLine() != m_line)
			{
				CloseLine();
				OpenLine();
			}
			if (m_config.m_locationID != 0)
				m_tapiAppl.SetCurrentLocation((uint)m_config.m_locationID);
			ApplyLogging();
			RegistryKey run = Registry.CurrentUser.CreateSubKey(RUN_KEY);
			if (m_config.m_bAutoStart)
				run.SetValue(APPL_NAME, "\"" + Application.ExecutablePath + "\"");
			else
				run.DeleteValue(APPL_NAME, false);
			run.Close();
			RegisterHotkeys();
			UpdateMenuItems(m_line == null || m_line.GetActiveCall() == null);
		}

		#endregion

		#region call lists

		public ArrayList GetCallsForCallList(CallList.CallListType type)
		{
			return m_callLists[(int)type];
		}

		/// <summary>
		/// Adds a call to a list, and to its window while open. The redial list holds a number once.
		/// </summary>
		public void AddCallToCallList(CallList.CallListType type, CallList.CallListItem item)
		{
			ArrayList list = m_callLists[(int)type];
			CallList form = m_callListForms[(int)type];
			if (type == CallList.CallListType.redial && !string.IsNullOrEmpty(item.strNumber))
			{
				for (int i = list.Count - 1; i >= 0; i--)
				{
					CallList.CallListItem old = (CallList.CallListItem)list[i];
					if (old.strName == item.strName && old.strNumber == item.strNumber)
						list.RemoveAt(i);
				}
				if (form != null)
					form.RemoveFromList(item.strName, item.strNumber);
			}
			list.Add(item);
			SaveCallLists();
			if (form != null)
			{
				form.AddToList(item);
				form.SortList();
			}
		}

		public void RemoveCallFromCallList(CallList.CallListType type, CallList.CallListItem item)
		{
			m_callLists[(int)type].Remove(item);
			SaveCallLists();
		}

		public void ShowCallList(CallList.CallListType type, bool show)
		{
			CallList form = m_callListForms[(int)type];
			if (show)
			{
				if (form == null)
				{
					form = new CallList(this, type);
					m_callListForms[(int)type] = form;
					form.Show();
				}
				else
					form.Activate();
			}
			else if (form != null)
				form.Close();
		}

		public void CallListClosing(CallList.CallListType type)
		{
			m_callListForms[(int)type] = null;
		}

		internal CallList CallListWindow(CallList.CallListType type)
		{
			return m_callListForms[(int)type];
		}

		private void LoadCallLists()
		{
			string file = DataFile(CALL_LIST_FILE);
			if (!File.Exists(file))
				return;
			try
			{
				using (FileStream stream = File.OpenRead(file))
					m_callLists = (ArrayList[])new BinaryFormatter().Deserialize(stream);
			}
			catch (Exception e)
			{
				log.Exception(e);
			}
		}

		private void SaveCallLists()
		{
			try
			{
				using (FileStream stream = File.Create(DataFile(CALL_LIST_FILE)))
					new BinaryFormatter().Serialize(stream, m_callLists);
			}
			catch (Exception e)
			{
				log.Exception(e);
			}
		}

		#endregion

		#region Outlook

		public bool CheckOutlookInstalled()
		{
			return InitOutlookConnection();
		}

		/// <summary>
		/// Connects to Outlook once; false when it can't be had.
		/// </summary>
		public bool InitOutlookConnection()
		{
			lock (this)
			{
				if (m_mapi == null)
				{
					try
					{
						m_outlook = new Outlook.Application();
						m_mapi = m_outlook.GetNamespace("MAPI");
					}
					catch (Exception e)
					{
						log.Entry(CLog.TraceLevel.Warning, "ADialer: no connection to Outlook: " + e.Message);
					}
				}
				return m_mapi != null;
			}
		}

		private static void AddContactFolders(ArrayList result, Outlook.Folders folders, bool recurse)
		{
			foreach (Outlook.MAPIFolder folder in folders)
			{
				if (folder.DefaultItemType == Outlook.OlItemType.olContactItem)
					result.Add(folder);
				if (recurse)
					AddContactFolders(result, folder.Folders, true);
			}
		}

		/// <summary>
		/// All contact folders, in all stores.
		/// </summary>
		internal ArrayList GetContactFolders()
		{
			ArrayList result = new ArrayList();
			if (InitOutlookConnection())
				AddContactFolders(result, m_mapi.Folders, true);
			return result;
		}

		/// <summary>
		/// The folders searched as m_outlookSearch says: the default contacts folder, it and its
		/// subfolders, or the selected folders.
		/// </summary>
		private ArrayList SearchFolders()
		{
			ArrayList result = new ArrayList();
			Outlook.MAPIFolder contacts = m_mapi.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts);
			switch (m_config.m_outlookSearch)
			{
				case Configuration.EOutlookSearch.searchDefault:
					result.Add(contacts);
					break;
				case Configuration.EOutlookSearch.searchPrivate:
					result.Add(contacts);
					AddContactFolders(result, contacts.Folders, true);
					break;
				default:
					foreach (Outlook.MAPIFolder folder in GetContactFolders())
						if (Array.IndexOf(m_config.m_folders, folder.FolderPath) >= 0)
							result.Add(folder);
					break;
			}
			return result;
		}

		/// <summary>
		/// The contact with the number: the digits equal, or one ends with the other where the
		/// shorter is longer than an internal number.
		/// </summary>
		public Contact FindContact(string name, string number)
		{
			string digits = Digits(number);
			if (digits.Length == 0 || !InitOutlookConnection())
				return null;
			foreach (Outlook.MAPIFolder folder in SearchFolders())
			{
				foreach (object item in folder.Items)
				{
					Outlook.ContactItem c = item as Outlook.ContactItem;
					if (c == null)
						continue;
					foreach (string phone in new string[] { c.BusinessTelephoneNumber, c.HomeTelephoneNumber, c.MobileTelephoneNumber })
					{
						string other = Digits(phone);
						if (other.Length == 0)
							continue;
						if (other == digits || (Math.Min(other.Length, digits.Length) > m_config.m_intNumLen &&
							(other.EndsWith(digits) || digits.EndsWith(other))))
						{
							Contact contact = new Contact();
							contact.fullName = c.FullName;
							contact.number = phone;
							contact.companyName = c.CompanyName;
							contact.entryID = c.EntryID;
							return contact;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Shows a contact; with autoClose, it is closed again after m_autoCloseContactTime when
		/// m_bAutoCloseContact is on.
		/// </summary>
		public void ShowContact(string entryID, bool autoClose)
		{
			if (!InitOutlookConnection())
				return;
			try
			{
				Outlook.ContactItem contact = (Outlook.ContactItem)m_mapi.GetItemFromID(entryID, Type.Missing);
				contact.Display(false);
				if (autoClose && m_config.m_bAutoCloseContact)
				{
					System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
					timer.Interval = Math.Max(1, m_config.m_autoCloseContactTime * 1000);
					timer.Tick += delegate
					{
						timer.Dispose();
						contact.Close(Outlook.OlInspectorClose.olSave);
					};
					timer.Start();
				}
			}
			catch (Exception e)
			{
				log.Exception(e);
			}
		}

		/// <summary>
		/// Creates a contact with the name and number in the default contacts folder and shows it.
		/// </summary>
		public void CreateContact(string name, string number)
		{
			if (!InitOutlookConnection())
				return;
			Outlook.ContactItem contact = (Outlook.ContactItem)m_outlook.CreateItem(Outlook.OlItemType.olContactItem);
			contact.FullName = name;
			contact.BusinessTelephoneNumber = number;
			contact.Save();
			contact.Display(false);
		}

		#endregion

		#region hotkeys

		// hotkey ids: dial, answer, hang up
		private const int HOTKEY_DIAL = 1, HOTKEY_ANSWER = 2, HOTKEY_DROP = 3;
		private bool m_bHotkeysRegistered;

		/// <summary>
		/// Registers the configured hotkeys on this window, the old ones unregistered first.
		/// </summary>
		private void RegisterHotkeys()
		{
			UnregisterHotkeys();
			if (!m_config.m_bUseHotkeys)
				return;
			Keys[] keys = { m_config.m_hotkeys.makeCall, m_config.m_hotkeys.answerCall, m_config.m_hotkeys.dropCall };
			for (int i = 0; i < keys.Length; i++)
			{
				if (keys[i] == Keys.None)
					continue;
				uint modifiers = ((keys[i] & Keys.Alt) != 0 ? Win32.MOD_ALT : 0) | ((keys[i] & Keys.Control) != 0 ? Win32.MOD_CONTROL : 0) |
					((keys[i] & Keys.Shift) != 0 ? Win32.MOD_SHIFT : 0);
				if (!Win32.RegisterHotKey(Handle, HOTKEY_DIAL + i, modifiers, (uint)(keys[i] & Keys.KeyCode)))
					log.Entry(CLog.TraceLevel.Warning, "ADialer: hotkey [" + keys[i] + "] could not be registered");
			}
			m_bHotkeysRegistered = true;
		}

		private void UnregisterHotkeys()
		{
			if (!m_bHotkeysRegistered)
				return;
			for (int id = HOTKEY_DIAL; id <= HOTKEY_DROP; id++)
				Win32.UnregisterHotKey(Handle, id);
			m_bHotkeysRegistered = false;
		}

		protected override void WndProc(ref Message m)
		{
			if (m.Msg == Win32.WM_HOTKEY)
			{
				log.Entry(CLog.TraceLevel.Info, "ADialer: hotkey [" + m.WParam + "] pressed");
				CTapiCall call = m_line != null ? m_line.GetActiveCall() : null;
				switch (m.WParam.ToInt32())
				{
					case HOTKEY_DIAL:
						ShowDialKit();
						break;
					case HOTKEY_ANSWER:
						if (call != null && call.State == LineCallState.LINECALLSTATE_OFFERING && AnswerCall(call) != LineErr.SUCCESS)
							MessageBox.Show(m_resMan.GetString("ResMsg10"), strCaptionError);
						break;
					case HOTKEY_DROP:
						if (call != null && call.State != LineCallState.LINECALLSTATE_OFFERING && DropCall(call) != LineErr.SUCCESS)
							MessageBox.Show(m_resMan.GetString("ResMsg11"), strCaptionError);
						break;
				}
			}
			base.WndProc(ref m);
		}

		#endregion
	}
}
