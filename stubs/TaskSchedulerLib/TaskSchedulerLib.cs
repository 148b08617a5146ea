// Stand-in for TaskSchedulerLib, the wrapper over the Windows Task Scheduler that 004 and 005 use.
// It does the scheduler's bookkeeping for real: each task is one file in a folder, named by the
// environment variable TASKSCHEDULERLIB_STORE (default: TaskSchedulerLib under the user's local
// application data). Save writes the file, Tasks reads the folder back and Delete removes it.
// Running a task at logon is the Windows host's part, and is not rebuilt here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace TaskSchedulerLib
{
    /// <summary>Task flags; the two tools spell them differently, so each pair shares one value.</summary>
    [Flags]
    public enum TaskFlags
    {
        Interactive = 0x1,
        TASK_FLAG_INTERACTIVE = Interactive,
        RunOnlyIfLoggedOn = 0x2000,
        TASK_FLAG_RUN_ONLY_IF_LOGGED_ON = RunOnlyIfLoggedOn
    }

    public class Scheduler
    {
        public Scheduler()
        {
            string folder = Environment.GetEnvironmentVariable("TASKSCHEDULERLIB_STORE");
            if (string.IsNullOrEmpty(folder))
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TaskSchedulerLib");
            Tasks = new TaskList(Directory.CreateDirectory(folder).FullName);
        }

        public TaskList Tasks { get; }
    }

    /// <summary>The stored tasks, read from the folder each time they are enumerated.</summary>
    public class TaskList : IEnumerable
    {
        readonly string folder;

        internal TaskList(string folder) { this.folder = folder; }

        internal string PathOf(string name) => Path.Combine(folder, name + ".job");

        /// <summary>A name that is already stored is refused with ArgumentException.</summary>
        public Task NewTask(string name)
        {
            if (File.Exists(PathOf(name)))
                throw new ArgumentException("A task named '" + name + "' already exists.", nameof(name));
            return new Task(this, name);
        }

        public void Delete(string name)
        {
            if (!File.Exists(PathOf(name)))
                throw new ArgumentException("No task named '" + name + "'.", nameof(name));
            File.Delete(PathOf(name));
        }

        public IEnumerator GetEnumerator()
        {
            string[] files = Directory.GetFiles(folder, "*.job");
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string file in files)
                yield return Task.Load(this, file);
        }
    }

    public class Task
    {
        readonly TaskList owner;
        string accountName = "";

        internal Task(TaskList owner, string name)
        {
            this.owner = owner;
            Name = name;
        }

        public string Name { get; }
        public string ApplicationName { get; set; } = "";
        public string Parameters { get; set; } = "";
        public string Comment { get; set; } = "";
        public string Creator { get; set; } = "";
        public string WorkingDirectory { get; set; } = "";
        public TaskFlags Flags { get; set; }
        public bool Hidden { get; set; }
        public int IdleWaitMinutes { get; set; }
        public int IdleWaitDeadlineMinutes { get; set; }
        public TimeSpan MaxRunTime { get; set; }
        public ProcessPriorityClass Priority { get; set; } = ProcessPriorityClass.Normal;
        public TriggerList Triggers { get; } = new TriggerList();

        /// <summary>A null password keeps no password: the task runs only in the user's session.</summary>
        public void SetAccountInformation(string accountName, string password)
        {
            // Only the account name is kept and saved; the password argument is ignored in this
            // stub, whereas the Windows Task Scheduler stores the credentials it is given along
            // with the task.
            this.accountName = accountName;
        }

        public void Save()
        {
            var text = new StringBuilder();
            foreach (KeyValuePair<string, string> field in Fields())
                text.Append(field.Key).Append('=').Append(field.Value).Append('\n');
            foreach (Trigger trigger in Triggers)
                text.Append("Trigger=").Append(trigger.GetType().Name).Append('\n');
            File.WriteAllText(owner.PathOf(Name), text.ToString());
        }

        internal static Task Load(TaskList owner, string file)
        {
            var task = new Task(owner, Path.GetFileNameWithoutExtension(file));
            foreach (string line in File.ReadAllLines(file))
            {
                int split = line.IndexOf('=');
                if (split < 0) continue;
                string value = line.Substring(split + 1);
                switch (line.Substring(0, split))
                {
                    case "ApplicationName": task.ApplicationName = value; break;
                    case "Parameters": task.Parameters = value; break;
                    case "Comment": task.Comment = value; break;
                    case "Creator": task.Creator = value; break;
                    case "WorkingDirectory": task.WorkingDirectory = value; break;
                    case "AccountName": task.accountName = value; break;
                    case "Flags": task.Flags = (TaskFlags)Enum.Parse(typeof(TaskFlags), value); break;
                    case "Hidden": task.Hidden = bool.Parse(value); break;
                    case "IdleWaitMinutes": task.IdleWaitMinutes = int.Parse(value); break;
                    case "IdleWaitDeadlineMinutes": task.IdleWaitDeadlineMinutes = int.Parse(value); break;
                    case "MaxRunTime": task.MaxRunTime = TimeSpan.Parse(value); break;
                    case "Priority": task.Priority = (ProcessPriorityClass)Enum.Parse(typeof(ProcessPriorityClass), value); break;
                    case "Trigger": task.Triggers.Add(Trigger.Create(value)); break;
                }
            }
            return task;
        }

        IEnumerable<KeyValuePair<string, string>> Fields()
        {
            yield return new KeyValuePair<string, string>("ApplicationName", ApplicationName);
            yield return new KeyValuePair<string, string>("Parameters", Parameters);
            yield return new KeyValuePair<string, string>("Comment", Comment);
            yield return new KeyValuePair<string, string>("Creator", Creator);
            yield return new KeyValuePair<string, string>("WorkingDirectory", WorkingDirectory);
            yield return new KeyValuePair<string, string>("AccountName", accountName);
            yield return new KeyValuePair<string, string>("Flags", Flags.ToString());
            yield return new KeyValuePair<string, string>("Hidden", Hidden.ToString());
            yield return new KeyValuePair<string, string>("IdleWaitMinutes", IdleWaitMinutes.ToString());
            yield return new KeyValuePair<string, string>("IdleWaitDeadlineMinutes", IdleWaitDeadlineMinutes.ToString());
            yield return new KeyValuePair<string, string>("MaxRunTime", MaxRunTime.ToString());
            yield return new KeyValuePair<string, string>("Priority", Priority.ToString());
        }

        public override string ToString()
        {
            var text = new StringBuilder("Task: " + Name);
            foreach (KeyValuePair<string, string> field in Fields())
                text.Append("\n  ").Append(field.Key).Append(": ").Append(field.Value);
            return text.ToString();
        }
    }

    public class TriggerList : IEnumerable
    {
        readonly List<Trigger> triggers = new List<Trigger>();

        public int Add(Trigger trigger)
        {
            triggers.Add(trigger);
            return triggers.Count - 1;
        }

        public IEnumerator GetEnumerator() => triggers.GetEnumerator();
    }

    public abstract class Trigger
    {
        internal static Trigger Create(string kind)
        {
            if (kind == nameof(OnLogonTrigger))
                return new OnLogonTrigger();
            throw new ArgumentException("Unknown trigger '" + kind + "'.", nameof(kind));
        }

        public override string ToString() => "Trigger: " + GetType().Name;
    }

    /// <summary>Starts the task when the user logs on.</summary>
    public class OnLogonTrigger : Trigger
    {
        public override string ToString() => "Trigger: Run at user logon";
    }
}
