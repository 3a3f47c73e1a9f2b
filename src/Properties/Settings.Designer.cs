using System.Configuration;

namespace Sage.PL.JPK_V7.Viewer.Properties
{
    internal sealed partial class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string MainWindowSettings
        {
            get { return (string)this["MainWindowSettings"]; }
            set { this["MainWindowSettings"] = value; }
        }
    }
}
