/*
 * Passes a single argument to one call on a WindowsService bound to
 * RaltezaPreviousVersionsService; check and start print the bool they return, while stop prints
 * nothing of its own.
 */
using System;
using System.Diagnostics;
using ObriBex.BLL;

namespace ObriBex.BLL.Example
{
    /// <summary>
    /// check, start or stop the RaltezaPreviousVersionsService through WindowsService, printing its
    /// result and its traces.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            Trace.Listeners.Add(new ConsoleTraceListener());
            WindowsService service = new WindowsService(WindowsService.RaltezaService.RaltezaPreviousVersionsService);

            // Any argument count other than one becomes the empty string, so it reaches the usage
            // line, as an unknown word does.
            switch (args.Length == 1 ? args[0] : "")
            {
                case "check":
                    Console.WriteLine(service.Check());
                    break;
                case "start":
                    Console.WriteLine(service.Start());
                    break;
                case "stop":
                    service.Stop();
                    break;
                default:
                    Console.WriteLine("Usage: ObriBex.BLL.Example.exe check|start|stop");
                    break;
            }
        }
    }
}
