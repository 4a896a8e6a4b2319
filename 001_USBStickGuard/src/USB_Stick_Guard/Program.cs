/*
 * Application entry: sets global environment once, then loops running the UsbStick form. Each pass
 * first asks InstancePreserve whether to stop because another local instance exists. An exception
 * escaping the form is logged to ExitBugs.log and the loop starts the form again; a normal return
 * ends the program.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using USTICK_GU;

namespace USB_Stick_Guard
{
    static class Program
    {
        // <summary>
        // Der Haupteinstiegspunkt für die Anwendung.
        // </summary>
        [STAThread]
        private static void Main()
        {
            // Runs once, before the loop, so ApplLogLoc is set for every later log write.
            GlobalClass.setGlobalEnviron();
            while (true)
            {
                try
                {
                    // The using block disposes the checker before the form starts.
                    using (InstancePreserve mutexChecker = new InstancePreserve())
                    {
                        if (mutexChecker.Terminateif_LocalInstance())
                        {
                            break;
                        }
                    }

                    Application.ThreadException += Application_ThreadException;
                    AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    Application.Run(new UsbStick());
                    
                }
                catch (Exception ee)
                {
                    WriteMainBugs(ee, "Main");
                    // Restarts the instance check and the form after a crash.
                    continue;
                }
                // Reached only when Application.Run returns normally.
                break;
            }
        }

        // ***************************************************
        // Fehlermelden
        private static void WriteMainBugs(object E, string _T)
        {
            // Each report opens, writes and closes the log in one go.
            amLog MBugs = new amLog(GlobalClass.ApplLogLoc + "ExitBugs.log");
            MBugs.WriteLog(_T, E.ToString());
            MBugs.CloseamLog();
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            WriteMainBugs(e.ExceptionObject.ToString(), "CurrentDomain");
        }

        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            // Falls back to logging the event args when Exception is null.
            WriteMainBugs((object)e.Exception ?? e, "ThreadException");
        }
    }
}
