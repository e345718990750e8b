/*
 * Typed wrapper over application settings, giving read-only access to three URLs: the version
 * file, the game archive and the login page. MainWindow reads them through Default when its fields
 * are initialised. Each property looks up its value by name in the settings store, and the
 * attribute's text is the default when the configuration file supplies none.
 */
using System.Configuration;

namespace xj_launcher.Properties
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.10.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {

        /// <summary>
        /// Wrapped by Synchronized so the single shared instance can be used from more than one
        /// thread.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        /// <summary>
        /// Application scope makes these values read-only at run time, which is why there are no
        /// setters.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://cdn.game-launcher.example/xuanji/channel_sb/ver.ini")]
        public string DownVerUrl
        {
            get
            {
                return ((string)(this["DownVerUrl"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://cdn.game-launcher.example/xuanji/channel_sb/XuanJi.7z")]
        public string DownZipUrl
        {
            get
            {
                return ((string)(this["DownZipUrl"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://login.game-portal.example/xj/login/index.php")]
        public string LoginUrl
        {
            get
            {
                return ((string)(this["LoginUrl"]));
            }
        }
    }
}
