/*
 * Runs the ARSTaskScheduler and TaskScheduler entry points in this process against a task store
 * folder that TASKSCHEDULERLIB_STORE names, and inspects the .job files they leave there. Stored
 * lists the task names from the file names, and Job reads one task's text. Dispose clears the
 * variable and deletes the folder if it exists.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace AlwaysAware.Tests
{
    /// <summary>004 and 005: logon tasks kept through the TaskSchedulerLib stand-in.</summary>
    public class TaskSchedulerTests : IDisposable
    {
        const string ARSTask = "AlwaysAware Auto Rotate Screen";
        const string WizardTask = "AlwaysAware Calibration Wizard";
        readonly string store = Path.Combine(Path.GetTempPath(), "aw-tasks-" + Guid.NewGuid().ToString("N"));

        public TaskSchedulerTests()
        {
            Environment.SetEnvironmentVariable("TASKSCHEDULERLIB_STORE", store);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("TASKSCHEDULERLIB_STORE", null);
            if (Directory.Exists(store)) Directory.Delete(store, true);
        }

        /// <summary>
        /// The entry point must return an int; unboxing a null result from a void Main would throw.
        /// </summary>
        static int Run(string tool, params string[] args) =>
            (int)Assembly.Load(tool).EntryPoint.Invoke(null, new object[] { args });

        /// <summary>
        /// The equality asserts depend on the order in which GetFiles returns the names.
        /// </summary>
        string[] Stored() => Directory.GetFiles(store).Select(Path.GetFileNameWithoutExtension).ToArray();

        string Job(string name) => File.ReadAllText(Path.Combine(store, name + ".job"));

        [Fact]
        public void ARSTaskSchedulerAddsReplacesAndRemovesTheLogonTask()
        {
            Assert.Equal(0, Run("ARSTaskScheduler", "/opt/AutoRotate/Old.exe"));
            Assert.Equal(0, Run("ARSTaskScheduler", "/opt/AutoRotate/AutoRotate.exe"));
            Assert.Equal(new[] { ARSTask }, Stored());
            // The stored path is expected in lower case, so /opt/AutoRotate/AutoRotate.exe becomes
            // /opt/autorotate/autorotate.exe, and the second run replaces the first task.
            Assert.Contains("ApplicationName=/opt/autorotate/autorotate.exe\n", Job(ARSTask));
            Assert.Contains("Parameters=/AUTORUN\n", Job(ARSTask));
            Assert.Contains("Trigger=OnLogonTrigger\n", Job(ARSTask));

            Assert.Equal(0, Run("ARSTaskScheduler", "-u"));
            Assert.Empty(Stored());
        }

        [Fact]
        public void ARSTaskSchedulerRefusesBadInput()
        {
            // No argument, two arguments or a bare exe.exe are each expected to return -1 and
            // store nothing.
            Assert.Equal(-1, Run("ARSTaskScheduler"));
            Assert.Equal(-1, Run("ARSTaskScheduler", "/opt/AutoRotate.exe", "more"));
            Assert.Equal(-1, Run("ARSTaskScheduler", "exe.exe"));
            Assert.Empty(Stored());
        }

        [Fact]
        public void TaskSchedulerReplacesTheWizardTaskAndRemovesIt()
        {
            Assert.Equal(-1, Run("TaskScheduler"));
            // The auto-rotate task is added first to show that TaskScheduler -u removes only the
            // wizard task.
            Assert.Equal(0, Run("ARSTaskScheduler", "/opt/AutoRotate.exe"));
            Assert.Equal(0, Run("TaskScheduler", "/opt/Wizard/Old.exe"));
            Assert.Equal(0, Run("TaskScheduler", "/opt/Wizard/AccelCalibrationWizard.exe"));
            Assert.Equal(new[] { ARSTask, WizardTask }, Stored());
            // Unlike the auto-rotate task, the wizard path keeps its case.
            Assert.Contains("ApplicationName=/opt/Wizard/AccelCalibrationWizard.exe\n", Job(WizardTask));
            Assert.Contains("Comment=AlwaysAware Wizard to detect if the Accelerometer is calibrated or not\n", Job(WizardTask));

            Assert.Equal(0, Run("TaskScheduler", "-u"));
            Assert.Equal(new[] { ARSTask }, Stored());
        }

        [Fact]
        public void TaskSchedulerDeletesAStoredTaskItCannotRead()
        {
            Directory.CreateDirectory(store);
            // A job with a flag that cannot be read is expected to be replaced rather than to make
            // the install fail.
            File.WriteAllText(Path.Combine(store, WizardTask + ".job"), "Flags=NoSuchFlag\n");

            Assert.Equal(0, Run("TaskScheduler", "/opt/Wizard/AccelCalibrationWizard.exe"));
            Assert.Contains("ApplicationName=/opt/Wizard/AccelCalibrationWizard.exe\n", Job(WizardTask));
        }

        [Fact]
        public void UninstallingWhenNothingIsStoredSucceeds()
        {
            // Uninstalling when no task is stored is expected to return 0 for both tools.
            Assert.Equal(0, Run("TaskScheduler", "-u"));
            Assert.Equal(0, Run("ARSTaskScheduler", "-u"));
            Assert.Empty(Stored());
        }
    }
}
