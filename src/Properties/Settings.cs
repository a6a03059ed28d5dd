namespace Veltetec.Properties
{
    /// <summary>
    /// The program's user settings, as the settings designer writes them. Their defaults stand in
    /// App.config (Veltetec.exe.config); Save() keeps the user's values in user.config.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// The API server as "host:port"; empty means the fallback hosts.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ServerRoot
        {
            get { return ((string)(this["ServerRoot"])); }
            set { this["ServerRoot"] = value; }
        }

        /// <summary>
        /// Where this copy was installed from, sent to the server as "source" when set.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string InstallSource
        {
            get { return ((string)(this["InstallSource"])); }
            set { this["InstallSource"] = value; }
        }
    }
}
