/*
 * Exposes the add-in's persisted settings as typed properties over ApplicationSettingsBase, all
 * reached through the shared Settings.Default instance. Each property reads or writes a string key
 * through the base class's indexer and casts the stored object to its declared type. User-scoped
 * properties can be changed at run time, while the two application-scoped ones have getters only.
 * InsertDefaultSQL reads ProjectConnectionString or SeedConnectionString on each call, so a change
 * takes effect on the next insert.
 */
namespace LightningNexGen.Properties
{
    /// <summary>
    ///     The add-in's user settings (data source, licence mode, route layer, progress log), kept between sessions, and the passwords that guard deleting a configuration.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the single instance so that reads and writes from different threads
        /// are serialized; every caller shares this one object through Default.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// The key string must match the setting name exactly, since the indexer looks settings up
        /// by name. With an empty default, an unset connection string comes back as "" rather than
        /// null.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ProjectConnectionString
        {
            get { return ((string)(this["ProjectConnectionString"])); }
            set { this["ProjectConnectionString"] = value; }
        }

        /// <summary>
        /// The default text "False" converts to false, so this flag is off until something sets it.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DBTypeSQL
        {
            get { return ((bool)(this["DBTypeSQL"])); }
            set { this["DBTypeSQL"] = value; }
        }

        /// <summary>
        /// InsertDefaultSQL uses this instead of ProjectConnectionString when asked for a seed
        /// insert.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SeedConnectionString
        {
            get { return ((string)(this["SeedConnectionString"])); }
            set { this["SeedConnectionString"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastSeedFileLocation
        {
            get { return ((string)(this["LastSeedFileLocation"])); }
            set { this["LastSeedFileLocation"] = value; }
        }

        /// <summary>
        /// Empty by default; nothing in this class checks that the path exists.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LogFileLocation
        {
            get { return ((string)(this["LogFileLocation"])); }
            set { this["LogFileLocation"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string sSchemaName
        {
            get { return ((string)(this["sSchemaName"])); }
            set { this["sSchemaName"] = value; }
        }

        /// <summary>
        /// The default "False" converts to false.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool RememberMe
        {
            get { return ((bool)(this["RememberMe"])); }
            set { this["RememberMe"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LicenseType
        {
            get { return ((string)(this["LicenseType"])); }
            set { this["LicenseType"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CloudUser
        {
            get { return ((string)(this["CloudUser"])); }
            set { this["CloudUser"] = value; }
        }

        /// <summary>
        /// Held as a user-scoped string with an empty default, like every other string setting
        /// here.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CloudPassword
        {
            get { return ((string)(this["CloudPassword"])); }
            set { this["CloudPassword"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string RouteLayerName
        {
            get { return ((string)(this["RouteLayerName"])); }
            set { this["RouteLayerName"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Server
        {
            get { return ((string)(this["Server"])); }
            set { this["Server"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LicenseHelperLocation
        {
            get { return ((string)(this["LicenseHelperLocation"])); }
            set { this["LicenseHelperLocation"] = value; }
        }

        /// <summary>
        /// The default "False" converts to false, so nothing is written to a log file until this is
        /// set.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SaveProgressToLogFile
        {
            get { return ((bool)(this["SaveProgressToLogFile"])); }
            set { this["SaveProgressToLogFile"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool bCloudConnection
        {
            get { return ((bool)(this["bCloudConnection"])); }
            set { this["bCloudConnection"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool bInternational
        {
            get { return ((bool)(this["bInternational"])); }
            set { this["bInternational"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool LogWindowOnTop
        {
            get { return ((bool)(this["LogWindowOnTop"])); }
            set { this["LogWindowOnTop"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Database
        {
            get { return ((string)(this["Database"])); }
            set { this["Database"] = value; }
        }

        /// <summary>
        /// The default "1.0" stays text and is never parsed as a number here.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1.0")]
        public string VersionString
        {
            get { return ((string)(this["VersionString"])); }
            set { this["VersionString"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CloudDatabaseName
        {
            get { return ((string)(this["CloudDatabaseName"])); }
            set { this["CloudDatabaseName"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastUserName
        {
            get { return ((string)(this["LastUserName"])); }
            set { this["LastUserName"] = value; }
        }

        /// <summary>
        /// The default text "12" converts to the double 12.0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("12")]
        public double LogFontSize
        {
            get { return ((double)(this["LogFontSize"])); }
            set { this["LogFontSize"] = value; }
        }

        /// <summary>
        /// Application scope gives a getter only. The value comes from the application
        /// configuration, or from the default attribute when the configuration lacks it, and code
        /// cannot assign it.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("NexGen")]
        public string ConfigurationPassword
        {
            get { return ((string)(this["ConfigurationPassword"])); }
        }

        /// <summary>
        /// Read-only like ConfigurationPassword but under its own key, so the two can hold
        /// different values.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<configuration-password>")]
        public string CodeConfigurationPassword
        {
            get { return ((string)(this["CodeConfigurationPassword"])); }
        }
    }
}
