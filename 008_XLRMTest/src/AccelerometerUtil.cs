/*
 * Locates a HID accelerometer by the vendor and product IDs in the settings, exposes its
 * insensitivity, wake insensitivity and per-axis calibration, and polls it on a timer. The
 * constructor finds the device and builds the polling timer, and throws if no device matches;
 * PollStart and PollStop then switch that timer on and off. Each tick takes one MeterReading,
 * hands it to the optional IAccelDataEndPoint, and prints it in the format picked by the test
 * number given to SetTest. The timer callback runs on a thread-pool thread, while the test number
 * and endpoint are written from the caller's thread.
 */
using System;
using System.Threading;
using System.Timers;
using System.Globalization;
using HidAccelerometer;

namespace XLRMTest
{
    /// <summary>
    /// Receives each reading the poll timer takes; the call arrives on the timer's thread, not on
    /// the thread that started polling.
    /// </summary>
    public interface IAccelDataEndPoint
    {
        void AccelReading(MeterReading meter);
    }


    public class AccelerometerUtil : IDisposable
    {
        /// <summary>
        /// Public so the test engine can attach its event provider to the same device object that
        /// the timer polls.
        /// </summary>
        public Accelerometer moAccelerometer = null;
        /// <summary>
        /// Set only after a device is found and the timer is built, so it guards every use of
        /// mtPoll.
        /// </summary>
        private bool mbReady = false;
        private bool mbDeviceFound = false;

        bool mbIsCalibrated = false;
        /// <summary>
        /// Created only when a device is found and stays null otherwise; Dispose checks for null.
        /// </summary>
        System.Timers.Timer mtPoll = null;
        private IAccelDataEndPoint moAccelDataEndpoint = null;

        /// <summary>
        /// Field initializers run before the constructor body, so both IDs are set when
        /// InitAccelerometer parses them with NumberStyles.HexNumber: "1A2B" becomes 6699, and a
        /// value with a "0x" prefix throws FormatException.
        /// </summary>
        public string VendorId = Properties.XLRMTestSettings.Default.Vid;
        public string ProductId = Properties.XLRMTestSettings.Default.Pid;

        // test related
        private int mTestRun = 0;

        /// <summary>
        /// No data endpoint is given, so polled readings are only printed.
        /// </summary>
        public AccelerometerUtil() : this(null)
        { }

        public AccelerometerUtil(IAccelDataEndPoint dataEndpoint)
        {
            // have to instantiate Accelerometer class for indirect access
            moAccelerometer = new AccelerometerClass();
 
            // abort if unable to detect accelerometer device
            if (InitAccelerometer() != true)
            {
                // Construction stops here, so a caller never holds an instance whose timer was not
                // created.
                throw new Exception("Tests can't continue without an Accelerometer device is connected");
            }

            // receiving data during polling
            SetDataEndpoint(dataEndpoint);
        }


        /// <summary>
        /// find the USB accelerometer device
        /// </summary>
        /// <returns>true if successful </returns>
        private bool InitAccelerometer()
        {
            mbReady = false;

            // search using Vendor-Id and Product-Id
            Int32 vid = Int32.Parse(VendorId, NumberStyles.HexNumber);
            Int32 pid = Int32.Parse(ProductId, NumberStyles.HexNumber);

            // On a false result, calibration is reset and the timer is never created.
            mbDeviceFound = moAccelerometer.FindHidDevice(vid, pid);
            if (mbDeviceFound != true)
            {
                mbIsCalibrated = false;

                // Convert.ToString with base 16 prints lowercase without leading zeros, so 6699 is
                // shown as 1a2b.
                Console.WriteLine("Accelerometer device not found [VID={0}, PID={1}]",
                                    Convert.ToString(vid, 16),
                                    Convert.ToString(pid, 16));
                return mbReady;
            }

            // An uncalibrated device is only reported, not rejected; readings can still be taken.
            mbIsCalibrated = moAccelerometer.IsCalibrated;
            if (mbIsCalibrated != true)
            {
                Console.WriteLine("Accelerometer device [VID={0}, PID={1}] found.\n\tWARNING: the device has not been calibrated",
                                    Convert.ToString(vid, 16),
                                    Convert.ToString(pid, 16));
            }

            // The interval is the PollingRate setting in milliseconds, and the timer keeps firing
            // until stopped because AutoReset keeps its default of true.
            mtPoll = new System.Timers.Timer(Properties.XLRMTestSettings.Default.PollingRate);
            mtPoll.Elapsed += new System.Timers.ElapsedEventHandler(mtPoll_Elapsed);

            mbReady = true;
            return mbReady;
        }

        public bool IsReady()
        {
            return (mbReady && mbDeviceFound);
        }

        /// <summary>
        /// set data endpoint for receiving accel polling results
        /// </summary>
        /// <param name="dataEndpoint"></param>
        private void SetDataEndpoint(IAccelDataEndPoint dataEndpoint)
        {
            moAccelDataEndpoint = dataEndpoint;
        }

