/////////////////////////////////////////////////////////////////////////////////////////////
// Description: ConfigurationWatcher.cs watches the alarm configuration file for changes.
//////////////////////////////////////////////////////////////////////////////////////////////
using System.IO;
using System.Threading;

namespace AntiTheft.Utilities
{
    /// <summary>
    /// Watches the configuration folder, filtered to the configuration file's name. Events are
    /// raised only once EnableRaisingEvents is set, one at a time as on Windows (Mono raises each
    /// change on a thread of its own), and a moment after the change: on Linux no lock holds a
    /// reader off a file that a writer has just truncated and not yet written.
    /// </summary>
    public class ConfigurationWatcher : FileSystemWatcher
    {
        private const int WRITE_SETTLE_TIME_MS = 200;
        private readonly object moEventLock = new object();
        private FileSystemEventHandler moChanged, moCreated, moDeleted;

        public ConfigurationWatcher()
            : base(Utils.GetConfigurationFilePath(), Properties.Settings.Default.ConfigFileName)
        {
            base.Changed += (sender, e) => Raise(moChanged, e);
            base.Created += (sender, e) => Raise(moCreated, e);
            base.Deleted += (sender, e) => Raise(moDeleted, e);
        }

        public new event FileSystemEventHandler Changed { add { moChanged += value; } remove { moChanged -= value; } }
        public new event FileSystemEventHandler Created { add { moCreated += value; } remove { moCreated -= value; } }
        public new event FileSystemEventHandler Deleted { add { moDeleted += value; } remove { moDeleted -= value; } }

        private void Raise(FileSystemEventHandler handler, FileSystemEventArgs e)
        {
            lock (moEventLock)
            {
                Thread.Sleep(WRITE_SETTLE_TIME_MS);
                handler?.Invoke(this, e);
            }
        }
    }
}
