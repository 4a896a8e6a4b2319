namespace USTICK_GU
{
    /// <summary>
    /// The runtime shield and drive-type settings, kept in Settings.ini; a missing value means on.
    /// </summary>
    public class mUSBSeting_Static
    {
        internal const string Section = "Settings";
        public static mUSBSeting_Static _Static = new mUSBSeting_Static();

        public bool _Rsheld = true;
        public bool _DriveTypeCDRom = true;
        public bool _DriveTypeUSB = true;
        private IniFile ini = new IniFile(GlobalClass.ApplLoctn + "Settings.ini");

        public mUSBSeting_Static()
        {
            updateGLOBALSettingsForRShield(false);
        }

        internal static bool ReadFlag(IniFile ini, string key, bool missing)
        {
            string value = ini.IniReadValue(Section, key);
            return value == "" ? missing : value == "1";
        }

        /// <summary>
        /// Reads the three settings again; with write, also writes them back, so the file is complete.
        /// </summary>
        public void updateGLOBALSettingsForRShield(bool write)
        {
            _Rsheld = ReadFlag(ini, "RShield", true);
            _DriveTypeCDRom = ReadFlag(ini, "DriveTypeCDRom", true);
            _DriveTypeUSB = ReadFlag(ini, "DriveTypeUSB", true);
            if (write)
            {
                ini.IniWriteValue(Section, "RShield", _Rsheld ? "1" : "0");
                ini.IniWriteValue(Section, "DriveTypeCDRom", _DriveTypeCDRom ? "1" : "0");
                ini.IniWriteValue(Section, "DriveTypeUSB", _DriveTypeUSB ? "1" : "0");
            }
        }

        public static bool RShield
        {
            get { return _Static._Rsheld; }
            set
            {
                _Static._Rsheld = value;
                _Static.ini.IniWriteValue(Section, "RShield", value ? "1" : "0");
            }
        }

        public static bool DriveTypeCDRom
        {
            get { return _Static._DriveTypeCDRom; }
        }
    }

    /// <summary>
    /// The first-run and scan-at-start settings; a missing FirstRun means on, a missing ScanStartup off.
    /// </summary>
    public class mUSBSeting_Dyanam
    {
        public bool m_FirstRun;
        public bool m_ScanStartup;
        private IniFile ini = new IniFile(GlobalClass.ApplLoctn + "Settings.ini");

        public mUSBSeting_Dyanam()
        {
            m_FirstRun = mUSBSeting_Static.ReadFlag(ini, "FirstRun", true);
            m_ScanStartup = mUSBSeting_Static.ReadFlag(ini, "ScanStartup", false);
        }

        /// <summary>
        /// Reads the settings again and turns FirstRun off, so the welcome shows once.
        /// </summary>
        public void ReadSetings()
        {
            m_FirstRun = mUSBSeting_Static.ReadFlag(ini, "FirstRun", true);
            m_ScanStartup = mUSBSeting_Static.ReadFlag(ini, "ScanStartup", false);
            if (m_FirstRun)
                ini.IniWriteValue(mUSBSeting_Static.Section, "FirstRun", "0");
        }
    }
}
