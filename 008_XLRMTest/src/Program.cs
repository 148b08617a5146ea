/*
 * Parses the command line, runs one accelerometer test through MTestEngine, and turns the outcome
 * into an exit code of 0 or -1. With no arguments it prints usage and waits for a key. The first
 * argument is "-" followed by a test number, and an optional second argument is "-t" followed by
 * seconds. Errors from either argument or from the engine are reported by the handlers, and a
 * setting decides whether to pause before exit.
 */
using System;

namespace XLRMTest
{
    class Program
    {
        static int Main(string[] args)
        {
            int retVal = 0;

            try
            {
                Console.Title = "XLRMTest";
                try { Console.WindowWidth = 95; } catch (NotSupportedException) { } // Mono's terminal console cannot resize

                if (args.Length < 1)
                {
                    Console.WriteLine("Command Syntax: C:\\>XLRMTest -arg -t<#sec>\n" +
                                      "\tWhere: <arg> = test # [0..4]\n" +
                                      "\tPlease modify the test control parameters in the .config file\n" +
                                      "\t\t0: g-force motions\n" +
                                      "\t\t1: raw w-y-z values\n" +
                                      "\t\t2: insensitivity set-get\n" +
                                      "\t\t3: wakeInsensitivity set-get\n" +
                                      "\t\t4: motion events\n" +
                                      "\t-t<#sec> = number of seconds to run test."
                                      );
                    // The wait loop spins until a key is pressed and leaves that key unread.
                    Console.WriteLine("Press any key to exit...");
                    while (!Console.KeyAvailable);
                    return 0;
                }

                Console.WriteLine("XLRMTest starts");

                // parse the input string
                if (!args[0].StartsWith("-"))
                {
                    throw new Exception("Invalid input argument format");
                }

                char[] testNumberPrefix = { '-' };

                if (args[0].Length < 1)
                {
                    throw new Exception("Missing the input test number");
                }
                // TrimStart removes every leading '-', so "-3" and "--3" both give "3".
                string TestRun = args[0].TrimStart(testNumberPrefix);
                // Text that is not a number throws FormatException, which the handler below
                // reports as a failed conversion.
                int tnumInput = Convert.ToInt32(TestRun);
                // Zero means no -t was given, and Run then uses the configured run time.
                int tTime = 0;
                if (args.Length > 1)    // with time limit -t
                {
                    if (args[1].Length < 2)
                    {
                        throw new Exception("Invalid -t argument input");
                    }
                    char[] testTimePrefix = { '-', 't' };
                    // TrimStart strips any leading mix of '-' and 't', so "-t30" gives "30"; "-t"
                    // alone leaves an empty string, which Convert.ToInt32 rejects with
                    // FormatException.
                    string testTime = args[1].TrimStart(testTimePrefix);
                    tTime = Convert.ToInt32(testTime);
                }

                // use MTestEngine to do the testing
                using (MTestEngine mTest = new MTestEngine())
                {
                    // The using block disposes the engine, stopping polling and releasing the
                    // event subscription, even when Run throws.
                    retVal = mTest.Run(tnumInput, tTime);
                }
            }
            catch (FormatException ae)
            {
                // Catches a failed conversion of either argument; a number too large for Int32
                // raises OverflowException instead and reaches the general handler below.
                System.Console.WriteLine("Error: Failed to convert the input test number" + "\n\tSource: " + ae.Source.ToString());
                retVal = -1;
            }
            catch (Exception e)
            {
                System.Console.WriteLine("XLRMTest Exception:\n\t" + "Message: " + e.Message + "\n\t" +
                    "Source: " + e.Source.ToString() + "\n\t" +
                    "Information: " + e.Data.ToString());
                retVal = -1;
            }

            // Success exits at once, and a failure waits for a key only when PauseOnError is set.
            if (Properties.XLRMTestSettings.Default.PauseOnError && retVal != 0)
            {
                Console.WriteLine("Press any key to exit...");
                while (!Console.KeyAvailable);
            }

            return retVal;
        }
    }
}
