/*
 * Scans each drive for an autorun.inf and the program it names, reports both through
 * GlobalClass.ProcVirus, and kills running processes whose image file has the same signature as
 * that program. DoheuristicScan runs the scan on its own thread, and each report starts another
 * thread that calls ustick_t.DoMACQuadrinScan for that drive. After the drives are done, the scan
 * thread keeps pumping messages while GlobalClass.BNewFrmthret stays true.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Scanner;
using System.Diagnostics;

namespace USB_Stick_Guard
{
    class heuristic
    {
        Scanner.Scanner newScanner = new Scanner.Scanner();
        public void DoheuristicScan()
        {
            Thread NewThread;


            // The thread is not marked as background, so it keeps the process alive until the wait
            // loop at the end exits.
            NewThread = new Thread(() =>
                  heuristicScanThread()

                  ) { Name = "heuristicThread_Doheuristic" };
            NewThread.Start();
        }


        public void heuristicScanThread()
        {


            foreach (DriveInfo drv in DriveInfo.GetDrives())
            {
                string root = drv.RootDirectory.ToString();
                string targetSignature = "";
                // The autorun entry is read for every drive, CD-ROM drives included, before the
                // drive-type test. Slashes become backslashes for ResolveOnDrive, and an entry
                // that points outside the drive gives "".
                string target = ResolveOnDrive(root, ustick_t.DoQuadrinScan(root + "autorun.inf").Replace(@"/", @"\"));
                if (drv.DriveType != DriveType.CDRom)
                {

                    if (File.Exists(root + "autorun.inf"))
                    {
                        ProcVirus(root, "", root + "autorun.inf");
                    }
                    if (!target.Equals(""))
                    {
                        ProcVirus(root, "", target);
                        // Processes are matched by file signature, not by path, so a copy of the
                        // target running from another place is also killed; processes whose
                        // modules cannot be read are skipped.
                        targetSignature = newScanner.getfileSig(target);
                        foreach (Process process in Process.GetProcesses())
                        {
                            try
                            {
                                string imagePath = process.Modules[0].FileName;
                                imagePath = imagePath.Replace(@"\??\", "");
                                if (File.Exists(imagePath))
                                {


                                    if (newScanner.getfileSig(imagePath) == targetSignature)
                                    {
                                        ProcVirus(root, "", imagePath);
                                        process.Kill();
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
            while (GlobalClass.BNewFrmthret == true)
            {
                Thread.CurrentThread.Join(100);
                Application.DoEvents();
            }
        }

        /// <summary>
        /// Returns the full path of entry only when it lies strictly inside the drive root, and ""
        /// otherwise. For "E:\", "run\a.exe" gives "E:\run\a.exe". "C:\x.exe" gives "" because
        /// Path.Combine keeps a rooted entry, and "." gives "" because it is the root itself.
        /// </summary>
        private static string ResolveOnDrive(string drive, string entry)
        {
            if (string.IsNullOrEmpty(entry)) return "";
            try
            {
                string root = Path.GetFullPath(drive);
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

        /// <summary>
        /// Reports only when file or target is non-empty, but always starts the scan thread. Its
        /// second argument is true only when file is set and target is empty, and every call here
        /// passes file as "".
        /// </summary>
        private void ProcVirus(string drive, string file, string target)
        {
            if (file != "" || target != "")
            {
                GlobalClass.ProcVirus(drive, file, target, "Autorun (Heuristic)", "Autorun (Heuristic)", "High");
            }

            Thread NewThread;

            NewThread = new Thread(() =>
                  ustick_t.DoMACQuadrinScan(drive, !(file == "") && (target == ""), false)

                  )
            { Name = "GUIThread_ProcVir" };
            NewThread.Start();
        }


    }
}
