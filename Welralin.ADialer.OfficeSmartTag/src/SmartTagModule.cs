namespace Welralin.ADialer.OfficeSmartTag
{

	using System;
	using System.Diagnostics;
	using System.Runtime.InteropServices;
  using System.Windows.Forms;

	using Microsoft.Win32;							// Registry
	using System.Collections;						// HashTable
	using System.Text.RegularExpressions;			// RegularExpression

	using System.Runtime.Remoting.Channels;			// Channels
	using System.Runtime.Remoting.Channels.Tcp;		// TcpClientChannel
	using System.Runtime.Remoting;					// RemotingConfiguration
	using AddinExpress.SmartTag;							// ADXSmartTag
	using Welralin.EdialIntf;							// EdialIntf

  /// <summary>
  ///   Add-in Express Smart Tag Module for 
  /// Office applications
  /// </summary>
  [GuidAttribute("19A00170-9C51-48BE-9858-0BC7CC53CD27"), 
	ProgId("OfficeSmartTag.SmartTagModule")]
  public class SmartTagModule : AddinExpress.SmartTag.ADXSmartTagModule
  {
		public const string APPL_MAIN_KEY = @"Software\Welralin\eDial";
		public const string VAL_TCP_PORT = "TcpPort";

    private AddinExpress.SmartTag.ADXSmartTag adxSmartTag1;
    private AddinExpress.SmartTag.ADXSmartTagAction adxSmartTagAction1;
    private System.ComponentModel.IContainer components = null;

		private int tcpPort = 19444;

		private EdialCommClient		eDialComm = new EdialCommClient();

    public SmartTagModule()
    {
      System.Windows.Forms.Application.EnableVisualStyles();
			
      InitializeComponent();
    }

    #region ADX SmartTag module Implementation Template
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();

      this.adxSmartTag1 = new AddinExpress.SmartTag.ADXSmartTag(this.components);
      this.adxSmartTagAction1 = new AddinExpress.SmartTag.ADXSmartTagAction(this.components);

			this.adxSmartTag1.Actions.Add(this.adxSmartTagAction1);
      this.adxSmartTag1.ADXTag = "MySmartTag1";
      this.adxSmartTag1.Kind = AddinExpress.SmartTag.ADXSmartTagKindType.stkRecognizer;
      this.adxSmartTag1.Recognize += new AddinExpress.SmartTag.ADXSmartTagRecognize_EventHandler(this.adxSmartTag1_Recognize);
      this.adxSmartTag1.Caption = new AddinExpress.SmartTag.ADXLocalizedList();
      this.adxSmartTag1.Caption.Add(0, "eDial phone number");

      this.adxSmartTagAction1.ADXTag = "MySmartTagAction1";
      this.adxSmartTagAction1.Click += new AddinExpress.SmartTag.ADXSmartTagAction_EventHandler(this.adxSmartTagAction1_Click);
			// Caption set to CallUsingEdial 
      this.adxSmartTagAction1.Caption = new AddinExpress.SmartTag.ADXLocalizedList();
      this.adxSmartTagAction1.Caption.Add(0, "Call using eDial");

      this.NamespaceURI = "officesmarttag/smarttagmodule";
      this.RecognizerFinalize += new System.EventHandler(this.SmartTagModule_RecognizerFinalize);
      this.RecognizerInitialize += new AddinExpress.SmartTag.ADXSmartTagInitialize_EventHandler(this.SmartTagModule_RecognizerInitialize);
			// Caption set to EdialSmartTagLibrary 
      this.LibraryName = new AddinExpress.SmartTag.ADXLocalizedList();
      this.LibraryName.Add(0, "eDial Smart tag");
      this.Description = new AddinExpress.SmartTag.ADXLocalizedList();
      this.Description.Add(0, "Dial numbers using Welralin eDial");
    }
    public override System.ComponentModel.IContainer GetContainer()
    {
			if (components == null)
			{
				components = new System.ComponentModel.Container();
			}
      return components;
    }

		//* COM Register/Unregister methods are required in SmartTag library!
		[ComRegisterFunctionAttribute()]
		public static void SmartTagRegister(Type t)
		{
			ADXSmartTagModule.ADXSmartTagRegister(t, typeof(SmartTagRecognizerImpl), typeof(SmartTagActionImpl));
		}
		[ComUnregisterFunction()]
		public static void SmartTagUnregister(Type t)
		{
			ADXSmartTagModule.ADXSmartTagUnregister(t, typeof(SmartTagRecognizerImpl), typeof(SmartTagActionImpl));
		}
    #endregion ADX SmartTag module Implementation Template

    /// <summary>
    ///   Gets the instance of SmartTagModule, the running smart tag
    /// </summary>
    public static SmartTagModule CurrentInstance
    {
      get { return AddinExpress.SmartTag.ADXSmartTagModule.CurrentInstance as SmartTagModule; }
    }

		/// <summary>
		/// When add-in initializes it tries to read the tcpPort
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="applicationName"></param>
		private void SmartTagModule_RecognizerInitialize(object sender, string applicationName)
		{
			RegistryKey edialMainKey = Registry.CurrentUser.OpenSubKey(APPL_MAIN_KEY);
			if (edialMainKey != null)
			{
				// TcpPort may be stored as a DWORD or as a string of digits.
				tcpPort = Convert.ToInt32(edialMainKey.GetValue(VAL_TCP_PORT, 19444));
				edialMainKey.Close();
			}
			// Runs even when the key is absent, using the default port.
			eDialComm.Init(tcpPort);
		}

		private void SmartTagModule_RecognizerFinalize(object sender, System.EventArgs e)
		{
			eDialComm.Shutdown();
		}

		/// <summary>
		/// Make the call if eDial running on PC
		/// </summary>
		/// <param name="number">Number to call</param>
		private void DialNumber(string number)
		{
			try 
			{
				// If it is phone number dial it 
				if (number != null && number.Length > 1)
				{
					eDialComm.Dial(number);
				}
			}
			catch (Exception ex)
			{
				// Only exceptions thrown by Dial reach here: the dialer was lost after IsAlive
				// and CanDial succeeded.
				MessageBox.Show("Connection to Welralin eDial is not available");
				Trace.WriteLine("Exception in EdialCommClient.Dial: " + ex.Message + ex.StackTrace);
			}
		}
	

    private void adxSmartTagAction1_Click(object sender, AddinExpress.SmartTag.ADXSmartTagActionEventArgs e)
    {
			// CanDial swallows connection errors, so IsAlive is asked first to tell an
			// unreachable dialer from one that cannot make calls right now.
			if (!eDialComm.IsAlive())
			{
				MessageBox.Show("Connection to Welralin eDial is not available");
			}
			else if (eDialComm.CanDial())
			{
				DialNumber(e.Text);
			}
      else
      {
        
        MessageBox.Show("eDial cannot make new calls right now");
      }
    }

    private void adxSmartTag1_Recognize(object sender, AddinExpress.SmartTag.ADXSmartTagRecognizeEventArgs e)
    {
			Trace.WriteLine("Recognizing text: " + e.Text);

			// try and find a match
			Regex theRegex = new Regex(@"[\+\*\#]?[\d]{1,}[\d\/\-\(\) ]*[\d]{1,}");
			MatchCollection mColl = theRegex.Matches(e.Text);

			// loop through the matches
			foreach(Match match in mColl)
			{
				Trace.WriteLine(" > match: " + match.Value);
				// CommitProc is passed a 1-based start position, so index 0 becomes 1; "call
				// 555-1234" commits position 6, length 8.
				e.CommitProc(match.Index+1, match.Length);
			}
    }
  }

}
