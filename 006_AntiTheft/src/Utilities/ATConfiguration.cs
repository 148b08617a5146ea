/////////////////////////////////////////////////////////////////////////////////////////////
// Description: ATConfiguration.cs implements the ATConfiguration Class for the
// alarm configuration file.  The class uses an XML serializer to create the file from it.
//////////////////////////////////////////////////////////////////////////////////////////////

using System;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml.XPath;
using AntiTheft.Utilities;

namespace AntiTheft.Utilities
{
    /// <summary>
    /// Root of the configuration file. XmlSerializer writes it as an AlwaysAwareConfiguration
    /// element that holds one AntiTheftConfiguration, which in turn holds SystemOptionSettings and
    /// ShockDetectionSettings, each built from ConfigurationSetting elements. A new instance starts
    /// with defaults read from the Utils static fields at the moment it is built, so the same code
    /// supplies the values written when no file exists yet.
    /// </summary>
    [Serializable()]
    [XmlRootAttribute(ElementName = "AlwaysAwareConfiguration")]
    public class ATConfiguration
    {
        #region Attributes
        [XmlElement("AntiTheftConfiguration")]
        public AntiTheftConfiguration AntiTheftConfiguration = new AntiTheftConfiguration();

        /// <summary>
        /// en-US culture used both to format the float sensitivities when defaults are built and to
        /// parse System.Single values in valueObject. Because of it, "0.65" reads back as 0.65
        /// whatever the machine's culture; under a culture with a comma decimal separator the plain
        /// ToString would give "0,65" instead.
        /// </summary>
        public static System.Globalization.CultureInfo FloatNumberUSFormatter = new System.Globalization.CultureInfo("en-US");
        
        // One lock for every instance, since the service saves from copies.
        private static readonly object moLock = new object();
        #endregion
        #region methods
        internal ATConfiguration() {}
        /// <summary>
        /// Writes this whole object graph to Utils.ConfigurationFilePath, replacing any existing
        /// file. Returns false when SerializeObject writes nothing (empty path) or throws; the
        /// exception is traced here rather than passed up.
        /// </summary>
        public bool save() {
            bool rc = false;
            try {
                Trace.WriteLineIf(Utils.ATTraceSwitch.TraceInfo, "Saving Configuration file [" +
                                Utils.ConfigurationFilePath + "] ...");
                // The write runs under the shared lock so two instances cannot write the file at
                // the same time.
                lock (moLock) {
                    rc = Utils.SerializeObject(Utils.ConfigurationFilePath, this);
                }
            }
            catch (System.Exception e) {
                Trace.WriteLineIf(Utils.ATTraceSwitch.TraceError, e.ToString());
                rc = false;
            }
            return rc;
        }
        /// <summary>
        /// Returns true both when the file was deleted and when it was already absent; false only
        /// when checking or deleting throws.
        /// </summary>
        public bool delete() {
            bool rc = false;
            try {
                FileInfo fi = new FileInfo(Utils.ConfigurationFilePath);
                if (fi.Exists) {
                    Trace.WriteLineIf(Utils.ATTraceSwitch.TraceInfo, "Deleting Configuration file [" +
                                Utils.ConfigurationFilePath + "] ...");
                    fi.Delete();
                }
                rc = true;
            }
            catch (System.Exception e) {
                Trace.WriteLineIf(Utils.ATTraceSwitch.TraceError, e.ToString());
                rc = false;
            }
            return rc;
        }
        /// <summary>
        /// Same steps as save: the file is written from the current in-memory values, which on a
        /// fresh instance are the Utils defaults.
        /// </summary>
        public bool create() {
            bool rc = false;
            try {
                Trace.WriteLineIf(Utils.ATTraceSwitch.TraceInfo, "Creating Configuration file [" +
                                Utils.ConfigurationFilePath + "] ...");
                lock (moLock) {
                    rc = Utils.SerializeObject(Utils.ConfigurationFilePath, this);
                }
            }
            catch (System.Exception e) {
                Trace.WriteLineIf(Utils.ATTraceSwitch.TraceError, e.ToString());
                rc = false;
            }
            return rc;
        }
        /// <summary>
        /// Any exception while building the FileInfo, such as one from an invalid path, is traced
        /// and reported as false, the same answer as for a missing file.
        /// </summary>
        public bool exists() {
            bool rc = false;
            try {
                FileInfo fi = new FileInfo(Utils.ConfigurationFilePath);
                rc = fi.Exists;
            }
            catch (System.Exception e) {
                Trace.WriteLineIf(Utils.ATTraceSwitch.TraceError, e.ToString());
                rc = false;
            }
            return rc;
        }
        /// <summary>
        /// Deep copy: every ConfigurationSetting below this object is rebuilt, so changes to the
        /// copy's settings leave this instance untouched.
        /// </summary>
        public ATConfiguration copy()
        {
            ATConfiguration objATConfigurationCopy = new ATConfiguration();
            objATConfigurationCopy.AntiTheftConfiguration = this.AntiTheftConfiguration.copy();

            return objATConfigurationCopy;
        }
        #endregion
    }

