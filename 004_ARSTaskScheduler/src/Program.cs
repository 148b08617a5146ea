/*
 * Command-line entry point that either installs or removes one logon-triggered scheduled task with
 * a fixed name. The first argument is lowercased: "-u" removes the task, and anything else is
 * taken as the executable path and registered with a fixed autorun parameter. Both paths go
 * through TaskScheduler, whose bool result decides whether a failure message is printed and, when
 * the StopOnError setting is on, whether the process waits for a keypress.
 */
using System;
using System.Collections.Generic;

namespace ARSTaskScheduler
{
    class Program
    {
        static int Main(string[] args)
        {
            TaskScheduler theScheduler = new TaskScheduler();
            if (theScheduler == null)
            {
                Console.WriteLine("ARSTaskScheduler\n" +
                                  " critical error - unable to create schedulre object");
                return -1;
            }

            if (args.Length < 1)
            {
                Console.WriteLine("ARSTaskScheduler\n" +
                                  " syntax error: " +
                                  "C:\\>ARSTaskScheduler.exe <cmdExe | -u>");
                return -1;
            }

            // Lowercasing lets "-U" match the uninstall switch, but it also lowercases the
            // executable path that is stored in the task.
            String strCmdArg = args[0].ToLower();
            bool bTaskDone = false;
            if (strCmdArg.Equals(cmdUninstallStr))
            {
                bTaskDone = theScheduler.Remove(ARSTaskName);
                Console.WriteLine("ARSTaskScheduler\n" +
                                  " remove AlwaysAware Auto Rotate Screen");
            }
            else
            {
                // Adding accepts exactly one argument, and an argument starting with "exe" is
                // rejected: "exe\app.exe" fails here while "c:\app.exe" passes.
                if (args.Length > 1 ||
                    strCmdArg.IndexOf("exe") == 0) 
                {
                    Console.WriteLine("ARSTaskScheduler\n" +
                                      " invalid input argument: " + strCmdArg);
                    return -1;
                }

                bTaskDone = theScheduler.Add(ARSTaskName,
                                             strCmdArg,
                                             AutoRunArgument);
                Console.WriteLine("ARSTaskScheduler\n" +
                                  " add AlwaysAware Auto Rotate Screen");
            }

            if (bTaskDone == false)
            {
                Console.WriteLine("the requested operation failed\n");

                if (Properties.Settings.Default.StopOnError == true)
                {
                    ///----------------------------
                    /// stop here due to error only
                    ///----------------------------
                    Console.WriteLine("Press any key to exit...");
                    do
                    {

                    } while (!Console.KeyAvailable);
                }
            }
            // The exit code is 0 whether or not the add or remove succeeded; only argument errors
            // return -1.
            return 0;
        }

        const string cmdUninstallStr = "-u";
        const string ARSTaskName = "AlwaysAware Auto Rotate Screen";
        const string AutoRunArgument = "/AUTORUN";
    }
}
