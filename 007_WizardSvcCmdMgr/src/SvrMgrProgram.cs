/*
 * A console program that stops two Windows services and hands control to another process through
 * named system events. Main runs Init to create the service controllers and events, deletes a
 * leftover config file, stops both services, then sets the stop event so a waiting client learns
 * the services are down. It then blocks on the start and exit events for a configured number of
 * minutes. Only the start event leads to restarting the services; exit or timeout leaves them
 * stopped. Init sets the static fields once and every later step uses them, so Init must run
 * first.
 */
using System;
using System.Threading;
using System.Security.Permissions;
using System.ServiceProcess;
using System.IO;
using System.ComponentModel;

namespace WizardSvcCmdMgr
{
    class SvrMgrProgram
    {
        public const string SERVICE_NAME_ATP = "AlwaysAware Alarm Service";
        public const string SERVICE_NAME_HDP = "AlwaysAware HDP Service";
        static string XLRSVC_STOP_EVENT_NAME = "XLRSVC_STOP_EVT";
        static string XLRSVC_START_EVENT_NAME = "XLRSVC_START_EVT";
        static string XLRSVC_EXIT_EVENT_NAME = "XLRSVC_EXIT_EVT";

        /// <summary>
        /// Named events are system-wide, so any process that opens the same name shares the object.
        /// The stop event resets itself after releasing one waiter, while start and exit stay
        /// signaled until they are reset.
        /// </summary>
        private static EventWaitHandle mServiceStopEvent = null;
        private static EventWaitHandle mServiceStartEvent = null;
        private static EventWaitHandle mServiceExitEvent = null;
        private static ServiceController theATService = null;
        private static ServiceController theHDPService = null;

        /// <summary>
        /// Returns -1 when Init fails, when StopServices reports failure, or when an exception
        /// escapes the wait. Otherwise it returns 0, which includes the timeout and exit cases.
        /// </summary>
        private static int Main(string[] args)
        {
            if (!Init())
            {
                return (-1);
            }

            DeleteFile();

            try
            {
                if (!StopServices())
                {
                    return -1;
                }

                // This is set after both stop attempts have run, so a client waiting on it
                // proceeds once the stop requests are done. Stop failures are only logged and do
                // not hold back the signal.
                mServiceStopEvent.Set();

                // The array order decides the WaitAny result: 0 means start and 1 means exit. If
                // both are signaled, WaitAny returns the lowest index, so start wins.
                WaitHandle[] waitEvents = new WaitHandle[2];
                waitEvents[0] = mServiceStartEvent;
                waitEvents[1] = mServiceExitEvent;
                System.Console.WriteLine("WizardSvcCmdMgr App - start waiting for client events");
                // A setting of 30 gives a 30-minute TimeSpan. If neither event arrives within it,
                // WaitAny returns WaitHandle.WaitTimeout.
                TimeSpan timeout = new TimeSpan(0, Properties.Settings1.Default.WaitTimeoutMinutes, 0);
                int intHandle = WaitHandle.WaitAny(waitEvents, timeout, false);

                switch (intHandle)
                {
                    case 0:
                        StartServices();
                        break;
                    case WaitHandle.WaitTimeout:
                        System.Console.WriteLine("WizardSvcCmdMgr App - *** timedout Exit event");
                        break;
                    default:
                        System.Console.WriteLine("WizardSvcCmdMgr App - *** Received Exit event");
                        break;
                }
                System.Console.WriteLine("WizardSvcCmdMgr App.exe Exit");
            }
            catch (System.Exception exc)
            {
                System.Console.WriteLine("WizardSvcCmdMgr App - *** Failed to stop services for calibration: {0}", exc.Message);
                return (-1);
            }

            return 0;
        }

        private static void DeleteFile()
        {
            string strFilePath;
            // Major version 6 and above uses the ProgramData folder; earlier versions use the All
            // Users application data path.
            if (Environment.OSVersion.Version.Major >= 6)
                strFilePath = "C:\\\\ProgramData\\\\Accelerometer.dll.config";
            else
                strFilePath = "C:\\\\Documents and Settings\\\\All Users\\\\Application Data\\\\Accelerometer.dll.config";
            // Every failure is logged and swallowed, so the cleanup never stops the service
            // sequence in Main.
            try
            {
                FileInfo configFile = new FileInfo(strFilePath);
                if (configFile.Exists)
                {
                    // Demand throws SecurityException when the caller lacks full access to the
                    // path, and the first catch logs that instead of deleting.
                    FileIOPermission f = new FileIOPermission(FileIOPermissionAccess.AllAccess, strFilePath);
                    f.Demand();
                    configFile.Delete();
                    Console.WriteLine("XLRCleanup - successfully deleted " + strFilePath);
                }
            }
            catch (System.Security.SecurityException err)
            {
                Console.WriteLine("XLRCleanup - Failed to request I/o permission - Can't delete the file: " + strFilePath + " - exception: " + err.Message);

            }
            catch (UnauthorizedAccessException uer)
            {
                Console.WriteLine("Unauthorized Accelerometer.dll.config file removal - exception: " + uer.Message);
            }
            catch (Exception err)
            {
                Console.WriteLine("XLRCleanup - not deleted: " + strFilePath + " - exception: " + err.Message);
            }

        }

