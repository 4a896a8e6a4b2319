namespace UsbStickguard_Update.Properties
{
    using System.Drawing;
    using System.Resources;

    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("UsbStickguard_Update.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static Bitmap gi_ui_web_0
        {
            get { return (Bitmap)ResourceManager.GetObject("gi_ui_web_0"); }
        }
    }
}
