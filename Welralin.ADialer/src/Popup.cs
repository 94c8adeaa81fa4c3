/*
 * Tracks one active TAPI call at a time and shows its state, direction and partner in a taskbar
 * notifier window. The three internal call event handlers decide which call becomes active and
 * route changes into UpdateCallState, UpdateCallInfo and UpdateButton, which share m_call,
 * m_callState, m_direction and the partner fields. A new partner number can start a background
 * SearchThread for a contact; the thread compares its snapshot of the partner fields with the
 * current ones and passes a match back to the window thread with BeginInvoke. When a call goes
 * idle, the idle timer deallocates it and later hides the window. Manual mode swaps the partner
 * display for the dial kit, and btn1 answers, dials or hangs up depending on the caption last
 * given to it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Threading;
using Outlook = Microsoft.Office.Interop.Outlook;
using Welralin.AUtils;
using Welralin.ATapiLib;

namespace Welralin.ADialer {
    /// <summary>
    /// Popup notification window
    /// </summary>
    public partial class Popup : Welralin.AUtils.TaskbarNotifier {
        #region private fields ----------------------------------------------

        /// <summary>
        /// Owning application; supplies configuration, the line, the call list, contact lookup and
        /// the answer, dial and drop operations.
        /// </summary>
        private ADialer m_appl;
        private CLog log;
        /// <summary>
        /// Call currently shown; null before the first call, after StartIdleTimer deallocates it
        /// and after a failed dial, and most update methods return early while it is null.
        /// </summary>
        private CTapiCall m_call;
        /// <summary>
        /// Set from call states (OFFERING gives incoming; DIALTONE, DIALING, PROCEEDING, RINGBACK
        /// and BUSY give outgoing), from origin info or by manual mode; it picks the title and
        /// which party ID feeds the partner info.
        /// </summary>
        private Direction m_direction;
        /// <summary>
        /// Last state applied by UpdateCallState, kept so transitions such as OFFERING to IDLE
        /// (unanswered) or OFFERING to CONNECTED (answered) can be detected.
        /// </summary>
        private LineCallState m_callState = LineCallState.LINECALLSTATE_UNKNOWN;
        private bool m_bManualMode;
        /// <summary>
        /// True while the looping ringing tone is playing, so it is started at most once and
        /// stopped when the state leaves OFFERING.
        /// </summary>
        private bool m_bIsRinging;
        /// <summary>
        /// Partner name and number last shown; the number is already stripped by RemoveAccessCode,
        /// and SearchThread reads both from its own thread to see whether the partner changed.
        /// </summary>
        private string m_partnerName;
        private string m_partnerNumber;
        /// <summary>
        /// Contact found for the current partner; while set it supplies the name and entry ID of
        /// call list entries and makes the content clickable.
        /// </summary>
        private ADialer.Contact m_contact;
        /// <summary>
        /// Current lookup thread; replaced by each new search, aborted when the call goes idle, and
        /// cleared by the thread itself only if it is still the current one.
        /// </summary>
        private Thread m_searchThread;

        #endregion

        #region public properties --------------------------------------------

        public enum Direction {
            incoming = 0,
            outgoing = 1,
            unknown = 2
        }

        /// <summary>
        /// The setter only stores the value; the title is not redrawn until the next UpdateTitle.
        /// </summary>
        public Direction CallDirection {
            get { return m_direction; }
            set { m_direction = value; }
        }
        #endregion

        #region eventhandler methods -----------------------------------------

        /// <summary>
        /// Calls with a non-zero ParentAddressID are ignored; otherwise the call becomes active,
        /// the call layout is restored and a forced update resets the partner content to an empty
        /// name and number.
        /// </summary>
        internal void OnNewCall(CTapiCall call) {
            log.Entry(CLog.TraceLevel.Verbose, "### Popup: on new call...");
            if (call.ParentAddressID != 0) return;
            if (call != null) SetActiveCall(call);
            SetManualMode(false);
            UpdatePartnerInfo("", "", true);
        }

        /// <summary>
        /// An event for a different call takes over the window only if that call is active,
        /// followed by a full refresh; if it is inactive, its state is still shown when the line
        /// holds exactly one call, and otherwise the event is ignored.
        /// </summary>
        internal void OnCallStateChanged(CTapiCall call, LineCallState callState) {
            log.Entry(CLog.TraceLevel.Verbose, "Popup: on call state changed [" + call.ToString((int)ToStringType.TOSTRING_STATE) + "]...");
            SetManualMode(false);
            if (m_call != call) {
                if (call.IsActive) {
                    SetActiveCall(call);
                    UpdateAll();
                } else if (m_appl.Line.CallCount == 1) {
                    UpdateCallState(callState);
                    UpdateButton();
                }
            } else {
                UpdateCallState(callState);
                UpdateButton();
            }
        }

        /// <summary>
        /// Same selection rule as for state changes, but for the tracked call only the changed info
        /// flags are re-evaluated.
        /// </summary>
        internal void OnCallInfoChanged(CTapiCall call, LineCallInfoState info) {
            log.Entry(CLog.TraceLevel.Verbose, "Popup: on call info changed [" + call.ToString((int)ToStringType.TOSTRING_HANDLE) + " / " + info + "]...");
            SetManualMode(false);
            if (m_call != call) {
                if (call.IsActive) {
                    SetActiveCall(call);
                    UpdateAll();
                }
            } else {
                UpdateCallInfo(info);	// call object is already updated
            }
        }
        #endregion

        #region private methods ----------------------------------------------

        /// <summary>
        /// The idle timer is stopped only when no call was tracked, so a call arriving during the
        /// idle countdown keeps the window open; the old contact is dropped so the previous lookup
        /// is not applied to the new call.
        /// </summary>
        private void SetActiveCall(CTapiCall call) {
            if (m_call == null && timerIdle != null && timerIdle.Enabled) timerIdle.Stop();
            m_contact = null;
            m_call = call;
            m_appl.SetIcon(true);
            m_appl.UpdateMenuItems(false);
            log.Entry(CLog.TraceLevel.Verbose, "*** Popup: setting active call to [" + m_call.ToString((int)ToStringType.TOSTRING_HANDLE) + "]...");
        }
        #endregion

        #region public instance methods -----------------------------------------

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="appl">pointer to dialer application class</param>
        public Popup(ADialer appl) {
            m_appl = appl;
            log = ADialer.log;
            log.Entry(CLog.TraceLevel.Verbose, "Popup: creating...");
            InitializeComponent();
            m_direction = Direction.unknown;
            m_bIsRinging = false;
            // The flag is set to true first because SetManualMode(false) returns early when it is
            // already false; this forces the branch that hides the dial kit, so the window starts
            // in call layout.
            m_bManualMode = true;
            SetManualMode(false);	// set manual mode flag to false, but keep current text
            // Direction is unknown here, so the title starts empty.
            UpdateTitle();
        }

        public void ShowWindow(string title) {
            log.Entry(CLog.TraceLevel.Verbose, "Popup: showing...");
            // Seconds from configuration become milliseconds, e.g. 10 gives 10000; with auto-close
            // off, int.MaxValue keeps the window up for about 24.8 days.
            int msAutoClose = m_appl.Config.m_bUseAutoClose ? m_appl.Config.m_autoCloseTime * 1000 : int.MaxValue;
            if (title == null || title.Length == 0) Show(300, msAutoClose, 300);
            else Show(title, "", 300, msAutoClose, 300);
        }

        public void HideWindow() {
            log.Entry(CLog.TraceLevel.Verbose, "Popup: hiding...");
            if (timerIdle.Enabled) timerIdle.Stop();
            // The idle timer is stopped first so it cannot fire again; the base OnTimer step is
            // then run as if its timer had ticked, and only while the window is visible.
            if (TaskbarState == TaskbarStates.visible) base.OnTimer(new object(), new EventArgs());
        }

        /// <summary>
        /// Disposes the label, idle timer and button created by InitializeComponent and drops the
        /// contact reference before the base disposal.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                log.Entry(CLog.TraceLevel.Verbose, "Popup: disposing...");
                lblCallState.Dispose();
                timerIdle.Dispose();
                btn1.Dispose();
				
                m_contact = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Update all fields
        /// </summary>
        public void UpdateAll() {
            // State is applied before origin and origin before the party IDs, because the caller
            // and called ID branches in UpdateCallInfo only run once m_direction is set.
            log.Entry(CLog.TraceLevel.Verbose, "Popup: updating all fields...");
            if (m_call == null) return;
            UpdateCallState(m_call.State);			// call state
			UpdateCallInfo(LineCallInfoState.LINECALLINFOSTATE_ORIGIN);		// call direction
			UpdateCallInfo(LineCallInfoState.LINECALLINFOSTATE_REASON);		// reason
            UpdateCallInfo(LineCallInfoState.LINECALLINFOSTATE_CALLERID);		// A-party
            UpdateCallInfo(LineCallInfoState.LINECALLINFOSTATE_CALLEDID);		// B-party
            UpdateCallInfo(LineCallInfoState.LINECALLINFOSTATE_CONNECTEDID);	// connected party
            UpdateCallInfo(LineCallInfoState.LINECALLINFOSTATE_REDIRECTINGID);	// redirecting party
            UpdateCallInfo(LineCallInfoState.LINECALLINFOSTATE_REDIRECTIONID);	// redirection party
            UpdateButton();
        }

        /// <summary>
        /// Update CallState info in eDial window & apply necessary actions.
        /// </summary>
        /// <param name="newState">new call state</param>
        private void UpdateCallState(LineCallState newState) {
            log.Entry(CLog.TraceLevel.Verbose, "Popup: updating call state [" + newState + "]...");
            // A repeated state returns here, so it adds no call list entry and leaves the ringing
            // tone and title as they are.
            if (m_callState == newState) return;									// no state change, don't do anything

            switch (newState) {
                // *** update phone state:
                case LineCallState.LINECALLSTATE_IDLE:
                    // A call that goes from ringing straight to idle counts as unanswered; the
                    // entry must be added before the partner fields are cleared a few lines below.
                    if (m_callState == LineCallState.LINECALLSTATE_OFFERING) AddCallListEntry(CallList.CallListType.unansweredCalls);
                    lblCallState.Text = ADialer.strIdle;
                    // StartIdleTimer deallocates m_call and sets it to null, so later updates for
                    // this call return early.
                    StartIdleTimer();
                    m_partnerName = m_partnerNumber = null;
                    m_contact = null;
                    m_direction = Direction.unknown;
                    // When the call ends, a pending contact search is stopped so its result is not
                    // applied to the cleared fields. The field is read once, as the ending search clears it.
                    m_searchThread?.Abort(); m_searchThread = null;
                    break;
                case LineCallState.LINECALLSTATE_OFFERING:
                    m_direction = Direction.incoming;
                    lblCallState.Text = ADialer.strOffering;
                    break;
                case LineCallState.LINECALLSTATE_DIALTONE:
                    m_direction = Direction.outgoing;
                    lblCallState.Text = ADialer.strDialtone;
                    break;
                case LineCallState.LINECALLSTATE_DIALING:
                    m_direction = Direction.outgoing;
                    lblCallState.Text = ADialer.strDialing;
                    break;
                case LineCallState.LINECALLSTATE_PROCEEDING:
                    m_direction = Direction.outgoing;
                    lblCallState.Text = ADialer.strProceeding;
                    break;
                case LineCallState.LINECALLSTATE_RINGBACK:
                    // A redial entry is recorded on entering RINGBACK or BUSY, e.g. PROCEEDING,
                    // RINGBACK, CONNECTED adds one entry, and RINGBACK then BUSY adds two.
                    if (m_callState != LineCallState.LINECALLSTATE_RINGBACK) AddCallListEntry(CallList.CallListType.redial);
                    m_direction = Direction.outgoing;
                    lblCallState.Text = ADialer.strAlerting;
                    break;
                case LineCallState.LINECALLSTATE_BUSY:
                    if (m_callState != LineCallState.LINECALLSTATE_BUSY) AddCallListEntry(CallList.CallListType.redial);
                    m_direction = Direction.outgoing;
                    lblCallState.Text = ADialer.strBusy;
                    break;
                case LineCallState.LINECALLSTATE_CONNECTED:
                    // OFFERING followed by CONNECTED is logged as answered; a CONNECTED state
                    // reached any other way adds no entry and leaves the direction unchanged.
                    if (m_callState == LineCallState.LINECALLSTATE_OFFERING) AddCallListEntry(CallList.CallListType.answeredCalls);
                    lblCallState.Text = ADialer.strConnected;
                    // A call connected in an active-held or inactive-held mode shows the held text instead.
                    if (m_call != null && (m_call.CallStatus.dwCallStateMode & (uint)(LineConnectedMode.LINECONNECTEDMODE_ACTIVEHELD | LineConnectedMode.LINECONNECTEDMODE_INACTIVEHELD)) != 0)
                        lblCallState.Text = ADialer.strHeld;
                    break;
                case LineCallState.LINECALLSTATE_ONHOLD:
                case LineCallState.LINECALLSTATE_ONHOLDPENDCONF:
                case LineCallState.LINECALLSTATE_ONHOLDPENDTRANSFER:
                    lblCallState.Text = ADialer.strOnHold;
                    break;
                case LineCallState.LINECALLSTATE_DISCONNECTED:
                    lblCallState.Text = ADialer.strDisconnected;
                    break;
                case LineCallState.LINECALLSTATE_UNKNOWN:
                    lblCallState.Text = "";
                    break;
            }
            // The configured file loops asynchronously only when the tone is enabled, the path is
            // non-empty and nothing is ringing yet; m_bIsRinging takes PlaySound's result, so a
            // failed start is tried again on the next OFFERING.
            if (newState == LineCallState.LINECALLSTATE_OFFERING) {
                if (!m_bIsRinging && m_appl.Config.m_bUseRingingTone && m_appl.Config.m_ringingTone != null && m_appl.Config.m_ringingTone.Length > 0) {
                    m_bIsRinging = Winmm.PlaySound(m_appl.Config.m_ringingTone, IntPtr.Zero, Win32.SoundFlags.SND_FILENAME | Win32.SoundFlags.SND_LOOP | Win32.SoundFlags.SND_ASYNC);
                }
            } else {	// newState != LineCallState.LINECALLSTATE_OFFERING
                if (m_bIsRinging) {
                    // Passing a null sound stops the looping tone.
                    Winmm.PlaySound(null, IntPtr.Zero, Win32.SoundFlags.SND_SYNC);
                    m_bIsRinging = false;
                }
            }
            UpdateTitle();	// title text depends on call state & direction
            // The new state is stored only after the switch, because the IDLE, RINGBACK, BUSY and
            // CONNECTED branches compare against the previous state.
            m_callState = newState;
            Refresh();
        }

        /// <summary>
        /// The argument is tested as bit flags, so one call can handle several kinds of info;
        /// nothing happens while no call is tracked.
        /// </summary>
        private void UpdateCallInfo(LineCallInfoState callInfo) {
            log.Entry(CLog.TraceLevel.Verbose, "Popup: updating call info [" + callInfo + "]...");
            if (m_call == null) return;

            // update call direction
            if ((callInfo & LineCallInfoState.LINECALLINFOSTATE_ORIGIN) != 0 && m_call.CallInfo != null) {
                // Inbound is tested first; if neither origin bit is set, the direction stays as it
                // was.
                if ((m_call.CallInfo.dwOrigin & Win32.LINECALLORIGIN_INBOUND) != 0) {
                    log.Entry(CLog.TraceLevel.Verbose, "Popup: setting call direction to INCOMING...");
                    m_direction = Direction.incoming;
                } else if ((m_call.CallInfo.dwOrigin & Win32.LINECALLORIGIN_OUTBOUND) != 0) {
                    log.Entry(CLog.TraceLevel.Verbose, "Popup: setting call direction to OUTGOING...");
                    m_direction = Direction.outgoing;
                }
                UpdateTitle();		// title text depends on call state & direction
            }

            // update partner info
            if ((callInfo & LineCallInfoState.LINECALLINFOSTATE_CALLERID) != 0 && m_direction == Direction.incoming && m_call.CallInfo != null)
                UpdatePartnerInfo(m_call.CallerID.name, m_call.CallerID.number, false);
            // The caller ID is used only for incoming calls and the called ID only for outgoing
            // ones, while the connected ID replaces the partner whatever the direction.
            if ((callInfo & LineCallInfoState.LINECALLINFOSTATE_CALLEDID) != 0 && m_direction == Direction.outgoing && m_call.CallInfo != null)
                UpdatePartnerInfo(m_call.CalledID.name, m_call.CalledID.number, false);
            if ((callInfo & LineCallInfoState.LINECALLINFOSTATE_CONNECTEDID) != 0 && m_call.CallInfo != null)
                UpdatePartnerInfo(m_call.ConnectedID.name, m_call.ConnectedID.number, false);
        }

        /// <summary>
        /// Unknown direction gives an empty title.
        /// </summary>
        private void UpdateTitle() {
            switch (m_direction) {
                case Direction.incoming:
                    TitleText = ADialer.strIncomingCall;
                    break;
                case Direction.outgoing:
                    TitleText = ADialer.strOutgoingCall;
                    break;
                case Direction.unknown:
                    TitleText = "";
                    break;
            }
            log.Entry(CLog.TraceLevel.Verbose, "Popup: updating title [" + TitleText + "]...");
            Refresh();
        }

        /// <summary>
        /// Answer wins over drop when both features are set, e.g. an offering call gets the answer
        /// caption; btn1_Click later picks its action by comparing this caption text.
        /// </summary>
        private void UpdateButton() {
            if (m_call == null) {
				btn1.Enabled = false;
			} else {
				if (m_call.IsFeatureSet(LineCallFeature.LINECALLFEATURE_ANSWER)) {
					btn1.Caption = ADialer.strBtnAnswerText;
					btn1.Enabled = true;
				} else if (m_call.IsFeatureSet(LineCallFeature.LINECALLFEATURE_DROP)) {
					btn1.Caption = ADialer.strBtnHangUpText;
					btn1.Enabled = true;
				} else {
					btn1.Enabled = false;
				}
            }
            log.Entry(CLog.TraceLevel.Verbose, "Popup: updating button [" + btn1.Caption + "/" + btn1.Enabled + "]...");
            Refresh();
        }

        /// <summary>
        /// Comparisons use the number after access-code removal, e.g. a number reset to empty by
        /// OnNewCall is also shown empty.
        /// </summary>
        public void UpdatePartnerInfo(string name, string number, bool forceUpdate) {
            log.Entry(CLog.TraceLevel.Verbose, "Popup: updating partner info...");
            number = m_appl.RemoveAccessCode(number, forceUpdate);
            // Updates when the number changed, when only the name changed and no contact has been
            // found yet, or when forced; a name-only change never overwrites a shown contact.
            if (number != m_partnerNumber || (name != m_partnerName && m_contact == null) || forceUpdate) {
                m_partnerNumber = number;
                m_partnerName = name;
                // A search starts only if the Outlook connection is enabled for the current
                // direction, the state is not DIALING unless forced, and the number is non-empty;
                // the partner fields are set first so the new thread snapshots the new values.
                if ((m_direction == Direction.incoming && m_appl.Config.m_bConnOutlookIn) || (m_direction == Direction.outgoing && m_appl.Config.m_bConnOutlookOut)) {
                    if (m_callState != LineCallState.LINECALLSTATE_DIALING || forceUpdate) {
                        if (!string.IsNullOrEmpty(m_partnerNumber)) {
                            m_searchThread?.Abort();	// read once, as the ending search clears it
                            m_searchThread = new Thread(new ThreadStart(SearchThread));
                            m_searchThread.Name = "ADialer_SearchThread";
                            m_searchThread.Start();
                        }
                    }
                }
                // Until a contact is found, the content shows the plain name and stripped number,
                // is not clickable and does not change colour on hover.
                NormalContentColor = SystemColors.ControlText;
                HoverContentColor = SystemColors.ControlText;
                ContentClickable = false;
                ContentText = string.Format("{0}\n{1}", name, number);
            }
            Refresh();
        }

        /// <summary>
        /// Runs off the window thread; the partner snapshot is taken at start so a result can be
        /// discarded if, e.g., a search for one number ends after call info switched the partner to
        /// another number.
        /// </summary>
        private void SearchThread() {
            string partnerNumber = m_partnerNumber;
            string partnerName = m_partnerName;
            log.Entry(CLog.TraceLevel.Verbose, "=== SearchThread: started [" + partnerNumber + "/" + partnerName + "]...");
            m_appl.InitOutlookConnection();
            try {
                // Exceptions from the lookup are logged and end the search without touching the
                // window.
                ADialer.Contact contact = m_appl.FindContact(partnerName, partnerNumber);
                if (contact != null) {
                    log.Entry(CLog.TraceLevel.Verbose, "=== SearchThread: found outlook contact [" + contact.fullName + "]...");
                    // The result is kept and shown only if the partner has not changed during the lookup.
                    if (m_partnerNumber == partnerNumber && m_partnerName == partnerName) {
                        m_contact = contact;
                        // The window update is posted to the window thread, since this thread must
                        // not touch controls.
                        BeginInvoke(new UpdateContentTextDelegate(UpdateContactText));
                    } else log.Entry(CLog.TraceLevel.Verbose, "=== SearchThread: not updating to found contact, because partner has changed...");
                } else log.Entry(CLog.TraceLevel.Verbose, "=== SearchThread: outlook contact for number [" + partnerNumber + "] not found...");
            } catch (Exception e) {
                log.Exception(e);
            }
            log.Entry(CLog.TraceLevel.Verbose, "=== SearchThread: stopping [" + partnerNumber + "]...");
            // a newer search may have replaced this thread already
            Interlocked.CompareExchange(ref m_searchThread, null, Thread.CurrentThread);
        }

        public delegate void UpdateContentTextDelegate();
        /// <summary>
        /// Runs on the window thread; shows full name, the contact's number (or the partner number
        /// if it has none) and company in blue, clickable text, and may open the contact at once
        /// via the same click handler.
        /// </summary>
        private void UpdateContactText() {
            if (m_contact != null) {
                log.Entry(CLog.TraceLevel.Verbose, "Popup: updating partner info from Outlook contact...");
                NormalContentColor = Color.Blue;
                HoverContentColor = Color.Blue;
                ContentClickable = true;
                string num = (m_contact.number != null) ? m_contact.number : m_partnerNumber;
                ContentText = string.Format("{0}\n{1}\n{2}", m_contact.fullName, num, m_contact.companyName);
                Refresh();
                if (m_appl.Config.m_bAutoOpenContact) Popup_ContentClick(this, new EventArgs());
            }
        }

        /// <summary>
        /// The one-argument form passes an empty number.
        /// </summary>
        public void SetManualMode(bool on) { SetManualMode(on, ""); }	// set manual mode flag and switch window layout
        public void SetManualMode(bool on, string number) {	// show/hide dialKit
            log.Entry(CLog.TraceLevel.Verbose, "Popup: setting manual mode to " + on);
            if (on) {
                // When already in manual mode, only the number and focus are updated.
                if (m_bManualMode) {	// already in manual mode
                    dialKit.Number = number;
                    dialKit.Focus();
                    return;
                }
                // Manual mode is refused while a call is tracked.
                if (m_call != null) return;
                lblCallState.Visible = false;
                lblCallState.SendToBack();
                dialKit.Enabled = true;
                dialKit.Visible = true;
                dialKit.BringToFront();
                dialKit.Number = number;
                partnerInfoFrame.Visible = false;
                btn1.Caption = ADialer.strBtnDialText;
                // Dial is enabled only when the kit holds a number; the title is not changed here
                // although the direction becomes outgoing.
                btn1.Enabled = dialKit.Number.Length > 0;
                m_bManualMode = true;
                m_direction = Direction.outgoing;
                dialKit.Focus();
            } else {
                // Leaving manual mode restores the call layout but not the button caption;
                // UpdateButton sets that on the next call update.
                if (!m_bManualMode) return;
                dialKit.Enabled = false;
                dialKit.Visible = false;
                dialKit.SendToBack();
                partnerInfoFrame.Visible = true;
                lblCallState.Visible = true;
                lblCallState.BringToFront();
                m_bManualMode = false;
            }
            Refresh();
        }

        /// <summary>
        /// Contact name and entry ID are preferred over the raw partner name; the number always
        /// comes from m_partnerNumber, so the entry reflects the partner fields at the moment of
        /// the transition.
        /// </summary>
        private void AddCallListEntry(CallList.CallListType type) {
            log.Entry(CLog.TraceLevel.Verbose, "Popup: adding call list entry of type: " + type);
            CallList.CallListItem cle = new CallList.CallListItem();
            if (m_contact != null) {
                cle.strName = m_contact.fullName;
                cle.strContactID = m_contact.entryID;
            } else {
                cle.strName = m_partnerName;
                cle.strContactID = null;
            }
            cle.strNumber = m_partnerNumber;
            cle.dtTime = DateTime.Now;
            m_appl.AddCallToCallList(type, cle);
        }

        /// <summary>
        /// Returns whether an outgoing call is showed by the window.
        /// </summary>
        /// <returns>Returns true if an outgoing call is showned by the window.</returns>
        public bool IsOutgoingCall() { return m_direction == Direction.outgoing; }
        /// <summary>
        /// Returns whether an incoming call is showed by the window.
        /// </summary>
        /// <returns>Returns true if an incoming call is showned by the window.</returns>
        public bool IsIncomingCall() { return m_direction == Direction.incoming; }
        /// <summary>
        /// Sets the redial state. Turns on the blinking image if set to true.
        /// </summary>
        /// <param name="bOn"><B>true</B> if blinking should be turned on, <B>false</B> otherwise.</param>
        public void SetRedialState(bool bOn) { dialKit.RedialState = bOn; }

        /// <summary>
        /// The call is deallocated before the countdown, and menu items are re-enabled, the reverse
        /// of SetActiveCall.
        /// </summary>
        private void StartIdleTimer() {
            log.Entry(CLog.TraceLevel.Verbose, "### Popup: starting idle timer...");
            m_appl.SetIcon(false);
            if (m_call != null) {
                m_call.Deallocate();
                m_call = null;
            }
            if (timerIdle.Enabled) timerIdle.Stop();

            // Seconds become milliseconds, e.g. 5 gives 5000; when disabled, int.MaxValue lets the
            // window stay indefinitely. AutoReset is false, so the timer fires once.
            int msAutoCloseIdle = m_appl.Config.m_bUseAutoCloseIdle ? m_appl.Config.m_autoCloseIdleTime * 1000 : int.MaxValue;
            timerIdle.Interval = msAutoCloseIdle;
            timerIdle.Start();
            m_appl.UpdateMenuItems(true);
        }

        #endregion

        # region eventhandler methods ------------------------------------------

        /// <summary>
        /// Runs on the window thread because the timer's SynchronizingObject is the window.
        /// </summary>
        private void timerIdle_Elapsed(object sender, System.Timers.ElapsedEventArgs e) {
            log.Entry(CLog.TraceLevel.Verbose, "### Popup: idle timer elapsed...");
            m_call = null;
            HideWindow();
        }

        /// <summary>
        /// The button is disabled first so a second click cannot repeat the action while it runs;
        /// the action is chosen by the caption set in UpdateButton or SetManualMode.
        /// </summary>
        private void btn1_Click(object sender, EventArgs e) {
            log.Entry(CLog.TraceLevel.Verbose, "Popup: button1 clicked...");
            btn1.Enabled = false;
            if (btn1.Caption == ADialer.strBtnAnswerText) {
                // *** we have an incoming call which shall be answered ***
                if (m_call != null) {
                    if (LineErr.SUCCESS != m_appl.AnswerCall(m_call)) {
                        MessageBox.Show(ADialer.m_resMan.GetString("ResMsg10"), ADialer.strCaptionError);
                    }
                }
            } else if (btn1.Caption == ADialer.strBtnDialText) {
                // *** we have an outgoing call which shall be established ***
                string strNumber = dialKit.Number;
                // The typed number is filtered and translated; an empty result shows an info
                // message and returns focus to the dial kit.
                strNumber = m_appl.FilterNumber(strNumber);
                strNumber = m_appl.TranslateNumber(strNumber, false);
                if (strNumber.Length == 0) {
                    MessageBox.Show(ADialer.m_resMan.GetString("ResMsg31"), ADialer.strCaptionInfo);
                    dialKit.Focus();
                    return;
                }
                m_direction = Direction.outgoing;
                CTapiCall call;
                LineErr err = m_appl.MakeCall(out call, strNumber);
                if (LineErr.SUCCESS == err) {
                    // Tracking the new call makes later state events for it take the same-call
                    // branch in the event handlers.
                    if (call != null)
                        SetActiveCall(call);	// used for just created calls, for call progress updates
                } else {
                    MessageBox.Show(ADialer.m_resMan.GetString("ResMsg34"), ADialer.strCaptionError);
                    // On failure the window forgets the call and contact, hides and re-enables the
                    // menu items.
                    m_call = null;
                    m_contact = null;
                    Hide();
                    m_appl.UpdateMenuItems(true);
                }
            } else if (btn1.Caption == ADialer.strBtnHangUpText) {
                // *** we have an established call which shall be terminated ***
                if (m_call != null) {
                    if (LineErr.SUCCESS != m_appl.DropCall(m_call)) {
                        MessageBox.Show(ADialer.m_resMan.GetString("ResMsg11"), ADialer.strCaptionError);
                    }
                }
            }
        }

        #region eventhandler methods for contact info label
        /// <summary>
        /// Only a found contact can be opened, by its entry ID.
        /// </summary>
        private void Popup_ContentClick(object sender, EventArgs e) {
            log.Entry(CLog.TraceLevel.Verbose, "Popup: contact info clicked...");
            if (m_contact != null) m_appl.ShowContact(m_contact.entryID, true);
        }
        #endregion

        #region proxies for dialKit events -------------------------------------
        private void dialKit_NumberKeyPressed(object sender, KeyPressEventArgs e) {
            // Enter in the number box acts as clicking btn1.
            if (e.KeyChar == (char)Keys.Enter) btn1.PerformClick();
        }
        private void dialKit_RedialClick(object sender, EventArgs e) {
            log.Entry(CLog.TraceLevel.Verbose, "Popup: redial button clicked");
            m_appl.ShowCallList(CallList.CallListType.redial, true);
        }
        private void dialKit_NumberChanged(object sender, EventArgs e) {
            // Edits enable the button only while the dial kit is visible and holds a number, so
            // they cannot enable it in call layout.
            btn1.Enabled = dialKit.Visible && dialKit.Number.Length > 0;
        }
        #endregion

        #region proxies for partnerInfoFrame -----------------------------------
        /// <summary>
        /// The frame lies over the content area, so its events are passed on to the window's own
        /// handlers.
        /// </summary>
        private void partnerInfoFrame_Click(object sender, EventArgs e) { OnClick(e); }
        private void partnerInfoFrame_MouseDown(object sender, MouseEventArgs e) {
            // Coordinates are shifted by the frame's location into window client space, e.g. (10,
            // 20) in a frame at (5, 34) becomes (15, 54).
            MouseEventArgs me = new MouseEventArgs(e.Button, e.Clicks, e.X + partnerInfoFrame.Location.X, e.Y + partnerInfoFrame.Location.Y, e.Delta);
            OnMouseDown(me);
        }
        private void partnerInfoFrame_MouseUp(object sender, MouseEventArgs e) {
            MouseEventArgs me = new MouseEventArgs(e.Button, e.Clicks, e.X + partnerInfoFrame.Location.X, e.Y + partnerInfoFrame.Location.Y, e.Delta);
            OnMouseUp(me);
        }
        private void partnerInfoFrame_MouseEnter(object sender, EventArgs e) { OnMouseEnter(e); }
        private void partnerInfoFrame_MouseLeave(object sender, EventArgs e) { OnMouseLeave(e); }
        private void partnerInfoFrame_MouseMove(object sender, MouseEventArgs e) {
            MouseEventArgs me = new MouseEventArgs(e.Button, e.Clicks, e.X + partnerInfoFrame.Location.X, e.Y + partnerInfoFrame.Location.Y, e.Delta);
            OnMouseMove(me);
        }
        #endregion

        #endregion
    }
}
