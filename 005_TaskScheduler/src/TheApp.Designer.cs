namespace TaskScheduler
{
    using System.Configuration;
    using System.Diagnostics;
    using System.CodeDom.Compiler;

    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute(), global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "8.0.0.0")]
    internal sealed partial class TheApp : global::System.Configuration.ApplicationSettingsBase
    {
        private static TheApp defaultInstance = ((TheApp)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new TheApp())));

        public static TheApp Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute(), global::System.Configuration.DefaultSettingValueAttribute("AccelCalibrationWizard.exe"), global::System.Configuration.ApplicationScopedSettingAttribute()]
        public string TaskCommand
        {
            get
            {
                return ((string)(this["TaskCommand"]));
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute(), global::System.Configuration.DefaultSettingValueAttribute("/AUTORUN"), global::System.Configuration.ApplicationScopedSettingAttribute()]
        public string TaskCommandArgs
        {
            get
            {
                return ((string)(this["TaskCommandArgs"]));
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute(), global::System.Configuration.DefaultSettingValueAttribute("AlwaysAware Calibration Wizard"), global::System.Configuration.ApplicationScopedSettingAttribute()]
        public string TaskName
        {
            get
            {
                return ((string)(this["TaskName"]));
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute(), global::System.Configuration.DefaultSettingValueAttribute("AlwaysAware Wizard to detect if the Accelerometer is calibrated or not"), global::System.Configuration.ApplicationScopedSettingAttribute()]
        public string TaskComment
        {
            get
            {
                return ((string)(this["TaskComment"]));
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute(), global::System.Configuration.DefaultSettingValueAttribute("Administrators"), global::System.Configuration.ApplicationScopedSettingAttribute()]
        public string TaskUserAccount
        {
            get
            {
                return ((string)(this["TaskUserAccount"]));
            }
        }
    }
}
