namespace USB_Stick_Guard.Properties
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
                    resourceMan = new ResourceManager("USB_Stick_Guard.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static Icon notifyIcon1_Icon
        {
            get { return (Icon)ResourceManager.GetObject("notifyIcon1_Icon"); }
        }
    }
}
