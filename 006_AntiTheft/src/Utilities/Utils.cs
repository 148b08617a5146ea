/////////////////////////////////////////////////////////////////////////////////////////////
// Description: Utils.cs implements a utility class for various functions.
//////////////////////////////////////////////////////////////////////////////////////////////
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Diagnostics;
using System.IO;
using System.Threading;
using AntiTheft.Utilities;

namespace AntiTheft.Utilities
{
    /// <summary>
    /// Process-wide settings. The static constructor overwrites most field initializers with
    /// app.config values. AccelSensitivityHigh, for example, ends up at 1.15 by default, not 1.05.
    /// </summary>
    public static class Utils
    {
        #region Attributes
        public static System.Diagnostics.TraceSwitch ATTraceSwitch = null;
        public static string ConfigurationFilePath = "";
        public static string ConfigurationValidationFilePath= "";
        
        // Configuration related attributes
        public static string ConfigurationWaveFile = "";
        public static string BootAlarmStatus = "";
        public static string ArmingKeyModifierList = "CTRL";
        public static string ArmingKey = "L";
        public static bool SystemEnabled = true;
        public static bool TrayIconMode = true;
        public static bool EnableOnScreenSaverStart = false;
        public static bool EnableOnLogout = false;
        public static bool EnableOnScreenLock = false;
        public static bool EnableOnBootUp = false;
        // Accelerometer Sensitivity is measured in G_prime Normalized (G' or G* or G-star).
        // Given a G value as measured from an accelerometer, G' is normalized
        // by dividing the measured G reading by g (9.8).
        //
        // An G' reading of 1.0 implies no movement.  Notice, however, that
        // since resting accelerometer readings may fluctuate above and below
        // 1.0 G', sensitivity readings that fall outside an acceptable
        // user-defined band are considered to be true sensitivity readings (hence, serve as alarms).
        //
        // A smaller G' (or larger (1 / G') value represents increased movement relative to any
        // static energy (like gravity 9.8) that may be in the system (e.g., G' = 0.8 is more
        // sensitive to movement than G' = 0.9).
        //
        // Conversely, a smaller (1 / G') value represents increased movement
        // relative to any static energy that may be in the system (e.g., (1 / G') = 1.4 is more
        // sensitive to movement than (1 / G') = 1.2).
        public static float AccelSensitivityLow = 0.65f;
        public static float AccelSensitivityHigh = 1.05f;
        public static string AccelVendorId = "8086";
        public static string AccelProductId = "101b";
        public static double AccelPollRate = 250.0;
        public static int WakeInsensitivity = 10;
        public static int MotionsSpanTime = 100000; // 100ms - very sensitive option
        
        #endregion
        #region methods
        /// <summary>
        /// Runs before any member of Utils is first used, including when ATConfiguration field
        /// initializers read these fields.
        /// </summary>
        static Utils()
        {
            // Trace switch
            ATTraceSwitch = new System.Diagnostics.TraceSwitch(
                "AntiTheftTraceSwitch",
                "Always-Aware Alarm Trace Switch");

            // Create full path name of where we think the validation file is located
            string strBaseDirName = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            // Set configuration file path from settings obtained from app.config
            ConfigurationFilePath = Properties.Settings.Default.ConfigFilePath + @"\" + 
                Properties.Settings.Default.ConfigFileName;
            // same with validation file
            ConfigurationValidationFilePath = strBaseDirName + @"\" +
                Properties.Settings.Default.ConfigSchemaFilePath;

            // Configuration from user settings 
            ConfigurationWaveFile = Properties.Settings.Default.ConfigWaveFile;
            BootAlarmStatus = "DISABLED";
            SystemEnabled = Properties.Settings.Default.DefaultSystemEnabled;
            TrayIconMode = Properties.Settings.Default.DefaultTrayIconMode;
            EnableOnScreenLock = Properties.Settings.Default.DefaultOnScreenLock;
            EnableOnLogout = Properties.Settings.Default.DefaultOnLogout;
            EnableOnScreenSaverStart = Properties.Settings.Default.DefaultOnScreenSaverStart;
            EnableOnBootUp = Properties.Settings.Default.DefaultOnBootUp;
            AccelSensitivityLow = Properties.Settings.Default.AccelerometerSensitivityLow;
            AccelSensitivityHigh = Properties.Settings.Default.AccelerometerSensitivityHigh;
            AccelVendorId = Properties.Settings.Default.AccelerometerVID;
            AccelProductId = Properties.Settings.Default.AccelerometerPID;
            AccelPollRate = Properties.Settings.Default.AccelerometerPollRate;
            ArmingKey = Properties.Settings.Default.DefaultArmingKey;
            ArmingKeyModifierList = Properties.Settings.Default.DefaultArmingKeyModifierList;
            WakeInsensitivity = Properties.Settings.Default.DefaultWakeInsensitivity;
            
        }

