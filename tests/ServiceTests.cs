/*
 * Starts an ATService in this process by calling its non-public OnStart, OnPause, OnContinue,
 * OnStop and OnCustomCommand through reflection, with environment variables that point its device,
 * audio, event log, SENS and management-event inputs at a fresh temporary folder. Tests drive it
 * through files there: samples.txt for accelerometer readings, one file per SENS event, a
 * Win32_PowerManagementEvent file and AWConfiguration.xml. They observe the alarm log, the
 * numbered event-log files and the stored BootAlarmStatus. The service works on its own threads,
 * so Eventually and Never poll with timeouts, and the constructor clears the ATServiceManager
 * singleton so no state carries between tests.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using AntiTheft.Utilities;
using AntiTheftService;
using Xunit;

namespace AlwaysAware.Tests
{
    /// <summary>
    /// 001: the service as its Main joins it, with the device, audio and SENS stand-ins in place.
    /// Each test starts a new service on files of its own.
    /// </summary>
    public class ServiceTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "aw-service-" + Guid.NewGuid().ToString("N"));
        ATService service;

        public ServiceTests()
        {
            // The sens subfolder is created up front because Sens writes event files straight into
            // it.
            Directory.CreateDirectory(Path.Combine(folder, "sens"));
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(folder, "eventlog"));
            Environment.SetEnvironmentVariable("HIDACCEL_SAMPLES", Path.Combine(folder, "samples.txt"));
            Environment.SetEnvironmentVariable("HIDACCEL_CALIBRATION", Path.Combine(folder, "calibration"));
            Environment.SetEnvironmentVariable("MANAGEDSENS_EVENTS", Path.Combine(folder, "sens"));
            Environment.SetEnvironmentVariable("VISTAAUDIO_LOG", Path.Combine(folder, "alarm.log"));
            Environment.SetEnvironmentVariable("MANAGEMENT_EVENTS", folder);
            // The calibration file and a first reading of 0 0 1 exist before any start, so the
            // device has input from its first read.
            File.WriteAllText(Path.Combine(folder, "calibration"), "XYZ\n");
            Samples("0 0 1\n");

            // What the service's .config points at on a real run.
            AntiTheft.Properties.Settings.Default["ConfigFilePath"] = folder;
            // The configuration and wave paths both lie in the test folder, so Stored and
            // Configure work on the same file the service reads and writes.
            Utils.ConfigurationFilePath = Path.Combine(folder, "AWConfiguration.xml");
            Utils.ConfigurationWaveFile = Path.Combine(folder, "alarm.wav");
            // The manager is a process-wide singleton: each test gets a new one, as a new process would.
            typeof(ATServiceManager).GetField("_ATServiceManager", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        public void Dispose()
        {
            // Stops a service the test left running before the folder is removed.
            if (service != null) Call(service, "OnStop");
            Environment.SetEnvironmentVariable("MANAGEDSENS_EVENTS", null);
            // Deleting is retried for up to 8 s, because the service's threads may still hold a
            // file open for a moment; each IOException counts as not yet.
            Eventually(() => { try { Directory.Delete(folder, true); return true; } catch (IOException) { return false; } }, "the test's folder is removed");
        }

        /// <summary>
        /// Appends, so each call adds readings after the earlier ones; Motions overwrites the file
        /// instead.
        /// </summary>
        void Samples(string lines) => File.AppendAllText(Path.Combine(folder, "samples.txt"), lines);

        /// <summary>
        /// Finds only a non-public instance method by name; any exception the method throws comes
        /// back wrapped in a TargetInvocationException.
        /// </summary>
        static object Call(object target, string method, params object[] args) =>
            target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);

        /// <summary>
        /// Reads the configuration file as it stands, sharing it with the service's writes, and
        /// without the rebuild that the service's own read does to a file caught half written.
        /// </summary>
        static ATConfiguration Stored()
        {
            try
            {
                // Sharing ReadWrite and Delete lets the service keep writing or replace the file
                // while the test reads it.
                using (var reader = new StreamReader(new FileStream(Utils.ConfigurationFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
                    return (ATConfiguration)Utils.DeserializeObject(reader.ReadToEnd(), typeof(ATConfiguration));
            }
            catch (Exception)
            {
                // A missing or half-written file gives null, which Configure treats as not yet
                // readable and StoredStatus passes on as no status.
                return null;
            }
        }

        static string StoredStatus() => Stored()?.AntiTheftConfiguration.SystemOptionSettings.BootAlarmStatus.value;

        /// <summary>Writes the configuration file with these settings changed.</summary>
        static void Configure(Action<SystemOptionSettings> options, string high = null)
        {
            // GetATConfigurationObject is called so that a file exists for the loop below to read
            // when the service has not yet created one.
            if (!File.Exists(Utils.ConfigurationFilePath)) Utils.GetATConfigurationObject();
            ATConfiguration config = null;
            Eventually(() => (config = Stored()) != null, "the configuration can be read");
            options(config.AntiTheftConfiguration.SystemOptionSettings);
            if (high != null) config.AntiTheftConfiguration.ShockDetectionSettings.HiSensitivity.value = high;
            // Saving is retried while save returns false, since the service may hold the file at
            // that moment.
            Eventually(config.save, "the configuration is saved");
        }

        static void Status(string status) => Configure(o => o.BootAlarmStatus.value = status);

        /// <summary>
        /// Gives the service time to take a change: its read waits a second each time another
        /// handle holds the file.
        /// </summary>
        static void Settle() => Thread.Sleep(2500);

        void Start()
        {
            // Each Start makes a new service, and Dispose stops it through this field.
            service = new ATService();
            Call(service, "OnStart", new object[] { new string[0] });
        }

        /// <summary>
        /// The file name is the event the service is expected to take.
        /// </summary>
        void Sens(string eventName) => File.WriteAllText(Path.Combine(folder, "sens", eventName), "alice");

        string Log()
        {
            string dir = Path.Combine(folder, "eventlog", "Application");
            // The log files are ordered by their numeric names, so 10.log follows 9.log rather
            // than coming before 2.log as text order would put it.
            return Directory.Exists(dir)
                ? string.Join("\n", Directory.GetFiles(dir, "*.log").OrderBy(f => int.Parse(Path.GetFileNameWithoutExtension(f))).Select(File.ReadAllText))
                : "";
        }

        string[] Alarm()
        {
            string log = Path.Combine(folder, "alarm.log");
            return File.Exists(log) ? File.ReadAllLines(log) : new string[0];
        }

        /// <summary>
        /// The text alarm O matches both alarm ON and alarm OFF, so the last such line is the
        /// current state; an empty string means nothing was logged.
        /// </summary>
        string AlarmState() => Alarm().LastOrDefault(l => l.Contains("alarm O")) ?? "";

        static void Eventually(Func<bool> condition, string what)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                // The condition is checked before any wait, so a condition that is already true
                // returns at once; otherwise it is checked every 200 ms for up to 8 s.
                Assert.True(clock.ElapsedMilliseconds < 8000, "timed out waiting for: " + what);
                Thread.Sleep(200);
            }
        }

        static void Never(Func<bool> condition, string what, int milliseconds = 1500)
        {
            var clock = Stopwatch.StartNew();
            while (clock.ElapsedMilliseconds < milliseconds)
            {
                // Only the states seen at each 200 ms poll are checked, over 1.5 s unless a span
                // is given.
                Assert.False(condition(), what);
                Thread.Sleep(200);
            }
        }

        [Fact]
        public void StartCreatesTheConfigurationAndPauseContinueAndStopAreLogged()
        {
            Start();
            Assert.True(File.Exists(Utils.ConfigurationFilePath));
            Assert.Equal("DISABLED", StoredStatus());
            Assert.Contains("The Always-Aware Alarm Service STARTED.", Log());

            Call(service, "OnPause");
            Call(service, "OnContinue");
            Assert.Contains("The Always-Aware Alarm PAUSED.", Log());
            Assert.Contains("The Always-Aware Alarm CONTINUED.", Log());

            Call(service, "OnStop");
            // Clearing the field keeps Dispose from calling OnStop a second time.
            service = null;
            Assert.Contains("The Always-Aware Alarm Service STOPPED.", Log());
        }

        [Fact]
        public void BootTriggeredSoundsTheAlarm()
        {
            Status("TRIGGERED");
            Start();
            // This is checked as soon as OnStart returns, so a TRIGGERED status read at start is
            // expected to sound the alarm before OnStart returns.
            Assert.Equal("VistaAudioAdapter: alarm ON (tone)", AlarmState());
            Assert.Contains("ALARM TRIGGERED!!!", Log());
        }

        [Fact]
        public void BootArmedPollsAndTwoReadingsOutsideTheBandTriggerTheAlarm()
        {
            Status("ARMED");
            // 1.1 and 0.7 are expected to lie within the band the created configuration sets,
            // while 1.6 and 0.3 added below lie outside it.
            Samples("0 0 1.1\n0 0 0.7\n0 0 1\n");
            Start();
            Never(() => AlarmState().Contains("ON"), "readings within the band sound the alarm");

            Samples("0 0 1.6\n0 0 0.3\n");
            Eventually(() => AlarmState().Contains("ON"), "the alarm sounds");
            Eventually(() => Log().Contains("MOTION DETECTED"), "the motion is logged");
            Assert.Equal("TRIGGERED", StoredStatus());
        }

        [Fact]
        public void BootDisarmedDisarms()
        {
            Status("TRIGGERED");
            // The file passes through TRIGGERED first; starting on DISARMED is then expected to
            // write alarm OFF and to ignore a reading of 2.
            Status("DISARMED");
            Samples("0 0 2\n");
            Start();
            Assert.Equal("VistaAudioAdapter: alarm OFF (tone)", AlarmState());
            Never(() => AlarmState().Contains("ON"), "a disarmed service sounds the alarm");
        }

        [Fact]
        public void ConfigurationEditsTakeEffectWhileRunning()
        {
            Start();
            // The service is expected to rewrite USERARMED as ARMED, and a high sensitivity of
            // 1.05 puts two readings of 1.1 outside the band.
            Configure(o => o.BootAlarmStatus.value = "USERARMED", high: "1.05");
            Eventually(() => StoredStatus() == "ARMED", "USERARMED becomes ARMED");
            Samples("0 0 1.1\n0 0 1.1\n");
            Eventually(() => AlarmState().Contains("ON"), "polling with the new sensitivity sounds the alarm");

            Status("DISARMED");
            Eventually(() => AlarmState().Contains("OFF"), "DISARMED turns the alarm off");

            // OnScreenLockSetting is switched on together with the disable, so a DisplayLock would
            // arm if the events were still attached.
            Configure(o => { o.SystemEnabled.value = "False"; o.OnScreenLockSetting.value = "True"; });
            Eventually(() => Log().Contains("System Disabled - Detach AT SENS Events"), "the SENS events are detached");
            // Settle lets the service finish reading the new options before the event file
            // appears.
            Settle();
            Sens("DisplayLock");
            Never(() => StoredStatus() == "ARMED", "a disabled system arms");
            Configure(o => o.SystemEnabled.value = "True");
            Eventually(() => Log().Contains("System Enabled - Re-attach AT SENS Events"), "the SENS events are attached again");
            Settle();
            Sens("DisplayLock");
            Eventually(() => StoredStatus() == "ARMED", "DisplayLock arms again");
        }

        [Theory]
        [InlineData("DisplayLock", "DisplayUnlock")]
        [InlineData("WindowsLogout", "WindowsLogin")]
        [InlineData("ScreenSaverStart", "ScreenSaverStop")]
        public void SensEventsArmWhenTheirOptionIsOnAndDisarm(string arm, string disarm)
        {
            Start();
            Sens(arm);
            // The configuration created at start has these options off, so the event must not arm.
            Never(() => StoredStatus() == "ARMED", arm + " arms with its option off");

            // All three options are switched on, so each data row's arm event can arm.
            Configure(o => { o.OnScreenLockSetting.value = "True"; o.OnLogoutSetting.value = "True"; o.OnScreenSaverStartSetting.value = "True"; });
            Settle();
            Sens(arm);
            Eventually(() => StoredStatus() == "ARMED", arm + " arms");
            Samples("0 0 2\n0 0 2\n");
            Eventually(() => StoredStatus() == "TRIGGERED", "the armed alarm sounds");
            Assert.Contains("ON", AlarmState());

            Sens(disarm);
            Eventually(() => StoredStatus() == "DISARMED", disarm + " disarms");
            Assert.Contains("OFF", AlarmState());
        }

        [Fact]
        public void AlarmOffEventStopsTheAlarmAfterPauseAndContinue()
        {
            Status("TRIGGERED");
            Start();
            Call(service, "OnPause");
            Call(service, "OnContinue");

            // OpenExisting throws unless the service has already created this named event, so this
            // also shows the event survives a pause and continue.
            using (var alarmOff = EventWaitHandle.OpenExisting(@"Global\ALARMOFF_AT_EVENT"))
                alarmOff.Set();
            Eventually(() => AlarmState().Contains("OFF"), "the alarm-off event turns the alarm off");
        }

        [Fact]
        public void PowerEventsAfterTheInitDelayAreLoggedAndKeepTheSuspendState()
        {
            double initDelay = AntiTheftService.Properties.Settings.Default.InitDelayTime;
            // The setting is shared by all tests, so its value is saved here and restored in the
            // finally block; a short delay lets the power watcher start within Eventually's
            // timeout.
            AntiTheftService.Properties.Settings.Default.InitDelayTime = 100;
            try
            {
                Status("ARMED");
                Start();
                Eventually(() => Log().Contains("InitDelayProcessing completed"), "the power watcher starts");
                ATServiceManager manager = ATServiceManager.GetATServiceManager();
                string powerEvent = Path.Combine(folder, "Win32_PowerManagementEvent");

                File.WriteAllText(powerEvent, "EventType=4\n");
                Eventually(() => Log().Contains("Power Mode Changed = Entering Suspend, Event #: 4, BootAlarmStatus: ARMED"), "the suspend is logged");
                Assert.True(manager.InSuspending);

                string logged = Log();
                File.WriteAllText(powerEvent, "EventType=7\n");
                // Once the file is gone the event has been read; the 500 ms wait then leaves time
                // for any log line it would cause.
                Eventually(() => !File.Exists(powerEvent), "the ignored event is taken");
                Thread.Sleep(500);
                Assert.Equal(logged, Log());

                File.WriteAllText(powerEvent, "EventType=18\n");
                Eventually(() => Log().Contains("Power Mode Changed = Resume Automatic, Event #: 18"), "the resume is logged");
                Assert.False(manager.InSuspending);
            }
            finally
            {
                AntiTheftService.Properties.Settings.Default.InitDelayTime = initDelay;
            }
        }

        /// <summary>Sets the status in the configuration the manager holds, leaving the file as it is.</summary>
        static void HeldStatus(string status)
        {
            ATServiceManager manager = ATServiceManager.GetATServiceManager();
            FieldInfo configuration = typeof(ATServiceManager).GetField("moATConfiguration", BindingFlags.NonPublic | BindingFlags.Instance);
            // The changed configuration is stored back into the private field, so the manager sees
            // the new status without reading the file.
            var held = ((ATConfiguration)configuration.GetValue(manager)).copy();
            held.AntiTheftConfiguration.SystemOptionSettings.BootAlarmStatus.value = status;
            configuration.SetValue(manager, held);
        }

        [Fact]
        public void CustomCommand20046TurnsOffAnAlarmThatTheConfigurationSaysIsDisarmed()
        {
            Status("TRIGGERED");
            Start();
            Call(service, "OnCustomCommand", 20046);
            // Command 1 is expected to log that it is invalid.
            Call(service, "OnCustomCommand", 1);
            Assert.Contains("ON", AlarmState());
            Assert.Contains("The Always-Aware Alarm Service Custom command invalid!", Log());

            // A DISARMED configuration that reached the manager without the alarm being turned off.
            HeldStatus("DISARMED");

            // The held status is now DISARMED, so this command is expected to turn off the alarm
            // that is still sounding.
            Call(service, "OnCustomCommand", 20046);
            Assert.Contains("OFF", AlarmState());
        }

        [Fact]
        public void SoundAlarmFollowsTheStatus()
        {
            Start();
            ATServiceManager manager = ATServiceManager.GetATServiceManager();
            Func<string, bool> soundAlarmWhile = status =>
            {
                HeldStatus(status);
                return (bool)Call(manager, "SoundAlarm");
            };

            Assert.False(soundAlarmWhile("DISARMED"));
            Assert.Contains("OFF", AlarmState());
            Assert.True(soundAlarmWhile("TRIGGERED"));
            Assert.Contains("ON", AlarmState());
            // The held TRIGGERED status sounds the alarm without writing the file, which still
            // holds the DISABLED written at start.
            Assert.Equal("DISABLED", StoredStatus());
            Assert.False(soundAlarmWhile("ARMED"));  // already sounding
            Assert.Equal("DISABLED", StoredStatus());

            Call(manager, "StopAlarm");
            // Once the alarm is stopped, ARMED sounds it and saves TRIGGERED, which is the one
            // call here that changes the file.
            Assert.True(soundAlarmWhile("ARMED"));
            Assert.Contains("ON", AlarmState());
            Assert.Equal("TRIGGERED", StoredStatus());
        }

        /// <summary>Counts the motions an armed adapter reports over these samples.</summary>
        int[] Motions(Action<ATConfiguration> change, string samples, out AccelerometerAdapter adapter)
        {
            // Builds an AccelerometerAdapter directly from a new configuration and event log; the
            // array boxes the count so the caller sees motions reported later on the adapter's
            // thread.
            ATConfiguration config = Utils.GetATConfigurationObject();
            change(config);
            File.WriteAllText(Path.Combine(folder, "samples.txt"), samples);
            var motions = new int[1];
            adapter = new AccelerometerAdapter(config, new EventLog("Application") { Source = "AlwaysAware Tests" });
            // The handler may run on another thread, so the count is raised atomically.
            adapter.MotionDetected += (sender, e) => Interlocked.Increment(ref motions[0]);
            adapter.ArmWake();
            return motions;
        }

        [Fact]
        public void MotionNeedsTwoReadingsOutsideTheBandAndForgetsOneAfterTheSpan()
        {
            // Each 2 sits between readings of 1, and with the default span every lone outside
            // reading is expected to be forgotten before the next one arrives.
            int[] motions = Motions(c => { }, "0 0 2\n0 0 1\n0 0 2\n0 0 1\n0 0 2\n0 0 1\n", out AccelerometerAdapter adapter);
            using (adapter)
            {
                Never(() => motions[0] > 0, "single readings outside the band, each forgotten, make a motion", 2000);
                Samples("0 0 2\n0 0 0.2\n");
                Eventually(() => motions[0] == 1, "two readings in a row make a motion");
            }

            // With a span of 100000000 the first 2 is still remembered when the second 2 arrives
            // after the 1, which makes one motion.
            motions = Motions(c => c.AntiTheftConfiguration.SystemOptionSettings.MotionsSpanTime.value = "100000000",
                "0 0 2\n0 0 1\n0 0 2\n", out adapter);
            using (adapter)
                Eventually(() => motions[0] == 1, "a reading within the span is still remembered");
        }

        [Fact]
        public void SensitivitiesOfZeroOrLessFallBackToTheDefaultBand()
        {
            int[] motions = Motions(c =>
            {
                c.AntiTheftConfiguration.ShockDetectionSettings.LowSensitivity.value = "0";
                c.AntiTheftConfiguration.ShockDetectionSettings.HiSensitivity.value = "-1";
            }, "0 0 1.1\n0 0 0.8\n", out AccelerometerAdapter adapter);
            using (adapter)
                Eventually(() => motions[0] == 1, "1.1 and 0.8 lie outside the default band 0.82..1.05");
        }
    }
}
