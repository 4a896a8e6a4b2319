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
            // The registry is written, but _installpath keeps the value read in the constructor;
            // writing under HKLM needs write access there.
            set {
                

                RegistryKey localMachineRegistry = Registry.LocalMachine;
                RegistryKey NetSoftwareKey = localMachineRegistry.OpenSubKey(possibleInstallInfo, true);
                NetSoftwareKey.SetValue(possibleInstallInfo_ky, value);


            }
        }
        public SetupAPP()
        {
            RegistryKey localMachineRegistry = Registry.LocalMachine;
            RegistryKey NetSoftwareKey = localMachineRegistry.OpenSubKey(possibleInstallInfo, false);
            // A missing value gives ""; "as string" gives null for a non-string value.
            _installpath = NetSoftwareKey.GetValue(possibleInstallInfo_ky, "")as string;


        }

    }
}
