using System.ComponentModel;
using System.Configuration.Install;

namespace AntiTheftService
{
    [RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        /// <summary>
        /// RunInstaller(true) lets the install tools find this class; it registers the service
        /// under LocalSystem, auto-start, depending on Eventlog.
        /// </summary>
        public ProjectInstaller()
        {
            InitializeComponent();
        }
        // This uninstaller code is here to fix an issue encountered during uninstall where the actual service was idling beyond service removal and continued running.
        protected override void OnBeforeUninstall(System.Collections.IDictionary savedState)
        {
            // Stop the service.
            ATServiceManager.GetATServiceManager().StopService();
            // Finish the Before clean up
            base.OnBeforeUninstall(savedState);
        }
    }
}
