// Stand-in for Windows' service manager, as System.ServiceProcess.ServiceController reaches it:
// Mono's ServiceController is not implemented off Windows. ObriBex.BLL compiles this file only
// there. A service is installed when its key under HKLM SYSTEM\CurrentControlSet\Services exists;
// the stand-in keeps the service's status under that key.
using System;
using System.ServiceProcess;
using System.Threading;
using Microsoft.Win32;

namespace ObriBex.BLL
{
    public class ServiceController : System.ComponentModel.Component
    {
        private string name;

        public ServiceController(string name)
        {
            this.name = name;
        }

        private RegistryKey OpenServiceKey(bool writable)
        {
            RegistryKey key = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\" + this.name, writable);
            if (key == null)
                throw new InvalidOperationException(string.Format("Service {0} was not found on computer '.'.", this.name));
            return key;
        }

        public string ServiceName
        {
            get
            {
                using (RegistryKey key = this.OpenServiceKey(false))
                    return this.name;
            }
        }

        public ServiceControllerStatus Status
        {
            get
            {
                using (RegistryKey key = this.OpenServiceKey(false))
                    return (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), (string)key.GetValue("Status", "Stopped"));
            }
            private set
            {
                using (RegistryKey key = this.OpenServiceKey(true))
                    key.SetValue("Status", value.ToString());
            }
        }

        public void Start()
        {
            // Sets Running at once, even for a service that already runs; the Windows
            // ServiceController.Start returns while the service is still starting and throws
            // InvalidOperationException for a running service.
            this.Status = ServiceControllerStatus.Running;
        }

        public void Stop()
        {
            this.Status = ServiceControllerStatus.Stopped;
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime end = DateTime.Now + timeout;
            while (this.Status != desiredStatus)
            {
                if (DateTime.Now >= end)
                    throw new System.ServiceProcess.TimeoutException("Time out has expired and the operation has not been completed.");
                Thread.Sleep(250);
            }
        }
    }
}
