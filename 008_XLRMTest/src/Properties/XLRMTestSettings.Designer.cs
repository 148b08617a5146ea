namespace XLRMTest.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "8.0.0.0")]
    internal sealed partial class XLRMTestSettings : global::System.Configuration.ApplicationSettingsBase {
        
        private static XLRMTestSettings defaultInstance = ((XLRMTestSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new XLRMTestSettings())));
        
        public static XLRMTestSettings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("8086")]
        public string Vid {
            get {
                return ((string)(this["Vid"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("101b")]
        public string Pid {
            get {
                return ((string)(this["Pid"]));
            }
        }
        
        /// <summary>
        /// Poll interval in milliseconds.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("800")]
        public int PollingRate {
            get {
                return ((int)(this["PollingRate"]));
            }
        }
        
        /// <summary>
        /// Seconds a timed test runs when no -t argument is given.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public int TestRunTime {
            get {
                return ((int)(this["TestRunTime"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public int ReadingInsensitivity {
            get {
                return ((int)(this["ReadingInsensitivity"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public int Insensitivity {
            get {
                return ((int)(this["Insensitivity"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public int WakeInsensitivity {
            get {
                return ((int)(this["WakeInsensitivity"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool PauseOnError {
            get {
                return ((bool)(this["PauseOnError"]));
            }
        }
    }
}
