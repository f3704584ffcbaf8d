// Stand-in for SoldaTo.Agent.Configuration.exe, which this repository does not have. The installer
// runs it with -configure -withoutRebootMessageBox. It registers RaltezaPreviousVersionsService
// when the service's files are in place beside its own folder (exit code 0); without them it
// fails (exit code 2).
using System;
using System.IO;
using Microsoft.Win32;

namespace SoldaTo.Agent.Configuration
{
    class Program
    {
        static int Main(string[] args)
        {
            string serviceFolder = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location), "..", "SoldaTo.PreviousVersions.Service"));
            if (!Directory.Exists(serviceFolder) || Directory.GetFiles(serviceFolder).Length == 0)
            {
                Console.Error.WriteLine("Service files not found: {0}", serviceFolder);
                return 2;
            }

            using (RegistryKey key = Registry.LocalMachine.CreateSubKey("SYSTEM\\CurrentControlSet\\Services\\RaltezaPreviousVersionsService"))
            {
                key.SetValue("ImagePath", serviceFolder);
            }
            return 0;
        }
    }
}
