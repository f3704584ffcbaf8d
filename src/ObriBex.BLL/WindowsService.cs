/*
 * Controls one named Windows service through ServiceController: the constructor maps an enum value
 * to the service name, and Check, Start and Stop each open their own controller for it. Start and
 * Stop call Check first, so nothing is attempted when the service is not installed. Start retries
 * and returns whether the service reached Running; Stop waits for Stopped and returns nothing.
 */
using System;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Management;
using System.Diagnostics;


namespace ObriBex.BLL
{
    public class WindowsService
    {
        /// <summary>
        /// Set only by the constructor; an enum value with no case leaves it null.
        /// </summary>
        private string ServiceName;

        public enum RaltezaService
        {
          RaltezaPreviousVersionsService
        }

        public WindowsService(RaltezaService s)
        {
          switch(s)
          {
            case RaltezaService.RaltezaPreviousVersionsService:
              this.ServiceName = "RaltezaPreviousVersionsService";
              break;
          }
        }

        public bool Check()
        {
            bool available = false;
            using (ServiceController sc = new ServiceController(this.ServiceName))
            {
              try
              {
                // Reading ServiceName queries the service manager, which throws when the service
                // is not installed; the catch turns that into false.
                available = string.Compare( sc.ServiceName, this.ServiceName, true ) == 0;
              }
              catch ( Exception )
              {
                available = false;
              }
            }
            if ( available == false )
            {
              Trace.TraceWarning( "WindowsService, Check, Service not found: {0}", this.ServiceName);
            }
            Trace.TraceInformation("WindowsService, Check, name: {0}, available: {1}", this.ServiceName, available );
            return available;
        }

        public bool Start()
        {
            bool started = false;
            if( Check() == true )
            {
                using (ServiceController sc = new ServiceController(this.ServiceName))
                if (sc.Status == ServiceControllerStatus.Stopped)
                {
                    Exception lastEx = null;
                    int ctr = 0;
                    // Up to three attempts; each failed attempt overwrites lastEx, so only the
                    // last exception is logged.
                    while( started == false && ctr < 3 )
                    {
                      ctr++;

                      try
                      {
                        sc.Start();
                        TimeSpan timeout = new TimeSpan(0, 2, 0);
                        // A service not Running within two minutes throws here, and the loop tries
                        // again.
                        sc.WaitForStatus(ServiceControllerStatus.Running, timeout);
                        started = true;
                      }
                      catch (Exception ex)
                      {
                        lastEx = ex;
                      }
                    }
                    if ( started == false && lastEx != null )
                    {
                      string err = string.Format( "WindowsService, Start, Error on start service {0}, message: {1}, Source: {2}, StackTrace: {3}", 
                        this.ServiceName, lastEx.Message, lastEx.Source, lastEx.StackTrace );
                      Trace.TraceError( err );
                      SoldaTo.Installer.Offline.BLL.Log.LogException( lastEx );
                    }
                }
            }
            if ( started == true )
            {
              Trace.TraceInformation("WindowsService, Start, Service started: {0}", this.ServiceName);
            }
            return started;
        }

        public void Stop()
        {
          if( Check() == true )
          {
                using (ServiceController sc = new ServiceController(this.ServiceName))
                if (sc.Status == ServiceControllerStatus.Running)
                {
                  sc.Stop();
                  TimeSpan timeout = new TimeSpan(0, 1, 0);
                  // Waits at most one minute; a timeout exception is not caught here and reaches
                  // the caller.
                  sc.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                  Trace.TraceInformation("WindowsService, Stop, Service stopped: {0}", this.ServiceName);
                }
          }
        }
    }
}