        /// <summary>
        /// tell the polling thread which test to run at callout time
        /// </summary>
        public void SetTest(int testnum)
        {
            // Read by mtPoll_Elapsed on every tick: 0 prints the magnitude, any other value prints
            // the raw axes.
            mTestRun = testnum;
        }

        public void PollStart()
        {
            // Checking Enabled makes a repeated start do nothing, and mbReady keeps the null timer
            // from being touched.
            if (mbReady && !mtPoll.Enabled)
            {
                mtPoll.Start();
            }
        }

        public void PollStop()
        {
            if (mbReady && mtPoll.Enabled)
            {
                mtPoll.Stop();
            }
        }

        // public functions

        public int Insensitivity
        {
            get
            {
                // Gives 0 when there is no device object; MTestEngine treats a saved 0 as nothing
                // to restore.
                return moAccelerometer != null ? moAccelerometer.Insensitivity : 0;
            }
            set
            {
                if (moAccelerometer != null) moAccelerometer.Insensitivity = value;
            }
        }

        /// <summary>
        /// get calibration status
        /// </summary>
        /// <returns></returns>
        public bool IsXCalibrated()
        {
            bool bOut = false;

            if (moAccelerometer != null)
            {
                // Each check fetches CalibrationDetails from the device again instead of keeping
                // an earlier copy.
                CalibrationDetails calDetailsX = moAccelerometer.CalibrationDetails;
                bOut = calDetailsX.bCalibratedX;
            }

            return bOut;
        }

        public bool IsYCalibrated()
        {
            bool bOut = false;

            if (moAccelerometer != null)
            {
                CalibrationDetails calDetailsY = moAccelerometer.CalibrationDetails;
                bOut = calDetailsY.bCalibratedY;
            }

            return bOut;
        }

        public bool IsZCalibrated()
        {
            bool bOut = false;

            if (moAccelerometer != null)
            {
                CalibrationDetails calDetailsZ = moAccelerometer.CalibrationDetails;
                bOut = calDetailsZ.bCalibratedZ;
            }

            return bOut;
        }

        public bool CalibrateAxisZ()
        {
            bool bOut = false;

            if (moAccelerometer != null)
            {
                // The numbered routines map as Calibrate1 to Z, Calibrate2 to X and Calibrate3 to
                // Y; each method reports only its own axis flag, read back after the call.
                moAccelerometer.Calibrate1();
                CalibrationDetails calDetailsZ = moAccelerometer.CalibrationDetails;
                bOut = calDetailsZ.bCalibratedZ;
            }

            return bOut;
        }

        public bool CalibrateAxisX()
        {
            bool bOut = false;

            if (moAccelerometer != null)
            {
                moAccelerometer.Calibrate2();
                CalibrationDetails calDetailsX = moAccelerometer.CalibrationDetails;
                bOut = calDetailsX.bCalibratedX;
            }

            return bOut;
        }

        public bool CalibrateAxisY()
        {
            bool bOut = false;

            if (moAccelerometer != null)
            {
                moAccelerometer.Calibrate3();
                CalibrationDetails calDetailsY = moAccelerometer.CalibrationDetails;
                bOut = calDetailsY.bCalibratedY;
            }

            return bOut;
        }

        /// <summary>
        /// set wake on move insensitivity
        /// </summary>
        /// <param name="setting"></param>
        public void SetWakeInsensitivity(int setting)
        {
            if (moAccelerometer != null)
            {
                moAccelerometer.WakeInsensitivity = setting;
            }
        }

        /// <summary>
        /// get wake on move insensitivity
        /// </summary>
        /// <returns>wakeInsensitivity</returns>
        public int GetWakeInsensitivity()
        {
            // Gives 0 when there is no device object.
            int wakeInsensitivity = 0;

            if (moAccelerometer != null)
            {
                wakeInsensitivity = moAccelerometer.WakeInsensitivity;
            }

            return wakeInsensitivity;
        }

        void mtPoll_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Runs once per interval on a thread-pool thread, and the reading reaches the endpoint
            // before it is printed.
            MeterReading accelMeter = moAccelerometer.GetReading();
            if (moAccelDataEndpoint != null)
            {
                moAccelDataEndpoint.AccelReading(accelMeter);
            }
            if (mTestRun == 0)  // g-force
            {
                // Invariant culture keeps '.' as the decimal separator; the pattern keeps at least
                // one integer digit and at most six decimals.
                Console.WriteLine("g-force: [" + accelMeter.Magnitude.ToString(@"#0.####00", CultureInfo.InvariantCulture) + "]");
            }
            else
            {
                Console.WriteLine("X: [" + accelMeter.RawX.ToString() +
                                "] Y: [" + accelMeter.RawY.ToString() +
                                "] Z: [" + accelMeter.RawZ.ToString() +
                                "]"
                                );
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            // A second call finds mtPoll null and does nothing; the device object itself is not
            // released here.
            if (mtPoll != null) 
            {
                mtPoll.Stop();
                mtPoll.Dispose();
                mtPoll = null;
            }
        }

        #endregion
    }
}