        private static bool Init()
        {
            try
            {
                // An ArgumentException from either constructor is logged and makes Init return
                // false, which ends Main with -1.
                theATService = new ServiceController(SERVICE_NAME_ATP);
                theHDPService = new ServiceController(SERVICE_NAME_HDP);

                // Each event starts unsignaled. If another process already created an event with
                // this name, the existing one is opened and keeps its current state.
                mServiceStopEvent = new EventWaitHandle(false, EventResetMode.AutoReset, XLRSVC_STOP_EVENT_NAME);
                mServiceStartEvent = new EventWaitHandle(false, EventResetMode.ManualReset, XLRSVC_START_EVENT_NAME);
                mServiceExitEvent = new EventWaitHandle(false, EventResetMode.ManualReset, XLRSVC_EXIT_EVENT_NAME);
            }
            catch (ArgumentException argExp)
            {
                System.Console.WriteLine("WizardSvcCmdMgr App - Failed to create service object - " + argExp.Message);
                return false;
            }
            catch (WaitHandleCannotBeOpenedException waitExp)
            {
                System.Console.WriteLine("WizardSvcCmdMgr App - WaitHandleCannotBeOpenedException - " + waitExp.Message);
                return false;

            }
            return true;
        }

        /// <summary>
        /// Stops the alarm service before the HDP service. A failure on the first is logged, and
        /// the second is still attempted.
        /// </summary>
        private static bool StopServices()
        {

            try
            {
                if (!ApplyServiceOperation(theATService, ServiceOp.Service_Stop))
                {
                    Console.WriteLine("WizardSvcCmdMgr  App - StopServices() failed: AlwaysAware Alarm Service");
                }

                if (!ApplyServiceOperation(theHDPService, ServiceOp.Service_Stop))
                {
                    Console.WriteLine("WizardSvcCmdMgr  App - StopServices() failed: AlwaysAware HDP Service");
                }
            }
            catch (UnauthorizedAccessException uaExp)
            {
                Console.WriteLine("WizardSvcCmdMgr  App - *** Failed to open event,Unauthorized access: {0}", uaExp.Message);
            }
            return true;
        }

        /// <summary>
        /// Uses the same order and logging as StopServices. Main does not check the returned value.
        /// </summary>
        private static bool StartServices()
        {
            try
            {
                if (!ApplyServiceOperation(theATService, ServiceOp.Service_Start))
                {
                    Console.WriteLine("WizardSvcCmdMgr  App - StartServices() failed: AlwaysAware Alarm Service");
                }

                if (!ApplyServiceOperation(theHDPService, ServiceOp.Service_Start))
                {
                    Console.WriteLine("WizardSvcCmdMgr  App - StartServices() failed: AlwaysAware HDP Service");
                }
            }
            catch (UnauthorizedAccessException uaExp)
            {
                Console.WriteLine("WizardSvcCmdMgr  App - *** Failed to open event,Unauthorized access: {0}", uaExp.Message);
            }
            return true;
        }

        enum ServiceOp
        {
            Service_Start,
            Service_Stop,
            Service_Shutdown
        }

        /// <summary>
        /// Returns false only when the service call throws one of the three caught exceptions. A
        /// null controller, or an operation with no case such as Service_Shutdown, returns true and
        /// does nothing.
        /// </summary>
        private static bool ApplyServiceOperation(ServiceController theService, ServiceOp op)
        {
            if (null != theService)
            {
                try
                {
                    TimeSpan theTimeout = new TimeSpan(0, 0, 10);

                    switch (op)
                    {
                        case ServiceOp.Service_Stop:
                            // A service that reports CanStop as false, for example one already
                            // stopped, is skipped and counts as success.
                            if (theService.CanStop)
                            {
                                theService.Stop();
                                // Waits up to the 10-second timeout. If the service is not Stopped
                                // by then, the resulting System.ServiceProcess.TimeoutException is
                                // caught below and reported as false.
                                theService.WaitForStatus(ServiceControllerStatus.Stopped, theTimeout);
                            }
                            break;
                        case ServiceOp.Service_Start:
                            // Start does not wait for the Running status, so the service may still
                            // be starting when this returns. Starting a service that is already
                            // running throws InvalidOperationException.
                            theService.Start();
                            break;

                    }
                    // Reloads the controller's cached status and properties before the success
                    // line is logged.
                    theService.Refresh();
                }
                catch (InvalidOperationException errInvalid)
                {
                    Console.WriteLine(string.Format("WizardSvcCmdMgr  App - service operation - InvalidOperationException: {0}.", 
                        errInvalid.Message));
                    return false;

                }
                catch (Win32Exception errWin32)
                {
                    Console.WriteLine(string.Format("WizardSvcCmdMgr  App - service operation {0} - Win32 Error: {1}.", theService.DisplayName , errWin32.Message));
                    return false;

                }
                catch (System.ServiceProcess.TimeoutException errService)
                {
                    Console.WriteLine(string.Format("WizardSvcCmdMgr  App - Service operation timeout {0} - Error: {1}.", theService.DisplayName,  errService.Message));
                    return false;
                }
                Console.WriteLine(string.Format("CalibrationWizard App - ApplyServiceOperation({0} - {1})", theService.DisplayName, op.ToString()));
            }
            return true;
        }
    }
}
