/*
 * Tests WindowsService before and after an install and captures Trace output in a StringWriter to
 * find its not-found message.
 */
using System.Diagnostics;
using System.IO;
using ObriBex.BLL;
using Xunit;

namespace SoldaTo.Tests
{
    public class WindowsServiceTests
    {
        [Fact]
        public void ServiceIsFoundAfterAnInstall_AndStartsOnlyFromStopped()
        {
            WindowsHost.Reset();
            StringWriter trace = new StringWriter();
            TextWriterTraceListener listener = new TextWriterTraceListener(trace);
            Trace.Listeners.Add(listener);
            WindowsService service = new WindowsService(WindowsService.RaltezaService.RaltezaPreviousVersionsService);
            try
            {
                Assert.False(service.Check());
                Assert.False(service.Start());
                // Flush moves buffered text into the StringWriter before it is read.
                listener.Flush();
                Assert.Contains("Service not found: RaltezaPreviousVersionsService", trace.ToString());

                WindowsHost.RunInstaller("/q");

                Assert.True(service.Check());
                Assert.True(service.Start());
                // A second Start on a running service gives false, and after Stop it gives true
                // again.
                Assert.False(service.Start());
                service.Stop();
                Assert.True(service.Start());
            }
            finally
            {
                // The listener is removed even when an assert fails, because Trace.Listeners is
                // shared by the whole process.
                Trace.Listeners.Remove(listener);
            }
        }
    }
}
