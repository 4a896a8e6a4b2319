/*
 * Scans Windows startup points for suspicious programs and reports them to the shared threats
 * window held in GlobalClass. scanStartupR walks the Run keys of the current user and of the local
 * machine, turns each command into an existing file path and reports hidden files, while OnscanRE
 * lets a caller watch every entry as it is read. heuristicscan decrypts pattern lists from the
 * database folder into a temp folder, checks the listed paths on disk and on every drive, then
 * empties the temp folder. Both paths create the threats window once, through
 * GlobalClass.BNewFrmthret, and reuse it afterwards. wait and waitZ are busy-wait delays.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

using System.Diagnostics;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;

namespace USG_Startup_Scanner
{

    // signature for Event handler which handles Event for
    // each scanned startup entry (value, name)
    public delegate void startupHEventHandler(string command,string name);

    /// <summary>
    /// Holds no state besides the OnscanRE event; every finding goes straight to
    /// GlobalClass.NewFrmthret.
    /// </summary>
    public class startupH
    {
        // Define OnscanRE event as public
        public event startupHEventHandler OnscanRE;

        /*
       * Dll function to get Windows directory
       */
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern int GetWindowsDirectory(StringBuilder sb, int length);

        /*
        * Dll function to get System directory
        */
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern int GetSystemDirectory(StringBuilder sb, int length);

        /// <summary>
        /// Decrypts every file in path with Encryption.EncDec.Decrypt and a fixed key, writing each
        /// to outpath under its own name plus ".Z". One try wraps the whole loop, so the first
        /// failing file also stops all files after it, and nothing is reported.
        /// </summary>
        private void DecryptHeru_Startup(string path, string outpath)
        {
            try
            {
                foreach (string _file in Directory.GetFiles(path))
                {
                    FileStream fs = new FileStream(_file, FileMode.Open, FileAccess.Read);
                    // The whole file is read into one buffer, so its size must fit in an int.
                    byte[] enc = new byte[fs.Length];

                    fs.Read(enc, 0, (int)fs.Length);
                    enc = Encryption.EncDec.Decrypt(enc, "DATABASE_KEY_PLACEHOLDER");

                    fs.Close();

                    // outpath must end with a separator, since the name is appended directly;
                    // heuristicscan passes a folder ending in a backslash.
                    fs = new FileStream(outpath + Path.GetFileName(_file) + ".Z", FileMode.Create, FileAccess.Write);
                    fs.Write(enc, 0, enc.Length);
                    fs.Close();
                }
            }
            catch { }
        }

        /// <summary>
        /// Deletes the files directly inside path, not subfolders or the folder itself; the first
        /// file that cannot be deleted ends the pass silently.
        /// </summary>
        public void DeleteTemp(string path)
        {
            try
            {
                foreach (string _file in Directory.GetFiles(path))
                {
                    File.Delete(_file);
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns the file's lines, trimmed at the end and lower-cased; a missing or unreadable
        /// file gives an empty list, or only the lines read before the error.
        /// </summary>
        public List<string> getHeru(string _file)
        {
            List<string> eheru = new List<string>();
            try
            {
                FileStream fs = new FileStream(_file, FileMode.Open, FileAccess.Read);
                StreamReader sr = new StreamReader(fs);
                while (!sr.EndOfStream)
                {
                    // Lower-casing here is what lets heuristicscan match the "%userprofile%" token
                    // and compare entries with lower-cased drive roots.
                    eheru.Add(sr.ReadLine().TrimEnd().ToLower());
                }
                sr.Close();
            }
            catch { }

            return eheru;
        }

        /// <summary>
        /// Builds the database folder under the common application data folder, always ending in a
        /// backslash; heuristicscan appends ETR\HERU to it.
        /// </summary>
        public static string GetCurrentDBDirectory()
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            folder += folder.EndsWith("\\") ? "" : "\\";

            folder += "USB-Stick-Guard\\" + "\\bin\\Database\\";

            return folder;
        }

        /// <summary>
        /// The order matters: the lists are read from the temp folder that DecryptHeru_Startup
        /// fills, and DeleteTemp clears it only after every drive has been checked.
        /// </summary>
        public void heuristicscan()
        {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "\\Local Settings\\Temp\\$ustiktemp\\";

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            // Decrypted files land as their name plus ".Z", so the lists below are opened by those
            // names; Windows paths ignore case.
            DecryptHeru_Startup(GetCurrentDBDirectory() + "ETR\\HERU", path);

            // First list: absolute paths, reported whenever the file exists.
            List<string> eheru = getHeru(path + "heru.cm.pac.z");

            foreach (string entry in eheru)
            {
                if (File.Exists(entry))
                {
                    ProcVir("Heuristic", entry);
                }
            }

            eheru = getHeru(path + "heru.cm2.pac.z");
            string up = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "\\";
            foreach (string entry in eheru)
            {
                string tmpS1 = entry.Replace("%userprofile%", up).Replace(@"\\", @"\");
                if (File.Exists(tmpS1))
                {
                    ProcVir("Heuristic", tmpS1);
                }
            }

            eheru = getHeru(path + "heru.py.pac.z");
            // This list drives the per-drive checks below; its entries are paths relative to a
            // drive root.
            List<string> eheruZ = getHeru(path + "heru.rn.pac.z");

            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                try
                {
                    string root = drive.RootDirectory.ToString();
                    // Roots are lower-cased, so "C:\" becomes "c:\" and can match the lower-cased
                    // entries.
                    root = root.Replace(@"\??\", "").ToLower();
                    // Called once per drive before the list checks; an exception from it also
                    // skips that drive's checks, since both share the try.
                    ustick_t.DoMACQuadrinScan(root, false);

                    // Each entry is joined to the root, e.g. "c:\" and "x.exe" give "c:\x.exe".
                    foreach (string entry in eheruZ)
                    {
                        if (File.Exists(root + entry))
                        {
                            ProcVir("Heuristic", root + entry);
                        }
                    }

                    // A second pass over the same list reports the root itself once for each entry
                    // its text contains.
                    foreach (string entry in eheruZ)
                    {
                        if (root.Contains(entry))
                        {
                            ProcVir("Heuristic", root);
                        }
                    }
                }
                catch { }
            }

            // Only files are removed, so the $ustiktemp folder stays for the next run.
            DeleteTemp(path);
        }

        /// <summary>
        /// Adds a row "text [orgFile]" rated "Maybe High" to the shared threats window, creating
        /// the window on first use, and brings it to the front on every call.
        /// </summary>
        public void ProcVir(string text, string orgFile)
        {
            if (!GlobalClass.BNewFrmthret)
            {
                GlobalClass.NewFrmthret = new USB_Stick_Guard.frmthrts();
            }
            GlobalClass.BNewFrmthret = true;

            GlobalClass.NewFrmthret.ADD(text + " [" + orgFile + "]", "Start H-Attack", "Maybe High", "Not Blocked", orgFile, Color.Tomato);

            GlobalClass.NewFrmthret.Visible = true;
            GlobalClass.NewFrmthret.TopMost = true;
        }

        private void ScanPartyobj(string _Path, string ProcessName)
        {
        }

        /// <summary>
        /// Scan common start up points in the registry (Run keys of current user and local machine).
        /// </summary>
        public void scanStartupR()
        {
            bool bHidden;
            bool isSystem;
            string finalSysDir, finalWinDir;
            /*
             * Get System Directory and Windows Directory
             */
            StringBuilder sb = new StringBuilder(250);
            // Both calls return the number of characters written, which trims the 250-character
            // buffer to the path.
            int length = GetWindowsDirectory(sb, 250);
            finalWinDir = sb.ToString(0, length);

            sb = new StringBuilder(250);
            length = GetSystemDirectory(sb, 250);
            finalSysDir = sb.ToString(0, length);

            // Both folders get a trailing backslash so a bare file name can be appended in the
            // lookup below.
            if (!finalSysDir.EndsWith("\\"))
            {
                finalSysDir += "\\";
            }
            if (!finalWinDir.EndsWith("\\"))
            {
                finalWinDir += "\\";
            }

            // Scan Registry
            try
            {
                string VALUE01 = "", VALUE02 = "";

                // If the Run key is missing, key is null and the next line throws; the catch below
                // then skips this whole hive.
                RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run");
                string[] valueNames = key.GetValueNames();

                foreach (string Name in valueNames)
                {
                    // Quotes are removed so a quoted path followed by arguments becomes a plain
                    // string whose prefix can match a file.
                    VALUE01 = key.GetValue(Name).ToString().Replace("\"", "");
                    VALUE02 = VALUE01;

                    // Subscribers get the unquoted value before it is resolved, for every entry,
                    // whether or not a file is found.
                    if (OnscanRE != null)
                    {
                        OnscanRE(VALUE02, Name);
                    }

                    //Resolve filename if it is in Sustem Directory or Windows Directory
                    if (!File.Exists(VALUE02))
                    {
                        // Strips arguments by trying ever longer prefixes. The full value is
                        // tested first, then prefixes of 4, 5, ... characters.
                        // Example: "C:\a\b.exe -min" stops at "C:\a\b.exe". A bare "b.exe -x" is
                        // tried against the system directory and then the Windows directory.
                        for (int i = 3; !File.Exists(VALUE02) & i < VALUE01.Length; i++, VALUE02 = VALUE01.Substring(0, i))
                        {
                            if (File.Exists(finalSysDir + VALUE02))
                            {
                                VALUE02 = finalSysDir + VALUE02;
                                break;
                            }
                            if (File.Exists(finalWinDir + VALUE02))
                            {
                                VALUE02 = finalWinDir + VALUE02;
                                break;
                            }
                        }
                    }

                    // After the loop VALUE02 is either an existing file or, when nothing matched,
                    // the full value again, which fails this test.
                    if (File.Exists(VALUE02))
                    {
                        ScanPartyobj(VALUE02, "Registry");
                        bHidden = (File.GetAttributes(VALUE02) & FileAttributes.Hidden) == FileAttributes.Hidden;
                        isSystem = (File.GetAttributes(VALUE02) & FileAttributes.System) == FileAttributes.System;

                        // The condition reduces to bHidden: a hidden file is reported whether or
                        // not it is also a system file, and isSystem alone changes nothing.
                        if (bHidden || (bHidden && isSystem))
                        {
                            if (!GlobalClass.BNewFrmthret)
                            {
                                GlobalClass.NewFrmthret = new USB_Stick_Guard.frmthrts();
                            }
                            GlobalClass.BNewFrmthret = true;
                            // The row is labelled with the value name and resolved path; the
                            // window is created once and put on top after each report.
                            GlobalClass.NewFrmthret.ADD(Name + " [" + VALUE02 + "]", "Start H-Attack", "Maybe High", "Not Blocked", VALUE02, Color.Tomato);
                            GlobalClass.NewFrmthret.Visible = true;
                            GlobalClass.NewFrmthret.TopMost = true;

                        }
                    }

                }
            }
            catch (Exception)
            {

            }

            try
            {
                string VALUE01 = "", VALUE02 = "";

                // Same steps as the current-user pass above, for the machine-wide Run key; a
                // failure here leaves rows already added in place.
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run");
                string[] valueNames = key.GetValueNames();

                foreach (string Name in valueNames)
                {
                    VALUE01 = key.GetValue(Name).ToString().Replace("\"", "");
                    VALUE02 = VALUE01;

                    if (OnscanRE != null)
                    {
                        OnscanRE(VALUE02, Name);
                    }

                    //Resolve filename if it is in Sustem Directory or Windows Directory
                    if (!File.Exists(VALUE02))
                    {
                        // Same prefix search as in the current-user loop; values of three
                        // characters or fewer are not searched.
                        for (int i = 3; !File.Exists(VALUE02) & i < VALUE01.Length; i++, VALUE02 = VALUE01.Substring(0, i))
                        {
                            if (File.Exists(finalSysDir + VALUE02))
                            {
                                VALUE02 = finalSysDir + VALUE02;
                                break;
                            }
                            if (File.Exists(finalWinDir + VALUE02))
                            {
                                VALUE02 = finalWinDir + VALUE02;
                                break;
                            }
                        }
                    }

                    if (File.Exists(VALUE02))
                    {
                        ScanPartyobj(VALUE02, "Registry");
                        bHidden = (File.GetAttributes(VALUE02) & FileAttributes.Hidden) == FileAttributes.Hidden;
                        isSystem = (File.GetAttributes(VALUE02) & FileAttributes.System) == FileAttributes.System;

                        if (bHidden || (bHidden && isSystem))
                        {
                            if (!GlobalClass.BNewFrmthret)
                            {
                                GlobalClass.NewFrmthret = new USB_Stick_Guard.frmthrts();
                            }
                            GlobalClass.BNewFrmthret = true;

                            GlobalClass.NewFrmthret.ADD(Name + " [" + VALUE02 + "]", "Start H-Attack", "Maybe High", "Not Blocked", VALUE02, Color.Tomato);
                            GlobalClass.NewFrmthret.Visible = true;
                            GlobalClass.NewFrmthret.TopMost = true;

                        }
                    }

                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Blocks the calling thread, without sleeping, until the stopwatch shows more than 50 ms.
        /// </summary>
        public void wait()
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            int i = 0;
            while (true)
            {
                // The stopwatch is read only every tenth pass and stopped during the read, so the
                // time between a stop and its restart is not counted.
                if ((i % 10) == 0)
                {
                    sw.Stop();

                    if (sw.ElapsedMilliseconds > 50)
                    {
                        break;
                    }
                    else
                    {
                        sw.Start();
                    }
                }
                i++;
            }
        }

        /// <summary>
        /// Same busy wait as wait, with a 3 ms limit and a check every fifth pass.
        /// </summary>
        public void waitZ()
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            int i = 0;
            while (true)
            {
                if ((i % 5) == 0)
                {
                    sw.Stop();

                    if (sw.ElapsedMilliseconds > 3)
                    {
                        break;
                    }
                    else
                    {
                        sw.Start();
                    }
                }
                i++;
            }
        }

    }
}
