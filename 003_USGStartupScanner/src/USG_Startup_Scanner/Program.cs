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
            // Another copy already running ends this one before any window; the mutex stays held
            // (it is static) after the instance is disposed.
            using(USB_Stick_Guard.InstancePreserve mutexChecker = new USB_Stick_Guard.InstancePreserve())
            {
                if (mutexChecker.Terminateif_LocalInstance()) { return; }
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new frmscanner());
        }
    }
}
