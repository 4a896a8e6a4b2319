namespace UsbStickguard_Update.Properties
{
    using System.CodeDom.Compiler;
    using System.Configuration;

    [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings) ApplicationSettingsBase.Synchronized(new Settings()));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("http://localhost:8085/")]
        public string UpdateServer
        {
            get
            {
                return ((string)(this["UpdateServer"]));
            }
        }
    }
}
