/*
 * A settings dialog that loads values from a shared Configuration object into controls on five
 * pages, lets the user edit them, and writes them back on OK or Apply. The constructor first
 * localizes every caption and builds the navigation tree. It then copies the folder list, checks
 * for Outlook and calls InitControls, which fills each page and runs UpdateControlStates to derive
 * the enabled states. Each control's change handler compares the control with the stored
 * configuration value and raises the Changed flag, which also enables Apply. UpdateConfig copies
 * every control back, saves the configuration and tells the application to apply it. Selecting a
 * tree node shows the matching page panel, and closing the form always notifies the application.
 */
namespace Welralin.ADialer
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
    using System.Text;
    using System.Diagnostics;
    using System.IO;
    using Microsoft.Win32;
    using Welralin.ATapiLib;
    using Welralin.AUtils;


    /// <summary>
    /// Dialog for editing the application configuration.
    /// </summary>
    public class ConfigForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// These values are the positions of the tree nodes added in the constructor. They must
        /// stay in the same order as those nodes.
        /// </summary>
        public enum PanelIndex { panelTelephony = 0, panelOperation, panelOutlook, panelHotkeys, panelLogging };

        #region Class data

        /// <summary>
        /// The owning application object. It supplies the TAPI voice lines, the Outlook check and
        /// the default culture index, and it receives ApplyConfigChanges and CloseConfigDialog.
        /// </summary>
        private ADialer             m_appl;
        /// <summary>
        /// The configuration passed in by the caller, edited in place. The change handlers use its
        /// current values as the baseline, and UpdateConfig overwrites them.
        /// </summary>
        private Configuration       m_config;
        /// <summary>
        /// Backing field of Changed. Write it through the property so that the Apply button follows
        /// it.
        /// </summary>
        private bool                m_bChanged;
        /// <summary>
        /// The line combo index after loading, used by comboLine_SelectedIndexChanged. A value of
        /// -1 means no line was selected.
        /// </summary>
        private int                 m_selLineIdx = -1;
        /// <summary>
        /// The location combo index of the matching entry. It stays -1 when no location matches the
        /// stored ID.
        /// </summary>
        private int                 m_selLocationIdx = -1;
        /// <summary>
        /// The log level combo index after loading, used by comboLogLevel_SelectedIndexChanged.
        /// </summary>
        private int                 m_selLogLevelIdx = -1;
        /// <summary>
        /// Localized level names in index order 0 to 4, the same order that MapTraceLevelToIndex
        /// and MapIndexToTraceLevel use.
        /// </summary>
        private string[]            m_logLevels;
        /// <summary>
        /// Localized language names whose positions are used as Configuration.Language values in
        /// both directions.
        /// </summary>
        private string[]			m_languages;
        /// <summary>
        /// Set once in the constructor. Every Outlook option is unchecked on load and disabled in
        /// UpdateControlStates while this is false.
        /// </summary>
        private bool                m_bOutlInst;
        /// <summary>
        /// A working copy of the configured folders. FoldersForm replaces it, and UpdateConfig
        /// copies it back into the configuration.
        /// </summary>
        private string[]            m_folders;

        private System.Windows.Forms.Panel panelLeft;
        private System.Windows.Forms.Panel panelBottom;
        internal System.Windows.Forms.Button btnOK;
        internal System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.TreeView treeConfig;
        /// <summary>
        /// The five divLineBottom boxes are 4 pixel high group boxes docked at the bottom of each
        /// page panel, drawn as separator lines.
        /// </summary>
        private System.Windows.Forms.GroupBox divLineBottom1;
        private System.Windows.Forms.GroupBox divLineBottom2;
        private System.Windows.Forms.GroupBox divLineBottom3;
        private System.Windows.Forms.GroupBox divLineBottom4;
        private System.Windows.Forms.GroupBox divLineBottom5;
        private System.Windows.Forms.Button btnApply;
        private System.Windows.Forms.ComboBox comboLine;
        private System.Windows.Forms.Button btnLocDetails;
        private System.Windows.Forms.ComboBox comboLocation;
        /// <summary>
        /// The three hotkey boxes hold the make call, answer call and drop call keys, in that
        /// order.
        /// </summary>
        private Welralin.AUtils.EditHotKeyBox editHotKeyBox1;
        private Welralin.AUtils.EditHotKeyBox editHotKeyBox2;
        private Welralin.AUtils.EditHotKeyBox editHotKeyBox3;
        private System.Windows.Forms.CheckBox checkAutoStart;
        private System.Windows.Forms.CheckBox checkUseTranslation;
        private System.Windows.Forms.CheckBox checkUseHotkeys;
        private System.Windows.Forms.CheckBox checkEnableLogging;
        private System.Windows.Forms.ComboBox comboLogLevel;
        private System.Windows.Forms.CheckBox checkTapiLogs;
        private System.Windows.Forms.CheckBox checkIncomingCalls;
        private System.Windows.Forms.CheckBox checkOutgoingCalls;
        private System.Windows.Forms.CheckBox checkOutOutlook;
        private System.Windows.Forms.CheckBox checkIncOutlook;
        private System.Windows.Forms.CheckBox checkAutoClose;
        /// <summary>
        /// The designer sets a minimum of 1 here. A stored time below that cannot be loaded into
        /// this control.
        /// </summary>
        private System.Windows.Forms.NumericUpDown editAutoCloseTime;
        private System.Windows.Forms.CheckBox checkAutoCloseIdle;
        private System.Windows.Forms.NumericUpDown editAutoCloseIdleTime;
        private System.Windows.Forms.CheckBox checkRingTone;
        private System.Windows.Forms.TextBox editSound;
        /// <summary>
        /// The file dialog is limited to WAV files and is reused on every browse.
        /// </summary>
        private System.Windows.Forms.OpenFileDialog openWaveDialog;
        private System.Windows.Forms.Button btnOpenDialog;
        private System.Windows.Forms.Button btnPlaySound;
        private System.Windows.Forms.RadioButton radioSearchDefault;
        private System.Windows.Forms.RadioButton radioPrivateFolders;
        private System.Windows.Forms.RadioButton radioAllFolders;
        private System.Windows.Forms.Panel panelConfigOperation;
        private System.Windows.Forms.Panel panelConfigTelephony;
        private System.Windows.Forms.Panel panelConfigHotkeys;
        private System.Windows.Forms.Panel panelConfigLogging;
        private System.Windows.Forms.Panel panelConfigOutlook;
        private System.Windows.Forms.ComboBox comboLanguage;
        private System.Windows.Forms.CheckBox checkOpenContact;
        private System.Windows.Forms.Label lblSec1;
        private System.Windows.Forms.Label lblSec2;
        /// <summary>
        /// Its range is 0 to 9 digits, set in the designer.
        /// </summary>
        private System.Windows.Forms.NumericUpDown editIntNumDigits;
        private System.Windows.Forms.TextBox editPbxBaseNum;
        private System.Windows.Forms.CheckBox checkAutoCloseContact;
        private System.Windows.Forms.Label lblSec;
        private System.Windows.Forms.NumericUpDown editCloseContactTime;
        private System.Windows.Forms.Button btnSelectFolders;
        private System.Windows.Forms.Label lblGeneral;
        private System.Windows.Forms.Label lblTapiLine;
        private System.Windows.Forms.Label lblTranslation;
        private System.Windows.Forms.Label lblLocation;
        private System.Windows.Forms.Label lblHotkeys;
        private System.Windows.Forms.Label lblHotkeyMakeCall;
        private System.Windows.Forms.Label lblHotkeyAnswer;
        private System.Windows.Forms.Label lblHotkeyDrop;
        private System.Windows.Forms.Label lblLogging;
        private System.Windows.Forms.Label lblLogLevel;
        private System.Windows.Forms.Label lblRingTone;
        private System.Windows.Forms.Label lblSound;
        private System.Windows.Forms.Label lblOutlook;
        private System.Windows.Forms.Label lblSearchIn;
        private System.Windows.Forms.Label lblOutlSelect;
        private System.Windows.Forms.Label lblLanguage;
        private System.Windows.Forms.Label lblIntNumDigits;
        private System.Windows.Forms.Label lblPbxBaseNum;
        /// <summary>
        /// Like the divLineBottom boxes, these flat group boxes only draw the horizontal rules
        /// under the section headings.
        /// </summary>
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.GroupBox groupBox6;
        private System.Windows.Forms.GroupBox groupBox7;
        private System.Windows.Forms.GroupBox groupBox8;

        #endregion


        #region Properties ...

        /// <summary>
        /// Reports whether any control differs from the stored configuration. Setting it also
        /// enables or disables Apply.
        /// </summary>
        public bool Changed
        {
            get { return m_bChanged; }
            set
            {
                m_bChanged = value;
                // Apply is usable only while there is something unsaved to apply.
                btnApply.Enabled = value;
            }
        }

        #endregion


        #region Construction/destruction

        /// <summary>
        /// The application and the configuration must both be usable here, because the constructor
        /// calls into both before it returns.
        /// </summary>
        public ConfigForm(ADialer appl, Configuration config)
        {
            // This must come first. Every statement below sets properties on controls that it
            // creates.
            InitializeComponent();

            m_appl = appl;
            m_config = config;

            // Every caption comes from the application's shared resource manager, so the dialog
            // follows the current UI language.
            Text = ADialer.m_resMan.GetString("ResConfigWindowTitle");
            // The designer added placeholder nodes 1 to 5. They are removed and replaced with
            // localized nodes in PanelIndex order, inside one update to avoid repainting.
            treeConfig.BeginUpdate();
            treeConfig.Nodes.Clear();
            treeConfig.Nodes.Add(new TreeNode(ADialer.m_resMan.GetString("ResConfigNodeTelephony")));
            treeConfig.Nodes.Add(new TreeNode(ADialer.m_resMan.GetString("ResConfigNodeOperation")));
            treeConfig.Nodes.Add(new TreeNode(ADialer.m_resMan.GetString("ResConfigNodeOutlook")));
            treeConfig.Nodes.Add(new TreeNode(ADialer.m_resMan.GetString("ResConfigNodeHotkeys")));
            treeConfig.Nodes.Add(new TreeNode(ADialer.m_resMan.GetString("ResConfigNodeLogging")));
            treeConfig.EndUpdate();

            // The caption assignments below only set display text. The stored values are loaded
            // later in InitControls.
            lblGeneral.Text = ADialer.m_resMan.GetString("ResConfigLblGeneralSettings");
            checkAutoStart.Text = ADialer.m_resMan.GetString("ResConfigCheckAutoStart");
            checkIncomingCalls.Text = ADialer.m_resMan.GetString("ResConfigCheckIncomingCalls");
            checkOutgoingCalls.Text = ADialer.m_resMan.GetString("ResConfigCheckOutgoingCalls");
            checkIncOutlook.Text = ADialer.m_resMan.GetString("ResConfigCheckIncOutlook");
            checkOutOutlook.Text = ADialer.m_resMan.GetString("ResConfigCheckOutOutlook");
            checkOpenContact.Text = ADialer.m_resMan.GetString("ResConfigCheckOutlookView");

            lblTapiLine.Text = ADialer.m_resMan.GetString("ResConfigLblTapiLine");
            lblTranslation.Text = ADialer.m_resMan.GetString("ResConfigLblTranslation");
            lblLocation.Text = ADialer.m_resMan.GetString("ResConfigLblLocation");
            checkUseTranslation.Text = ADialer.m_resMan.GetString("ResConfigCheckTranslate");
            btnLocDetails.Text = ADialer.m_resMan.GetString("ResConfigBtnDetails");

            btnApply.Text = ADialer.m_resMan.GetString("ResConfigBtnApply");
            btnOK.Text = ADialer.m_resMan.GetString("ResConfigBtnOK");
            btnCancel.Text = ADialer.m_resMan.GetString("ResConfigBtnCancel");

            lblOutlook.Text = ADialer.m_resMan.GetString("ResConfigLblOutlook");

            lblHotkeys.Text = ADialer.m_resMan.GetString("ResConfigLblHotkeys");
            checkUseHotkeys.Text = ADialer.m_resMan.GetString("ResConfigCheckHotkeys");
            lblHotkeyMakeCall.Text = ADialer.m_resMan.GetString("ResConfigLblHotkeyDial");
            lblHotkeyAnswer.Text = ADialer.m_resMan.GetString("ResConfigLblHotkeyAnswer");
            lblHotkeyDrop.Text = ADialer.m_resMan.GetString("ResConfigLblHotkeyDrop");

            lblLogging.Text = ADialer.m_resMan.GetString("ResConfigLblLogging");
            checkEnableLogging.Text = ADialer.m_resMan.GetString("ResConfigCheckLogging");
            lblLogLevel.Text = ADialer.m_resMan.GetString("ResConfigLblLogLevel");
            checkTapiLogs.Text = ADialer.m_resMan.GetString("ResConfigCheckTapiLogs");

            checkAutoClose.Text = ADialer.m_resMan.GetString("ResConfigCheckAutoClose");
            checkAutoCloseIdle.Text = ADialer.m_resMan.GetString("ResConfigCheckAutoCloseIdle");

            lblRingTone.Text = ADialer.m_resMan.GetString("ResConfigLblRingTone");
            checkRingTone.Text = ADialer.m_resMan.GetString("ResConfigCheckRingTone");
            lblSound.Text = ADialer.m_resMan.GetString("ResConfigLblSound");
            btnPlaySound.Text = ADialer.m_resMan.GetString("ResConfigBtnPlaySound");

            lblSearchIn.Text = ADialer.m_resMan.GetString("ResConfigLblSearchIn");
            radioSearchDefault.Text = ADialer.m_resMan.GetString("ResConfigRadioSearchDefault");
            radioPrivateFolders.Text = ADialer.m_resMan.GetString("ResConfigRadioSearchPrivate");
            radioAllFolders.Text = ADialer.m_resMan.GetString("ResConfigRadioSearchSelected");
            lblOutlSelect.Text = ADialer.m_resMan.GetString("ResConfigLblOutlookSelect");

            lblLanguage.Text = ADialer.m_resMan.GetString("ResConfigLblLanguage");

            // Both lblSec labels show the same localized unit text next to the two auto close
            // times.
            lblSec1.Text = ADialer.m_resMan.GetString("ResConfigLblSec");
            lblSec2.Text = ADialer.m_resMan.GetString("ResConfigLblSec");
            
            lblIntNumDigits.Text = ADialer.m_resMan.GetString("ResConfigLblIntNumDigits");
            lblPbxBaseNum.Text = ADialer.m_resMan.GetString("ResConfigLblPbxBaseNum");

            checkAutoCloseContact.Text = ADialer.m_resMan.GetString("ResConfigCheckCloseContact");

            btnSelectFolders.Text = ADialer.m_resMan.GetString("ResConfigBtnSelectFolders");

            // The form works on its own copy of the folder list. Cancelling the dialog leaves the
            // configuration's array untouched.
            m_folders = new string[m_config.m_folders.Length];
            m_config.m_folders.CopyTo(m_folders, 0);

            // The order is Off, Error, Warning, Info, Verbose, matching indexes 0 to 4 of the
            // trace level mapping.
            m_logLevels = new string[] {	ADialer.m_resMan.GetString("ResLogLevelOff"),
											ADialer.m_resMan.GetString("ResLogLevelError"),
											ADialer.m_resMan.GetString("ResLogLevelWarning"),
											ADialer.m_resMan.GetString("ResLogLevelInfo"),
											ADialer.m_resMan.GetString("ResLogLevelVerbose")
										};
			// These strings fill comboLanguage, where the index of each entry is its
			// Configuration.Language value.
			m_languages = new string[] {	ADialer.m_resMan.GetString("ResLanguageEnglish"),
											ADialer.m_resMan.GetString("ResLanguageGerman"),
											ADialer.m_resMan.GetString("ResLanguageFrench"),
											ADialer.m_resMan.GetString("ResLanguageItalian"),
											ADialer.m_resMan.GetString("ResLanguageSpanish")
										};

            // This must run before InitControls, because the Outlook check boxes are loaded and
            // enabled according to this flag.
            m_bOutlInst = m_appl.CheckOutlookInstalled();
            InitControls();
            // Changed is reset last. Loading values into the controls fires their change handlers,
            // and those could already have set the flag and enabled Apply.
            Changed = false;
        }

        #endregion


        #region Implementation

        /// <summary>
        /// Fills every page from m_config and sets the combo index baselines. The assignments fire
        /// the change handlers, which call UpdateControlStates and may set Changed.
        /// </summary>
        private void InitControls()
        {
            // The tree fills the left panel at run time.
            treeConfig.Dock = DockStyle.Fill;

            // general/telephony page
            checkAutoStart.Checked = m_config.m_bAutoStart;
            // Incoming and outgoing calls are loaded as stored. UpdateControlStates later disables
            // both when no line is selected.
            checkIncomingCalls.Checked = m_config.m_bInCalls;
            checkOutgoingCalls.Checked = m_config.m_bOutCalls;
            // When Outlook is not installed the Outlook options show as unchecked whatever is
            // stored. Saving then writes false back, because UpdateConfig copies the check boxes.
            checkIncOutlook.Checked = m_config.m_bConnOutlookIn && m_bOutlInst;
            checkOutOutlook.Checked = m_config.m_bConnOutlookOut && m_bOutlInst;
            checkOpenContact.Checked = m_config.m_bAutoOpenContact && m_bOutlInst;
            checkAutoCloseContact.Checked = m_config.m_bAutoCloseContact && m_bOutlInst;
            // NumericUpDown.Value throws if the stored value lies outside the control's Minimum
            // and Maximum, so stored times must be in range. The same holds for the other numeric
            // fields below.
            editCloseContactTime.Value = m_config.m_autoCloseContactTime;

            // TAPI line
            comboLine.Items.AddRange(m_appl.TapiAppl.GetVoiceLines());
            // No line is selected until a match for the stored device is found below.
            comboLine.SelectedIndex = -1;
            // A device ID of 0 means no line was saved, which is what UpdateConfig writes when
            // nothing is selected. The combo then stays unselected.
            if (m_config.m_deviceID != 0)
            {
                // Each entry is a CTapiLine. Its permanent ID is cast to int so that it can be
                // compared with the stored device ID.
                foreach (CTapiLine l in comboLine.Items)
                {
                    // For example, with a stored ID of 5 only lines reporting permanent ID 5 go on
                    // to the number and provider checks.
                    if (m_config.m_deviceID == (int)l.PermanentLineID)
                    {
                        // When a line number and provider info were saved, both must also match.
                        // This picks the right entry when several lines report the same permanent
                        // ID, and such an entry is skipped rather than taken. If either saved
                        // string is empty, the first line with a matching ID is accepted.
                        if (m_config.m_lineNumber.Length > 0 && 
                            m_config.m_lineProviderInfo.Length > 0)
                        {
                            // Only the dialable address of the line's first address is compared.
                            // UpdateConfig saves that same value.
                            if (m_config.m_lineNumber == l.Addresses[0].DialableAddress &&
                                m_config.m_lineProviderInfo == l.ProviderInfo)
                            {
                                comboLine.SelectedItem = l;
                                break;
                            }
                            else
                                continue;
                        }
                        else
                        {
                            // Without a stored number or provider, the ID alone decides and the
                            // first matching line wins.
                            comboLine.SelectedItem = l;
                            break;
                        }
                    }
                }
            }
            // The index is remembered after selection so that comboLine_SelectedIndexChanged
            // reports a change only when the user picks a different line. Setting SelectedItem
            // above already fires that handler, but it runs before this baseline is set. The combo
            // is sorted, so the index is only meaningful after AddRange.
            m_selLineIdx = comboLine.SelectedIndex;

            // telehony
            checkUseTranslation.Checked = m_config.m_bTranslateAddress;
            // Translation is loaded before the location combo is filled. InitLocationCombo can
            // then uncheck it when no location list exists, and that result takes effect.
            InitLocationCombo();

            // hotkeys page
            checkUseHotkeys.Checked = m_config.m_bUseHotkeys;
            // The hotkey boxes take the stored key combinations directly, and their TextChanged
            // handlers compare against the same values.
            editHotKeyBox1.Hotkey = m_config.m_hotkeys.makeCall;
            editHotKeyBox2.Hotkey = m_config.m_hotkeys.answerCall;
            editHotKeyBox3.Hotkey = m_config.m_hotkeys.dropCall;

            // logging page
            checkEnableLogging.Checked = m_config.m_logging.bActive;
            comboLogLevel.Items.AddRange(m_logLevels);
            // An unknown stored level maps to index 0, so the combo always has a selection here.
            comboLogLevel.SelectedIndex = MapTraceLevelToIndex(m_config.m_logging.traceLevel);
            // This baseline is taken after the selection so that loading alone does not count as a
            // change.
            m_selLogLevelIdx = comboLogLevel.SelectedIndex;
            checkTapiLogs.Checked = m_config.m_logging.bTapiLibDebug;

            // operation page
            checkAutoClose.Checked = m_config.m_bUseAutoClose;
            editAutoCloseTime.Value = m_config.m_autoCloseTime;
            checkAutoCloseIdle.Checked = m_config.m_bUseAutoCloseIdle;
            editAutoCloseIdleTime.Value = m_config.m_autoCloseIdleTime;
            checkRingTone.Checked = m_config.m_bUseRingingTone;
            // Setting the path fires editSound_TextChanged, which refreshes the Play button state.
            editSound.Text = m_config.m_ringingTone;
            // At most one of these comparisons is true. An unknown stored mode leaves all three
            // radio buttons unchecked.
            radioSearchDefault.Checked = m_config.m_outlookSearch == Configuration.EOutlookSearch.searchDefault;
            radioPrivateFolders.Checked = m_config.m_outlookSearch == Configuration.EOutlookSearch.searchPrivate;
            radioAllFolders.Checked = m_config.m_outlookSearch == Configuration.EOutlookSearch.searchAll;
            // The digit count must be 0 to 9, the range of editIntNumDigits.
            editIntNumDigits.Value = m_config.m_intNumLen;
            editPbxBaseNum.Text = m_config.m_pbxBaseNum;
			// fix for uninitialized language
			if( m_config.m_language == Configuration.Language.langUndef )
			{
				// The stored language can be undefined. It is replaced with the application's
				// default culture index before it is used as a combo index below. This writes into
				// the shared configuration even if the dialog is cancelled.
				m_config.m_language = (Configuration.Language)m_appl.m_defaultCultureIdx;
			}
            // Items must be added before SelectedIndex is set, or the index would be out of range.
            comboLanguage.Items.AddRange(m_languages);
            // The language enum value is used directly as the combo index. The order of
            // m_languages must therefore match the Configuration.Language values.
            comboLanguage.SelectedIndex = (int)m_config.m_language;

            // This must run after all controls are loaded, because the enabled states depend on
            // the check boxes and the line selection set above.
            UpdateControlStates();
            // The dialog opens on the telephony page, node 0.
            treeConfig.SelectedNode = treeConfig.Nodes[0];
            // The telephony panel is shown directly as well as through the tree selection.
            ShowConfigPanel(treeConfig.Nodes[0]);
        }

        /// <summary>
        /// Sets the visibility of the one panel that belongs to the given node from its selection
        /// state. A node index outside PanelIndex changes nothing.
        /// </summary>
        private void ShowConfigPanel(TreeNode node)
        {
            // The node index is cast straight to PanelIndex, so the order of the nodes added in
            // the constructor must match the enum order. Inserting or reordering a node without
            // changing the enum shows the wrong page.
            switch ((PanelIndex) node.Index)
            {
                case PanelIndex.panelTelephony:
                    // Each case sets Visible from IsSelected, so the same call hides the panel for
                    // nodes that are not selected.
                    panelConfigTelephony.Visible = node.IsSelected;
                    break;

                case PanelIndex.panelOperation:
                    panelConfigOperation.Visible = node.IsSelected;
                    break;

                case PanelIndex.panelOutlook:
                    panelConfigOutlook.Visible = node.IsSelected;
                    break;

                case PanelIndex.panelHotkeys:
                    panelConfigHotkeys.Visible = node.IsSelected;
                    break;

                case PanelIndex.panelLogging:
                    panelConfigLogging.Visible = node.IsSelected;
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// This copies every control into the configuration, saves it and applies it right away. It
        /// is shared by OK and Apply. When no line is selected, the device ID is set to 0 and the
        /// line strings to empty, which InitControls reads as no saved line.
        /// </summary>
        private void UpdateConfig()
        {
            m_config.m_bAutoStart = checkAutoStart.Checked;
            m_config.m_bInCalls = checkIncomingCalls.Checked;
            m_config.m_bOutCalls = checkOutgoingCalls.Checked;
            m_config.m_bConnOutlookIn = checkIncOutlook.Checked;
            m_config.m_bConnOutlookOut = checkOutOutlook.Checked;
            m_config.m_bAutoOpenContact = checkOpenContact.Checked;
            m_config.m_bAutoCloseContact = checkAutoCloseContact.Checked;
            // NumericUpDown values are decimal. The controls use whole numbers, so the cast loses
            // nothing.
            m_config.m_autoCloseContactTime = (int) editCloseContactTime.Value;
            if (comboLine.SelectedIndex >= 0)
            {
                // The permanent ID, first dialable address and provider info are stored together.
                // InitControls needs all three to find the same line again.
                m_config.m_deviceID = (int) ((CTapiLine)comboLine.SelectedItem).PermanentLineID;
                m_config.m_lineNumber = ((CTapiLine)comboLine.SelectedItem).Addresses[0].DialableAddress;
                m_config.m_lineProviderInfo = ((CTapiLine)comboLine.SelectedItem).ProviderInfo;
            }
            else
            {
                m_config.m_deviceID = 0;
                m_config.m_lineNumber = "";
                m_config.m_lineProviderInfo = "";
            }
            // The location handling below depends on the selected entry being a LineLocationEntry
            // from InitLocationCombo.
            m_config.m_bTranslateAddress = checkUseTranslation.Checked;
            // With no location selected, the previous location ID is kept instead of cleared.
            if (comboLocation.SelectedItem != null)
                m_config.m_locationID = (int) ((CTapiAppl.LineLocationEntry)comboLocation.SelectedItem).dwPermanentLocationID;

            m_config.m_bUseHotkeys = checkUseHotkeys.Checked;
            m_config.m_hotkeys.makeCall = editHotKeyBox1.Hotkey;
            m_config.m_hotkeys.answerCall = editHotKeyBox2.Hotkey;
            m_config.m_hotkeys.dropCall = editHotKeyBox3.Hotkey;

            m_config.m_logging.bActive = checkEnableLogging.Checked;
            // A combo index of 0 to 4 turns back into the trace level. For example, index 3 is
            // saved as Info.
            m_config.m_logging.traceLevel = MapIndexToTraceLevel(comboLogLevel.SelectedIndex);
            m_config.m_logging.bTapiLibDebug = checkTapiLogs.Checked;

            m_config.m_bUseAutoClose = checkAutoClose.Checked;
            m_config.m_autoCloseTime = (int) editAutoCloseTime.Value;
            m_config.m_bUseAutoCloseIdle = checkAutoCloseIdle.Checked;
            m_config.m_autoCloseIdleTime = (int) editAutoCloseIdleTime.Value;
            // The ringing tone counts as enabled only when a file name is given. A checked box
            // with an empty path is saved as disabled.
            m_config.m_bUseRingingTone = checkRingTone.Checked && editSound.Text.Length != 0;
            // The path text is saved even when the ringing tone ends up disabled.
            m_config.m_ringingTone = editSound.Text;

            m_config.m_intNumLen = (int) editIntNumDigits.Value;
            m_config.m_pbxBaseNum = editPbxBaseNum.Text;

            // The last radio button is the fallback. If none is checked, searchAll is saved.
            if (radioSearchDefault.Checked)
                m_config.m_outlookSearch = Configuration.EOutlookSearch.searchDefault;
            else if (radioPrivateFolders.Checked)
                m_config.m_outlookSearch = Configuration.EOutlookSearch.searchPrivate;
            else
                m_config.m_outlookSearch = Configuration.EOutlookSearch.searchAll;

            // The combo index is cast straight to the enum, using the same order mapping as
            // InitControls.
            m_config.m_language = (Configuration.Language) comboLanguage.SelectedIndex;

            // A copy is stored, so that later edits to m_folders made in the folder dialog do not
            // change the saved configuration until the next apply.
            m_config.m_folders = new string[m_folders.Length];
            m_folders.CopyTo(m_config.m_folders, 0);

            // The configuration is persisted before the running application applies it.
            m_config.Save();
            // The button is disabled directly rather than through Changed, so m_bChanged stays
            // true after an apply.
            btnApply.Enabled = false;
            // The application is asked to apply the new settings immediately, while the dialog
            // stays open after Apply.
            m_appl.ApplyConfigChanges();
        }

        /// <summary>
        /// This derives every enabled state from the current control values. Handlers for controls
        /// that others depend on call it before checking for a change.
        /// </summary>
        private void UpdateControlStates()
        {
            // Call direction options make sense only with a line chosen. With no line, both are
            // disabled but keep their checked state.
            bool bLineIsSelected = comboLine.SelectedIndex != -1;
            checkIncomingCalls.Enabled = bLineIsSelected;
            checkOutgoingCalls.Enabled = bLineIsSelected;

            // address translation
            editIntNumDigits.Enabled = checkUseTranslation.Checked;
            editPbxBaseNum.Enabled = checkUseTranslation.Checked;
            lblIntNumDigits.Enabled = checkUseTranslation.Checked;
            lblPbxBaseNum.Enabled = checkUseTranslation.Checked;

            editAutoCloseTime.Enabled = checkAutoClose.Checked;
            editAutoCloseIdleTime.Enabled = checkAutoCloseIdle.Checked;

            lblSound.Enabled = checkRingTone.Checked;
            editSound.Enabled = checkRingTone.Checked;
            btnOpenDialog.Enabled = editSound.Enabled;
            // Play is offered only when a file name is entered, in addition to the sound option
            // being on.
            btnPlaySound.Enabled = editSound.Enabled && editSound.Text != null && editSound.Text.Length != 0;

            // outlook
            checkIncOutlook.Enabled = checkIncomingCalls.Checked && m_bOutlInst;
            checkOutOutlook.Enabled = checkOutgoingCalls.Checked && m_bOutlInst;
            // This uses the checked state even of disabled boxes. For example, with incoming calls
            // unchecked but checkIncOutlook still checked, bConnOutlook stays true.
            bool bConnOutlook = checkIncOutlook.Checked || checkOutOutlook.Checked;
            checkOpenContact.Enabled = bConnOutlook && m_bOutlInst;
            // Auto close of the contact view requires the contact view to open, and the time field
            // also requires auto close itself.
            checkAutoCloseContact.Enabled = bConnOutlook && checkOpenContact.Checked;
            editCloseContactTime.Enabled = bConnOutlook && checkOpenContact.Checked && checkAutoCloseContact.Checked;
            // All three search scopes share one condition, so they are enabled or disabled
            // together.
            radioSearchDefault.Enabled = bConnOutlook && m_bOutlInst;
            radioPrivateFolders.Enabled = bConnOutlook && m_bOutlInst;
            radioAllFolders.Enabled = bConnOutlook && m_bOutlInst;
            // Folder selection is allowed only when the selected folders option is both available
            // and chosen.
            btnSelectFolders.Enabled = radioAllFolders.Enabled && radioAllFolders.Checked;

            // hotkeys
            editHotKeyBox1.Enabled = checkUseHotkeys.Checked;
            // The hotkey boxes and their labels follow the master hotkey switch.
            editHotKeyBox2.Enabled = checkUseHotkeys.Checked;
            editHotKeyBox3.Enabled = checkUseHotkeys.Checked;
            lblHotkeyMakeCall.Enabled = checkUseHotkeys.Checked;
            lblHotkeyAnswer.Enabled = checkUseHotkeys.Checked;
            lblHotkeyDrop.Enabled = checkUseHotkeys.Checked;

            // logging
            checkTapiLogs.Enabled = checkEnableLogging.Checked;
            comboLogLevel.Enabled = checkEnableLogging.Checked;
            lblLogLevel.Enabled = checkEnableLogging.Checked;
        }

        /// <summary>
        /// Fills the location combo from the TAPI translate caps and selects the entry for the
        /// current location.
        /// </summary>
        private void InitLocationCombo()
        {
            // This is called again after the location details dialog, so old entries are cleared
            // first to avoid duplicates.
            comboLocation.Items.Clear();
            CTapiAppl.LineTranslateCaps lineCaps;
            // The caps come back through an out parameter, and the result may be null.
            m_appl.TapiAppl.GetTranslateCaps(0x00020000, out lineCaps);
            // Both the caps and their location list must exist before the list can be used.
            if (lineCaps != null && lineCaps.locationList != null)
            {
                comboLocation.Items.AddRange(lineCaps.locationList);
                // The stored location is always overwritten with the location currently set for
                // the system. The dialog therefore shows, and on save persists, the current system
                // location rather than the one saved earlier.
                if (m_config.m_locationID != (int) lineCaps.dwCurrentLocationID)
                    m_config.m_locationID = (int) lineCaps.dwCurrentLocationID;
                // The stored ID is compared with each entry's permanent location ID.
                foreach (CTapiAppl.LineLocationEntry e in comboLocation.Items)
                {
                    if (m_config.m_locationID == e.dwPermanentLocationID)
                    {
                        comboLocation.SelectedItem = e;
                        // The loop does not break, so if several entries share an ID the last one
                        // is selected. m_selLocationIdx is the baseline for
                        // comboLocation_SelectedIndexChanged.
                        m_selLocationIdx = comboLocation.SelectedIndex;
                    }
                }
            }
            else
            {
                // With no location list available, address translation is switched off in the
                // dialog. This also fires checkUseTranslation_CheckedChanged.
                checkUseTranslation.Checked = false;
            }
        }

        /// <summary>
        /// The indexes 0 to 4 follow the order of m_logLevels. Any unknown level maps to index 0,
        /// Off.
        /// </summary>
        private int MapTraceLevelToIndex(CLog.TraceLevel level)
        {
            // Maps a trace level to its position in m_logLevels. For example, Warning gives 2.
            switch (level)
            {
                case CLog.TraceLevel.Off:
                    return 0;

                case CLog.TraceLevel.Error:
                    return 1;

                case CLog.TraceLevel.Warning:
                    return 2;

                case CLog.TraceLevel.Info:
                    return 3;

                case CLog.TraceLevel.Verbose:
                    return 4;
            }
            // Reached for any level not listed above.
            return 0;
        }

        /// <summary>
        /// This is the inverse of MapTraceLevelToIndex. An index of -1 (no selection) or out of
        /// range gives Off.
        /// </summary>
        private CLog.TraceLevel MapIndexToTraceLevel(int idx)
        {
            // Maps a combo position to its trace level. For example, 4 gives Verbose.
            switch (idx)
            {
                case 0:
                    return CLog.TraceLevel.Off;

                case 1:
                    return CLog.TraceLevel.Error;

                case 2:
                    return CLog.TraceLevel.Warning;

                case 3:
                    return CLog.TraceLevel.Info;

                case 4:
                    return CLog.TraceLevel.Verbose;
            }
            // Reached for -1 and any index above 4.
            return CLog.TraceLevel.Off;
        }

        #endregion


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // The form has no resources of its own to release beyond those the base class handles.
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ConfigForm));
            this.divLineBottom1 = new System.Windows.Forms.GroupBox();
            this.divLineBottom2 = new System.Windows.Forms.GroupBox();
            this.divLineBottom3 = new System.Windows.Forms.GroupBox();
            this.divLineBottom4 = new System.Windows.Forms.GroupBox();
            this.divLineBottom5 = new System.Windows.Forms.GroupBox();
            this.panelConfigOperation = new System.Windows.Forms.Panel();
            this.lblSec2 = new System.Windows.Forms.Label();
            this.lblSec1 = new System.Windows.Forms.Label();
            this.comboLanguage = new System.Windows.Forms.ComboBox();
            this.lblLanguage = new System.Windows.Forms.Label();
            this.btnPlaySound = new System.Windows.Forms.Button();
            this.btnOpenDialog = new System.Windows.Forms.Button();
            this.lblSound = new System.Windows.Forms.Label();
            this.editSound = new System.Windows.Forms.TextBox();
            this.checkRingTone = new System.Windows.Forms.CheckBox();
            this.lblRingTone = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.editAutoCloseIdleTime = new System.Windows.Forms.NumericUpDown();
            this.checkAutoCloseIdle = new System.Windows.Forms.CheckBox();
            this.editAutoCloseTime = new System.Windows.Forms.NumericUpDown();
            this.checkAutoClose = new System.Windows.Forms.CheckBox();
            this.lblGeneral = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.checkAutoStart = new System.Windows.Forms.CheckBox();
            this.panelConfigTelephony = new System.Windows.Forms.Panel();
            this.editPbxBaseNum = new System.Windows.Forms.TextBox();
            this.lblPbxBaseNum = new System.Windows.Forms.Label();
            this.editIntNumDigits = new System.Windows.Forms.NumericUpDown();
            this.lblIntNumDigits = new System.Windows.Forms.Label();
            this.checkOutgoingCalls = new System.Windows.Forms.CheckBox();
            this.checkIncomingCalls = new System.Windows.Forms.CheckBox();
            this.btnLocDetails = new System.Windows.Forms.Button();
            this.comboLocation = new System.Windows.Forms.ComboBox();
            this.lblLocation = new System.Windows.Forms.Label();
            this.checkUseTranslation = new System.Windows.Forms.CheckBox();
            this.lblTranslation = new System.Windows.Forms.Label();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.comboLine = new System.Windows.Forms.ComboBox();
            this.lblTapiLine = new System.Windows.Forms.Label();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.panelConfigHotkeys = new System.Windows.Forms.Panel();
            this.lblHotkeyDrop = new System.Windows.Forms.Label();
            this.lblHotkeyAnswer = new System.Windows.Forms.Label();
            this.lblHotkeyMakeCall = new System.Windows.Forms.Label();
            this.editHotKeyBox3 = new Welralin.AUtils.EditHotKeyBox();
            this.editHotKeyBox2 = new Welralin.AUtils.EditHotKeyBox();
            this.editHotKeyBox1 = new Welralin.AUtils.EditHotKeyBox();
            this.checkUseHotkeys = new System.Windows.Forms.CheckBox();
            this.lblHotkeys = new System.Windows.Forms.Label();
            this.groupBox7 = new System.Windows.Forms.GroupBox();
            this.panelConfigLogging = new System.Windows.Forms.Panel();
            this.checkTapiLogs = new System.Windows.Forms.CheckBox();
            this.comboLogLevel = new System.Windows.Forms.ComboBox();
            this.lblLogLevel = new System.Windows.Forms.Label();
            this.checkEnableLogging = new System.Windows.Forms.CheckBox();
            this.lblLogging = new System.Windows.Forms.Label();
            this.groupBox8 = new System.Windows.Forms.GroupBox();
            this.panelConfigOutlook = new System.Windows.Forms.Panel();
            this.btnSelectFolders = new System.Windows.Forms.Button();
            this.lblSec = new System.Windows.Forms.Label();
            this.editCloseContactTime = new System.Windows.Forms.NumericUpDown();
            this.checkAutoCloseContact = new System.Windows.Forms.CheckBox();
            this.checkOpenContact = new System.Windows.Forms.CheckBox();
            this.lblOutlSelect = new System.Windows.Forms.Label();
            this.lblOutlook = new System.Windows.Forms.Label();
            this.lblSearchIn = new System.Windows.Forms.Label();
            this.checkOutOutlook = new System.Windows.Forms.CheckBox();
            this.checkIncOutlook = new System.Windows.Forms.CheckBox();
            this.radioSearchDefault = new System.Windows.Forms.RadioButton();
            this.radioPrivateFolders = new System.Windows.Forms.RadioButton();
            this.radioAllFolders = new System.Windows.Forms.RadioButton();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.groupBox6 = new System.Windows.Forms.GroupBox();
            this.panelBottom = new System.Windows.Forms.Panel();
            this.btnApply = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.panelLeft = new System.Windows.Forms.Panel();
            this.treeConfig = new System.Windows.Forms.TreeView();
            this.openWaveDialog = new System.Windows.Forms.OpenFileDialog();
            this.panelConfigOperation.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)this.editAutoCloseIdleTime).BeginInit();
            ((System.ComponentModel.ISupportInitialize)this.editAutoCloseTime).BeginInit();
            this.panelConfigTelephony.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.editIntNumDigits)).BeginInit();
            this.panelConfigHotkeys.SuspendLayout();
            this.panelConfigLogging.SuspendLayout();
            this.panelConfigOutlook.SuspendLayout();
            this.panelBottom.SuspendLayout();
            this.panelLeft.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.editCloseContactTime)).BeginInit();
            this.SuspendLayout();
            // 
            // divLineBottom1
            // 
            this.divLineBottom1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.divLineBottom1.Location = new System.Drawing.Point(10, 305);
            this.divLineBottom1.Name = "divLineBottom1";
            this.divLineBottom1.Size = new System.Drawing.Size(364, 4);
            this.divLineBottom1.TabIndex = 15;
            this.divLineBottom1.TabStop = false;
            // 
            // divLineBottom2
            // 
            this.divLineBottom2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.divLineBottom2.Location = new System.Drawing.Point(10, 305);
            this.divLineBottom2.Name = "divLineBottom2";
            this.divLineBottom2.Size = new System.Drawing.Size(364, 4);
            this.divLineBottom2.TabIndex = 0;
            this.divLineBottom2.TabStop = false;
            // 
            // divLineBottom3
            // 
            this.divLineBottom3.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.divLineBottom3.Location = new System.Drawing.Point(10, 305);
            this.divLineBottom3.Name = "divLineBottom3";
            this.divLineBottom3.Size = new System.Drawing.Size(364, 4);
            this.divLineBottom3.TabIndex = 0;
            this.divLineBottom3.TabStop = false;
            // 
            // divLineBottom4
            // 
            this.divLineBottom4.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.divLineBottom4.Location = new System.Drawing.Point(10, 305);
            this.divLineBottom4.Name = "divLineBottom4";
            this.divLineBottom4.Size = new System.Drawing.Size(364, 4);
            this.divLineBottom4.TabIndex = 0;
            this.divLineBottom4.TabStop = false;
            // 
            // divLineBottom5
            // 
            this.divLineBottom5.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.divLineBottom5.Location = new System.Drawing.Point(10, 305);
            this.divLineBottom5.Name = "divLineBottom5";
            this.divLineBottom5.Size = new System.Drawing.Size(364, 4);
            this.divLineBottom5.TabIndex = 0;
            this.divLineBottom5.TabStop = false;
            // 
            // panelConfigOperation
            // 
            this.panelConfigOperation.Controls.Add(this.lblSec2);
            this.panelConfigOperation.Controls.Add(this.lblSec1);
            this.panelConfigOperation.Controls.Add(this.comboLanguage);
            this.panelConfigOperation.Controls.Add(this.lblLanguage);
            this.panelConfigOperation.Controls.Add(this.btnPlaySound);
            this.panelConfigOperation.Controls.Add(this.btnOpenDialog);
            this.panelConfigOperation.Controls.Add(this.lblSound);
            this.panelConfigOperation.Controls.Add(this.editSound);
            this.panelConfigOperation.Controls.Add(this.checkRingTone);
            this.panelConfigOperation.Controls.Add(this.lblRingTone);
            this.panelConfigOperation.Controls.Add(this.groupBox2);
            this.panelConfigOperation.Controls.Add(this.editAutoCloseIdleTime);
            this.panelConfigOperation.Controls.Add(this.checkAutoCloseIdle);
            this.panelConfigOperation.Controls.Add(this.editAutoCloseTime);
            this.panelConfigOperation.Controls.Add(this.checkAutoClose);
            this.panelConfigOperation.Controls.Add(this.lblGeneral);
            this.panelConfigOperation.Controls.Add(this.groupBox1);
            this.panelConfigOperation.Controls.Add(this.checkAutoStart);
            this.panelConfigOperation.Controls.Add(this.divLineBottom1);
            this.panelConfigOperation.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelConfigOperation.DockPadding.Left = 10;
            this.panelConfigOperation.DockPadding.Right = 10;
            this.panelConfigOperation.DockPadding.Top = 7;
            this.panelConfigOperation.Location = new System.Drawing.Point(128, 0);
            this.panelConfigOperation.Name = "panelConfigOperation";
            this.panelConfigOperation.Size = new System.Drawing.Size(384, 309);
            this.panelConfigOperation.TabIndex = 2;
            // 
            // lblSec2
            // 
            this.lblSec2.Location = new System.Drawing.Point(348, 146);
            this.lblSec2.Name = "lblSec2";
            this.lblSec2.Size = new System.Drawing.Size(16, 16);
            this.lblSec2.TabIndex = 28;
            this.lblSec2.Text = "s";
            // 
            // lblSec1
            // 
            this.lblSec1.Location = new System.Drawing.Point(348, 114);
            this.lblSec1.Name = "lblSec1";
            this.lblSec1.Size = new System.Drawing.Size(16, 16);
            this.lblSec1.TabIndex = 27;
            this.lblSec1.Text = "s";
            // 
            // comboLanguage
            // 
            this.comboLanguage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboLanguage.Location = new System.Drawing.Point(148, 36);
            this.comboLanguage.Name = "comboLanguage";
            this.comboLanguage.Size = new System.Drawing.Size(216, 21);
            this.comboLanguage.TabIndex = 9;
            this.comboLanguage.SelectedIndexChanged += new System.EventHandler(this.comboLanguage_SelectedIndexChanged);
            // 
            // lblLanguage
            // 
            this.lblLanguage.Location = new System.Drawing.Point(28, 40);
            this.lblLanguage.Name = "lblLanguage";
            this.lblLanguage.Size = new System.Drawing.Size(112, 16);
            this.lblLanguage.TabIndex = 8;
            this.lblLanguage.Text = "Language:";
            // 
            // btnPlaySound
            // 
            this.btnPlaySound.Location = new System.Drawing.Point(288, 264);
            this.btnPlaySound.Name = "btnPlaySound";
            this.btnPlaySound.Size = new System.Drawing.Size(75, 20);
            this.btnPlaySound.TabIndex = 26;
            this.btnPlaySound.Text = "Play";
            this.btnPlaySound.Click += new System.EventHandler(this.btnPlaySound_Click);
            // 
            // btnOpenDialog
            // 
            this.btnOpenDialog.Location = new System.Drawing.Point(256, 264);
            this.btnOpenDialog.Name = "btnOpenDialog";
            this.btnOpenDialog.Size = new System.Drawing.Size(24, 20);
            this.btnOpenDialog.TabIndex = 25;
            this.btnOpenDialog.Text = "...";
            this.btnOpenDialog.Click += new System.EventHandler(this.btnOpenDialog_Click);
            // 
            // lblSound
            // 
            this.lblSound.Location = new System.Drawing.Point(28, 248);
            this.lblSound.Name = "lblSound";
            this.lblSound.Size = new System.Drawing.Size(100, 16);
            this.lblSound.TabIndex = 24;
            this.lblSound.Text = "Sound:";
            // 
            // editSound
            // 
            this.editSound.AutoSize = false;
            this.editSound.Location = new System.Drawing.Point(28, 264);
            this.editSound.Name = "editSound";
            this.editSound.Size = new System.Drawing.Size(220, 20);
            this.editSound.TabIndex = 23;
            this.editSound.Text = "";
            this.editSound.TextChanged += new System.EventHandler(this.editSound_TextChanged);
            this.editSound.Validating += new System.ComponentModel.CancelEventHandler(this.editSound_Validating);
            // 
            // checkRingTone
            // 
            this.checkRingTone.Location = new System.Drawing.Point(28, 216);
            this.checkRingTone.Name = "checkRingTone";
            this.checkRingTone.Size = new System.Drawing.Size(336, 24);
            this.checkRingTone.TabIndex = 22;
            this.checkRingTone.Text = "Play sound for incoming calls";
            this.checkRingTone.CheckedChanged += new System.EventHandler(this.checkRingTone_CheckedChanged);
            // 
            // lblRingTone
            // 
            this.lblRingTone.AutoSize = true;
            this.lblRingTone.Location = new System.Drawing.Point(10, 188);
            this.lblRingTone.Name = "lblRingTone";
            this.lblRingTone.Size = new System.Drawing.Size(68, 16);
            this.lblRingTone.TabIndex = 21;
            this.lblRingTone.Text = "Ringing tone";
            // 
            // groupBox2
            // 
            this.groupBox2.Location = new System.Drawing.Point(10, 192);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(364, 4);
            this.groupBox2.TabIndex = 20;
            this.groupBox2.TabStop = false;
            // 
            // editAutoCloseIdleTime
            // 
            this.editAutoCloseIdleTime.Location = new System.Drawing.Point(300, 144);
            this.editAutoCloseIdleTime.Minimum = new System.Decimal(new int[] {
																				  1,
																				  0,
																				  0,
																				  0});
            this.editAutoCloseIdleTime.Name = "editAutoCloseIdleTime";
            this.editAutoCloseIdleTime.Size = new System.Drawing.Size(44, 20);
            this.editAutoCloseIdleTime.TabIndex = 19;
            this.editAutoCloseIdleTime.Value = new System.Decimal(new int[] {
																				100,
																				0,
																				0,
																				0});
            this.editAutoCloseIdleTime.ValueChanged += new System.EventHandler(this.editAutoCloseIdleTime_ValueChanged);
            // 
            // checkAutoCloseIdle
            // 
            this.checkAutoCloseIdle.Location = new System.Drawing.Point(28, 140);
            this.checkAutoCloseIdle.Name = "checkAutoCloseIdle";
            this.checkAutoCloseIdle.Size = new System.Drawing.Size(268, 28);
            this.checkAutoCloseIdle.TabIndex = 18;
            this.checkAutoCloseIdle.Text = "Automatically close popup on IDLE after";
            this.checkAutoCloseIdle.CheckedChanged += new System.EventHandler(this.checkAutoCloseIdle_CheckedChanged);
            // 
            // editAutoCloseTime
            // 
            this.editAutoCloseTime.Location = new System.Drawing.Point(300, 112);
            this.editAutoCloseTime.Minimum = new System.Decimal(new int[] {
																			  1,
																			  0,
																			  0,
																			  0});
            this.editAutoCloseTime.Name = "editAutoCloseTime";
            this.editAutoCloseTime.Size = new System.Drawing.Size(44, 20);
            this.editAutoCloseTime.TabIndex = 17;
            this.editAutoCloseTime.Value = new System.Decimal(new int[] {
																			100,
																			0,
																			0,
																			0});
            this.editAutoCloseTime.ValueChanged += new System.EventHandler(this.editAutoCloseTime_ValueChanged);
            // 
            // checkAutoClose
            // 
            this.checkAutoClose.Location = new System.Drawing.Point(28, 108);
            this.checkAutoClose.Name = "checkAutoClose";
            this.checkAutoClose.Size = new System.Drawing.Size(268, 28);
            this.checkAutoClose.TabIndex = 16;
            this.checkAutoClose.Text = "Automatically close popup window after";
            this.checkAutoClose.CheckedChanged += new System.EventHandler(this.checkAutoClose_CheckedChanged);
            // 
            // lblGeneral
            // 
            this.lblGeneral.AutoSize = true;
            this.lblGeneral.Location = new System.Drawing.Point(10, 12);
            this.lblGeneral.Name = "lblGeneral";
            this.lblGeneral.Size = new System.Drawing.Size(87, 16);
            this.lblGeneral.TabIndex = 12;
            this.lblGeneral.Text = "General settings";
            // 
            // groupBox1
            // 
            this.groupBox1.Location = new System.Drawing.Point(10, 16);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(364, 4);
            this.groupBox1.TabIndex = 11;
            this.groupBox1.TabStop = false;
            // 
            // checkAutoStart
            // 
            this.checkAutoStart.Location = new System.Drawing.Point(28, 72);
            this.checkAutoStart.Name = "checkAutoStart";
            this.checkAutoStart.Size = new System.Drawing.Size(336, 28);
            this.checkAutoStart.TabIndex = 10;
            this.checkAutoStart.Text = "Launch Ascotel Dialer on startup";
            this.checkAutoStart.CheckedChanged += new System.EventHandler(this.checkAutoStart_CheckedChanged);
            // 
            // panelConfigTelephony
            // 
            this.panelConfigTelephony.Controls.Add(this.editPbxBaseNum);
            this.panelConfigTelephony.Controls.Add(this.lblPbxBaseNum);
            this.panelConfigTelephony.Controls.Add(this.editIntNumDigits);
            this.panelConfigTelephony.Controls.Add(this.lblIntNumDigits);
            this.panelConfigTelephony.Controls.Add(this.checkOutgoingCalls);
            this.panelConfigTelephony.Controls.Add(this.checkIncomingCalls);
            this.panelConfigTelephony.Controls.Add(this.btnLocDetails);
            this.panelConfigTelephony.Controls.Add(this.comboLocation);
            this.panelConfigTelephony.Controls.Add(this.lblLocation);
            this.panelConfigTelephony.Controls.Add(this.checkUseTranslation);
            this.panelConfigTelephony.Controls.Add(this.lblTranslation);
            this.panelConfigTelephony.Controls.Add(this.groupBox5);
            this.panelConfigTelephony.Controls.Add(this.comboLine);
            this.panelConfigTelephony.Controls.Add(this.lblTapiLine);
            this.panelConfigTelephony.Controls.Add(this.groupBox4);
            this.panelConfigTelephony.Controls.Add(this.divLineBottom2);
            this.panelConfigTelephony.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelConfigTelephony.DockPadding.Left = 10;
            this.panelConfigTelephony.DockPadding.Right = 10;
            this.panelConfigTelephony.DockPadding.Top = 7;
            this.panelConfigTelephony.Location = new System.Drawing.Point(128, 0);
            this.panelConfigTelephony.Name = "panelConfigTelephony";
            this.panelConfigTelephony.Size = new System.Drawing.Size(384, 309);
            this.panelConfigTelephony.TabIndex = 2;
            // 
            // editPbxBaseNum
            // 
            this.editPbxBaseNum.Location = new System.Drawing.Point(236, 278);
            this.editPbxBaseNum.Name = "editPbxBaseNum";
            this.editPbxBaseNum.Size = new System.Drawing.Size(52, 20);
            this.editPbxBaseNum.TabIndex = 16;
            this.editPbxBaseNum.Text = "";
            this.editPbxBaseNum.TextChanged += new System.EventHandler(this.editPbxBaseNum_TextChanged);
            // 
            // lblPbxBaseNum
            // 
            this.lblPbxBaseNum.Location = new System.Drawing.Point(28, 276);
            this.lblPbxBaseNum.Name = "lblPbxBaseNum";
            this.lblPbxBaseNum.Size = new System.Drawing.Size(204, 24);
            this.lblPbxBaseNum.TabIndex = 15;
            this.lblPbxBaseNum.Text = "PBX base number:";
            this.lblPbxBaseNum.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // editIntNumDigits
            // 
            this.editIntNumDigits.Location = new System.Drawing.Point(236, 250);
            this.editIntNumDigits.Maximum = new System.Decimal(new int[] {
																			 9,
																			 0,
																			 0,
																			 0});
            this.editIntNumDigits.Name = "editIntNumDigits";
            this.editIntNumDigits.Size = new System.Drawing.Size(52, 20);
            this.editIntNumDigits.TabIndex = 14;
            this.editIntNumDigits.ValueChanged += new System.EventHandler(this.editIntNumDigits_ValueChanged);
            // 
            // lblIntNumDigits
            // 
            this.lblIntNumDigits.Location = new System.Drawing.Point(28, 248);
            this.lblIntNumDigits.Name = "lblIntNumDigits";
            this.lblIntNumDigits.Size = new System.Drawing.Size(204, 24);
            this.lblIntNumDigits.TabIndex = 13;
            this.lblIntNumDigits.Text = "Internal number digits:";
            this.lblIntNumDigits.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // checkOutgoingCalls
            // 
            this.checkOutgoingCalls.Location = new System.Drawing.Point(28, 100);
            this.checkOutgoingCalls.Name = "checkOutgoingCalls";
            this.checkOutgoingCalls.Size = new System.Drawing.Size(336, 24);
            this.checkOutgoingCalls.TabIndex = 4;
            this.checkOutgoingCalls.Text = "Enable outgoing calls";
            this.checkOutgoingCalls.CheckedChanged += new System.EventHandler(this.checkOutgoingCalls_CheckedChanged);
            // 
            // checkIncomingCalls
            // 
            this.checkIncomingCalls.Location = new System.Drawing.Point(28, 72);
            this.checkIncomingCalls.Name = "checkIncomingCalls";
            this.checkIncomingCalls.Size = new System.Drawing.Size(336, 24);
            this.checkIncomingCalls.TabIndex = 5;
            this.checkIncomingCalls.Text = "Show incoming calls";
            this.checkIncomingCalls.CheckedChanged += new System.EventHandler(this.checkIncomingCalls_CheckedChanged);
            // 
            // btnLocDetails
            // 
            this.btnLocDetails.Location = new System.Drawing.Point(289, 184);
            this.btnLocDetails.Name = "btnLocDetails";
            this.btnLocDetails.TabIndex = 11;
            this.btnLocDetails.Text = "Details...";
            this.btnLocDetails.Click += new System.EventHandler(this.btnLocDetails_Click);
            // 
            // comboLocation
            // 
            this.comboLocation.Location = new System.Drawing.Point(28, 184);
            this.comboLocation.Name = "comboLocation";
            this.comboLocation.Size = new System.Drawing.Size(248, 21);
            this.comboLocation.TabIndex = 10;
            this.comboLocation.SelectedIndexChanged += new System.EventHandler(this.comboLocation_SelectedIndexChanged);
            // 
            // lblLocation
            // 
            this.lblLocation.Location = new System.Drawing.Point(28, 168);
            this.lblLocation.Name = "lblLocation";
            this.lblLocation.Size = new System.Drawing.Size(240, 16);
            this.lblLocation.TabIndex = 9;
            this.lblLocation.Text = "Location:";
            // 
            // checkUseTranslation
            // 
            this.checkUseTranslation.Location = new System.Drawing.Point(28, 220);
            this.checkUseTranslation.Name = "checkUseTranslation";
            this.checkUseTranslation.Size = new System.Drawing.Size(336, 24);
            this.checkUseTranslation.TabIndex = 12;
            this.checkUseTranslation.Text = "Using PBX system";
            this.checkUseTranslation.CheckedChanged += new System.EventHandler(this.checkUseTranslation_CheckedChanged);
            // 
            // lblTranslation
            // 
            this.lblTranslation.AutoSize = true;
            this.lblTranslation.Location = new System.Drawing.Point(10, 140);
            this.lblTranslation.Name = "lblTranslation";
            this.lblTranslation.Size = new System.Drawing.Size(101, 16);
            this.lblTranslation.TabIndex = 7;
            this.lblTranslation.Text = "Address translation";
            // 
            // groupBox5
            // 
            this.groupBox5.Location = new System.Drawing.Point(10, 144);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(364, 4);
            this.groupBox5.TabIndex = 6;
            this.groupBox5.TabStop = false;
            // 
            // comboLine
            // 
            this.comboLine.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboLine.Location = new System.Drawing.Point(28, 36);
            this.comboLine.Name = "comboLine";
            this.comboLine.Size = new System.Drawing.Size(336, 21);
            this.comboLine.Sorted = true;
            this.comboLine.TabIndex = 3;
            this.comboLine.SelectedIndexChanged += new System.EventHandler(this.comboLine_SelectedIndexChanged);
            // 
            // lblTapiLine
            // 
            this.lblTapiLine.AutoSize = true;
            this.lblTapiLine.Location = new System.Drawing.Point(10, 12);
            this.lblTapiLine.Name = "lblTapiLine";
            this.lblTapiLine.Size = new System.Drawing.Size(88, 16);
            this.lblTapiLine.TabIndex = 1;
            this.lblTapiLine.Text = "Tapi Line Device";
            // 
            // groupBox4
            // 
            this.groupBox4.Location = new System.Drawing.Point(10, 16);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(364, 4);
            this.groupBox4.TabIndex = 2;
            this.groupBox4.TabStop = false;
            // 
            // panelConfigHotkeys
            // 
            this.panelConfigHotkeys.Controls.Add(this.lblHotkeyDrop);
            this.panelConfigHotkeys.Controls.Add(this.lblHotkeyAnswer);
            this.panelConfigHotkeys.Controls.Add(this.lblHotkeyMakeCall);
            this.panelConfigHotkeys.Controls.Add(this.editHotKeyBox3);
            this.panelConfigHotkeys.Controls.Add(this.editHotKeyBox2);
            this.panelConfigHotkeys.Controls.Add(this.editHotKeyBox1);
            this.panelConfigHotkeys.Controls.Add(this.checkUseHotkeys);
            this.panelConfigHotkeys.Controls.Add(this.lblHotkeys);
            this.panelConfigHotkeys.Controls.Add(this.groupBox7);
            this.panelConfigHotkeys.Controls.Add(this.divLineBottom3);
            this.panelConfigHotkeys.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelConfigHotkeys.DockPadding.Left = 10;
            this.panelConfigHotkeys.DockPadding.Right = 10;
            this.panelConfigHotkeys.DockPadding.Top = 7;
            this.panelConfigHotkeys.Location = new System.Drawing.Point(128, 0);
            this.panelConfigHotkeys.Name = "panelConfigHotkeys";
            this.panelConfigHotkeys.Size = new System.Drawing.Size(384, 309);
            this.panelConfigHotkeys.TabIndex = 2;
            // 
            // lblHotkeyDrop
            // 
            this.lblHotkeyDrop.Location = new System.Drawing.Point(28, 140);
            this.lblHotkeyDrop.Name = "lblHotkeyDrop";
            this.lblHotkeyDrop.Size = new System.Drawing.Size(176, 24);
            this.lblHotkeyDrop.TabIndex = 8;
            this.lblHotkeyDrop.Text = "End call:";
            this.lblHotkeyDrop.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblHotkeyAnswer
            // 
            this.lblHotkeyAnswer.Location = new System.Drawing.Point(28, 112);
            this.lblHotkeyAnswer.Name = "lblHotkeyAnswer";
            this.lblHotkeyAnswer.Size = new System.Drawing.Size(176, 24);
            this.lblHotkeyAnswer.TabIndex = 6;
            this.lblHotkeyAnswer.Text = "Answer call:";
            this.lblHotkeyAnswer.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblHotkeyMakeCall
            // 
            this.lblHotkeyMakeCall.Location = new System.Drawing.Point(28, 84);
            this.lblHotkeyMakeCall.Name = "lblHotkeyMakeCall";
            this.lblHotkeyMakeCall.Size = new System.Drawing.Size(176, 24);
            this.lblHotkeyMakeCall.TabIndex = 4;
            this.lblHotkeyMakeCall.Text = "Dial number:";
            this.lblHotkeyMakeCall.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // editHotKeyBox3
            // 
            this.editHotKeyBox3.Hotkey = System.Windows.Forms.Keys.None;
            this.editHotKeyBox3.Location = new System.Drawing.Point(212, 142);
            this.editHotKeyBox3.Name = "editHotKeyBox3";
            this.editHotKeyBox3.Size = new System.Drawing.Size(152, 20);
            this.editHotKeyBox3.TabIndex = 9;
            this.editHotKeyBox3.Text = "None";
            this.editHotKeyBox3.TextChanged += new System.EventHandler(this.editHotKeyBox3_TextChanged);
            // 
            // editHotKeyBox2
            // 
            this.editHotKeyBox2.Hotkey = System.Windows.Forms.Keys.None;
            this.editHotKeyBox2.Location = new System.Drawing.Point(212, 114);
            this.editHotKeyBox2.Name = "editHotKeyBox2";
            this.editHotKeyBox2.Size = new System.Drawing.Size(152, 20);
            this.editHotKeyBox2.TabIndex = 7;
            this.editHotKeyBox2.Text = "None";
            this.editHotKeyBox2.TextChanged += new System.EventHandler(this.editHotKeyBox2_TextChanged);
            // 
            // editHotKeyBox1
            // 
            this.editHotKeyBox1.Hotkey = System.Windows.Forms.Keys.None;
            this.editHotKeyBox1.Location = new System.Drawing.Point(212, 86);
            this.editHotKeyBox1.Name = "editHotKeyBox1";
            this.editHotKeyBox1.Size = new System.Drawing.Size(152, 20);
            this.editHotKeyBox1.TabIndex = 5;
            this.editHotKeyBox1.Text = "None";
            this.editHotKeyBox1.TextChanged += new System.EventHandler(this.editHotKeyBox1_TextChanged);
            // 
            // checkUseHotkeys
            // 
            this.checkUseHotkeys.Location = new System.Drawing.Point(28, 44);
            this.checkUseHotkeys.Name = "checkUseHotkeys";
            this.checkUseHotkeys.Size = new System.Drawing.Size(340, 24);
            this.checkUseHotkeys.TabIndex = 3;
            this.checkUseHotkeys.Text = "Hotkeys active";
            this.checkUseHotkeys.CheckedChanged += new System.EventHandler(this.checkUseHotkeys_CheckedChanged);
            // 
            // lblHotkeys
            // 
            this.lblHotkeys.AutoSize = true;
            this.lblHotkeys.Location = new System.Drawing.Point(10, 12);
            this.lblHotkeys.Name = "lblHotkeys";
            this.lblHotkeys.Size = new System.Drawing.Size(45, 16);
            this.lblHotkeys.TabIndex = 1;
            this.lblHotkeys.Text = "Hotkeys";
            // 
            // groupBox7
            // 
            this.groupBox7.Location = new System.Drawing.Point(10, 16);
            this.groupBox7.Name = "groupBox7";
            this.groupBox7.Size = new System.Drawing.Size(364, 4);
            this.groupBox7.TabIndex = 2;
            this.groupBox7.TabStop = false;
            // 
            // panelConfigLogging
            // 
            this.panelConfigLogging.Controls.Add(this.checkTapiLogs);
            this.panelConfigLogging.Controls.Add(this.comboLogLevel);
            this.panelConfigLogging.Controls.Add(this.lblLogLevel);
            this.panelConfigLogging.Controls.Add(this.checkEnableLogging);
            this.panelConfigLogging.Controls.Add(this.lblLogging);
            this.panelConfigLogging.Controls.Add(this.groupBox8);
            this.panelConfigLogging.Controls.Add(this.divLineBottom4);
            this.panelConfigLogging.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelConfigLogging.DockPadding.Left = 10;
            this.panelConfigLogging.DockPadding.Right = 10;
            this.panelConfigLogging.DockPadding.Top = 7;
            this.panelConfigLogging.Location = new System.Drawing.Point(128, 0);
            this.panelConfigLogging.Name = "panelConfigLogging";
            this.panelConfigLogging.Size = new System.Drawing.Size(384, 309);
            this.panelConfigLogging.TabIndex = 2;
            // 
            // checkTapiLogs
            // 
            this.checkTapiLogs.Location = new System.Drawing.Point(44, 76);
            this.checkTapiLogs.Name = "checkTapiLogs";
            this.checkTapiLogs.Size = new System.Drawing.Size(312, 24);
            this.checkTapiLogs.TabIndex = 4;
            this.checkTapiLogs.Text = "Tapi logs";
            this.checkTapiLogs.CheckedChanged += new System.EventHandler(this.checkTapiLogs_CheckedChanged);
            // 
            // comboLogLevel
            // 
            this.comboLogLevel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboLogLevel.Location = new System.Drawing.Point(180, 104);
            this.comboLogLevel.Name = "comboLogLevel";
            this.comboLogLevel.Size = new System.Drawing.Size(180, 21);
            this.comboLogLevel.TabIndex = 6;
            this.comboLogLevel.SelectedIndexChanged += new System.EventHandler(this.comboLogLevel_SelectedIndexChanged);
            // 
            // lblLogLevel
            // 
            this.lblLogLevel.Location = new System.Drawing.Point(44, 108);
            this.lblLogLevel.Name = "lblLogLevel";
            this.lblLogLevel.Size = new System.Drawing.Size(100, 16);
            this.lblLogLevel.TabIndex = 5;
            this.lblLogLevel.Text = "Log level:";
            // 
            // checkEnableLogging
            // 
            this.checkEnableLogging.Location = new System.Drawing.Point(28, 40);
            this.checkEnableLogging.Name = "checkEnableLogging";
            this.checkEnableLogging.Size = new System.Drawing.Size(340, 24);
            this.checkEnableLogging.TabIndex = 3;
            this.checkEnableLogging.Text = "Logging active";
            this.checkEnableLogging.CheckedChanged += new System.EventHandler(this.checkEnableLogging_CheckedChanged);
            // 
            // lblLogging
            // 
            this.lblLogging.AutoSize = true;
            this.lblLogging.Location = new System.Drawing.Point(10, 12);
            this.lblLogging.Name = "lblLogging";
            this.lblLogging.Size = new System.Drawing.Size(45, 16);
            this.lblLogging.TabIndex = 1;
            this.lblLogging.Text = "Logging";
            // 
            // groupBox8
            // 
            this.groupBox8.Location = new System.Drawing.Point(10, 16);
            this.groupBox8.Name = "groupBox8";
            this.groupBox8.Size = new System.Drawing.Size(364, 4);
            this.groupBox8.TabIndex = 2;
            this.groupBox8.TabStop = false;
            // 
            // panelConfigOutlook
            // 
            this.panelConfigOutlook.Controls.Add(this.btnSelectFolders);
            this.panelConfigOutlook.Controls.Add(this.lblSec);
            this.panelConfigOutlook.Controls.Add(this.editCloseContactTime);
            this.panelConfigOutlook.Controls.Add(this.checkAutoCloseContact);
            this.panelConfigOutlook.Controls.Add(this.checkOpenContact);
            this.panelConfigOutlook.Controls.Add(this.lblOutlSelect);
            this.panelConfigOutlook.Controls.Add(this.lblOutlook);
            this.panelConfigOutlook.Controls.Add(this.lblSearchIn);
            this.panelConfigOutlook.Controls.Add(this.checkOutOutlook);
            this.panelConfigOutlook.Controls.Add(this.checkIncOutlook);
            this.panelConfigOutlook.Controls.Add(this.radioSearchDefault);
            this.panelConfigOutlook.Controls.Add(this.radioPrivateFolders);
            this.panelConfigOutlook.Controls.Add(this.radioAllFolders);
            this.panelConfigOutlook.Controls.Add(this.divLineBottom5);
            this.panelConfigOutlook.Controls.Add(this.groupBox3);
            this.panelConfigOutlook.Controls.Add(this.groupBox6);
            this.panelConfigOutlook.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelConfigOutlook.DockPadding.Left = 10;
            this.panelConfigOutlook.DockPadding.Right = 10;
            this.panelConfigOutlook.DockPadding.Top = 7;
            this.panelConfigOutlook.Location = new System.Drawing.Point(128, 0);
            this.panelConfigOutlook.Name = "panelConfigOutlook";
            this.panelConfigOutlook.Size = new System.Drawing.Size(384, 309);
            this.panelConfigOutlook.TabIndex = 2;
            // 
            // btnSelectFolders
            // 
            this.btnSelectFolders.Location = new System.Drawing.Point(281, 265);
            this.btnSelectFolders.Name = "btnSelectFolders";
            this.btnSelectFolders.TabIndex = 21;
            this.btnSelectFolders.Text = "Select...";
            this.btnSelectFolders.Click += new System.EventHandler(this.btnSelectFolders_Click);
            // 
            // lblSec
            // 
            this.lblSec.Location = new System.Drawing.Point(360, 148);
            this.lblSec.Name = "lblSec";
            this.lblSec.Size = new System.Drawing.Size(12, 16);
            this.lblSec.TabIndex = 20;
            this.lblSec.Text = "s";
            // 
            // editCloseContactTime
            // 
            this.editCloseContactTime.Location = new System.Drawing.Point(304, 146);
            this.editCloseContactTime.Name = "editCloseContactTime";
            this.editCloseContactTime.Size = new System.Drawing.Size(52, 20);
            this.editCloseContactTime.TabIndex = 19;
            this.editCloseContactTime.ValueChanged += new System.EventHandler(this.editCloseContactTime_ValueChanged);
            // 
            // checkAutoCloseContact
            // 
            this.checkAutoCloseContact.Location = new System.Drawing.Point(48, 144);
            this.checkAutoCloseContact.Name = "checkAutoCloseContact";
            this.checkAutoCloseContact.Size = new System.Drawing.Size(208, 24);
            this.checkAutoCloseContact.TabIndex = 18;
            this.checkAutoCloseContact.Text = "Close inactive contact view after";
            this.checkAutoCloseContact.CheckedChanged += new System.EventHandler(this.checkAutoCloseContact_CheckedChanged);
            // 
            // checkOpenContact
            // 
            this.checkOpenContact.Location = new System.Drawing.Point(28, 120);
            this.checkOpenContact.Name = "checkOpenContact";
            this.checkOpenContact.Size = new System.Drawing.Size(344, 24);
            this.checkOpenContact.TabIndex = 13;
            this.checkOpenContact.Text = "Open contact view in MS Outlook";
            this.checkOpenContact.CheckedChanged += new System.EventHandler(this.checkOpenContact_CheckedChanged);
            // 
            // lblOutlSelect
            // 
            this.lblOutlSelect.Location = new System.Drawing.Point(24, 40);
            this.lblOutlSelect.Name = "lblOutlSelect";
            this.lblOutlSelect.Size = new System.Drawing.Size(344, 16);
            this.lblOutlSelect.TabIndex = 17;
            this.lblOutlSelect.Text = "Retrieve contact information for:";
            // 
            // lblOutlook
            // 
            this.lblOutlook.AutoSize = true;
            this.lblOutlook.Location = new System.Drawing.Point(10, 12);
            this.lblOutlook.Name = "lblOutlook";
            this.lblOutlook.Size = new System.Drawing.Size(136, 16);
            this.lblOutlook.TabIndex = 11;
            this.lblOutlook.Text = "Connection to MS Outlook";
            // 
            // lblSearchIn
            // 
            this.lblSearchIn.AutoSize = true;
            this.lblSearchIn.Location = new System.Drawing.Point(10, 180);
            this.lblSearchIn.Name = "lblSearchIn";
            this.lblSearchIn.Size = new System.Drawing.Size(113, 16);
            this.lblSearchIn.TabIndex = 12;
            this.lblSearchIn.Text = "Search for contacts in";
            // 
            // checkOutOutlook
            // 
            this.checkOutOutlook.Location = new System.Drawing.Point(28, 84);
            this.checkOutOutlook.Name = "checkOutOutlook";
            this.checkOutOutlook.Size = new System.Drawing.Size(344, 24);
            this.checkOutOutlook.TabIndex = 10;
            this.checkOutOutlook.Text = "called partner in outgoing calls";
            this.checkOutOutlook.CheckedChanged += new System.EventHandler(this.checkOutOutlook_CheckedChanged);
            // 
            // checkIncOutlook
            // 
            this.checkIncOutlook.Location = new System.Drawing.Point(28, 60);
            this.checkIncOutlook.Name = "checkIncOutlook";
            this.checkIncOutlook.Size = new System.Drawing.Size(344, 24);
            this.checkIncOutlook.TabIndex = 9;
            this.checkIncOutlook.Text = "calling partner in incoming calls";
            this.checkIncOutlook.CheckedChanged += new System.EventHandler(this.checkIncOutlook_CheckedChanged);
            // 
            // radioSearchDefault
            // 
            this.radioSearchDefault.Location = new System.Drawing.Point(28, 208);
            this.radioSearchDefault.Name = "radioSearchDefault";
            this.radioSearchDefault.Size = new System.Drawing.Size(340, 24);
            this.radioSearchDefault.TabIndex = 14;
            this.radioSearchDefault.TabStop = true;
            this.radioSearchDefault.Text = "Default contact folder";
            this.radioSearchDefault.CheckedChanged += new System.EventHandler(this.radioSearchDefault_CheckedChanged);
            // 
            // radioPrivateFolders
            // 
            this.radioPrivateFolders.Location = new System.Drawing.Point(28, 236);
            this.radioPrivateFolders.Name = "radioPrivateFolders";
            this.radioPrivateFolders.Size = new System.Drawing.Size(340, 24);
            this.radioPrivateFolders.TabIndex = 15;
            this.radioPrivateFolders.Text = "All private contact folders";
            this.radioPrivateFolders.CheckedChanged += new System.EventHandler(this.radioPrivateFolders_CheckedChanged);
            // 
            // radioAllFolders
            // 
            this.radioAllFolders.Location = new System.Drawing.Point(28, 264);
            this.radioAllFolders.Name = "radioAllFolders";
            this.radioAllFolders.Size = new System.Drawing.Size(244, 24);
            this.radioAllFolders.TabIndex = 16;
            this.radioAllFolders.Text = "Selected folders";
            this.radioAllFolders.CheckedChanged += new System.EventHandler(this.radioAllFolders_CheckedChanged);
            // 
            // groupBox3
            // 
            this.groupBox3.Location = new System.Drawing.Point(10, 16);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(364, 4);
            this.groupBox3.TabIndex = 0;
            this.groupBox3.TabStop = false;
            // 
            // groupBox6
            // 
            this.groupBox6.Location = new System.Drawing.Point(10, 184);
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.Size = new System.Drawing.Size(364, 4);
            this.groupBox6.TabIndex = 12;
            this.groupBox6.TabStop = false;
            // 
            // panelBottom
            // 
            this.panelBottom.Controls.Add(this.btnApply);
            this.panelBottom.Controls.Add(this.btnOK);
            this.panelBottom.Controls.Add(this.btnCancel);
            this.panelBottom.CausesValidation = false;
            this.panelBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelBottom.Location = new System.Drawing.Point(0, 309);
            this.panelBottom.Name = "panelBottom";
            this.panelBottom.Size = new System.Drawing.Size(512, 44);
            this.panelBottom.TabIndex = 3;
            // 
            // btnApply
            // 
            this.btnApply.Location = new System.Drawing.Point(420, 12);
            this.btnApply.Name = "btnApply";
            this.btnApply.Size = new System.Drawing.Size(80, 23);
            this.btnApply.TabIndex = 3;
            this.btnApply.Text = "Übernehmen";
            this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(252, 12);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(80, 23);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "OK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.CausesValidation = false;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(336, 12);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(80, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // panelLeft
            // 
            this.panelLeft.Controls.Add(this.treeConfig);
            this.panelLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.panelLeft.DockPadding.Left = 7;
            this.panelLeft.DockPadding.Top = 7;
            this.panelLeft.Location = new System.Drawing.Point(0, 0);
            this.panelLeft.Name = "panelLeft";
            this.panelLeft.Size = new System.Drawing.Size(128, 309);
            this.panelLeft.TabIndex = 1;
            // 
            // treeConfig
            // 
            this.treeConfig.HideSelection = false;
            this.treeConfig.ImageIndex = -1;
            this.treeConfig.Indent = 15;
            this.treeConfig.Location = new System.Drawing.Point(24, 7);
            this.treeConfig.Name = "treeConfig";
            this.treeConfig.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
																				   new System.Windows.Forms.TreeNode("1"),
																				   new System.Windows.Forms.TreeNode("2"),
																				   new System.Windows.Forms.TreeNode("3"),
																				   new System.Windows.Forms.TreeNode("4"),
																				   new System.Windows.Forms.TreeNode("5")});
            this.treeConfig.SelectedImageIndex = -1;
            this.treeConfig.Size = new System.Drawing.Size(104, 302);
            this.treeConfig.TabIndex = 1;
            this.treeConfig.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeConfig_AfterSelect);
            // 
            // openWaveDialog
            // 
            this.openWaveDialog.DefaultExt = "wav";
            this.openWaveDialog.Filter = "WAV files|*.wav";
            // 
            // ConfigForm
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(512, 353);
            this.Controls.Add(this.panelConfigOutlook);
            this.Controls.Add(this.panelConfigTelephony);
            this.Controls.Add(this.panelConfigOperation);
            this.Controls.Add(this.panelConfigHotkeys);
            this.Controls.Add(this.panelConfigLogging);
            this.Controls.Add(this.panelLeft);
            this.Controls.Add(this.panelBottom);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConfigForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "CConfigForm";
            this.Closed += new System.EventHandler(this.ConfigForm_Closed);
            this.panelConfigOperation.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.editAutoCloseIdleTime)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.editAutoCloseTime)).EndInit();
            this.panelConfigTelephony.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.editIntNumDigits)).EndInit();
            this.panelConfigHotkeys.ResumeLayout(false);
            this.panelConfigLogging.ResumeLayout(false);
            this.panelConfigOutlook.ResumeLayout(false);
            this.panelBottom.ResumeLayout(false);
            this.panelLeft.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.editCloseContactTime)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        #region Events

        /// <summary>
        /// Every node is passed, not just the selected one, so the panel of the newly selected page
        /// is shown and every other page panel is hidden. All five panels are docked to fill the
        /// same area, so more than one visible would overlap.
        /// </summary>
        private void treeConfig_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            // Visiting all five nodes covers hiding as well as showing in one pass.
            foreach (TreeNode node in treeConfig.Nodes)
            {
                ShowConfigPanel(node);
            }
        }

        /// <summary>
        /// OK saves and applies first. Cancel only closes, so changes already applied with Apply
        /// remain in effect.
        /// </summary>
        private void btnOK_Click(object sender, System.EventArgs e)
        {
            // The values are saved and applied before the form closes. The button's DialogResult
            // is OK.
            UpdateConfig();
            Close();
        }

        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            // the discarded edits are not validated on closing
            editSound.CausesValidation = false;
            // Closing does not restore anything in m_config, except values that InitControls or
            // InitLocationCombo already wrote there.
            Close();
        }

        private void btnApply_Click(object sender, System.EventArgs e)
        {
            // This is the same path as OK, but the dialog stays open.
            UpdateConfig();
        }

        private void checkAutoStart_CheckedChanged(object sender, System.EventArgs e)
        {
            // Each handler compares against the stored configuration, not the previous control
            // value. Changed is only ever set to true here; switching a control back does not
            // clear it.
            if (checkAutoStart.Checked != m_config.m_bAutoStart)
                Changed = true;
        }

        private void checkIncomingCalls_CheckedChanged(object sender, System.EventArgs e)
        {
            // Enabled states are refreshed first, because both Outlook options depend on this box.
            UpdateControlStates();
            if (checkIncomingCalls.Checked != m_config.m_bInCalls)
                Changed = true;
        }

        private void checkOutgoingCalls_CheckedChanged(object sender, System.EventArgs e)
        {
            UpdateControlStates();
            if (checkOutgoingCalls.Checked != m_config.m_bOutCalls)
                Changed = true;
        }

        private void checkIncOutlook_CheckedChanged(object sender, System.EventArgs e)
        {
            UpdateControlStates();
            if (checkIncOutlook.Checked != m_config.m_bConnOutlookIn)
                Changed = true;
        }

        private void checkOutOutlook_CheckedChanged(object sender, System.EventArgs e)
        {
            UpdateControlStates();
            if (checkOutOutlook.Checked != m_config.m_bConnOutlookOut)
                Changed = true;
        }

        private void checkOpenContact_CheckedChanged(object sender, System.EventArgs e)
        {
            UpdateControlStates();
            if (checkOpenContact.Checked != m_config.m_bAutoOpenContact)
                Changed = true;
        }

        private void comboLine_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Choosing or clearing a line changes whether the call direction options are enabled.
            UpdateControlStates();
            // The comparison is by index, against the baseline taken in InitControls.
            if (m_selLineIdx != comboLine.SelectedIndex)
                Changed = true;
        }

        private void checkUseTranslation_CheckedChanged(object sender, System.EventArgs e)
        {
            UpdateControlStates();
            if (checkUseTranslation.Checked != m_config.m_bTranslateAddress)
                Changed = true;
        }

        private void comboLocation_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // No other control depends on the location, so the enabled states are not refreshed
            // here.
            if (m_selLocationIdx != comboLocation.SelectedIndex)
                Changed = true;
        }

        private void btnLocDetails_Click(object sender, System.EventArgs e)
        {
            // This is null when no line is selected; the button then does nothing.
            CTapiLine l = (CTapiLine) comboLine.SelectedItem;
            // A selected line is needed, because the translate dialog is opened through that line.
            if (l != null)
            {
                // The location list is reloaded only if the dialog reports success, since the user
                // may have added or changed locations there.
                LineErr err = l.TranslateDialog(Handle, "");
                // Any other result leaves the current combo contents and selection unchanged.
                if (err == LineErr.SUCCESS)
                    InitLocationCombo();
            }
        }

        private void checkUseHotkeys_CheckedChanged(object sender, System.EventArgs e)
        {
            UpdateControlStates();
            if (checkUseHotkeys.Checked != m_config.m_bUseHotkeys)
                Changed = true;
        }

        private void checkEnableLogging_CheckedChanged(object sender, System.EventArgs e)
        {
            UpdateControlStates();
            if (checkEnableLogging.Checked != m_config.m_logging.bActive)
                Changed = true;
        }

        private void checkTapiLogs_CheckedChanged(object sender, System.EventArgs e)
        {
            // Only the flag is affected. No other control depends on the TAPI debug option.
            if (checkTapiLogs.Checked != m_config.m_logging.bTapiLibDebug)
                Changed = true;
        }

        private void comboLogLevel_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (m_selLogLevelIdx != comboLogLevel.SelectedIndex)
                Changed = true;
        }

        private void editHotKeyBox1_TextChanged(object sender, System.EventArgs e)
        {
            // The hotkey box raises TextChanged, but the comparison is made on the Hotkey value
            // and not on the text.
            if (editHotKeyBox1.Hotkey != m_config.m_hotkeys.makeCall)
                Changed = true;
        }

        private void editHotKeyBox2_TextChanged(object sender, System.EventArgs e)
        {
            if (editHotKeyBox2.Hotkey != m_config.m_hotkeys.answerCall)
                Changed = true;
        }

        private void editHotKeyBox3_TextChanged(object sender, System.EventArgs e)
        {
            if (editHotKeyBox3.Hotkey != m_config.m_hotkeys.dropCall)
                Changed = true;
        }

        private void checkAutoClose_CheckedChanged(object sender, System.EventArgs e)
        {
            UpdateControlStates();
            if (checkAutoClose.Checked != m_config.m_bUseAutoClose)
                Changed = true;
        }

        private void checkAutoCloseIdle_CheckedChanged(object sender, System.EventArgs e)
        {
            UpdateControlStates();
            if (checkAutoCloseIdle.Checked != m_config.m_bUseAutoCloseIdle)
                Changed = true;
        }

        private void editAutoCloseTime_ValueChanged(object sender, System.EventArgs e)
        {
            // The decimal control value is compared with the stored int through implicit
            // conversion.
            if (editAutoCloseTime.Value != m_config.m_autoCloseTime)
                Changed = true;
        }

        private void editAutoCloseIdleTime_ValueChanged(object sender, System.EventArgs e)
        {
            if (editAutoCloseIdleTime.Value != m_config.m_autoCloseIdleTime)
                Changed = true;
        }

        private void checkRingTone_CheckedChanged(object sender, System.EventArgs e)
        {
            UpdateControlStates();
            // This compares with the saved flag, which UpdateConfig stored as false when the path
            // was empty.
            if (checkRingTone.Checked != m_config.m_bUseRingingTone)
                Changed = true;
        }

        private void editSound_TextChanged(object sender, System.EventArgs e)
        {
            UpdateControlStates();
            // Enabled states are refreshed on every keystroke because the Play button depends on
            // the text being non-empty.
            if (editSound.Text != m_config.m_ringingTone)
                Changed = true;
        }

        private void btnOpenDialog_Click(object sender, System.EventArgs e)
        {
            // With no file chosen yet, the dialog starts in the Sounds folder under the program
            // directory. Otherwise it starts from the current file.
            if (editSound.Text.Length == 0)
                openWaveDialog.InitialDirectory = Application.StartupPath + "\\Sounds";
            else
                openWaveDialog.FileName = editSound.Text;
            // The title is localized on each opening.
            openWaveDialog.Title = ADialer.m_resMan.GetString("ResOpenFileDialogTitle");
            if (openWaveDialog.ShowDialog() == DialogResult.OK)
            {
                // Setting the text fires editSound_TextChanged, which marks the change and
                // refreshes the Play button.
                editSound.Text = openWaveDialog.FileName;
            }
        }

        private void btnPlaySound_Click(object sender, System.EventArgs e)
        {
            // Nothing is played for an empty path.
            if (editSound.Text.Length == 0)
                return;
            try
            {
                // The sound plays asynchronously, so the dialog stays responsive. Failures are
                // logged and reported without closing the form.
                Welralin.AUtils.Winmm.PlaySound(editSound.Text, IntPtr.Zero, Welralin.AUtils.Win32.SoundFlags.SND_ASYNC | Welralin.AUtils.Win32.SoundFlags.SND_FILENAME);
            }
            catch (Exception ex)
            {
                // The exception is written to the application log before the localized error box
                // is shown.
                ADialer.log.Exception(ex);
                MessageBox.Show(ADialer.m_resMan.GetString("ResMsg25"),
                    ADialer.strCaptionError);
            }
        }

        private void editSound_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // An empty path is allowed and means no sound.
            if (editSound.Text.Length == 0)
                return;
            // Only the existence of the file is checked, not whether it is a valid WAV file.
            if (!File.Exists(editSound.Text))
            {
                MessageBox.Show(ADialer.m_resMan.GetString("ResMsg26"),
                    ADialer.strCaptionError);
                // Cancelling validation keeps the focus in the field until an existing file or an
                // empty path is entered.
                e.Cancel = true;
                // Selecting the whole path lets the user overwrite it directly.
                editSound.SelectAll();
            }
        }

        /// <summary>
        /// The default and private buttons do not refresh enabled states. Leaving or entering the
        /// selected folders mode fires radioAllFolders_CheckedChanged, which does the refresh.
        /// </summary>
        private void radioSearchDefault_CheckedChanged(object sender, System.EventArgs e)
        {
            // The event fires both for the button being unchecked and for the one being checked.
            // Both directions are tested against the stored mode.
            if (radioSearchDefault.Checked && m_config.m_outlookSearch != Configuration.EOutlookSearch.searchDefault ||
                !radioSearchDefault.Checked && m_config.m_outlookSearch == Configuration.EOutlookSearch.searchDefault)
                Changed = true;
        }

        private void radioPrivateFolders_CheckedChanged(object sender, System.EventArgs e)
        {
            // For example, with searchPrivate stored, unchecking this button sets Changed, and
            // checking it again does not reset Changed.
            if (radioPrivateFolders.Checked && m_config.m_outlookSearch != Configuration.EOutlookSearch.searchPrivate ||
                !radioPrivateFolders.Checked && m_config.m_outlookSearch == Configuration.EOutlookSearch.searchPrivate)
                Changed = true;
        }

        private void radioAllFolders_CheckedChanged(object sender, System.EventArgs e)
        {
            // The select folders button depends on this radio button being checked, so the enabled
            // states are refreshed first.
            UpdateControlStates();
            if (radioAllFolders.Checked && m_config.m_outlookSearch != Configuration.EOutlookSearch.searchAll ||
                !radioAllFolders.Checked && m_config.m_outlookSearch == Configuration.EOutlookSearch.searchAll)
                Changed = true;
        }

        private void comboLanguage_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // The message tells the user about the language change. It is shown each time the
            // selection differs from the stored language.
            if (comboLanguage.SelectedIndex != (int)m_config.m_language)
            {
                // Shown as an information box, before Changed is set.
                MessageBox.Show(ADialer.m_resMan.GetString("ResMsg27"),
                    ADialer.strCaptionInfo);
                Changed = true;
            }
        }

        private void ConfigForm_Closed(object sender, System.EventArgs e)
        {
            // The application is notified on every close, whether by OK, Cancel or the window
            // frame.
            m_appl.CloseConfigDialog();
        }

        private void editIntNumDigits_ValueChanged(object sender, System.EventArgs e)
        {
            // Compares the decimal value with the stored digit count.
            if (editIntNumDigits.Value != m_config.m_intNumLen)
                Changed = true;
        }

        private void editPbxBaseNum_TextChanged(object sender, System.EventArgs e)
        {
            // Plain string comparison, so any edit, including whitespace, counts as a change.
            if (editPbxBaseNum.Text != m_config.m_pbxBaseNum)
                Changed = true;
        }

        private void btnSelectFolders_Click(object sender, System.EventArgs e)
        {
            // A new folder dialog is created on each click and given access to the application.
            FoldersForm foldersForm = new FoldersForm(m_appl);
            // The working array is handed over, not the configuration's own array.
            foldersForm.Folders = m_folders;
            // The folder list is taken only when the folder dialog is confirmed and reports a
            // change.
            if (foldersForm.ShowDialog(this) == DialogResult.OK && foldersForm.Changed)
            {
                // The returned list replaces the working copy. It reaches the configuration only
                // through UpdateConfig.
                m_folders = foldersForm.Folders;
                Changed = true;
            }
            // A form shown with ShowDialog is not disposed when it closes, so it is disposed here.
            foldersForm.Dispose();
        }

        private void checkAutoCloseContact_CheckedChanged(object sender, System.EventArgs e)
        {
            UpdateControlStates();
            // The close time field depends on this box, so the enabled states are refreshed first.
            if (checkAutoCloseContact.Checked != m_config.m_bAutoCloseContact)
                Changed = true;
        }

        private void editCloseContactTime_ValueChanged(object sender, System.EventArgs e)
        {
            // Compares the decimal value with the stored contact close time.
            if (editCloseContactTime.Value != m_config.m_autoCloseContactTime)
                Changed = true;
        }

        #endregion

    }
}
