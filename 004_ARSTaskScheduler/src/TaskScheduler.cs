/*
 * Wraps a TaskSchedulerLib Scheduler to create, delete and look up scheduled tasks by exact name.
 * Add first calls Remove, so a repeated install replaces the task instead of colliding with it. It
 * then builds a task that runs the given executable and arguments at user logon under the current
 * account. Add and Remove report failure through a false return, while CheckForTask lets errors
 * propagate.
 */
using System;
using TaskSchedulerLib;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace ARSTaskScheduler
{
    class TaskScheduler
    {
        /// <summary>
        /// A single scheduler instance is shared by all three methods for the object's lifetime.
        /// </summary>
        Scheduler theSchedulerObj;

        public TaskScheduler()
        {
            theSchedulerObj = new Scheduler();
        }

        public bool Add(string strTaskName, 
                     string strExeCmdPath,
                     string strTaskCommandArgs)
        {
            Task theTask = null;
            try
            {
                // Remove's result is ignored, so Add carries on even when the old task could not
                // be deleted.
                Remove(strTaskName);                // remove any existing task

                theTask = theSchedulerObj.Tasks.NewTask( strTaskName );

                theTask.ApplicationName = strExeCmdPath;
                theTask.Comment = "Always-Aware Task";
                theTask.Creator = System.Environment.UserName;          // task creator
                theTask.Flags = TaskFlags.TASK_FLAG_RUN_ONLY_IF_LOGGED_ON | // only run when user logon
                                TaskFlags.TASK_FLAG_INTERACTIVE;            // interactive
                theTask.Hidden = false;
                theTask.IdleWaitDeadlineMinutes = 10;       // after idle max 10 minutes
                theTask.IdleWaitMinutes = 1;                // wait for 1 min idle
                theTask.MaxRunTime = new TimeSpan( 0, // hours
                                                   0, // minutes
                                                  -1);  // seconds
                theTask.Parameters = strTaskCommandArgs;                // task command line
                theTask.Priority = ProcessPriorityClass.Normal;
                theTask.WorkingDirectory = Environment.CurrentDirectory;

                // create trigger
                Trigger theTrigger = new OnLogonTrigger();

                theTask.Triggers.Add( theTrigger );

                // set user account
                theTask.SetAccountInformation( System.Environment.UserName, null );

                // Any exception thrown here or earlier in the try block is caught below and turned
                // into a false return.
                theTask.Save();
            }
            catch( COMException )
            {
                return false;
            }
            catch( Exception )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Scans all tasks for a case-sensitive name match and deletes the first one found. It
        /// returns true once the scan finishes, including when no task matched. It returns false
        /// only when enumeration or deletion throws, after printing the exception message.
        /// </summary>
        public bool Remove( string strTaskName )
        {
            bool bStatus = false;

            try
            {
                foreach( Task theTask in theSchedulerObj.Tasks )
                {
                    if( theTask.Name.Equals( strTaskName ) )
                    {
                        theSchedulerObj.Tasks.Delete( strTaskName );
                        break;
                    }
                }
                bStatus = true;
            }
            catch (Exception exp)
            {
                Console.WriteLine("Task Scheduler Exception " + exp.Message);
            }

            return bStatus;
        }

        /// <summary>
        /// Returns true on the first exact, case-sensitive name match and false when none match;
        /// exceptions are rethrown to the caller instead of being turned into false.
        /// </summary>
        public bool CheckForTask( string strTaskName ) 
        {
            try
            {
                foreach( Task theTask in theSchedulerObj.Tasks )
                {
                    if( theTask.Name.Equals( strTaskName ) )
                    {
                        return true;
                    }
                }
            }
            catch (Exception exp)
            {
                throw exp;
            }
            return false;
        }
    }
}
