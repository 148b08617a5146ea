/*
 * Runs the accelerometer interop and XLRMTest's test cases against sample files, and checks what
 * they print. Each test instance makes its own temporary folder and points the HIDACCEL_SAMPLES
 * and HIDACCEL_CALIBRATION environment variables at files inside it. It also routes Console.Out
 * into a synchronized StringWriter, because the engine's output and the event callbacks can come
 * from other threads. A test writes its samples first, then runs a case and searches the captured
 * text. Environment variables and the console belong to the whole process, so these tests rely on
 * the assembly-wide DisableTestParallelization set in ConfigurationTests.cs.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using HidAccelerometer;
using XLRMTest;
using Xunit;

namespace AlwaysAware.Tests
{
    /// <summary>003 and 008: the accelerometer's interop over its native stand-in, and XLRMTest's tests.</summary>
    public class AccelerometerTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "aw-accel-" + Guid.NewGuid().ToString("N"));
        readonly TextWriter savedOut = Console.Out;
        readonly StringWriter output = new StringWriter();

        public AccelerometerTests()
        {
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("HIDACCEL_SAMPLES", Path.Combine(folder, "samples.txt"));
            Environment.SetEnvironmentVariable("HIDACCEL_CALIBRATION", Path.Combine(folder, "calibration"));
            Console.SetOut(TextWriter.Synchronized(output));
        }

        /// <summary>
        /// Put the console back before deleting the folder, so later output never lands in this
        /// instance's writer.
        /// </summary>
        public void Dispose()
        {
            Console.SetOut(savedOut);
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Each line is one sample of three numbers, and the engine polls them in order.
        /// </summary>
        void Samples(string lines) => File.WriteAllText(Path.Combine(folder, "samples.txt"), lines);

        /// <summary>
        /// The engine must report 0 for success. The returned text is everything this instance has
        /// captured so far, not just this run's output.
        /// </summary>
        string RunTest(int test)
        {
            using (var engine = new MTestEngine())
                Assert.Equal(0, engine.Run(test, 1));
            return output.ToString();
        }

        [Fact]
        public void Test0PrintsTheGForceOfEachPoll()
        {
            Samples("0 0 1\n0 0 1.5\n");
            string text = RunTest(0);
            Assert.Contains("g-force: [1.000000]", text);
            Assert.Contains("g-force: [1.500000]", text);
        }

        [Fact]
        public void Test1PrintsTheRawAxesOfEachPoll()
        {
            Samples("0.5 0 1\n");
            // The expected counts fit 2048 plus 1024 per unit of the sample: 0.5 gives 2560, 0
            // gives 2048 and 1 gives 3072.
            Assert.Contains("X: [2560] Y: [2048] Z: [3072]", RunTest(1));
        }

        [Fact]
        public void Test2SetsAndReadsBackInsensitivity()
        {
            // 2 is the default Insensitivity in XLRMTestSettings, so the value read back must
            // match the value that was set.
            Assert.Contains("Get insensitivity = 2", RunTest(2));
        }

        [Fact]
        public void Test3SetsAndReadsBackWakeInsensitivity()
        {
            // 10 is the default WakeInsensitivity in XLRMTestSettings.
            Assert.Contains("Get WakeInsensitivity = 10", RunTest(3));
        }

        [Fact]
        public void Test4PrintsAnEventOnlyForSamplesBeyondTheInsensitivity()
        {
            // Of the three samples, only 1.5 should produce an event. Its Z count of 3584 follows
            // the same scale as above (2048 + 1536).
            Samples("0 0 1.5\n0 0 1.01\n0 0 1\n");
            string text = RunTest(4);
            Assert.Contains("Event g-force: [1.500000] X: [2048] Y: [2048] Z: [3584]", text);
            Assert.DoesNotContain("Event g-force: [1.010000]", text);
            Assert.DoesNotContain("Event g-force: [1.000000]", text);
        }

        [Fact]
        public void ProgramRejectsAnUnknownTestAndABadArgument()
        {
            // The entry point is invoked by reflection so that its exit code can be checked. "-9"
            // names no test case, "3" lacks the dash, and "-x" is not a number, and each must give
            // -1.
            MethodInfo main = typeof(MTestEngine).Assembly.EntryPoint;
            Assert.Equal(-1, main.Invoke(null, new object[] { new[] { "-9" } }));
            Assert.Equal(-1, main.Invoke(null, new object[] { new[] { "3" } }));
            Assert.Equal(-1, main.Invoke(null, new object[] { new[] { "-x" } }));
            Assert.Contains("Unknown test case", output.ToString());
        }

        [Fact]
        public void EventProviderAddsAndRemovesSinksAndReleasesTheConnectionPointWithTheLast()
        {
            Samples("0 0 1.5\n");
            var accelerometer = new AccelerometerClass();
            var provider = new IAccelerometerEvent_EventProvider(accelerometer);
            IAccelerometerEvent_Event events = provider;
            int first = 0, second = 0;
            // Interlocked is used because the handlers run on the provider's threads while the
            // test reads the counters.
            IAccelerometerEvent_ReadingEventHandler onFirst = r => Interlocked.Increment(ref first);
            IAccelerometerEvent_ReadingEventHandler onSecond = r => Interlocked.Increment(ref second);
            accelerometer.RegisterForMotion();

            events.Reading += onFirst;
            events.Reading += onSecond;
            // The test depends on timing: half a second is left for several polls to reach both
            // sinks.
            Thread.Sleep(500);
            Assert.True(first > 0 && second > 0);

            events.Reading -= onFirst;
            // The pause lets any callback already in flight finish, so the snapshot taken next is
            // stable before the check that the count stays still.
            Thread.Sleep(300);
            int firstAfterRemove = first, secondBefore = second;
            Thread.Sleep(500);
            Assert.Equal(firstAfterRemove, first);
            Assert.True(second > secondBefore);

            // The last sink gone, the connection point is released, and a new sink finds it again.
            events.Reading -= onSecond;
            events.Reading += onFirst;
            Thread.Sleep(500);
            Assert.True(first > firstAfterRemove);

            // After Dispose, and once a callback in flight has settled, no sink may be called
            // again.
            provider.Dispose();
            Thread.Sleep(300);
            int firstAfterDispose = first;
            Thread.Sleep(500);
            Assert.Equal(firstAfterDispose, first);
        }
    }
}
