/*
 * Starts the updater as a single instance. If InstancePreserve reports another global instance,
 * Main returns before any window is made; otherwise frmsNetConekt runs as the main form.
 */
using System;
using System.Management;
using System.Windows.Forms;
using USB_Stick_Guard;
namespace UsbStickguard_Update
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            using (InstancePreserve mutexChecker = new InstancePreserve())
            {
                if (mutexChecker.Terminateif_globallInstance()) { return; }
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

           Application.Run(new frmsNetConekt());

        }
    }
}
