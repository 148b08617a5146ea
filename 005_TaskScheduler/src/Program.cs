/*
 * Installs or removes a scheduled task through the TaskSchedulerLib COM wrapper, taking the task
 * name, comment and arguments from the TheApp settings. Main creates the scheduler object first
 * and then reads only the first argument. The argument -u deletes the named task; anything else
 * becomes the program the task runs. Before creating the task, Main removes any task with the same
 * name. It then sets the task to run at logon, saves it and prints every task. Main returns 0 on
 * success and -1 on failure.
 */
namespace TaskScheduler
{
    using System;
    using System.Runtime.InteropServices;
    using TaskSchedulerLib;

    internal class Program
    {
        /// <summary>
        /// Every step of Main shares this object. It is set once at startup and never replaced.
        /// </summary>
        private static Scheduler theSchedulerObj = null;
        private static string cmdUninstallStr = "-u";

        private static int Main(string[] args)
        {
            Console.WriteLine("TaskScheduler application starts.");

            string commandStr = null;
            string taskUserAccountStr;
            string cmdStr;

            // Create Scheduling Service Task Obj
            try
            {
                // This is created before the arguments are checked, so a COM failure returns -1
                // even when the arguments are also wrong.
                theSchedulerObj = new Scheduler();
            }
            catch
            {
                Console.WriteLine("The TaskScheduler failed to create the scheduler COM object.");
                return(-1);
            }

            // Make sure we have enough args
            if (args.Length < 1)
            {
                Console.WriteLine("Syntax error: C:\\>TaskScheduler.exe ['task-command' | [-u]]");
                return -1;
            }

            // Lowercased only for the comparison, so -U also uninstalls. The command used below
            // keeps its original case.
            cmdStr = args[0].ToLower();

            // If the arguments are to uninstall task, do it one way
            if (cmdStr.Equals(cmdUninstallStr))
            {
                // Deleting while enumerating changes the collection, so the loop stops at the
                // first match. If no task matches, the success message still prints.
                foreach (TaskSchedulerLib.Task theTask in theSchedulerObj.Tasks)
                {
                    if (theTask.Name.Equals(TheApp.Default.TaskName))
                    {
                        theSchedulerObj.Tasks.Delete(TheApp.Default.TaskName);
                        break;
                    }
                }

                Console.WriteLine("TaskScheduler uninstall task successfully");
                return 0;
            }
            // Otherwise, do the other
            else
            {
                commandStr = args[0];
                Console.WriteLine("TaskScheduler create task command: " + commandStr);
            }

            // Get rid of existing Task
            TaskSchedulerLib.Task newWizardTask = null;
            try
            {
                // Clears any task with the configured name so NewTask can create it fresh.
                foreach (TaskSchedulerLib.Task theTask in theSchedulerObj.Tasks)
                {
                    if (theTask.Name.Equals(TheApp.Default.TaskName))
                    {
                        theSchedulerObj.Tasks.Delete(TheApp.Default.TaskName);
                        break;
                    }
                }
                newWizardTask = theSchedulerObj.Tasks.NewTask(TheApp.Default.TaskName);
            }
            catch(System.ArgumentException)
            {
                // On this path newWizardTask stays null and is created again below.
                Console.WriteLine("Task existed, delete it");
                theSchedulerObj.Tasks.Delete(TheApp.Default.TaskName);
            }

            // This domain-qualified name appears only in the log line. The account set below is
            // the bare user name.
            taskUserAccountStr = Environment.UserDomainName + "\\" + Environment.UserName;
            Console.WriteLine("Install @Account: " + taskUserAccountStr + " Task: " + commandStr);

            // Configure new task
            try
            {
                if (null == newWizardTask)
                {
                    newWizardTask = theSchedulerObj.Tasks.NewTask(TheApp.Default.TaskName);
                }

                // The program comes from the command line, but its parameters come from the
                // TaskCommandArgs setting.
                newWizardTask.ApplicationName = commandStr;
                newWizardTask.Comment = TheApp.Default.TaskComment;
                newWizardTask.Creator = Environment.UserName;
                // The task runs only while the user is logged on, and interactively. The account
                // is registered below with a null password.
                newWizardTask.Flags = (TaskFlags.RunOnlyIfLoggedOn | TaskFlags.Interactive);
                newWizardTask.Hidden = false;
                newWizardTask.IdleWaitDeadlineMinutes = 20;
                newWizardTask.IdleWaitMinutes = 10;
                // Each run is capped at 30 minutes. The idle settings above wait 10 minutes for
                // idle, with a 20-minute deadline.
                newWizardTask.MaxRunTime = new System.TimeSpan(0, 30, 0);
                newWizardTask.Parameters = TheApp.Default.TaskCommandArgs;
                newWizardTask.Priority = System.Diagnostics.ProcessPriorityClass.Normal;
                newWizardTask.WorkingDirectory = "c:\\";
                // This is the task's only trigger, so it starts at user logon.
                newWizardTask.Triggers.Add(new OnLogonTrigger());
                newWizardTask.SetAccountInformation(Environment.UserName, null);

                // Save the task
                newWizardTask.Save();
            }
            catch (COMException ex)
            {
                // Reports COM errors raised while setting properties or saving. Any other
                // exception falls to the generic handler below.
                Console.WriteLine("Scheduler COM object error: " + ex.Message);
                return(-1);
            }
            catch
            {
                Console.WriteLine("Failed to create task - exit");
                return -1;
            }

            Console.WriteLine("======================= TASK LIST ==================================");
            // Lists every scheduled task, not only the one just saved, each followed by its
            // triggers.
            foreach (TaskSchedulerLib.Task theTask in theSchedulerObj.Tasks)
            {
                Console.WriteLine(theTask.ToString());
                foreach (Trigger aTrigger in theTask.Triggers)
                {
                    Console.WriteLine(aTrigger.ToString());
                }
                Console.WriteLine();
            }
            Console.WriteLine("TaskScheduler install task succeessfully");

            return 0;
        }
    }
}
