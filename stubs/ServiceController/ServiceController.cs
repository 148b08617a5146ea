// Stand-in for the Windows service control manager as System.ServiceProcess.ServiceController
// reaches it, of which 007 uses only the stop and start of a service by its name; Mono's has
// nothing behind it on Linux. Its assembly is named ServiceController, so that it stands beside
// the framework's System.ServiceProcess, whose ServiceBase mono-service needs. Here a service is
// installed when a file named after it is in the folder that the environment variable
// SERVICECONTROLLER_SERVICES names, holding its status, Running or Stopped. Running or stopping a
// real process is the Windows host's part, and is not rebuilt.
using System.IO;
using System.Threading;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped,
        Running
    }

    /// <summary>Thrown when a service does not reach a status within the time given.</summary>
    public class TimeoutException : SystemException
    {
        public TimeoutException(string message) : base(message)
        {
        }
    }

    public class ServiceController
    {
        readonly string name;

        public ServiceController(string name)
        {
            this.name = name;
        }

        public string DisplayName => name;

        public bool CanStop => Status() == ServiceControllerStatus.Running;

        public void Stop() => Change(ServiceControllerStatus.Running, ServiceControllerStatus.Stopped, "stop");

        public void Start() => Change(ServiceControllerStatus.Stopped, ServiceControllerStatus.Running, "start");

        /// <summary>Nothing is cached here: each read goes to the service's file.</summary>
        public void Refresh()
        {
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime end = DateTime.UtcNow + timeout;
            while (Status() != desiredStatus)
            {
                if (DateTime.UtcNow >= end)
                    throw new TimeoutException("Service " + name + " did not reach " + desiredStatus + " within " + timeout);
                Thread.Sleep(100);
            }
        }

        string StatusFile()
        {
            string folder = Environment.GetEnvironmentVariable("SERVICECONTROLLER_SERVICES");
            string file = string.IsNullOrEmpty(folder) ? null : Path.Combine(folder, name);
            if (file == null || !File.Exists(file))
                throw new InvalidOperationException("Service " + name + " was not found");
            return file;
        }

        ServiceControllerStatus Status() =>
            (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), File.ReadAllText(StatusFile()).Trim(), true);

        void Change(ServiceControllerStatus from, ServiceControllerStatus to, string operation)
        {
            if (Status() != from)
                throw new InvalidOperationException("Cannot " + operation + " service " + name + ": it is not " + from);
            File.WriteAllText(StatusFile(), to + "\n");
        }
    }
}
