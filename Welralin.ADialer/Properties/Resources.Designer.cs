namespace ADialer.Properties
{
	using System.Drawing;
	using System.Resources;

	/// <summary>
	/// The dialer's images and icons (Properties/Resources.resx).
	/// </summary>
	internal class Resources
	{
		private static ResourceManager resourceMan;

		internal static ResourceManager ResourceManager
		{
			get
			{
				if (resourceMan == null)
					resourceMan = new ResourceManager("ADialer.Properties.Resources", typeof(Resources).Assembly);
				return resourceMan;
			}
		}

		internal static Bitmap dialKit_BackgroundImage { get { return (Bitmap)ResourceManager.GetObject("dialKit_BackgroundImage"); } }
		internal static Bitmap partnerInfoFrame_Image { get { return (Bitmap)ResourceManager.GetObject("partnerInfoFrame_Image"); } }
		internal static Icon trayIdle { get { return (Icon)ResourceManager.GetObject("trayIdle"); } }
		internal static Icon trayActive { get { return (Icon)ResourceManager.GetObject("trayActive"); } }
	}
}
