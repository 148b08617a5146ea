/*
 * Runs the WizardSvcCmdMgr entry point on its own thread and checks its handshake with a client
 * through two named events and a temporary service-state folder named by
 * SERVICECONTROLLER_SERVICES. The test expects Main to write Stopped into the alarm service's file
 * and set the stop event, then block until the start event is set, and only then write Running
 * back and return 0. The constructor creates the folder and sets the variable, and Dispose clears
 * both, so each test gets a folder of its own.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;

namespace AlwaysAware.Tests
{
    /// <summary>
    /// 007: the services stopped around calibration and started again, through the service
    /// manager's stand-in. Its named events are reached only inside this process.
    /// </summary>
    public class ServiceManagerTests : IDisposable
    {
        readonly string services = Path.Combine(Path.GetTempPath(), "aw-services-" + Guid.NewGuid().ToString("N"));

        public ServiceManagerTests()
        {
            Directory.CreateDirectory(services);
            Environment.SetEnvironmentVariable("SERVICECONTROLLER_SERVICES", services);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("SERVICECONTROLLER_SERVICES", null);
            Directory.Delete(services, true);
        }

        [Fact]
        public void TheServicesAreStoppedUntilTheClientAsksForTheirStart()
        {
            string alarm = Path.Combine(services, "AlwaysAware Alarm Service");
            File.WriteAllText(alarm, "Running\n");
            // Both events exist before Main starts, so a signal it sends cannot be missed; the
            // auto-reset stop event is cleared by the WaitOne that sees it.
            using (var stop = new EventWaitHandle(false, EventResetMode.AutoReset, "XLRSVC_STOP_EVT"))
            using (var start = new EventWaitHandle(false, EventResetMode.ManualReset, "XLRSVC_START_EVT"))
            {
                object result = null;
                var main = new Thread(() => result = Assembly.Load("WizardSvcCmdMgr").EntryPoint.Invoke(null, new object[] { new string[0] }));
                main.Start();

                Assert.True(stop.WaitOne(TimeSpan.FromSeconds(30)), "the stop event is set");
                Assert.Equal("Stopped", File.ReadAllText(alarm).Trim());
                // A Join that times out after 500 ms shows that Main is still blocked after it has
                // stopped the services.
                Assert.False(main.Join(500), "Main waits for the client");

                start.Set();
                Assert.True(main.Join(TimeSpan.FromSeconds(30)), "Main returns");
                Assert.Equal(0, result);
                Assert.Equal("Running", File.ReadAllText(alarm).Trim());
                // The manual-reset start event stays signalled until it is reset, so it is cleared
                // here before the handles close.
                start.Reset();
            }
        }
    }
}
