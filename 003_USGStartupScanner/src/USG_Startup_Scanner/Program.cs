using System;
using System.Windows.Forms;

namespace USG_Startup_Scanner
{
    static class Program
    {
        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // The instance is disposed at once and neither Terminateif method is called here.
            using(new USB_Stick_Guard.InstancePreserve())
            {
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new frmscanner());
        }
    }
}