        public static void DebugPrint(string msg)
        {
        }

        /// <summary>
        /// Never returns null. A missing file is created with defaults. A file that fails to
        /// deserialize is deleted and rewritten with defaults. This path does no schema validation.
        /// The returned defaults are used whether or not create() managed to write them.
        /// </summary>
        public static ATConfiguration GetATConfigurationObject()
        {
            ATConfiguration config = null;
            FileInfo fi = new FileInfo(Utils.ConfigurationFilePath);

            if (fi.Exists) {
                // Outside the try, so a lock timeout or a vanished file reaches the caller instead
                // of triggering the rebuild.
                Utils.WaitToLoad(fi.FullName, Constants.FILE_ACCESS_WAIT_TIME);
                try {
                    // Deserialize the object graph contained in the file
                    config = (ATConfiguration)DeserializeObject(fi, typeof(ATConfiguration));
                }
                catch (Exception e) {
                    Trace.WriteLine(e.ToString());
                    Trace.WriteLineIf(Utils.ATTraceSwitch.TraceInfo, "Configuration File [" +
                        Utils.ConfigurationFilePath + "] could not be opened; Deleting config file...");
                    config = new ATConfiguration();
                    // Delete corrupt file ...
                    config.delete();
                    Trace.WriteLineIf(Utils.ATTraceSwitch.TraceInfo, "Configuration File [" +
                        Utils.ConfigurationFilePath + "] Just been deleted; Creating config file with default values ...");
                    config = new ATConfiguration();
                    config.create();
                }
            }
            else {
                // Create config object with defaults ...
                Trace.WriteLineIf(Utils.ATTraceSwitch.TraceInfo, "Configuration File [" +
                    Utils.ConfigurationFilePath + "] not found; creating config file with default values ...");
                config = new ATConfiguration();
                config.create();
            }

            return config;
        }

        public static float Round(float num_to_round)
        {
            // Keeps 4 decimals, so 0.123456f becomes 0.1235. Math.Round rounds midpoints to even
            // by default.
            return (float)Math.Round(num_to_round, 4);
        }

        public static string GetConfigurationFilePath()
        {
            return Properties.Settings.Default.ConfigFilePath;
        }

        /// <summary>
        /// Uses the current culture for strings. Booleans convert to 1 or 0, so true counts as
        /// numeric. null returns false.
        /// </summary>
        public static bool IsNumeric(object test_object)
        {
            bool rc = false;
            if (test_object != null) {
                try {
                    System.Convert.ToDouble(test_object);
                    rc = true;
                }
                catch {
                    rc = false;
                }
            }
            return rc;
        }

        public static string GetAttributeValue(XmlNode xn, string attrib_name, 
                                               string default_val)
        {
            // A null node or a missing attribute yields default_val. Attributes is null on nodes
            // that are not elements.
            if (xn == null) return default_val;

            XmlAttribute a = xn.Attributes[attrib_name];
            if (a != null)
                return a.Value;
            return default_val;
        }

