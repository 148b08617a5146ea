/*
 * Declares empty handlers for the settings changing and saving events. Neither inspects its
 * arguments nor sets Cancel.
 */
namespace TaskScheduler
{
    internal sealed partial class TheApp
    {
        private void SettingChangingEventHandler(object sender, System.Configuration.SettingChangingEventArgs e)
        {
        }

        private void SettingsSavingEventHandler(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }
    }
}
