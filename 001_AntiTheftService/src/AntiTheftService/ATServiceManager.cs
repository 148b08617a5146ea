/*
 * Runs a motion-triggered alarm service around one shared manager. Init, which needs
 * InitializeEventLogging first, loads the configuration and starts a config file watcher, an
 * Alarm, the accelerometer adapter, a thread waiting on a named alarm-off event, and a delayed
 * start of power event watching. Arming, disarming and triggering never edit the live
 * configuration: each saves a changed copy, and the file watcher reloads it, so the in-memory
 * BootAlarmStatus trails the saved file until that change event arrives. Session events arm or
 * disarm, while accelerometer motion sounds the alarm under a lock shared with disarming.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;
using ManagedSENS;

namespace AntiTheftService
{
    /// <summary>
    /// Core singleton class to manage the anti-theft service actions
    /// </summary>
    class ATServiceManager : IDisposable
    {
        /// <summary>
        /// Set true only after Init has created the alarm and accelerometer. Init returns early
        /// while it is set, and the SENS attach and detach methods throw while it is false.
        /// </summary>
        bool mbPrepared = false;
        /// <summary>
        /// Keeps SENS subscriptions to one set: without it a second attach would add duplicate
        /// handlers, and each session event would then arm or disarm twice.
        /// </summary>
        bool mbEventsAttached = false;
        /// <summary>
        /// Only cleared in SENSEventsAttach and exposed through HasFirstSensEvent; nothing in this
        /// class reads it.
        /// </summary>
        bool mbHasFirstSensEvent = false;
        /// <summary>
        /// Set by Dispose; the boot arming check and the config-change arming path both skip their
        /// work once it is true.
        /// </summary>
        bool mbDisposing = false;
        /// <summary>
        /// True only while DisarmAlarm runs, and set before its lock is taken; SoundAlarm reads it
        /// through InDisarming and ignores motion that arrives during that time.
        /// </summary>
        bool mbDisarming = false;
        EventLog melATLog;
        Alarm moAlarm;
        AntiTheft.Utilities.ConfigurationWatcher moATConfigWatcher;
        AntiTheft.Utilities.ATConfiguration moATConfiguration;
        AccelerometerAdapter moAccelerometer;
        /// <summary>
        /// Sole instance, created on first request by GetATServiceManager.
        /// </summary>
        static ATServiceManager _ATServiceManager;
        /// <summary>
        /// The Global\ prefix places the event in the machine-wide kernel namespace, so processes
        /// in other sessions can open it by this name.
        /// </summary>
        private const string ALARMOFF_EVENT_NAME = @"Global\ALARMOFF_AT_EVENT";

        #region Resume and Delay Timer

        /// <summary>
        /// Created by the delay timer callback rather than by Init, so it stays null until
        /// InitDelayTime has elapsed.
        /// </summary>
        System.Management.ManagementEventWatcher moPowerEventWatcher;
        /// <summary>
        /// Set on entering suspend and cleared on automatic resume by PowerWatcher_EventArrived;
        /// only exposed as InSuspending.
        /// </summary>
        bool mbInSuspend = false;
        /// <summary>
        /// One-shot timer that postpones power monitoring; its field is cleared once the watcher
        /// has started.
        /// </summary>
        System.Timers.Timer moDelayTimer;

        #endregion

        /// <summary>
        /// Get the singleton Anti-Theft Service Manager
        /// </summary>
        /// <returns>Current Manager</returns>
        public static ATServiceManager GetATServiceManager()
        {
            // Later calls return the same object, so all the state below is shared by every
            // caller.
            if (_ATServiceManager == null)
            {
                _ATServiceManager = new ATServiceManager();
            }
            return _ATServiceManager;
        }

        /// <summary>
        /// Must run before Init, since Init and every handler write through melATLog; a null log is
        /// rejected here instead of failing later inside Init.
        /// </summary>
        public void InitializeEventLogging(EventLog log)
        {
            if (log == null)
            {
                throw new Exception("Missing Event Log parameter; Cannot be null.");
            }
            melATLog = log;
        }

        /// <summary>
        /// Machine-wide auto-reset event: each Set from any process wakes the monitor thread once
        /// to silence the alarm and stop polling.
        /// </summary>
        private System.Threading.EventWaitHandle mAlarmOffEvent;
        /// <summary>
        /// Manual-reset, so once ExitMonitorThread sets it, it stays signalled for both the WaitAny
        /// and the loop check in the monitor thread.
        /// </summary>
        private System.Threading.ManualResetEvent mExitEvent;
        /// <summary>
        /// Starts true until Init reads SystemEnabled; ATConfiguration_Changed compares new values
        /// against this field to decide whether to attach or detach the SENS handlers.
        /// </summary>
        private bool mbSystemEnabled = true;
        /// <summary>
        /// Path passed to Alarm.Init; when that call returns false, Init logs a warning and carries
        /// on.
        /// </summary>
        private string mstrWaveFileName = "";
        
        #region Constructors


        /// <summary>
        /// Constructor
        /// </summary>
        private ATServiceManager()
        {
        }

        #endregion


        #region Public Properties
        public bool SystemEnabled
        {
            get { return mbSystemEnabled; }
            set { mbSystemEnabled = value; }
        }

        public bool HasFirstSensEvent
        {
            get { return mbHasFirstSensEvent; }
            set { mbHasFirstSensEvent = value; }
        }
        #endregion

        /// <summary>
        /// Initialize hardware configurations for the service.
        /// </summary>
        /// <returns>true if successful</returns>
        public bool Init()
        {
            try
            {
                // A second call after success returns true at once, without reloading
                // configuration or starting another monitor thread.
                if (mbPrepared)
                {
                    return mbPrepared;
                }
                moATConfiguration = AntiTheft.Utilities.Utils.GetATConfigurationObject(); 
                // Read here only for the log line; the decision based on it is made later in
                // BootEnabledArmingCheck.
                string strBootAlarmStatus = moATConfiguration.AntiTheftConfiguration.SystemOptionSettings.BootAlarmStatus.valueObject.ToString();

                melATLog.WriteEntry("Always-Aware Alarm Service Manager Init() " 
                    + "- Starting BootAlarmStatus:" + strBootAlarmStatus, 
                    EventLogEntryType.Information);
                // Direct casts: a stored value of another type throws InvalidCastException, which
                // reaches the catch below and fails Init.
                SystemEnabled = (bool)moATConfiguration.AntiTheftConfiguration.SystemOptionSettings.SystemEnabled.valueObject;
                mstrWaveFileName = (string)moATConfiguration.AntiTheftConfiguration.SystemOptionSettings.ConfigurationWaveFile.valueObject;

                //Start file watcher for config files
                moATConfigWatcher = new AntiTheft.Utilities.ConfigurationWatcher();
                // Change, delete and create all use one handler, so any rewrite of the file,
                // including the saves made by ArmAlarm, DisarmAlarm and SoundAlarm, reloads the
                // configuration.
                moATConfigWatcher.Changed += new System.IO.FileSystemEventHandler(ATConfiguration_Changed);
                moATConfigWatcher.Deleted += new System.IO.FileSystemEventHandler(ATConfiguration_Changed);
                moATConfigWatcher.Created += new System.IO.FileSystemEventHandler(ATConfiguration_Changed);
                moATConfigWatcher.Error += new System.IO.ErrorEventHandler(ATConfiguration_WatcherError);
                moATConfigWatcher.EnableRaisingEvents = true;

                moAlarm = new Alarm(melATLog);
                // A false return is not fatal; only a warning is logged.
                if (!moAlarm.Init(mstrWaveFileName))
                {
                    melATLog.WriteEntry("Always-Aware Alarm Service can't find configured wave file, default to tone.", 
                        EventLogEntryType.Warning);
                }

                moAccelerometer = new AccelerometerAdapter(moATConfiguration, melATLog);
                // Motion goes to AccelerometerMotionDetected, which sounds the alarm only when the
                // status is ARMED or TRIGGERED.
                moAccelerometer.MotionDetected += new MotionDetectedHandler(AccelerometerMotionDetected);

                // Set before the named event and threads are created; if any later step throws,
                // the catch clears it again.
                mbPrepared = true;
                melATLog.WriteEntry("Always-Aware Alarm Service Initialize the Accelerometer, it is found and ready", EventLogEntryType.Information);

                bool bInit = false;
                // Grants the world SID full control of the named event, so processes under other
                // accounts can open and signal it.
                System.Security.AccessControl.EventWaitHandleSecurity oES = new System.Security.AccessControl.EventWaitHandleSecurity();
                System.Security.Principal.SecurityIdentifier worldSID = new System.Security.Principal.SecurityIdentifier(
                    System.Security.Principal.WellKnownSidType.WorldSid, null);
                oES.AddAccessRule(new System.Security.AccessControl.EventWaitHandleAccessRule(worldSID, 
                    System.Security.AccessControl.EventWaitHandleRights.FullControl, 
                    System.Security.AccessControl.AccessControlType.Allow));

                // Opens the named event if it already exists or creates it, unsignalled; bInit
                // reports which case happened and is not read afterwards.
                mAlarmOffEvent = new System.Threading.EventWaitHandle(false, 
                    System.Threading.EventResetMode.AutoReset, 
                    ALARMOFF_EVENT_NAME, 
                    out bInit, 
                    oES);
                // Unsignalled at creation; StartMonitorThread resets it again before the thread
                // starts.
                mExitEvent = new System.Threading.ManualResetEvent(false);

                // Order matters: the monitor thread needs both events above, the boot check needs
                // the alarm and accelerometer, and power monitoring only starts a timer.
                StartMonitorThread();
                BootEnabledArmingCheck();
                InitPowerMonitoring();

                melATLog.WriteEntry("Always-Aware Alarm Service Manager initialized.", EventLogEntryType.Information);
            }
            catch (Exception e)
            {
                // Objects created so far are disposed and nulled before the exception is rethrown
                // to the caller.
                melATLog.WriteEntry("CRITICAL ERRORS occurred during the AT Service Manager initialization. Detail:" + e.ToString(), EventLogEntryType.Error);
                if (moAlarm != null)
                {
                    moAlarm.Dispose();
                    moAlarm = null;
                }
                if (moATConfigWatcher != null)
                {
                    moATConfigWatcher.Dispose();
                    moATConfigWatcher = null;
                }
                if (moAccelerometer != null)
                {
                    moAccelerometer.Dispose();
                    moAccelerometer = null;
                }
                if (moPowerEventWatcher != null)
                {
                    moPowerEventWatcher.Dispose();
                    moPowerEventWatcher = null;
                }
                if (moDelayTimer != null)
                {
                    moDelayTimer.Stop();
                    moDelayTimer.Dispose();
                    moDelayTimer = null;
                }
                // Cleared so a retried Init runs the full initialization instead of returning
                // early.
                mbPrepared = false;
                throw e;
            }

            return mbPrepared;
        }

        /// <summary>
        /// Thread body started by StartMonitorThread with the manager passed as data; a null
        /// argument ends the thread at once.
        /// </summary>
        public static void MonitorEventThreadProc(object data)
        {
            if (data == null)
                return;
            ATServiceManager o = (ATServiceManager)data;
            Trace.WriteLine("AlarmOff MonitorEventThreadProc to monitor events");
            // Array order sets the WaitAny result: 0 means the alarm-off event, 1 the exit event.
            System.Threading.WaitHandle[] waitHandles = new System.Threading.WaitHandle[]
            { 
                o.mAlarmOffEvent, 
                o.mExitEvent 
            };
            // Zero-timeout check of the exit event, so the loop ends once ExitMonitorThread has
            // set it.
            while (!o.mExitEvent.WaitOne(0, true))
            {
                // Blocks until either event is signalled. Result 1 falls through to the loop
                // check, which then ends the thread; result 0 silences the alarm and stops polling
                // but leaves BootAlarmStatus unchanged.
                if (System.Threading.WaitHandle.WaitAny(waitHandles) == 0)
                {
                    Trace.WriteLine("Receive AlarmOff Event");
                    o.StopAlarm();
                    o.StopPoll();
                }
            }
            Trace.WriteLine("AlarmOff MonitorEventThreadProc to monitor events");
        }

        /// <summary>
        /// Saves a copy with DISARMED when the status is anything else; the live object changes
        /// only when the watcher reloads the file. For example, TRIGGERED leads to a save, while
        /// DISARMED writes nothing. Failures are swallowed and only traced.
        /// </summary>
        public void ChangeFileStatus()
        {
            try
            {
                if (moATConfiguration.AntiTheftConfiguration.SystemOptionSettings.BootAlarmStatus.value != "DISARMED")
                {
                    melATLog.WriteEntry("DISARMED Always-Aware Alarm", EventLogEntryType.Information);
                    AntiTheft.Utilities.ATConfiguration loATConfig = moATConfiguration.copy();
                    loATConfig.AntiTheftConfiguration.SystemOptionSettings.BootAlarmStatus.value = "DISARMED";
                    loATConfig.save();
                }
            }
            catch
            {
                Trace.WriteLine("ChangeFileStatus failed.");
            }
        }

        /// <summary>
        /// Marked background below, so it does not keep the process alive at shutdown.
        /// </summary>
        public System.Threading.Thread mMonitorAlarmThread;
        public void StartMonitorThread()
        {
            // Clears any earlier exit request; otherwise a restarted thread would find the exit
            // event still set and quit at once.
            mExitEvent.Reset();
            mMonitorAlarmThread = new System.Threading.Thread(
                new System.Threading.ParameterizedThreadStart(MonitorEventThreadProc));
            mMonitorAlarmThread.IsBackground = true;
            mMonitorAlarmThread.Start(this);
        }

        /// <summary>
        /// Only signals the event; it does not wait for the thread to finish.
        /// </summary>
        public void ExitMonitorThread()
        {
            mExitEvent.Set();
        }

        /// <summary>
        /// Detach event attachments for SENS Events
        /// </summary>
        public void SENSEventsDetach()
        {
            // Throws until Init has succeeded; when nothing is attached it does nothing.
            if (!mbPrepared)
            {
                throw new Exception("Invalid Request. Service Manager has not been initialized.");
            }
            if (mbEventsAttached)
            {
                melATLog.WriteEntry(
                    "Always-Aware Alarm Service Manage - SENSEventsDetach().",
                    EventLogEntryType.Information);
                // A new delegate is enough for removal because delegates compare equal by target
                // and method, so it matches the one added in SENSEventsAttach.
                SensLogon.DisplayLock -= new SensLogonEventHandler(SensLogon_DisplayLock);
                SensLogon.DisplayUnlock -= new SensLogonEventHandler(SensLogon_DisplayUnlock);
                SensLogon.WindowsLogin -= new SensLogonEventHandler(SensLogon_WindowsLogin);
                SensLogon.WindowsLogout -= new SensLogonEventHandler(SensLogon_WindowsLogout);
                SensLogon.ScreenSaverStart -= new SensLogonEventHandler(SensLogon_ScreenSaverStart);
                SensLogon.ScreenSaverStop -= new SensLogonEventHandler(SensLogon_ScreenSaverStop);
                mbEventsAttached = false;
            }
        }

        /// <summary>
        /// Add attachments for SENS Events.
        /// </summary>
        public void SENSEventsAttach()
        {
            if (!mbPrepared)
            {
                throw new Exception("Invalid Request. Service Manager has not been initialized.");
            }
            if (!mbEventsAttached)
            {
                // Cleared on every fresh attach.
                HasFirstSensEvent = false;    
                melATLog.WriteEntry(
                    "Always-Aware Alarm Service Manager - SENSEventsAttach().",
                    EventLogEntryType.Information);
                // Lock, screen saver start and logout arm only when their settings allow it;
                // unlock, logon and screen saver stop always disarm.
                SensLogon.DisplayLock += new SensLogonEventHandler(SensLogon_DisplayLock);
                SensLogon.DisplayUnlock += new SensLogonEventHandler(SensLogon_DisplayUnlock);
                SensLogon.WindowsLogin += new SensLogonEventHandler(SensLogon_WindowsLogin);
                SensLogon.WindowsLogout += new SensLogonEventHandler(SensLogon_WindowsLogout);
                SensLogon.ScreenSaverStart += new SensLogonEventHandler(SensLogon_ScreenSaverStart);
                SensLogon.ScreenSaverStop += new SensLogonEventHandler(SensLogon_ScreenSaverStop);
                mbEventsAttached = true;
            } 
        }

        /// <summary>
        /// Runs on the file watcher's thread for each change, create or delete. For example, if
        /// SystemEnabled was true and the reloaded file says false, the handlers are detached and
        /// the field becomes false.
        /// </summary>
        private void ATConfiguration_Changed(object sender, System.IO.FileSystemEventArgs e)
        {
            moATConfiguration = AntiTheft.Utilities.Utils.GetATConfigurationObject();
            //update the new configuration to Accelerometer
            if (moAccelerometer != null)
            {
                moAccelerometer.configuration = moATConfiguration;
            }

            //When change the system from disable to enable, reattach all the events
            bool bNewSystemEnabled = (bool)moATConfiguration.AntiTheftConfiguration.SystemOptionSettings.SystemEnabled.valueObject;
            if (bNewSystemEnabled != SystemEnabled)
            {
                // SystemEnabled still holds the old value here, so true means the new value is
                // false.
                if (SystemEnabled) //system disabled
                {
                    SENSEventsDetach();
                    melATLog.WriteEntry(
                        "System Disabled - Detach AT SENS Events",
                        EventLogEntryType.Warning);
                }
                else //enable the system
                {
                    SENSEventsAttach();
                    melATLog.WriteEntry(
                        "System Enabled - Re-attach AT SENS Events",
                        EventLogEntryType.Warning);
                }
                SystemEnabled = bNewSystemEnabled;
            }
            // Sensitivity is refreshed on every change, whether or not the enabled state changed.
            moAccelerometer.UpdateSensitivity(moATConfiguration);

            // If the system is enabled and not disposing, a USERARMED status arms the alarm; when
            // arming succeeds, the consistency check below is skipped.
            if (SystemEnabled  && !mbDisposing)
            {
                if (ArmOnUserChange())
                {
                    return;
                }
            }

            // Otherwise the same check used after resume runs: a DISARMED status with an alarm
            // that is not Off gets disarmed.
            OnResumeCheckAlarm(this, null);
        }

        private void ATConfiguration_WatcherError(object sender, System.IO.ErrorEventArgs e)
        {
            melATLog.WriteEntry("ATConfigWatcher_Error: " + e.GetException().ToString(), EventLogEntryType.Error);
        }

        /// <summary>
        /// USERARMED acts as a request: ArmAlarm saves ARMED in its place, and the reload caused by
        /// that save finds ARMED, so it does not arm again.
        /// </summary>
        private bool ArmOnUserChange()
        {
            const string USERARMED = "USERARMED";
            bool bArmed = false;
            string strBootAlarmStatus = moATConfiguration.AntiTheftConfiguration.SystemOptionSettings.BootAlarmStatus.valueObject.ToString();
            if (strBootAlarmStatus == USERARMED)
            {
                melATLog.WriteEntry("ArmOnUserChange: " + strBootAlarmStatus, EventLogEntryType.Warning);
                bArmed = ArmAlarm();
            }
            return bArmed;
        }

        private bool ArmAlarm()
        {
            // Starts true, so a status already ARMED only calls ArmWake again and reports success;
            // otherwise the result is whether the ARMED copy was saved.
            bool bArmed = true;

            try
            {
                if (moATConfiguration.AntiTheftConfiguration.SystemOptionSettings.BootAlarmStatus.value != "ARMED")
                {
                    melATLog.WriteEntry("ARMED Always-Aware Alarm", EventLogEntryType.Information);
                    AntiTheft.Utilities.ATConfiguration loATConfig = moATConfiguration.copy();
                    loATConfig.AntiTheftConfiguration.SystemOptionSettings.BootAlarmStatus.value = "ARMED";
                    bArmed = loATConfig.save();
                }
                // Runs even when the save returned false; any exception is logged and gives false.
                moAccelerometer.ArmWake();
            }
            catch (Exception e)
            {
                melATLog.WriteEntry(e.ToString(), EventLogEntryType.Error);
                bArmed = false;
            }
            return bArmed;
        }

        /// <summary>
        /// Called only from the monitor thread, which ignores the result; failures go to Trace, not
        /// the event log.
        /// </summary>
        private bool StopAlarm()
        {
            bool bStop = false;

            try
            {
                moAlarm.Off();
                bStop = true;
            }
            catch (Exception e)
            {
                Trace.WriteLine("Stop Alarm failed. Exception is " + e.Message);
                bStop = false;
            }
            return bStop;
        }

        private void StopPoll()
        {
            // Depends on Init having created the accelerometer.
            moAccelerometer.StopPoll();
        }

        private bool DisarmAlarm()
        {
            bool bDisarmed = true;
            // Set before taking the lock, so motion handled while a disarm waits for or holds the
            // lock is ignored by SoundAlarm.
            mbDisarming = true;

            // The same lock as a motion event's SoundAlarm, so neither runs inside the other.
            lock (this)
            {
                try
                {
                    // Inside the lock: stop accelerometer wake, silence the alarm, then save
                    // DISARMED if needed. The result is true when the status was already DISARMED,
                    // otherwise the save result, and false after any exception.
                    moAccelerometer.DisarmWake();
                    moAlarm.Off();
                    if (moATConfiguration.AntiTheftConfiguration.SystemOptionSettings.BootAlarmStatus.value != "DISARMED")
                    {
                        melATLog.WriteEntry("DISARMED Always-Aware Alarm", EventLogEntryType.Information);
                        AntiTheft.Utilities.ATConfiguration loATConfig = moATConfiguration.copy();
                        loATConfig.AntiTheftConfiguration.SystemOptionSettings.BootAlarmStatus.value = "DISARMED";
                        bDisarmed = loATConfig.save();
                    }
                }
                catch (Exception e)
                {
                    melATLog.WriteEntry(e.ToString(), EventLogEntryType.Error);
                    bDisarmed = false;
                }
            }
            // Always reached, because the catch inside the lock handles every exception.
            mbDisarming = false;
            return bDisarmed;
        }

        /// <summary>
        ///     Sound the alarm. 
        /// </summary>
        /// <returns>- true if valid event for alarm, false if ignored</returns>
        private bool SoundAlarm()
        {
            // For example: alarm already On leaves everything as is and returns false; ARMED turns
            // it on, saves TRIGGERED and returns the save result; TRIGGERED turns it on and
            // returns true; any other status makes sure it is Off and returns false.
            bool bAlarmed = false;
            if (InDisarming)
            {
                melATLog.WriteEntry("SoundAlarm() ignore while in Disarming");
                return false;
            }

            try
            {
                if (moAlarm.status != Alarm.Status.On)
                {
                    if (moATConfiguration.AntiTheftConfiguration.SystemOptionSettings.BootAlarmStatus.value == "ARMED")
                    {
                        moAlarm.On();
                        AntiTheft.Utilities.ATConfiguration loATConfig = moATConfiguration.copy();
                        loATConfig.AntiTheftConfiguration.SystemOptionSettings.BootAlarmStatus.value = "TRIGGERED";
                        bAlarmed = loATConfig.save();
                        // Logs old to new, for example ARMED -> TRIGGERED; the live configuration
                        // still reads ARMED until the watcher reloads it.
                        melATLog.WriteEntry("SoundAlarm - Changed BootAlarmStatus: " + moATConfiguration.AntiTheftConfiguration.SystemOptionSettings.BootAlarmStatus.value + " -> " + loATConfig.AntiTheftConfiguration.SystemOptionSettings.BootAlarmStatus.value, EventLogEntryType.Warning);
                    }
                    else if (moATConfiguration.AntiTheftConfiguration.SystemOptionSettings.BootAlarmStatus.value == "TRIGGERED")
                    {
                        moAlarm.On();
                        bAlarmed = true;
                        melATLog.WriteEntry("SoundAlarm - BootAlarmStatus: " + moATConfiguration.AntiTheftConfiguration.SystemOptionSettings.BootAlarmStatus.value, EventLogEntryType.Warning);
                    }
                    else
                    {
                        melATLog.WriteEntry("SoundAlarm - While BootAlarmStatus: " + moATConfiguration.AntiTheftConfiguration.SystemOptionSettings.BootAlarmStatus.value, EventLogEntryType.Warning);
                        moAlarm.Off();
                    }
                }
            }
            catch (Exception e)
            {
                melATLog.WriteEntry("SoundAlarm Exception - " + e.ToString(), EventLogEntryType.Error);
                bAlarmed = false;
            }

            return bAlarmed;
        }

        /// <summary>
        ///   Response method when a motion event is detected
        /// </summary>
        /// <param name="sender">Event object from Accelerometer</param>
        /// <param name="e">deviceArgs include magnitude as disturbanceLevel</param>
        private void AccelerometerMotionDetected(object sender, MotionDetectedArgs e)
        {
            // Locks the same object as DisarmAlarm and the delay timer callback, so motion
            // handling and disarming do not interleave. The warning is written only when
            // SoundAlarm reports a trigger, so more motion while the alarm is already on stays
            // silent.
            lock (this)
            {
                if (SoundAlarm())
                {
                    melATLog.WriteEntry("MOTION DETECTED - Always-Aware Alarm TRIGGERED!!!" +
                        "\r[magnitude=" + e.disturbanceLevel.ToString() + "]" +
                        "\rThe Anti-Theft Service has detected significant motion disturbance that triggered the alarm.",
                        EventLogEntryType.Warning);
                }
            }
        }

        /// <summary>
        /// Perform arming/disarming check after service and accelerometer initialization.     
        /// </summary>
        private void BootEnabledArmingCheck()
        {
            // Called once from Init after the alarm and accelerometer exist; exceptions are
            // logged, not rethrown, so an odd status cannot fail Init.
            try
            {
                if (mbSystemEnabled && !mbDisposing)
                {
                    BootFireAlarmOrArmOnChange();                    
                }
            }
            catch (Exception e)
            {
                melATLog.WriteEntry(e.ToString(), EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Determines if we fire an alarm due to a shutdown state or if we arm if changed on boot.
        /// </summary>
        /// <returns>true if alarm was fired on boot due to shutdown trigger</returns>
        private bool BootFireAlarmOrArmOnChange()
        {
            bool bSoundAlarm = false;
            // For example: TRIGGERED sounds the alarm again after a restart; ARMED arms only if
            // SystemEnabled; DISARMED disarms; USERARMED or any other value does nothing here.
            string strBootAlarmStatus = moATConfiguration.AntiTheftConfiguration.SystemOptionSettings.BootAlarmStatus.valueObject.ToString();
            melATLog.WriteEntry("BootFireAlarmOrArmOnChange - BootAlarmStatus:" + strBootAlarmStatus + " - Alarm State: " + moAlarm.status.ToString(), EventLogEntryType.Warning);

            if (strBootAlarmStatus == "TRIGGERED")
            {
                bSoundAlarm = true;
                if (SoundAlarm())
                {
                    melATLog.WriteEntry(
                        "BootFireAlarmOrArmOnChange - BootAlarmStatus: ALARM TRIGGERED!!!\r" +
                        "The Alarm was triggered before boot, alarm will continue until a login or unlock event.",
                        EventLogEntryType.Warning);
                }
            }
            else if (strBootAlarmStatus == "ARMED")
            {
                if ((bool)moATConfiguration.AntiTheftConfiguration.SystemOptionSettings.SystemEnabled.valueObject)
                {
                    ArmAlarm();
                }
            }
            else if (strBootAlarmStatus == "DISARMED")
            {
                DisarmAlarm();
            }

            // True whenever the status was TRIGGERED, whatever SoundAlarm returned.
            return bSoundAlarm;
        }

        public void StopService()
        {
            // Asks the service controller to stop the service named in settings; the manager is
            // disposed only when the service accepts a stop.
            using (ServiceController sc = new ServiceController(AntiTheftService.Properties.Settings.Default.ATServiceName))
            {
                if (sc != null)
                {
                    if (sc.CanStop)
                    {
                        sc.Stop();
                        Dispose();
                    }
                }
            }

            // Dispose nulls this field, so this Stop runs only when the service could not be
            // stopped.
            if (moPowerEventWatcher != null)
                moPowerEventWatcher.Stop();            
        }

        #region SENS Events

        private void SensLogon_ScreenSaverStart(string userName)
        {
            try
            {
                // Arms only when OnScreenSaverStartSetting is true; a failed cast or arming error
                // is logged.
                if ((bool)moATConfiguration.AntiTheftConfiguration.SystemOptionSettings.OnScreenSaverStartSetting.valueObject)
                {
                    melATLog.WriteEntry("SENSLOGON EVENT: Screen Saver Started [" + userName + "]; Always-Aware Alarm ARMED.",
                        EventLogEntryType.Warning);
                    ArmAlarm();
                }
            }
            catch (Exception e)
            {
                melATLog.WriteEntry(e.ToString(), EventLogEntryType.Error);
            }
        }

        private void SensLogon_DisplayLock(string userName)
        {
            try
            {
                // Same pattern as the screen saver handler, driven by OnScreenLockSetting.
                if ((bool)moATConfiguration.AntiTheftConfiguration.SystemOptionSettings.OnScreenLockSetting.valueObject)
                {
                    melATLog.WriteEntry("SENSLOGON EVENT: Display Lock [" + userName + "]; Always-Aware Alarm ARMED.",
                        EventLogEntryType.Warning);
                    ArmAlarm();
                }
            }
            catch (Exception e)
            {
                melATLog.WriteEntry(e.ToString(), EventLogEntryType.Error);
            }
        }

        private void SensLogon_WindowsLogout(string userName)
        {
            try
            {
                // Same pattern, driven by OnLogoutSetting.
                if ((bool)moATConfiguration.AntiTheftConfiguration.SystemOptionSettings.OnLogoutSetting.valueObject)
                {
                    melATLog.WriteEntry("SENSLOGON EVENT: Windows Logout [" + userName + "]; Always-Aware Alarm ARMED",
                        EventLogEntryType.Warning);
                    ArmAlarm();
                }
            }
            catch (Exception e)
            {
                melATLog.WriteEntry(e.ToString(), EventLogEntryType.Error);
            }
        }

        private void SensLogon_ScreenSaverStop(string userName)
        {
            melATLog.WriteEntry("SENSLOGON EVENT: Screen Saver Stopped [" + userName + "]; Always-Aware Alarm DISARMED.",
                    EventLogEntryType.Information);
            // Disarms unconditionally; DisarmAlarm catches its own exceptions, so this handler has
            // no try block.
            DisarmAlarm();            
        }

        private void SensLogon_DisplayUnlock(string userName)
        {
            try
            {
                // Silences the alarm before DisarmAlarm and outside its lock, so the sound stops
                // even while DisarmAlarm waits for a motion handler to release the lock.
                moAlarm.Off();
                melATLog.WriteEntry("SENSLOGON EVENT: Display Unlocked [" + userName + "]; Always-Aware Alarm DISARMED.",
                        EventLogEntryType.Information);
                DisarmAlarm();
            }
            catch (Exception e)
            {
                melATLog.WriteEntry(e.ToString(), EventLogEntryType.Error);
            }
        }

        private void SensLogon_WindowsLogin(string userName)
        {
            try
            {
                // Same order as the unlock handler: alarm off first, then a full disarm.
                moAlarm.Off();
                melATLog.WriteEntry("SENSLOGON EVENT: Windows login [" + userName + "]; Always-Aware Alarm DISARMED: ",
                        EventLogEntryType.Information);
                DisarmAlarm();
            }
            catch (Exception e)
            {
                melATLog.WriteEntry(e.ToString(), EventLogEntryType.Error);
            }
        }       

        #endregion

        #region IDispose

        public void Dispose()
        {
            // Set first, so a config change handled during teardown skips arming. Each field is
            // disposed and nulled, so a second call finds nothing left to release.
            mbDisposing = true;

            if (moAlarm != null)
            {
                moAlarm.Dispose();
                moAlarm = null;
            }

            if (moATConfigWatcher != null)
            {
                // Stops raising events before disposal, so no new change handler starts during
                // teardown.
                moATConfigWatcher.EnableRaisingEvents = false;
                moATConfigWatcher.Dispose();
                moATConfigWatcher = null;
            }

            if (moAccelerometer != null)
            {
                // Unsubscribes before disposal, so motion after this point no longer reaches the
                // manager.
                moAccelerometer.MotionDetected -= new MotionDetectedHandler(AccelerometerMotionDetected);
                moAccelerometer.Dispose();
                moAccelerometer = null;
            }

            if (moPowerEventWatcher != null)
            {
                moPowerEventWatcher.Dispose();
                moPowerEventWatcher = null;
            }

            if (moDelayTimer != null)
            {
                moDelayTimer.Stop();
                moDelayTimer.Dispose();
                moDelayTimer = null;
            }
        }

        #endregion

        #region Properties

        public bool InDisarming { get { return mbDisarming; } }
        public bool InSuspending { get { return mbInSuspend; } }

        #endregion

        #region Suspend and Screen Saver Handling


        /// <summary>
        /// Runs on a WMI callback thread. Only types 4, 10 and 18 are logged; other types return
        /// without logging, and failures such as a missing EventType property are logged as errors.
        /// </summary>
        private void PowerWatcher_EventArrived(object sender, 
            System.Management.EventArrivedEventArgs e)
        {
            string sEventInfo = "Unknown";
            try
            {
                //18	Automatic system resume - This event occurs any time the system resume from suspend
                //4	Entering Suspend - This event occurs before the system suspend
                //10	power status change - This event bring when the system hot pluging an AC
                
                int iType = Convert.ToInt32(e.NewEvent.Properties["EventType"].Value);
                switch (iType)
                {
                    case 4:
                        mbInSuspend = true;
                        sEventInfo = "Entering Suspend";
                        break;
                    case 10:
                        sEventInfo = "Power Status Change";
                        break;
                    case 18:
                        mbInSuspend = false;//leaving resume
                        sEventInfo = "Resume Automatic";
                        break;
                    default:
                        return; //do nothing for the other events
                }
                melATLog.WriteEntry("Power Mode Changed = " + sEventInfo
                    + ", Event #: " + iType
                    + ", BootAlarmStatus: " 
                    + moATConfiguration.AntiTheftConfiguration.SystemOptionSettings.BootAlarmStatus.value, 
                    EventLogEntryType.Warning);
            }
            catch (Exception ex)
            {
                melATLog.WriteEntry("PowerWatcher_EventArrived EXCEPTION: " + ex.Message, EventLogEntryType.Error);
            }
        }

        public void OnResumeCheckAlarm(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Ignores both arguments; here it is called from ATConfiguration_Changed with null
            // ones. Only a saved DISARMED status with an alarm that is not Off leads to a disarm;
            // every other status is left alone.
            string strBootAlarmStatus = moATConfiguration.AntiTheftConfiguration.SystemOptionSettings.BootAlarmStatus.valueObject.ToString();
            if (strBootAlarmStatus == "DISARMED" && moAlarm.status != Alarm.Status.Off)
            {
                melATLog.WriteEntry("OnResumeCheckAlarm correct an inconsitent alarm state", EventLogEntryType.Warning);
                DisarmAlarm();
            }
        }

        /// <summary>
        /// Starts the power monitoring after the configured initialization delay.
        /// </summary>
        private bool InitPowerMonitoring()
        {
            // AutoReset false makes the timer fire once, InitDelayTime milliseconds later. Setting
            // Interval to zero or less throws ArgumentException, which is logged and returns
            // false; Init ignores the result.
            try
            {
                moDelayTimer = new System.Timers.Timer();
                moDelayTimer.Elapsed += new System.Timers.ElapsedEventHandler(moTimer_InitDelayProcessing);
                moDelayTimer.AutoReset = false;
                moDelayTimer.Interval = Properties.Settings.Default.InitDelayTime;
                moDelayTimer.Start();
            }
            catch (Exception e)
            {
                melATLog.WriteEntry("InitPowerMonitoring EXCEPTION " + e.Message, EventLogEntryType.Warning);
                return false;
            }
            return true;
        }

        private void moTimer_InitDelayProcessing(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Runs on a thread-pool thread under the manager lock, so it cannot overlap a disarm
            // or a motion handler.
            lock (this)
            {
                moDelayTimer.Stop();

                try
                {
                    // Watches WMI Win32_PowerManagementEvent notifications and routes them to
                    // PowerWatcher_EventArrived.
                    System.Management.WqlEventQuery oQuery =
                        new System.Management.WqlEventQuery("Win32_PowerManagementEvent");
                    moPowerEventWatcher = new System.Management.ManagementEventWatcher(oQuery);
                    moPowerEventWatcher.EventArrived +=
                        new System.Management.EventArrivedEventHandler(PowerWatcher_EventArrived);
                    moPowerEventWatcher.Start();

                    // Cleared only on success; if the watcher fails to start, the stopped timer
                    // stays in the field and Dispose releases it later.
                    moDelayTimer = null;

                    melATLog.WriteEntry("InitDelayProcessing completed", 
                        EventLogEntryType.Information);
                }
                catch (Exception ex)
                {
                    melATLog.WriteEntry("moTimer_InitDelayProcessing EXCEPTION " 
                        + ex.Message, EventLogEntryType.Warning);
                }
            }
        }

        #endregion
    }
}
