/*
 * Keeps per-user settings through ApplicationSettingsBase: five strings for stored customer data
 * and two dates. Each property reads and writes the base indexer under a key string, so each key
 * must match its property's name. Changes are written to the user's settings store only by Save.
 */
namespace WinPlayWPF.Properties
{
    /// <summary>
    /// User-scoped settings: the stored customer data (xdem to xdemd) and two dates.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the one shared instance so its indexer can be used from several
        /// threads.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// User-scoped, so each Windows user has their own value. The empty default means a
        /// never-set entry reads as "" and not null.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string xdem
        {
            get { return ((string)(this["xdem"])); }
            set { this["xdem"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string xdema
        {
            get { return ((string)(this["xdema"])); }
            set { this["xdema"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string xdemb
        {
            get { return ((string)(this["xdemb"])); }
            set { this["xdemb"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string xdemc
        {
            get { return ((string)(this["xdemc"])); }
            set { this["xdemc"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string xdemd
        {
            get { return ((string)(this["xdemd"])); }
            set { this["xdemd"] = value; }
        }

        /// <summary>
        /// When the licence file is next refreshed.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1900-01-01")]
        public global::System.DateTime nextLicen
        {
            // A never-set value reads as 1900-01-01, earlier than any real date.
            get { return ((global::System.DateTime)(this["nextLicen"])); }
            set { this["nextLicen"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1900-01-01")]
        public global::System.DateTime InstallDate
        {
            // Same 1900-01-01 default as nextLicen until it is set.
            get { return ((global::System.DateTime)(this["InstallDate"])); }
            set { this["InstallDate"] = value; }
        }
    }
}
