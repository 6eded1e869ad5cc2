// Stands in for the Service Control Manager as System.ServiceProcess (ServiceController,
// ServiceControllerStatus, TimeoutException) shows it; only the members ServicesHelper calls.
// State: HKLM\SYSTEM\CurrentControlSet\Services\<name>. A key is an installed service; its values:
// ServiceName (the name as given: Mono lower-cases key names), Status (a ServiceControllerStatus
// name; none = Stopped), ImagePath and ObjectName (set by the installutil stand-in), DeleteFlag
// (set by the sc stand-in on a service that was still running).
// A control is carried out at once from a settled state (Start: Stopped -> Running; Stop: Running
// or Paused -> Stopped) and refused from the other settled state, as the SCM refuses it; a pending
// service (its process has not reported) stays as it is, so WaitForStatus times out.
using System.Threading;
using Microsoft.Win32;

namespace System.ServiceProcess
{
    /// <summary>The states of a service.</summary>
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    /// <summary>Thrown when WaitForStatus does not see the status within its timeout.</summary>
    [Serializable]
    public class TimeoutException : SystemException
    {
        public TimeoutException(string message) : base(message)
        {
        }
    }

    /// <summary>A Windows service, as the Service Control Manager keeps it.</summary>
    public class ServiceController
    {
        private const string ServicesKey = @"SYSTEM\CurrentControlSet\Services";

        public ServiceController(string name)
        {
            ServiceName = name;
        }

        /// <summary>The name of the service.</summary>
        public string ServiceName { get; }

        /// <summary>The current status, read from the service's key.</summary>
        public ServiceControllerStatus Status
        {
            get
            {
                using (RegistryKey key = Open(false))
                {
                    return (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), (string)key.GetValue("Status", "Stopped"));
                }
            }
        }

        /// <summary>The installed services.</summary>
        public static ServiceController[] GetServices()
        {
            using (RegistryKey services = Registry.LocalMachine.CreateSubKey(ServicesKey))
            {
                string[] names = services.GetSubKeyNames();
                ServiceController[] controllers = new ServiceController[names.Length];
                for (int i = 0; i < names.Length; i++)
                {
                    using (RegistryKey service = services.OpenSubKey(names[i]))
                    {
                        controllers[i] = new ServiceController((string)service.GetValue("ServiceName", names[i]));
                    }
                }
                return controllers;
            }
        }

        /// <summary>Starts a stopped service.</summary>
        public void Start()
        {
            Control(ServiceControllerStatus.Running, "Cannot start service {0} on computer '.'.", ServiceControllerStatus.Stopped);
        }

        /// <summary>Stops a running or paused service; removes it when sc marked it for deletion.</summary>
        public void Stop()
        {
            Control(ServiceControllerStatus.Stopped, "Cannot stop {0} service on computer '.'.", ServiceControllerStatus.Running, ServiceControllerStatus.Paused);
            bool markedForDeletion;
            using (RegistryKey key = Open(false))
            {
                markedForDeletion = Equals(key.GetValue("DeleteFlag"), 1);
            }
            if (markedForDeletion)
            {
                Registry.LocalMachine.DeleteSubKeyTree(ServicesKey + @"\" + ServiceName);
            }
        }

        /// <summary>Waits until the service has the status; throws TimeoutException after the timeout.</summary>
        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime start = DateTime.UtcNow;
            while (Status != desiredStatus)
            {
                if (DateTime.UtcNow - start > timeout)
                {
                    throw new TimeoutException("Time out has expired and the operation has not been completed.");
                }
                Thread.Sleep(250);
            }
        }

        private void Control(ServiceControllerStatus target, string refused, params ServiceControllerStatus[] from)
        {
            ServiceControllerStatus status = Status;
            if (Array.IndexOf(from, status) >= 0)
            {
                using (RegistryKey key = Open(true))
                {
                    key.SetValue("Status", target.ToString());
                }
            }
            else if (status == ServiceControllerStatus.Stopped || status == ServiceControllerStatus.Running || status == ServiceControllerStatus.Paused)
            {
                throw new InvalidOperationException(string.Format(refused, ServiceName));
            }
        }

        private RegistryKey Open(bool writable)
        {
            RegistryKey key = Registry.LocalMachine.OpenSubKey(ServicesKey + @"\" + ServiceName, writable);
            if (key == null)
            {
                throw new InvalidOperationException(string.Format("Service {0} was not found on computer '.'.", ServiceName));
            }
            return key;
        }
    }
}
