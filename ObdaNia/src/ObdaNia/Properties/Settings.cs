namespace ObdaNia.Properties
{
    /// <summary>
    /// The login values the user typed, kept per user between runs.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string username
        {
            get { return ((string)(this["username"])); }
            set { this["username"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string server
        {
            get { return ((string)(this["server"])); }
            set { this["server"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string institution
        {
            get { return ((string)(this["institution"])); }
            set { this["institution"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool isWebdx
        {
            get { return ((bool)(this["isWebdx"])); }
            set { this["isWebdx"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool isSession
        {
            get { return ((bool)(this["isSession"])); }
            set { this["isSession"] = value; }
        }
    }
}
