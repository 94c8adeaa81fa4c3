/*
 * Declares the COM-visible recognizer and action classes, each passing SmartTagModule's type to
 * its Add-in Express base so both serve that module's tags.
 */
namespace Welralin.ADialer.OfficeSmartTag
{
  using System;
  using System.Runtime.InteropServices;

  // Lets here place your SmartTagRecognizerImpl class implementation
	[ClassInterface(ClassInterfaceType.None),
	Guid("FF50048D-D500-48ED-A967-940D7B8EECEA")]
	public class SmartTagRecognizerImpl: AddinExpress.SmartTag.ADXSmartTagRecognizerImpl
	{
		public SmartTagRecognizerImpl(): base(typeof(SmartTagModule))
		{

		}
	}

	[Guid("69F0034B-F600-4C07-9386-8527FB1EE013"), 
		ClassInterface(ClassInterfaceType.None)]
	public class SmartTagActionImpl: AddinExpress.SmartTag.ADXSmartTagActionImpl
	{
		public SmartTagActionImpl():base(typeof(SmartTagModule))
		{
		}
	}
}
