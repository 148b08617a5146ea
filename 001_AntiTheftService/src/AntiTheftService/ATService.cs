/*
 * Hosts the program as a Windows service and passes each lifecycle event to an ATServiceManager,
 * recording each transition in the Application event log. The constructor gets the manager and
 * gives it the service's EventLog. OnStart runs Init and, only when SystemEnabled is true,
 * attaches the SENS events. Stop and pause both detach the events and end the monitor thread; only
 * stop also disposes the manager. Continue reattaches the events and restarts the thread. Main
 * either hands the service to the service control manager or, when run interactively, calls
 * OnStart itself and stops the service after console input.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.ServiceProcess;
using System.Threading;
using AntiTheftService.Properties;
using System.Reflection;

namespace AntiTheftService
{
    public partial class ATService : ServiceBase
    {
        #region MemberVariables

        /// <summary>
        /// Created in the constructor and used by every lifecycle handler; OnStop disposes it, and
        /// no handler shown creates it again.
        /// </summary>
        private ATServiceManager moATSvcMgr;

        #endregion

        /// <summary>
        /// Unicode marshalling passes the strings as UTF-16; GetLocalizedName treats any nonzero
        /// return as failure.
        /// </summary>
        [DllImport("shell32.dll", EntryPoint = "SHGetLocalizedName", CharSet = CharSet.Unicode)]
        internal static extern int SHGetLocalizedName(string pszPath, string pszResModule, int cch, int pidsRes);

        [ServiceControllerPermissionAttribute(SecurityAction.Assert, PermissionAccess = ServiceControllerPermissionAccess.Control)]
        public ATService()
        {
            InitializeComponent();

            moATSvcMgr = ATServiceManager.GetATServiceManager();
            // The manager writes to the same log and source as the service, so all entries appear
            // under one source name.
            moATSvcMgr.InitializeEventLogging(evtATService);

            evtATService.WriteEntry("The Always-Aware Alarm Service CREATED", EventLogEntryType.Information);
        }

        [ServiceControllerPermissionAttribute(SecurityAction.Assert, PermissionAccess = ServiceControllerPermissionAccess.Control)]
        protected override void OnStart(string[] args)
        {
            base.OnStart(args);

            try
            {
                moATSvcMgr.Init();

                // When SystemEnabled is false, the service still reports STARTED, but no SENS
                // event subscriptions are attached.
                if (moATSvcMgr.SystemEnabled)
                {
                    moATSvcMgr.SENSEventsAttach();
                }

                evtATService.WriteEntry("The Always-Aware Alarm Service STARTED.", EventLogEntryType.Information);
            }
            catch (Exception ex)
            {
                evtATService.WriteEntry(ex.ToString(), EventLogEntryType.Error);

                // Any exception from Init, the check or the attach is logged first, and then the
                // service stops itself instead of running only partly set up.
                Stop();
            }
        }

        [ServiceControllerPermissionAttribute(SecurityAction.Assert, PermissionAccess = ServiceControllerPermissionAccess.Control)]
        protected override void OnStop()
        {
            base.OnStop();

            try
            {
                // The order is detach, end the monitor thread, then dispose; an exception at any
                // step skips the steps after it, but STOPPED is still logged.
                moATSvcMgr.SENSEventsDetach();

                moATSvcMgr.ExitMonitorThread();
                moATSvcMgr.Dispose();
            }
            catch (Exception ex)
            {
                evtATService.WriteEntry(ex.ToString(), EventLogEntryType.Error);
            }

            evtATService.WriteEntry("The Always-Aware Alarm Service STOPPED.", EventLogEntryType.Information);
        }

        [ServiceControllerPermissionAttribute(SecurityAction.Assert, PermissionAccess = ServiceControllerPermissionAccess.Control)]
        protected override void OnPause()
        {
            base.OnPause();

            // Unlike OnStop, the manager is not disposed here, so OnContinue can reattach the
            // events and restart the thread on the same instance.
            moATSvcMgr.SENSEventsDetach();
            moATSvcMgr.ExitMonitorThread();

            evtATService.WriteEntry("The Always-Aware Alarm PAUSED.", EventLogEntryType.Information);
        }

        [ServiceControllerPermissionAttribute(SecurityAction.Assert, PermissionAccess = ServiceControllerPermissionAccess.Control)]
        protected override void OnContinue()
        {
            try
            {
                base.OnContinue();

                if (moATSvcMgr.SystemEnabled)
                {
                    moATSvcMgr.SENSEventsAttach();
                }
            
                // The monitor thread restarts whether or not SystemEnabled is true; CONTINUED is
                // logged even when an exception was caught.
                moATSvcMgr.StartMonitorThread();
             }
            catch (Exception ex)
            {
                evtATService.WriteEntry(ex.ToString(), EventLogEntryType.Error);
            }

            evtATService.WriteEntry("The Always-Aware Alarm CONTINUED.", EventLogEntryType.Information);
        }

        [ServiceControllerPermissionAttribute(SecurityAction.Assert, PermissionAccess = ServiceControllerPermissionAccess.Control)]
        protected override void OnCustomCommand(int command)
        {
            evtATService.WriteEntry("The Always-Aware Alarm Custom Command.", EventLogEntryType.Information);

            // Any code other than SVC_CHECK_ALARM_CMD is logged as an error and otherwise ignored.
            switch (command)
            {
                case AntiTheft.Utilities.Constants.SVC_CHECK_ALARM_CMD:
                    // Called with this as the sender and null event arguments, the same form an
                    // event handler receives.
                    moATSvcMgr.OnResumeCheckAlarm(this, null);
                    break;

                default:
                    evtATService.WriteEntry("The Always-Aware Alarm Service Custom command invalid!",EventLogEntryType.Error);
                    break;
            }
        }

        private bool CheckServiceDependency(string service_name)
        {
            bool bStatus = false;

            //if the name is empty then we return that its running
            if (service_name == "") return true;

            ServiceController svc = new ServiceController(service_name);

            // The status is read once, with no waiting; any state other than Running, such as
            // StartPending, gives false.
            bStatus = svc.Status == ServiceControllerStatus.Running;

            return bStatus;
        }

        private string GetLocalizedName(string theName)
        {
            // Holds 256 NUL characters, to match the cch value of 256 passed to the call.
            string lsTempName = new string('\0', 256);
            int iRes = 0;

            // On a nonzero result, a warning with the last Win32 error is logged and an empty
            // string is returned in place of the buffer.
            if (0 != SHGetLocalizedName(theName, lsTempName, 256, iRes))
            {
                evtATService.WriteEntry("Always-Aware Alarm Service - WARNING: Failed to get the localized name from the OS: " + theName + "Error: " + Marshal.GetLastWin32Error(), EventLogEntryType.Warning);
                lsTempName = "";
            }
            return lsTempName;
        }

        private static void Main(string[] args)
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] { new ATService() };

            // True when the process is started from a console instead of by the service control
            // manager.
            if (Environment.UserInteractive)
            {
                Type t = typeof(ServiceBase);
                BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
                // OnStart is protected, so reflection with the Instance and NonPublic flags finds
                // it on ServiceBase; args is wrapped in an object array as its single parameter.
                MethodInfo onStartMethod = t.GetMethod("OnStart", flags);

                foreach (ServiceBase service in ServicesToRun)
                {
                    onStartMethod.Invoke(service, new object[] { args });
                }

                Console.WriteLine("AntiTheft Service runs as Console Application" + "\nPress any key to exit ");
                Console.Read();
                Console.WriteLine("AntiTheft Service is exiting...");
                foreach (ServiceBase service in ServicesToRun)
                {
                    service.Stop();
                }

                // Waits a fixed 3000 ms after the stop requests before printing the exit message
                // and returning from Main.
                Thread.Sleep(3000);
                Console.WriteLine("AntiTheft Service exited.");
            }
            else
            {
                // Blocks while the service control manager runs the services, and returns when
                // they have stopped.
                ServiceBase.Run(ServicesToRun);
            }
        }

        #region Component Designer generated code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.evtATService = new System.Diagnostics.EventLog();
            ((System.ComponentModel.ISupportInitialize)(this.evtATService)).BeginInit();
            // 
            // evtATService
            // 
            this.evtATService.Log = "Application";
            this.evtATService.Source = Settings.Default.ATServiceName;
            // 
            // ATService
            // 
            this.CanPauseAndContinue = true;
            this.CanStop = true;
            this.ServiceName = Settings.Default.ATServiceName;
            ((System.ComponentModel.ISupportInitialize)(this.evtATService)).EndInit();
        }

        /// <summary>
        /// Represents the Always - Aware event viewer log connection.
        /// </summary>
        private System.Diagnostics.EventLog evtATService;

        #endregion
    }
}
