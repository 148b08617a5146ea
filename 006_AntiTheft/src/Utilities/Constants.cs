/////////////////////////////////////////////////////////////////////////////////////////////
// Description: Constants.cs implements the Constants Class for program wide constants.
//
//////////////////////////////////////////////////////////////////////////////////////////////
using System;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace AntiTheft.Utilities
{
    /// <summary>
    /// Program-wide constants. LOW_BOUND and HIGH_BOUND must both keep MAX_LEVEL_NUM entries,
    /// because an index into one is used with the other.
    /// </summary>
    public static class Constants
    {
        // ENUMS
        public enum AlarmStatus
        {
            DISARMED,
            ARMED,
            TRIGGERED,
            USERARMED,
            UNKNOWN
        }
        public enum AccelerometerMode
        {
            COMEvent,
            Poll,
            PASSIVE
        }
        public enum SensitivityThreshold
        {
            Low,
            High
        }
        [Serializable]
        public enum ShockSensitivity
        {
            Low,
            Medium,
            High
        }

        // CONSTANT INAT VALUES
        public const int MAX_LEVEL_NUM = 5;
        public const int DEFAULT_ACCEL_SENS_LOW = 18;
        public const int DEFAULT_ACCEL_SENS_HIGH = 5;
        public const string DEFAULT_ACCEL_VID = "8086";
        public const string DEFAULT_ACCEL_PID = "101b";
        public const double DEFAULT_ACCEL_POLL_RATE = 250.0;
        /// <summary>
        /// A normalized reading of 1.0 G' means the laptop is at rest. Every LOW_BOUND/HIGH_BOUND
        /// pair lies on either side of this value.
        /// </summary>
        public const float ACCEL_MAGNITUDE_NO_MOVEMENT = 1.0F;
        /// <summary>
        /// Timeout in milliseconds passed to Utils.WaitToLoad before the configuration file is
        /// read.
        /// </summary>
        public const int FILE_ACCESS_WAIT_TIME = 2000;
        public const string DEFAULT_ARMING_KEY_MODIFIER_LIST = "CTRL";
        public const string DEFAULT_ARMING_KEY = "L";
        // the low/high bound represents the threshold that is lower/higher than
        // the nomalized gravity (G'), such that:
        // 1 > LOW_BOUND[i] > HIGH_BOUND[i], with where the index i  (ranging from 0 .. 4) 
        // represents the ith sensitivity value 
        public static float[] LOW_BOUND = new float[] { 0.55F, 0.6F, 0.65F, 0.7F, 0.75F };
        /// <summary>
        /// For each index, LOW_BOUND[i] &lt; 1 &lt; HIGH_BOUND[i]. The band narrows by 0.05 on each
        /// side as i rises: 0.55..1.25 at index 0, 0.65..1.15 at index 2, and 0.75..1.05 at index
        /// 4. Readings outside the band count as movement, so a higher index reacts to smaller
        /// movements.
        /// </summary>
        public static float[] HIGH_BOUND = new float[] { 1.25F, 1.2F, 1.15F, 1.1F, 1.05F };

        // SERVICE RELATED
        public const string AWAT_TARGET_NAMESPACE =
            "http://www.Intel.com/alwaysaware";
        public const Int32 SVC_CHECK_ALARM_CMD = 20046;

        // TIMING RELATED
        public const Int32 TWO_SECOND_IN_MS = 2000; // 2sec
    }
}
