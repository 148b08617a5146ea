/*
 * Registers the "Auto Rotation Screen" event source in the Application log at install time.
 * RunInstaller(true) lets install tools find this class, and the constructor adds the event log
 * installer to Installers.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.Windows.Forms;

namespace AutoRotateScreen
{
    [RunInstaller(true)]
    public class ARSInstaller : Installer
    {
        private System.ComponentModel.IContainer components = null;
        private System.Diagnostics.EventLogInstaller eventLog1;

        public ARSInstaller()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            // Frees the container only on explicit disposal, not during finalization.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.eventLog1 = new System.Diagnostics.EventLogInstaller();
            this.eventLog1.CategoryCount = 0;
            this.eventLog1.CategoryResourceFile = null;
            this.eventLog1.Log = "Application";
            this.eventLog1.MessageResourceFile = null;
            this.eventLog1.ParameterResourceFile = null;
            this.eventLog1.Source = "Auto Rotation Screen";
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.eventLog1});
        }
    }

}
