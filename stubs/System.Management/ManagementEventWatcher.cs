// Stand-in for System.Management, the framework's access to Windows Management Instrumentation
// (WMI), of which 001 uses only the watcher of power events; Mono's has no WMI behind it. Here an
// event comes from outside the running process: a file dropped into the folder that the
// environment variable MANAGEMENT_EVENTS names, named after the event class of the watcher's query
// (such as Win32_PowerManagementEvent) and holding the event's properties, one a line, as
// Name=Value (such as EventType=4). A started watcher of that class raises it to EventArrived and
// removes the file; a stopped or disposed one raises nothing.
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace System.Management
{
    /// <summary>An event query, here given by the name of its event class.</summary>
    public class WqlEventQuery
    {
        public WqlEventQuery(string eventClassName)
        {
            EventClassName = eventClassName;
        }

        internal string EventClassName { get; }
    }

    public class PropertyData
    {
        internal PropertyData(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }

    public class ManagementBaseObject
    {
        internal ManagementBaseObject(IReadOnlyDictionary<string, PropertyData> properties)
        {
            Properties = properties;
        }

        public IReadOnlyDictionary<string, PropertyData> Properties { get; }
    }

    public class EventArrivedEventArgs : EventArgs
    {
        internal EventArrivedEventArgs(ManagementBaseObject newEvent)
        {
            NewEvent = newEvent;
        }

        public ManagementBaseObject NewEvent { get; }
    }

    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    public class ManagementEventWatcher : IDisposable
    {
        const int PollMilliseconds = 200;
        readonly WqlEventQuery query;
        Timer poll;

        public ManagementEventWatcher(WqlEventQuery query)
        {
            this.query = query;
        }

        public event EventArrivedEventHandler EventArrived;

        public void Start()
        {
            lock (this)
                poll = poll ?? new Timer(Poll, null, PollMilliseconds, PollMilliseconds);
        }

        public void Stop()
        {
            lock (this)
            {
                poll?.Dispose();
                poll = null;
            }
        }

        public void Dispose() => Stop();

        void Poll(object state)
        {
            string folder = Environment.GetEnvironmentVariable("MANAGEMENT_EVENTS");
            if (string.IsNullOrEmpty(folder) || !Monitor.TryEnter(this))
                return;
            try
            {
                string file = Path.Combine(folder, query.EventClassName);
                // Not once stopped, and not a file written in the last moment, which may not hold
                // all its properties yet.
                if (poll == null || !File.Exists(file) ||
                    DateTime.UtcNow - File.GetLastWriteTimeUtc(file) < TimeSpan.FromMilliseconds(PollMilliseconds))
                    return;
                var properties = new Dictionary<string, PropertyData>(StringComparer.OrdinalIgnoreCase);
                foreach (string line in File.ReadAllLines(file))
                {
                    int equals = line.IndexOf('=');
                    if (equals > 0)
                        properties[line.Substring(0, equals).Trim()] = new PropertyData(line.Substring(equals + 1).Trim());
                }
                File.Delete(file);
                EventArrived?.Invoke(this, new EventArrivedEventArgs(new ManagementBaseObject(properties)));
            }
            catch (IOException)
            {
                // Another watcher of the same class took the event first.
            }
            finally
            {
                Monitor.Exit(this);
            }
        }
    }
}