        public static object DeserializeObject(string input_xml, System.Type object_type)
        {
            object rc = null;
            StringReader sIN = null;
            XmlSerializer deSerializer = null;
            // An empty string returns null without deserializing. A null input passes this test,
            // and the StringReader constructor then throws.
            if (input_xml != "") {
                try {
                    sIN = new System.IO.StringReader(input_xml);
                    deSerializer = new XmlSerializer(object_type);
                    rc = deSerializer.Deserialize(sIN);
                }
                catch (Exception) {
                    // Propagate error upstream
                    throw;
                }
                finally {
                    if (sIN != null) {
                        sIN.Close();
                        sIN.Dispose();
                    }
                }
            }
            return rc;
        }

        public static object DeserializeObject(FileInfo file_info, System.Type object_type)
        {
            System.Object rc = null;
            System.IO.StreamReader sIN = null;
            XmlSerializer deSerializer = null;
            if (file_info != null) {
                try {
                    // Reads the file directly with no schema validation.
                    sIN = new System.IO.StreamReader(file_info.FullName);
                    deSerializer = new XmlSerializer(object_type);
                    rc = deSerializer.Deserialize(sIN);
                }
                catch {
                    // Propagate error upstream
                    throw;
                }
                finally {
                    if (sIN != null) {
                        sIN.Close();
                        sIN.Dispose();
                    }
                }
            }
            return rc;
        }

        public static bool SerializeObject(string file_name, object to_be_serialized)
        {
            bool rc = false;
            StreamWriter xFile = null;
            XmlSerializer serializer = null;
            // An empty name or a null object returns false without writing anything. Write
            // failures are rethrown, not returned as false.
            if (file_name != "" && to_be_serialized != null) {
                try {
                    // StreamWriter truncates an existing file, so a failed serialize can leave it
                    // partly written.
                    xFile = new StreamWriter(file_name);
                    serializer = new XmlSerializer(to_be_serialized.GetType());
                    serializer.Serialize(xFile, to_be_serialized);
                    rc = true;
                }
                catch {
                    rc = false;
                    // Propagate error upstream
                    throw;
                }
                finally {
                    if (xFile != null) {
                        xFile.Close();
                        xFile.Dispose();
                    }
                }
            }
            return rc;
        }

        public static void WaitToLoad(string file_name, int milliseconds)
        {
            // Wait until file is not locked anymore - typically due to
            // file accesses by instances of other applications
            DateTime beg_time = System.DateTime.Now;
            TimeSpan elapsed_time = new System.TimeSpan(0);
            bool bFinished = false;
            while (!bFinished) {
                try {
                    // smallest tick measured in milliseconds
                    elapsed_time = System.DateTime.Now.Subtract(beg_time);
                    //Check to see if file can be opened in read mode
                    FileStream fs = new FileStream(file_name, FileMode.Open,
                                                   FileAccess.Read, FileShare.None);
                    fs.Close();
                }
                catch (FileNotFoundException /*pass-through*/) {
                    // FileNotFoundException derives from IOException, so it must be caught first,
                    // or a missing file would be retried until the timeout.
                    throw;
                }
                catch (IOException io_excp) {
                    // Elapsed time is measured before each attempt, with a one-second sleep
                    // between tries. With 2000 ms, a file that stays locked throws after about
                    // three attempts, roughly two seconds in. A missing directory is an
                    // IOException and is retried the same way.
                    if (elapsed_time.TotalMilliseconds > milliseconds) {
                        throw new Exception("File Access Timeout [name=" + file_name +
                            ";timeout=" + milliseconds + "]", io_excp);
                    }
                    // Wait for some time then retry ...
                    System.Threading.Thread.Sleep(1000);
                    continue;
                }
                bFinished = true;
            }
        }
        #endregion
    }
}
