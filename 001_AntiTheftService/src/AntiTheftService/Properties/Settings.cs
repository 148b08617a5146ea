/*
 * Gives typed access to the program's configuration values through one shared Default instance.
 * Two application-scoped strings are read-only, and a user-scoped double can also be written. Each
 * property reads the settings store by its key, and the value in DefaultSettingValue is used when
 * the configuration supplies none. ATService reads ATServiceName as both its service name and its
 * event-log source.
 */
namespace AntiTheftService.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "8.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized wraps the instance so that reads and writes from several threads are
        /// serialized.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("COM+ Event System")]
        public string ServiceDependency {
            get {
                return ((string)(this["ServiceDependency"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("AlwaysAware Alarm Service")]
        public string ATServiceName {
            get {
                return ((string)(this["ATServiceName"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("15000")]
        public double InitDelayTime {
            get {
                return ((double)(this["InitDelayTime"]));
            }
            set {
                this["InitDelayTime"] = value;
            }
        }
    }
}
