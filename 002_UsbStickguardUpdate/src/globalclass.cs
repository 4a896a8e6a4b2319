using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace UsbStickguard_Update
{
    static class globalclass
    {
        /// <summary>
        /// Every server address comes from the one UpdateServer setting.
        /// </summary>
        public static string connectcheckURL = Properties.Settings.Default.UpdateServer;
        public static string upDateNewVersionURL = connectcheckURL + "version.txt";
        public static string upDateNewVersion_CONFIG_URL = connectcheckURL + "ver.config";

        public static utUpdater _utUpdater = new utUpdater();

        /// <summary>
        /// Read on every use; on a machine without the install key it is the bare separator, where
        /// the caller finds no inst.exe.
        /// </summary>
        public static string _SetupInstallPath
        {
            get
            {
                string path = new SetupAPP().InstallPath;
                return path.EndsWith("\\") || path.EndsWith("/") ? path : path + Path.DirectorySeparatorChar;
            }
        }

        public static string UpdateTEMP()
        {
            string path = Path.Combine(Path.GetTempPath(), "UsbSGUpdate") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(path);
            return path;
        }

        public static void Wait(int Seconds)
        {
            Stopwatch _newstopwatch = Stopwatch.StartNew();
            while (_newstopwatch.Elapsed.TotalSeconds < Seconds)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Ends the process at once; it never returns to the caller.
        /// </summary>
        public static void Close()
        {
            Environment.Exit(0);
        }
    }

    class Version
    {
        private const string possibleInstallInfo = @"SOFTWARE\Ralsarel\Security\APPS\USB Stick Guard\";

        /// <summary>
        /// A value the installer stored beside SetupAPP's Install, or "" when there is none.
        /// </summary>
        internal static string InstallValue(string name)
        {
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(possibleInstallInfo, false);
            return key == null ? "" : key.GetValue(name, "").ToString();
        }

        public string currentVersion
        {
            get { return InstallValue("Version"); }
        }

        private static System.Version parse(string version)
        {
            System.Version result;
            version = version.Trim();
            return System.Version.TryParse(version.Contains(".") ? version : version + ".0", out result) ? result : new System.Version(0, 0);
        }

        public bool isNewVersion(string newVersion)
        {
            return parse(newVersion) > parse(currentVersion);
        }
    }

    static class EventLogger
    {
        public static void Write(string source, string text)
        {
            File.AppendAllText(globalclass.UpdateTEMP() + "updater.log", DateTime.Now.ToString("s") + " [" + source + "] " + text + Environment.NewLine);
        }
    }
}

namespace CryptoService
{
    static class publicCryptokey
    {
        /// <summary>
        /// The product key the installer stored, or "" when there is none.
        /// </summary>
        public static string Value()
        {
            return UsbStickguard_Update.Version.InstallValue("Key");
        }
    }
}
