/////////////////////////////////////////////////////////////////////////////////////////////
// Description: ConfigurationWatcher.cs watches the alarm configuration file for changes.
//////////////////////////////////////////////////////////////////////////////////////////////
using System.IO;

namespace AntiTheft.Utilities
{
    /// <summary>
    /// Watches the configuration folder, filtered to the configuration file's name. Events are
    /// raised only once EnableRaisingEvents is set.
    /// </summary>
    public class ConfigurationWatcher : FileSystemWatcher
    {
        public ConfigurationWatcher()
            : base(Utils.GetConfigurationFilePath(), Properties.Settings.Default.ConfigFileName)
        {
        }
    }
}
