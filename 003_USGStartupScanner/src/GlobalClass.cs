using System;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using System.Security.Cryptography;

static internal class GlobalClass
{
    //For All
    public static USB_Stick_Guard.frmthrts NewFrmthret;

    [DllImport("Gdi32.dll")]
    private static extern IntPtr CreateRoundRectRgn
     (
         int nLeftRect, // x-coordinate of upper-left corner
         int nTopRect, // y-coordinate of upper-left corner
         int nRightRect, // x-coordinate of lower-right corner
         int nBottomRect, // y-coordinate of lower-right corner
         int nWidthEllipse, // width of ellipse
         int nHeightEllipse // height of ellipse
     );

    public static string GetCurrentExecutingDirectory()
    {
        return AssemblyDirectory;
    }

    public static string AssemblyDirectory
    {
        get
        {
            // CodeBase is a file URI. Adding the fragment back keeps a '#' in the folder path,
            // which the URI would otherwise split off.
            string codeBase = Assembly.GetExecutingAssembly().CodeBase;
            UriBuilder uri = new UriBuilder(codeBase);
            string path = Uri.UnescapeDataString(uri.Path + uri.Fragment);
            path = Path.GetDirectoryName(path);

            path += path.EndsWith("\\") ? "" : "\\";

            return path;
        }
    }


    /// <summary>
    /// Keeps a set of lower-cased strings. Returns false on a duplicate and true when the string is
    /// added.
    /// </summary>
    public static bool AddTrmp(string drive)
    {
        string key = drive.ToLower();

        // When the count reaches zero, the array is recreated so it holds exactly the new element.
        if (xCount <= 0)
        {
            Xelements = new string[1];
            Xelements[xCount] = key;
            xCount = xCount + 1;
            return true;
        }
        else
        {
            if (!(Xelements.Contains(key)))
            {
                System.Array.Resize(ref Xelements, xCount + 1);
                Xelements[xCount] = key;
                xCount = xCount + 1;
                return true;
            }
        }

        return false;
    }

    public static Region getRoundregion(Form Frm)
    {
        return Region.FromHrgn(CreateRoundRectRgn(1, 1, Frm.Width, Frm.Height, 20, 20));
    }

    /// <summary>
    /// Matching is on the lower-cased value, the same as in AddTrmp.
    /// </summary>
    public static bool RemTrmp(string drive)
    {
        string key = drive.ToLower();

        int i = Array.IndexOf(Xelements, key);

        if (i>=0)
        {
            Xelements = RemoveAt(Xelements, i);
            xCount--;
            return true; 
        }

        return false;
    }

    /// <summary>
    /// source must not be empty and index must be in range, otherwise the copy or the allocation
    /// throws.
    /// </summary>
    public static T[] RemoveAt<T>(this T[] source, int index)
    {
        T[] dest = new T[source.Length - 1];
        if (index > 0)
            Array.Copy(source, 0, dest, 0, index);

        if (index < source.Length - 1)
            Array.Copy(source, index + 1, dest, index, source.Length - index - 1);

        return dest;
    }

    /// <summary>
    /// Compared in lower case by callers.
    /// </summary>
    public static string[] ExceptionList = new string[]{"ntdetect.com"};
   
    private static string[] Xelements = new string[1];
    
    /// <summary>
    /// Static fields start in text order, so _AppAdd must stay above the paths built from it.
    /// </summary>
    private static string _AppAdd = AssemblyDirectory;
    public static string ApplLoctn = (_AppAdd) + "BIN\\";

    public static string ApplQuardLoctn = (_AppAdd) + "BIN\\Quard\\";
    public static string ComPicpthGi = (_AppAdd) + "BIN\\Theme_Black\\Images\\";
    public static string ApplLogLoc = (_AppAdd) + "BIN\\Logs\\";
    // Lower case: ConnectService compares it with lower-cased module paths.
    public static string ServicePath = ((_AppAdd) + "BIN\\UsbStickGuardService.exe").ToLower();

    /// <summary>
    /// The shared link to the service, made when first needed.
    /// </summary>
    public static USB_Stick_Guard.ConnectService UstickService = null;

    /// <summary>
    /// The update listener's thread, which Exit ends.
    /// </summary>
    public static System.Threading.Thread UpdaterThread;

    public static void CreateServiceLink()
    {
        if (UstickService == null)
        {
            UstickService = new USB_Stick_Guard.ConnectService();
        }
    }

    /// <summary>
    /// True while the drive, lower-cased, is in the AddTrmp list.
    /// </summary>
    public static bool isInArray(string drive)
    {
        return Xelements.Contains(drive.ToLower());
    }

    /// <summary>
    /// Creates the BIN, quarantine and log folders.
    /// </summary>
    public static void setGlobalEnviron()
    {
        Directory.CreateDirectory(ApplLoctn);
        Directory.CreateDirectory(ApplQuardLoctn);
        Directory.CreateDirectory(ApplLogLoc);
    }

    /// <summary>
    /// Adds a row to the shared threats window for each non-empty path (target resolved against
    /// the drive when relative), leaving out the names in ExceptionList, and raises the window
    /// unless bSilent.
    /// </summary>
    public static void ProcVirus(string drive, string file, string target, string fileThreat, string targetThreat, string Risk, string Status = "Not Blocked", Color? color = null, bool bSilent = false)
    {
        if (target != "" && !Path.IsPathRooted(target) && !(target.Length > 1 && target[1] == ':'))
        {
            target = drive + target;
        }
        string[] files = { file, target };
        string[] threats = { fileThreat, targetThreat };
        for (int i = 0; i < files.Length; i++)
        {
            if (files[i] == "" || ExceptionList.Contains(Path.GetFileName(files[i].Replace('\\', '/')).ToLower()))
            {
                continue;
            }
            if (!BNewFrmthret)
            {
                NewFrmthret = new USB_Stick_Guard.frmthrts();
            }
            BNewFrmthret = true;
            NewFrmthret.ADD(files[i], threats[i], Risk, Status, files[i], color ?? Color.Tomato);
            if (!bSilent)
            {
                NewFrmthret.Visible = true;
                NewFrmthret.TopMost = true;
            }
        }
    }


    public static bool BNewFrmthret = false;
    public static int CountAdz = 1;

    private static int xCount = 0;
    
}
