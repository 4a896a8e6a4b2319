using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Scanner;
using System.Diagnostics;

namespace USB_Stick_Guard
{
    /// <summary>
    /// Scans every drive for an autorun entry, handles the autorun file and its target, and kills
    /// processes whose signature matches the target.
    /// </summary>
    class heuristic
    {
        Scanner.Scanner newScanner = new Scanner.Scanner();
        public void DoheuristicScan()
        {
            Thread NewThread;


            NewThread = new Thread(() =>
                  heuristicScanThread()

                  ) { Name = "heuristicThread_Doheuristic" };
            NewThread.Start();
        }


        public void heuristicScanThread()
        {


            foreach (DriveInfo drv in DriveInfo.GetDrives())
            {
                string mdrv = drv.RootDirectory.ToString();
                string mdrvz00 = "";
                // The autorun target is computed before the CD-ROM check, so optical drives are
                // also read but never acted on.
                string Zmdrvz00 = ResolveOnDrive(mdrv, ustick_t.DoQuadrinScan(mdrv + "autorun.inf").Replace(@"/", @"\"));
                if (drv.DriveType != DriveType.CDRom)
                {

                    if (File.Exists(mdrv + "autorun.inf"))
                    {
                        ProcVirus(mdrv, "", mdrv + "autorun.inf");
                    }
                    if (!Zmdrvz00.Equals(""))
                    {
                        ProcVirus(mdrv, "", Zmdrvz00);
                        mdrvz00 = newScanner.getfileSig(Zmdrvz00);
                        foreach (Process modpath in Process.GetProcesses())
                        {
                            try
                            {
                                string ModuleMain = modpath.Modules[0].FileName;
                                ModuleMain = ModuleMain.Replace(@"\??\", "");
                                if (File.Exists(ModuleMain))
                                {


                                    // Processes are matched by file signature rather than by path,
                                    // so copies of the target run from other places are caught
                                    // too.
                                    if (newScanner.getfileSig(ModuleMain) == mdrvz00)
                                    {
                                        ProcVirus(mdrv, "", ModuleMain);
                                        modpath.Kill();
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            // Keeps this thread pumping messages while GlobalClass.BNewFrmthret is set, checking
            // every 100 ms.
            while (GlobalClass.BNewFrmthret == true)
            {
                Thread.CurrentThread.Join(100);
                Application.DoEvents();
            }
        }

        /// <summary>
        /// Resolves an autorun entry against the drive root and returns it only if it stays
        /// strictly inside that root; ".." escapes, other drives and the root itself give an empty
        /// string.
        /// </summary>
        private static string ResolveOnDrive(string mdrv, string entry)
        {
            if (string.IsNullOrEmpty(entry)) return "";
            try
            {
                string root = Path.GetFullPath(mdrv);
                if (!root.EndsWith(@"\") && !root.EndsWith("/")) root += Path.DirectorySeparatorChar;
                string full = Path.GetFullPath(Path.Combine(root, entry));
                if (full.StartsWith(root, StringComparison.OrdinalIgnoreCase) && full.Length > root.Length)
                {
                    return full;
                }
            }
            catch
            {
            }
            return "";
        }

        private void ProcVirus(string mdrv, string mdrvz00, string Zmdrvz00)
        {
            // The reporting call is skipped only when both paths are empty; the quarantine scan
            // thread starts either way.
            if (mdrvz00 != "" || Zmdrvz00 != "")
            {
                GlobalClass.ProcVirus(mdrv, mdrvz00, Zmdrvz00, "Autorun (Heuristic)", "Autorun (Heuristic)", "High");
            }

            Thread NewThread;

            NewThread = new Thread(() =>
                  ustick_t.DoMACQuadrinScan(mdrv, !(mdrvz00 == "") && (Zmdrvz00 == ""), false)

                  )
            { Name = "GUIThread_ProcVir" };
            NewThread.Start();
        }


    }
}
