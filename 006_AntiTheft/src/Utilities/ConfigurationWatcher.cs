/////////////////////////////////////////////////////////////////////////////////////////////
// Description: ConfigurationWatcher.cs watches the alarm configuration file for changes.
//////////////////////////////////////////////////////////////////////////////////////////////
using System.IO;

namespace AntiTheft.Utilities
{
    /// <summary>
    /// Watches the configuration folder, filtered to the configuration file's name. Events are
    /// raised only once EnableRaisingEvents is set, and one at a time, as on Windows, since a
    /// handler reads and may write the file: Mono raises each change on a thread of its own.
    /// </summary>
    public class ConfigurationWatcher : FileSystemWatcher
    {
        private readonly object moEventLock = new object();
        private FileSystemEventHandler moChanged, moCreated, moDeleted;

        public ConfigurationWatcher()
            : base(Utils.GetConfigurationFilePath(), Properties.Settings.Default.ConfigFileName)
        {
            base.Changed += (sender, e) => { lock (moEventLock) moChanged?.Invoke(sender, e); };
            base.Created += (sender, e) => { lock (moEventLock) moCreated?.Invoke(sender, e); };
            base.Deleted += (sender, e) => { lock (moEventLock) moDeleted?.Invoke(sender, e); };
        }

        public new event FileSystemEventHandler Changed { add { moChanged += value; } remove { moChanged -= value; } }
        public new event FileSystemEventHandler Created { add { moCreated += value; } remove { moCreated -= value; } }
        public new event FileSystemEventHandler Deleted { add { moDeleted += value; } remove { moDeleted -= value; } }
    }
}
