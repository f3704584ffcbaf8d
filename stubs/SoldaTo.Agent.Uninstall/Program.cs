// Stand-in for SoldaTo.Agent.Uninstall.exe, the previous version's uninstaller, which this
// repository does not have. It asks before ending the client's processes, then removes the
// service's registration.
using System;
using System.Diagnostics;
using Microsoft.Win32;

namespace SoldaTo.Agent.Uninstall
{
    class Program
    {
        static int Main(string[] args)
        {
            Process[] clients = Process.GetProcessesByName("SoldaTo.Client.Windows.Desktop");
            if (clients.Length > 0)
            {
                Console.WriteLine("kill");
                if (Console.ReadLine() != "Y")
                {
                    return 1;
                }
                foreach (Process client in clients)
                {
                    client.Kill();
                    client.WaitForExit();
                }
            }

            Registry.LocalMachine.DeleteSubKeyTree("SYSTEM\\CurrentControlSet\\Services\\RaltezaPreviousVersionsService", false);
            return 0;
        }
    }
}
