using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

/// <summary>
/// Reads autorun files and looks for the executables that USB worms hide on a drive.
/// </summary>
static class ustick_t
{
    private static readonly string[] Executables = { ".exe", ".com", ".scr", ".pif", ".bat", ".cmd", ".vbs" };

    /// <summary>
    /// The program the [autorun] section starts (open=, else shellexecute=), as written in the
    /// file, without quotes or arguments; "" when the file or the entry is missing.
    /// </summary>
    public static string DoQuadrinScan(string autorunFile)
    {
        string open = "", shellexecute = "";
        try
        {
            bool inAutorun = false;
            foreach (string raw in File.ReadAllLines(autorunFile))
            {
                string line = raw.Trim();
                if (line.StartsWith("["))
                {
                    inAutorun = line.Equals("[autorun]", StringComparison.OrdinalIgnoreCase);
                    continue;
                }
                int eq = line.IndexOf('=');
                if (!inAutorun || eq < 0) continue;
                string key = line.Substring(0, eq).Trim().ToLower();
                string value = line.Substring(eq + 1).Trim();
                if (key == "open" && open == "") open = value;
                if (key == "shellexecute" && shellexecute == "") shellexecute = value;
            }
        }
        catch
        {
            return "";
        }
        string target = open != "" ? open : shellexecute;
        if (target.StartsWith("\""))
        {
            int close = target.IndexOf('"', 1);
            return close < 0 ? target.Substring(1) : target.Substring(1, close - 1);
        }
        int space = target.IndexOf(' ');
        return space < 0 ? target : target.Substring(0, space);
    }

    public static void DoMACQuadrinScan(string drive, bool bAllExe)
    {
        DoMACQuadrinScan(drive, bAllExe, false);
    }

    /// <summary>
    /// Reports the hidden executables at the top of the drive (every executable with bAllExe).
    /// A thread without a message loop of its own keeps pumping while the threats window is open.
    /// </summary>
    public static void DoMACQuadrinScan(string drive, bool bAllExe, bool bSubFolders)
    {
        if (ScanFolder(drive, bAllExe) && !Application.MessageLoop)
        {
            while (GlobalClass.BNewFrmthret == true)
            {
                Thread.CurrentThread.Join(100);
                Application.DoEvents();
            }
        }
    }

    private static bool ScanFolder(string folder, bool bAllExe)
    {
        bool reported = false;
        try
        {
            foreach (string file in Directory.GetFiles(folder))
            {
                if (Executables.Contains(Path.GetExtension(file).ToLower())
                    && (bAllExe || (File.GetAttributes(file) & FileAttributes.Hidden) == FileAttributes.Hidden))
                {
                    GlobalClass.ProcVirus(folder, file, "", "Hidden Executable", "", "High");
                    reported = true;
                }
            }
        }
        catch
        {
        }
        return reported;
    }
}
