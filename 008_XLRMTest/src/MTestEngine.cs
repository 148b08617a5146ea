/*
 * Runs one numbered accelerometer test against an AccelerometerUtil that it creates with itself as
 * the reading endpoint. Run saves the current insensitivity and adjusts settings for the chosen
 * test. For the timed tests it starts a worker thread that only sleeps and watches for Escape,
 * while the calling thread spins until that worker ends. Tests 0 and 1 print polled readings, test
 * 4 subscribes to motion events raised by the device, and tests 2 and 3 set one value and read it
 * back. Dispose releases the event provider before the utility.
 */
using System;
using System.Globalization;
using System.Threading;
using HidAccelerometer;

namespace XLRMTest
{
    public partial class MTestEngine : IAccelDataEndPoint, IDisposable
    {
        private int mTestRun = 0;
        /// <summary>
        /// Static so the static ThreadProc can read it, which means Run must set it before starting
        /// the worker.
        /// </summary>
        static int nTestRunTime;
        int mSavedInsensitivity = 0;

        private AccelerometerUtil moAccelUtils = null;
        private IAccelerometerEvent_EventProvider moEventProvider = null;

        public MTestEngine()
        {
            try
            {
                // Passing this makes the engine the endpoint for every polled reading; a missing
                // device makes this throw, and the exception goes on to the caller.
                moAccelUtils = new AccelerometerUtil(this);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// run test
        /// </summary>
        /// <param name="testNum">test menu number</param>
        /// <param name="iRunTime">test run time</param>
        /// <returns></returns>
        public int Run(int testNum, int iRunTime)
        {
            Console.WriteLine("XLRMTest runs test #{0}", testNum);

            // Passed on before polling starts, so the first timer tick already prints in the
            // chosen format.
            mTestRun = testNum;
            //// select which test to run
            moAccelUtils.SetTest(mTestRun);

            Thread Worker = new Thread(ThreadProc);
            Worker.SetApartmentState(ApartmentState.MTA);

            // A run time of zero or less falls back to the TestRunTime setting, in seconds.
            nTestRunTime = iRunTime > 0 ? iRunTime : Properties.XLRMTestSettings.Default.TestRunTime;
            // save current insensitivity
            mSavedInsensitivity = moAccelUtils.Insensitivity;
        
            // do this before the worker call so we can control what is to be run first.
            switch (mTestRun)
            {
                case 0:
                    Console.WriteLine("Runs test for {0}sec - you can move system to generate motions, press ESC to abort at anytime.", nTestRunTime);
                    // set motion sensitive
                    moAccelUtils.Insensitivity = Properties.XLRMTestSettings.Default.ReadingInsensitivity;
                    Console.WriteLine("Test with Low Insensitivity = {0}%", moAccelUtils.Insensitivity);

                    Worker.Start();
                    moAccelUtils.PollStart();
                    Console.WriteLine("Accelerometer g-force:");
                    
                    while (Worker.IsAlive) ;
                    // Reached only after the worker ends, either when the run time is up or on
                    // Escape; the loop above spins without sleeping.
                    moAccelUtils.PollStop();
                    
                    // restore normal Insensitivity
                    moAccelUtils.Insensitivity = Properties.XLRMTestSettings.Default.Insensitivity;
                    break;

                // Insensitivity is left unchanged, so raw readings use the device's current
                // setting.
                case 1:
                    Console.WriteLine("Runs test for {0}sec, please wait. Press ESC to abort at anytime.", nTestRunTime);
                    Worker.Start();
                    Console.WriteLine("Accelerometer raw motion data:");
                    moAccelUtils.PollStart();
                    while (Worker.IsAlive) ;
                    moAccelUtils.PollStop();
                    break;

                // The set-and-read-back tests need no worker, and the value read back comes from
                // the device, so it shows what the device kept.
                case 2:
                    Console.WriteLine("Set insensitivity = {0}", Properties.XLRMTestSettings.Default.Insensitivity);
                    moAccelUtils.Insensitivity = Properties.XLRMTestSettings.Default.Insensitivity;
                    Console.WriteLine("Get insensitivity = {0}", moAccelUtils.Insensitivity);
                    break;

                case 3:
                    Console.WriteLine("Set WakeInsensitivity = {0}", Properties.XLRMTestSettings.Default.WakeInsensitivity);
                    moAccelUtils.SetWakeInsensitivity(Properties.XLRMTestSettings.Default.WakeInsensitivity);
                    Console.WriteLine("Get WakeInsensitivity = {0}", moAccelUtils.GetWakeInsensitivity());
                    break;

                // Uses motion events instead of the poll timer; the events are wired before the
                // worker starts, so they are live for the whole window.
                case 4:
                    moAccelUtils.Insensitivity = Properties.XLRMTestSettings.Default.ReadingInsensitivity;
                    Console.WriteLine("Runs test for {0}sec - Insensitivity {1}%, please move the system/device to generate events", nTestRunTime, moAccelUtils.Insensitivity);
                    Console.WriteLine("Press ESC to abort at any time.");
                    SetupEvents();
                    Worker.Start();
                    
                    Console.WriteLine("Accelerometer Motions g-force:");
                    while (Worker.IsAlive) ;

                    // The event subscription stays in place until Dispose.
                    moAccelUtils.Insensitivity = Properties.XLRMTestSettings.Default.Insensitivity;
                    break;

                default:
                    // Thrown before any setting has changed, so nothing needs restoring; the
                    // worker was created but never started.
                    throw new Exception("Unknown test case, valid tests are: 0..4");
            }

            // restore insensitivity before leaving
            if (mSavedInsensitivity != 0)
            {
                // Runs after every known test, so a nonzero saved value replaces the Insensitivity
                // setting that tests 0, 2 and 4 wrote; a saved 0 leaves the written value in
                // place.
                moAccelUtils.Insensitivity = mSavedInsensitivity; 
            }
            return 0;
        }

        /// <summary>
        /// Polled readings arrive here on the timer thread; AccelerometerUtil already prints them,
        /// so nothing is done with them here.
        /// </summary>
        public void AccelReading(MeterReading Accelmeter)
        {}

        #region helpers

        public void Dispose()
        {
            if (moEventProvider != null)
            {
                // Releasing the provider before the utility ends the Reading subscription that
                // SetupEvents made.
                moEventProvider.Dispose();
                moEventProvider = null;
            }
            if (moAccelUtils != null)
            {
                moAccelUtils.Dispose();
                moAccelUtils = null;
            }
        }


        // start a new thread and monitor user key press
        private static void ThreadProc()
        {
            ConsoleKeyInfo input = new ConsoleKeyInfo();

            // Sleeps in 2-second steps and checks for Escape only between steps: a 10-second run
            // makes 5 sleeps, while a 5-second run makes 3 and lasts 6 seconds. Keys other than
            // Escape are read and dropped.
            for (int nLoop = 0; nLoop < nTestRunTime; nLoop += 2)
            {
                Thread.Sleep(2000);
                if (Console.KeyAvailable)
                {
                    input = Console.ReadKey(true);
                    if (input.Key == ConsoleKey.Escape)
                    {
                        break;
                    }
                }
            }
        }

        // dummy wait process
        private static void WaitThreadProc()
        {
            Console.WriteLine("Move the system/accelerometer to generate motions");
            Console.WriteLine("Press any key to exit...");
            
            // Checks once per polling interval and leaves the waiting key unread.
            while (!Console.KeyAvailable)
            {
                Thread.Sleep(Properties.XLRMTestSettings.Default.PollingRate);
            }
        }

        /// <summary>
        /// Hooks OnAccelReading to the accelerometer's Reading event, then asks the device for
        /// motion events. Mono has no [ComEventInterface] support, so the event provider is
        /// subscribed to directly instead of through the accelerometer object.
        /// </summary>
        private void SetupEvents()
        {
            // Wraps the same device object that the poll timer reads.
            moEventProvider = new IAccelerometerEvent_EventProvider(moAccelUtils.moAccelerometer);
            ((IAccelerometerEvent_Event)moEventProvider).Reading += new IAccelerometerEvent_ReadingEventHandler(OnAccelReading);
            moAccelUtils.moAccelerometer.RegisterForMotion();
        }

        private static void OnAccelReading(MeterReading AccelReading)
        {
            // Raised by the device's Reading event; prints the magnitude and raw axes on one line
            // in the same invariant-culture format used for polling.
            System.Console.WriteLine("Event g-force: [" + AccelReading.Magnitude.ToString(@"#0.####00", CultureInfo.InvariantCulture) +
                                "] X: [" + AccelReading.RawX.ToString() +
                                "] Y: [" + AccelReading.RawY.ToString() +
                                "] Z: [" + AccelReading.RawZ.ToString() +
                                "]"
                                );
        }

        #endregion
    }

}