    [Serializable()]
    public class AntiTheftConfiguration
    {
        #region Attributes
        [XmlElement("SystemOptionSettings")]
        public SystemOptionSettings SystemOptionSettings = new SystemOptionSettings();
        
        [XmlElement("ShockDetectionSettings")]
        public ShockDetectionSettings ShockDetectionSettings = new ShockDetectionSettings();
        #endregion
        #region methods
        internal AntiTheftConfiguration() { }
        /// <summary>
        /// Builds both sections afresh through their own copy methods.
        /// </summary>
        public AntiTheftConfiguration copy()
        {
            AntiTheftConfiguration atCopy = new AntiTheftConfiguration();

            atCopy.ShockDetectionSettings = this.ShockDetectionSettings.copy();
            atCopy.SystemOptionSettings = this.SystemOptionSettings.copy();
            
            return atCopy;
        }
        #endregion
    }

    [Serializable()]
    public class ShockDetectionSettings
    {
        #region Attributes
        
        /// <summary>
        /// Default comes from Utils.AccelSensitivityLow, formatted with the en-US culture and typed
        /// System.Single so valueObject returns a float; with the settings default 0.65 the element
        /// holds value "0.65".
        /// </summary>
        [XmlElement("LowSensitivity")]
        public ConfigurationSetting LowSensitivity = new ConfigurationSetting
            (Utils.AccelSensitivityLow.ToString(ATConfiguration.FloatNumberUSFormatter), System.Type.GetType("System.Single"));
        
        /// <summary>
        /// Same pattern for the upper bound; the settings default 1.15 gives value "1.15".
        /// </summary>
        [XmlElement("HiSensitivity")]
        public ConfigurationSetting HiSensitivity = new ConfigurationSetting
            (Utils.AccelSensitivityHigh.ToString(ATConfiguration.FloatNumberUSFormatter), System.Type.GetType("System.Single"));
        #endregion
        #region methods
        internal ShockDetectionSettings() { }
        public ShockDetectionSettings copy()
        {
            ShockDetectionSettings sdsCopy = new ShockDetectionSettings();
            sdsCopy.LowSensitivity = LowSensitivity.copy();
            sdsCopy.HiSensitivity = HiSensitivity.copy();
            
            return sdsCopy;
        }
        #endregion
    }

    [Serializable()]
    public class SystemOptionSettings
    {
        #region Attributes
        /// <summary>
        /// Each option stores its default as text. Booleans go through bool.ToString as "True" or
        /// "False", which Convert.ChangeType to System.Boolean reads back.
        /// </summary>
        [XmlElement("OnScreenLock")]
        public ConfigurationSetting OnScreenLockSetting = new ConfigurationSetting
            (Utils.EnableOnScreenLock.ToString(), System.Type.GetType("System.Boolean"));
        
        [XmlElement("OnLogout")] 
        public ConfigurationSetting OnLogoutSetting = new ConfigurationSetting
            (Utils.EnableOnLogout.ToString(), System.Type.GetType("System.Boolean"));
        
        [XmlElement("OnScreenSaverStart")]
        public ConfigurationSetting OnScreenSaverStartSetting = new ConfigurationSetting
            (Utils.EnableOnScreenSaverStart.ToString(), System.Type.GetType("System.Boolean"));
        
        [XmlElement("OnBootUp")]
        public ConfigurationSetting OnBootUpSetting = new ConfigurationSetting
            (Utils.EnableOnBootUp.ToString(), System.Type.GetType("System.Boolean"));

        [XmlElement("SystemEnabled")]
        public ConfigurationSetting SystemEnabled = new ConfigurationSetting
            (Utils.SystemEnabled.ToString(), System.Type.GetType("System.Boolean"));

        [XmlElement("TrayIconMode")]
        public ConfigurationSetting TrayIconMode = new ConfigurationSetting
            (Utils.TrayIconMode.ToString(), System.Type.GetType("System.Boolean"));

        [XmlElement("ConfigurationWaveFile")]
        public ConfigurationSetting ConfigurationWaveFile = new ConfigurationSetting
            (Utils.ConfigurationWaveFile.ToString(), System.Type.GetType("System.String"));
        
        /// <summary>
        /// Starts as "DISABLED", the value the Utils static constructor assigns.
        /// </summary>
        [XmlElement("BootAlarmStatus")]
        public ConfigurationSetting BootAlarmStatus = new ConfigurationSetting
            (Utils.BootAlarmStatus.ToString(), System.Type.GetType("System.String"));
        
        [XmlElement("ArmingKey")]
        public ConfigurationSetting ArmingKey = new ConfigurationSetting
            (Utils.ArmingKey.ToString(), System.Type.GetType("System.String"));
        
