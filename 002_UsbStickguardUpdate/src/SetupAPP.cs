using Microsoft.Win32;

namespace UsbStickguard_Update
{
    class SetupAPP
    {
        private const string possibleInstallInfo = @"SOFTWARE\Ralsarel\Security\APPS\USB Stick Guard\";
        private const string possibleInstallInfo_ky = "Install";
        private string _installpath = "";
        public string InstallPath
        {
            get { return _installpath; }
            // The registry is written, and then _installpath; writing under HKLM needs write access
            // there, and a missing key is made.
            set {
                

                RegistryKey localMachineRegistry = Registry.LocalMachine;
                using (RegistryKey installKey = localMachineRegistry.CreateSubKey(possibleInstallInfo))
                    installKey.SetValue(possibleInstallInfo_ky, value);
                _installpath = value;


            }
        }
        public SetupAPP()
        {
            RegistryKey localMachineRegistry = Registry.LocalMachine;
            using (RegistryKey installKey = localMachineRegistry.OpenSubKey(possibleInstallInfo, false))
            {
                // A missing key (not installed) or value gives ""; "as string" gives null for a
                // non-string value.
                if (installKey != null)
                    _installpath = installKey.GetValue(possibleInstallInfo_ky, "")as string;
            }


        }

    }
}
