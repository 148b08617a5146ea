/* AntiTheftService/Alarm.cs */
using System;
using System.Diagnostics;
using System.Security.Permissions;
using Microsoft.Win32;

namespace AntiTheftService
{
    /// <summary>
    /// Alarm TurnOn, Turnoff, init stc.
    /// </summary>
    internal class Alarm : IDisposable
    {
        // MEMBER VARIABLES
        bool bInitVAudio;
        Status meAlarmStatus;
        System.Diagnostics.EventLog melATLog;

        // ENUMERATED TYPES
        public enum Status
        {
            NotInitialized,
            On,
            Off
        }


        // CONSTRUCTORS / DESTRUCTORS
        public Alarm(System.Diagnostics.EventLog log)
        {
            if (log == null)
                throw new System.Exception("Missing Event Log parameter; Cannot be null.");

            bInitVAudio = false;
            meAlarmStatus = Status.NotInitialized;
            melATLog = log;
        }


        /// <summary>
        /// Returns false without rethrowing when the native init fails. When only the wave file
        /// is missing the status is Off and the alarm sounds the tone; after any other failure it
        /// is NotInitialized, so On() and Off() do not reach the native library.
        /// </summary>
        public bool Init(string strWaveFileName)
        {
            melATLog.WriteEntry("Alarm Init() - Wave File: " + strWaveFileName);

            bool bRetval = false;
            // A second Init call after success is a no-op that keeps the existing wave file and
            // ignores strWaveFileName.
            if (bInitVAudio && meAlarmStatus == Status.Off)
                return true;

            try
            {
                // Status is set to Off before the native init; the catch below sets it back to
                // NotInitialized unless only the wave file was not found.
                meAlarmStatus = Status.Off;
                try
                {
                    AlwaysAwareAT.AudioAdapterIntf.AudioAdapter.Init(strWaveFileName);
                    bInitVAudio = true;
                }
                catch (Exception e)
                {
                    melATLog.WriteEntry(
                            "Always-Aware Alarm Service - Alarm Init VistaAudoAdapter Exception: " +
                            e.ToString() + " Wave File: "+ strWaveFileName,
                            EventLogEntryType.Error);
                    if (!(e is System.ComponentModel.Win32Exception w) ||
                        w.NativeErrorCode != unchecked((int)AlwaysAwareAT.AudioAdapterIntf.AudioAdapter.E_FILE_NOT_FOUND))
                        meAlarmStatus = Status.NotInitialized;
                    return false;
                }

                bRetval = true;
            }
            catch (Exception e)
            {
                melATLog.WriteEntry(
                        "Always-Aware Alarm Service - Alarm Init VistaAudoAdapter Exception: " +
                        e.ToString(),
                        EventLogEntryType.Error);
                // This cleanup runs only for exceptions escaping the inner catch, and if Shutdown
                // throws, the state reset below is skipped.
                AlwaysAwareAT.AudioAdapterIntf.AudioAdapter.Shutdown();
                bInitVAudio = false;
                meAlarmStatus = Status.NotInitialized;
                bRetval = false;
                throw;
            }
            return bRetval;
        }

        public void On()
        {
            // Status is checked rather than bInitVAudio; after a missing wave file the status is
            // Off and the tone still sounds.
            if (meAlarmStatus == Alarm.Status.NotInitialized)
                throw new System.Exception("Alarm has not been initialized (Alarm::Init)");

            try
            {
                // Status flips to On before the native call; the catch below resets it to
                // NotInitialized, so a failed switch never leaves it On.
                meAlarmStatus = Status.On;
                AlwaysAwareAT.AudioAdapterIntf.AudioAdapter.TurnAlarmOn();
            }
            catch (Exception e)
            {
                // Write to EventLog if TurnAlarmOn  Failed
                melATLog.WriteEntry("Always-Aware Alarm Service - Alarm ON Exception: " +
                        e.ToString(), EventLogEntryType.Error);
                // After any on or off failure the native alarm is closed, and Init must be called
                // again before the next On or Off.
                AlwaysAwareAT.AudioAdapterIntf.AudioAdapter.Shutdown();
                bInitVAudio = false;
                meAlarmStatus = Status.NotInitialized;
                throw;
            }
        }

        public void Off()
        {
            if (meAlarmStatus == Alarm.Status.NotInitialized)
                throw new System.Exception("Alarm has not been initialized (Alarm::Init)");

            try
            {
                meAlarmStatus = Status.Off;
                AlwaysAwareAT.AudioAdapterIntf.AudioAdapter.TurnAlarmOff();
            }
            catch (Exception e)
            {
                // Write to EventLog if TurnAlarOff Failed
                melATLog.WriteEntry("Always-Aware Alarm Service - Alarm OFF Exception: " +
                        e.ToString(), EventLogEntryType.Error);
                AlwaysAwareAT.AudioAdapterIntf.AudioAdapter.Shutdown();
                bInitVAudio = false;
                meAlarmStatus = Status.NotInitialized;
                throw;
            }
        }

        public Status status { get { return meAlarmStatus; } }

        #region IDisposable Members

        public void Dispose()
        {
            // Switching off first means a sounding alarm is silenced before close, and Off() may
            // itself run Shutdown and throw before the close below.
            if (meAlarmStatus == Status.On)
                Off();

            AlwaysAwareAT.AudioAdapterIntf.AudioAdapter.Shutdown();
            // After Dispose the log reference is gone, so any later Init, On or Off fails on the
            // null log instead of writing an entry.
            melATLog = null;
            bInitVAudio = false;
            meAlarmStatus = Status.NotInitialized;
        }

        #endregion
    }
}
