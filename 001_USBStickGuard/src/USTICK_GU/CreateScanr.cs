using System.Diagnostics;

namespace USTICK_GU
{
    /// <summary>
    /// Starts the startup scanner and the updater from the program's own folder.
    /// </summary>
    class CreateScanr
    {
        private string mArgs = "";

        public CreateScanr()
        {
            Process.Start(GlobalClass.GetCurrentExecutingDirectory() + "USG_Startup_Scanner.exe");
        }

        public CreateScanr(string args)
        {
            mArgs = args;
        }

        public void CreateUpdater()
        {
            Process.Start(GlobalClass.GetCurrentExecutingDirectory() + "UsbSGUpdate.exe", mArgs);
        }
    }

    /// <summary>
    /// Starts a program or address with arguments; a failure reaches the caller.
    /// </summary>
    class Exectuter
    {
        public Exectuter(string target, string param)
        {
            Process.Start(target, param);
        }
    }
}