        [XmlElement("ArmingKeyModifierList")]
        public ConfigurationSetting ArmingKeyModifierList = new ConfigurationSetting
            (Utils.ArmingKeyModifierList.ToString(), System.Type.GetType("System.String"));

        /// <summary>
        /// Typed System.Int32, so valueObject returns an int; with the Utils value 100000 the text
        /// is "100000".
        /// </summary>
        [XmlElement("MotionsSpanTime")]
        public ConfigurationSetting MotionsSpanTime = new ConfigurationSetting
            (Utils.MotionsSpanTime.ToString(), System.Type.GetType("System.Int32"));
        #endregion
        #region methods
        internal SystemOptionSettings() { }
        /// <summary>
        /// Copies all eleven settings. A field added to this class must also be copied here, or the
        /// copy keeps its constructor default instead.
        /// </summary>
        public SystemOptionSettings copy()
        {
            SystemOptionSettings soCopy = new SystemOptionSettings();
            soCopy.OnBootUpSetting = OnBootUpSetting.copy();
            soCopy.OnLogoutSetting = OnLogoutSetting.copy();
            soCopy.OnScreenSaverStartSetting = OnScreenSaverStartSetting.copy();
            soCopy.SystemEnabled = SystemEnabled.copy();
            soCopy.TrayIconMode = TrayIconMode.copy();
            soCopy.OnScreenLockSetting = OnScreenLockSetting.copy();
            soCopy.ConfigurationWaveFile = ConfigurationWaveFile.copy();
            soCopy.BootAlarmStatus = BootAlarmStatus.copy();
            soCopy.ArmingKey = ArmingKey.copy();
            soCopy.ArmingKeyModifierList = ArmingKeyModifierList.copy();
            soCopy.MotionsSpanTime = MotionsSpanTime.copy();
            
            
            return soCopy;
        }
        #endregion
    }

    /// <summary>
    /// One setting held as a string plus the type it should be read as. Only value and type are
    /// written, as attributes, for example value="False" type="System.Boolean".
    /// </summary>
    [Serializable()]
    public class ConfigurationSetting
    {
        #region Attributes
        /// <summary>
        /// Defaults used by the parameterless constructor, which copy calls before filling in value
        /// and type: an empty string of type System.String.
        /// </summary>
        private string msValue = "";
        private System.Type mtType = System.Type.GetType("System.String");
        #endregion
        #region methods
        internal ConfigurationSetting() { }
        /// <summary>
        /// Shorthand for a setting that is read back as a plain string.
        /// </summary>
        public ConfigurationSetting(string _value)
            : this(_value, System.Type.GetType("System.String")) { ; }
        public ConfigurationSetting(string _value, System.Type _type) {
            mtType = _type;
            msValue = _value;
        }

        [XmlAttribute("value")]
        public virtual string value {
            get {
                return msValue;
            }
            set {
                msValue = value;
            }
        }

        /// <summary>
        /// Converts the stored text to mtType on each read, with nothing cached. Example: value
        /// "1.15" with type System.Single gives 1.15f through the en-US culture, and value "True"
        /// with System.Boolean gives true.
        /// </summary>
        [XmlIgnore()]
        public virtual object valueObject {
            get {
                try {
                    // Only Single gets the fixed culture; every other type converts with the
                    // current culture.
                    if (mtType == System.Type.GetType("System.Single"))
                        return System.Convert.ChangeType(msValue, mtType, ATConfiguration.FloatNumberUSFormatter);

                    return System.Convert.ChangeType(msValue, mtType);
                }
                catch (System.InvalidCastException) {
                    // InvalidCastException, thrown when the conversion is not supported, is
                    // rewrapped with the type name. Other failures, such as a FormatException for
                    // "abc" as System.Int32, pass up unchanged.
                    throw new System.Exception("ATConfiguration ValueObject() call with invalid type Specified [" + mtType + "]");
                }
                catch (System.Exception) {
                    // Let upstream deal
                    throw;
                }
            }
        }

        /// <summary>
        /// Written as the full type name from Type.ToString, e.g. "System.Single", and resolved
        /// back with Type.GetType when read, so the name must be one Type.GetType can find.
        /// </summary>
        [XmlAttribute("type")]
        public virtual string type {
            get {
                return mtType.ToString();
            }
            set {
                try {
                    System.Type rcType = System.Type.GetType(value);
                }
                catch (System.InvalidCastException) {
                    throw new System.Exception("Invalid Type Specified [" + value + "]");
                }
                catch (System.Exception) {
                    // Let upstream deal
                    throw;
                }
                mtType = System.Type.GetType(value);
            }
        }
        /// <summary>
        /// Rebuilds the setting through the parameterless constructor. The type goes through the
        /// type setter, so it is resolved again from its name.
        /// </summary>
        public ConfigurationSetting copy()
        {
            ConfigurationSetting csCopy = new ConfigurationSetting();
            csCopy.value = msValue;
            csCopy.type = this.type;
            
            return csCopy;
        }
        #endregion
    }
}
