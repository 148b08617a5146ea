/*
 * Checks how 006 creates, saves, copies, deletes and parses its configuration file. Each test
 * points the static Utils.ConfigurationFilePath at a fresh temporary folder. Because that path is
 * static, and the accelerometer tests change the console and environment variables, test
 * parallelization is disabled for the whole assembly by the attribute below. Results are read back
 * either by loading the configuration again or by deserializing the file directly, so the checks
 * cover what is on disk and not only what is in memory.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using AntiTheft.Utilities;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlwaysAware.Tests
{
    /// <summary>006: the configuration file and the rules the service reads it by.</summary>
    public class ConfigurationTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "aw-config-" + Guid.NewGuid().ToString("N"));

        public ConfigurationTests()
        {
            Directory.CreateDirectory(folder);
            Utils.ConfigurationFilePath = Path.Combine(folder, "AWConfiguration.xml");
        }

        public void Dispose() => Directory.Delete(folder, true);

        static string Status(ATConfiguration c) => c.AntiTheftConfiguration.SystemOptionSettings.BootAlarmStatus.value;

        [Fact]
        public void MissingFileIsCreatedWithDefaultsAndAnExistingOneIsReadBack()
        {
            // The file does not exist yet, so loading it must create it with default values: the
            // boot alarm DISABLED and the low sensitivity equal to Utils.AccelSensitivityLow.
            ATConfiguration config = Utils.GetATConfigurationObject();
            Assert.True(config.exists());
            Assert.Equal("DISABLED", Status(config));
            Assert.Equal(Utils.AccelSensitivityLow, config.AntiTheftConfiguration.ShockDetectionSettings.LowSensitivity.valueObject);

            ATConfiguration changed = config.copy();
            changed.AntiTheftConfiguration.SystemOptionSettings.BootAlarmStatus.value = "ARMED";
            Assert.True(changed.save());
            // A fresh load has to find the saved ARMED value, which shows that save wrote to disk.
            Assert.Equal("ARMED", Status(Utils.GetATConfigurationObject()));

            Assert.True(changed.delete());
            Assert.False(changed.exists());
            // Deleting a file that is already gone still returns true.
            Assert.True(changed.delete());
        }

        [Fact]
        public void SavesFromSeveralThreadsAtOnceAllSucceedAndLeaveAWholeFile()
        {
            ATConfiguration config = Utils.GetATConfigurationObject();
            string[] statuses = { "ARMED", "DISARMED", "TRIGGERED", "USERARMED" };
            // There are 4 statuses × 25 = 100 slots. Thread t fills slots t, t+4, t+8 and so on;
            // thread 1, for example, takes 1, 5, …, 97. Every slot therefore belongs to exactly
            // one thread, and no two threads write the same slot.
            var saved = new bool[statuses.Length * 25];
            var threads = new Thread[statuses.Length];
            for (int t = 0; t < threads.Length; t++)
            {
                // The loop variable t is a single variable shared by all the lambdas, so it is
                // copied into first; otherwise the threads would see whatever value t has when
                // they run.
                int first = t;
                ATConfiguration copy = config.copy();
                copy.AntiTheftConfiguration.SystemOptionSettings.BootAlarmStatus.value = statuses[t];
                // Even-numbered threads call save and odd-numbered threads call create, so the two
                // calls race against each other on the same file.
                threads[t] = new Thread(() => { for (int i = first; i < saved.Length; i += statuses.Length) saved[i] = first % 2 == 0 ? copy.save() : copy.create(); });
            }
            foreach (Thread thread in threads) thread.Start();
            foreach (Thread thread in threads) thread.Join();

            Assert.All(saved, Assert.True);
            // After all the writes, the file must still deserialize as a whole and hold one of the
            // four statuses.
            var reread = (ATConfiguration)Utils.DeserializeObject(new FileInfo(Utils.ConfigurationFilePath), typeof(ATConfiguration));
            Assert.Contains(Status(reread), statuses);
        }

        [Fact]
        public void CorruptFileIsDeletedAndRebuiltWithDefaults()
        {
            // The XML is cut off partway through. Loading it must delete the file and write the
            // defaults again, and the reread from disk checks the rebuilt file.
            File.WriteAllText(Utils.ConfigurationFilePath, "<AlwaysAwareConfiguration><broken");
            Assert.Equal("DISABLED", Status(Utils.GetATConfigurationObject()));
            var reread = (ATConfiguration)Utils.DeserializeObject(new FileInfo(Utils.ConfigurationFilePath), typeof(ATConfiguration));
            Assert.Equal("DISABLED", Status(reread));
        }

        [Fact]
        public void CopyIsDeep()
        {
            ATConfiguration original = Utils.GetATConfigurationObject();
            ATConfiguration copy = original.copy();
            copy.AntiTheftConfiguration.SystemOptionSettings.BootAlarmStatus.value = "TRIGGERED";
            copy.AntiTheftConfiguration.ShockDetectionSettings.HiSensitivity.value = "1.5";
            Assert.Equal("DISABLED", Status(original));
            Assert.Equal(Utils.AccelSensitivityHigh, original.AntiTheftConfiguration.ShockDetectionSettings.HiSensitivity.valueObject);
            // The setting's type is kept as the string typeof(float).ToString() gives, while its
            // value is changed as text.
            Assert.Equal(typeof(float).ToString(), copy.AntiTheftConfiguration.ShockDetectionSettings.HiSensitivity.type);
        }

        [Fact]
        public void ValueObjectConvertsByTheStoredType()
        {
            CultureInfo saved = Thread.CurrentThread.CurrentCulture;
            // de-DE uses a comma as its decimal separator, so parsing "0.65" by the current
            // culture would not give 0.65. The assertion therefore shows that the value is parsed
            // without regard to the current culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(0.65f, new ConfigurationSetting("0.65", typeof(float)).valueObject);
            }
            finally
            {
                // The culture is restored in finally so that a failed assertion does not leave
                // other tests running under de-DE.
                Thread.CurrentThread.CurrentCulture = saved;
            }
            Assert.Equal(100000, new ConfigurationSetting("100000", typeof(int)).valueObject);
            Assert.Equal(true, new ConfigurationSetting("True", typeof(bool)).valueObject);

            // Assert.Throws<Exception> matches the exact type, so an unsupported type must raise a
            // plain Exception, not a subclass.
            Exception badType = Assert.Throws<Exception>(() => new ConfigurationSetting("x", typeof(Guid)).valueObject);
            Assert.Contains("invalid type", badType.Message);
            Assert.Throws<FormatException>(() => new ConfigurationSetting("many", typeof(int)).valueObject);
        }

        [Fact]
        public void WaitToLoadTimesOutOnALockedFile()
        {
            string path = Utils.ConfigurationFilePath;
            // A missing file gives FileNotFoundException rather than a wait.
            Assert.Throws<FileNotFoundException>(() => Utils.WaitToLoad(path, 1000));
            File.WriteAllText(path, "x");
            // FileShare.None blocks every other open of the file until the using block ends, so
            // WaitToLoad runs out its 1000 ms.
            using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                Exception timeout = Assert.Throws<Exception>(() => Utils.WaitToLoad(path, 1000));
                Assert.StartsWith("File Access Timeout", timeout.Message);
            }
            // Once the lock is released, the same call has to succeed.
            Utils.WaitToLoad(path, 1000);
        }

        [Fact]
        public void SerializeAndDeserializeObject()
        {
            string path = Path.Combine(folder, "setting.xml");
            // An empty path returns false rather than throwing.
            Assert.False(Utils.SerializeObject("", new ConfigurationSetting("x")));
            Assert.True(Utils.SerializeObject(path, new ConfigurationSetting("12", typeof(int))));
            var fromFile = (ConfigurationSetting)Utils.DeserializeObject(new FileInfo(path), typeof(ConfigurationSetting));
            Assert.Equal(12, fromFile.valueObject);

            var fromText = (ConfigurationSetting)Utils.DeserializeObject(File.ReadAllText(path), typeof(ConfigurationSetting));
            Assert.Equal("12", fromText.value);
            // Empty text deserializes to null.
            Assert.Null(Utils.DeserializeObject("", typeof(ConfigurationSetting)));
        }
    }
}
