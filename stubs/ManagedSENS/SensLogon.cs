// Stand-in for ManagedSENS, the wrapper over Windows' System Event Notification Service (SENS),
// which tells a service of logon, logoff, display lock and screen saver events. Here the events
// come from outside the running process: a file dropped into the folder that the environment
// variable MANAGEDSENS_EVENTS names. The file is named after the event (DisplayLock,
// DisplayUnlock, WindowsLogin, WindowsLogout, ScreenSaverStart or ScreenSaverStop) and holds the
// user name; it is removed once the event is raised.
using System;
using System.IO;
using System.Threading;

namespace ManagedSENS
{
    public delegate void SensLogonEventHandler(string userName);

    public static class SensLogon
    {
        const int PollMilliseconds = 200;

        public static event SensLogonEventHandler DisplayLock;
        public static event SensLogonEventHandler DisplayUnlock;
        public static event SensLogonEventHandler WindowsLogin;
        public static event SensLogonEventHandler WindowsLogout;
        public static event SensLogonEventHandler ScreenSaverStart;
        public static event SensLogonEventHandler ScreenSaverStop;

        static readonly string[] EventNames =
        {
            nameof(DisplayLock), nameof(DisplayUnlock), nameof(WindowsLogin),
            nameof(WindowsLogout), nameof(ScreenSaverStart), nameof(ScreenSaverStop)
        };

        static readonly Timer poll = new Timer(Poll, null, PollMilliseconds, PollMilliseconds);

        static void Poll(object state)
        {
            string folder = Environment.GetEnvironmentVariable("MANAGEDSENS_EVENTS");
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder) || !Monitor.TryEnter(EventNames))
                return;
            try
            {
                foreach (string file in Directory.GetFiles(folder))
                {
                    string eventName = Path.GetFileName(file);
                    // A file written in the last moment may not hold its user name yet.
                    if (Array.IndexOf(EventNames, eventName) < 0 ||
                        DateTime.UtcNow - File.GetLastWriteTimeUtc(file) < TimeSpan.FromMilliseconds(PollMilliseconds))
                        continue;
                    string userName = File.ReadAllText(file).Trim();
                    File.Delete(file);
                    Handler(eventName)?.Invoke(userName);
                }
            }
            finally
            {
                Monitor.Exit(EventNames);
            }
        }

        static SensLogonEventHandler Handler(string eventName)
        {
            switch (eventName)
            {
                case nameof(DisplayLock): return DisplayLock;
                case nameof(DisplayUnlock): return DisplayUnlock;
                case nameof(WindowsLogin): return WindowsLogin;
                case nameof(WindowsLogout): return WindowsLogout;
                case nameof(ScreenSaverStart): return ScreenSaverStart;
                default: return ScreenSaverStop;
            }
        }
    }
}
