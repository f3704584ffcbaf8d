/*
 * Runs the offline installer end to end on the simulated host. Each test starts from
 * WindowsHost.Reset, which the constructor calls because xUnit creates a new instance for every
 * test. Each test drives the installer's Main or a BLL class, then inspects files, registry keys
 * and processes. The tests run one after another because WindowsHost turns off parallelization,
 * and they all share one registry and one Program Files folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace SoldaTo.Tests
{
    public class InstallerTests
    {
        public InstallerTests()
        {
            WindowsHost.Reset();
        }

        [Fact]
        public void SilentInstall_EndsTheClientWithoutAsking_AndPutsTheAgentInPlace()
        {
            Process client = WindowsHost.StartClient();

            WindowsHost.RunInstaller("/q");

            // The client is a copy of sleep running for 600 seconds, so an exit within five
            // seconds can only come from the installer ending it, and no box is answered in this
            // test.
            Assert.True(client.WaitForExit(5000));
            string folder = WindowsHost.AgentFolder;
            Assert.True(File.Exists(Path.Combine(folder, "Configuration", "SoldaTo.Agent.Configuration.exe")));
            Assert.True(File.Exists(Path.Combine(folder, "SoldaTo.PreviousVersions.Service", "SoldaTo.PreviousVersions.Service.txt")));
            string installer = Path.Combine(folder, "Installer", "SoldaTo.Agent.Installer.Offline.exe");
            Assert.True(File.Exists(installer));
            // The log file is named by the current date in yyyyMMdd form.
            string log = Path.Combine(folder, "Installer", "Logs", string.Format("Log_Agent_{0:yyyyMMdd}.txt", DateTime.Now));
            Assert.Contains("Configure, Success: True", File.ReadAllText(log));
            string uninstallString = (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\" + WindowsHost.UninstallKey, "UninstallString", null);
            // Backslashes in the stored string are turned into slashes so that it compares with
            // the path built here by Path.Combine.
            Assert.Equal(string.Format("\"{0}\" /uninstallprompt", installer), uninstallString.Replace('\\', '/'));
            Assert.NotNull(Registry.LocalMachine.OpenSubKey(WindowsHost.ServiceKey));
        }

        [Fact]
        public void Uninstall_AfterAnInstall_RemovesTheAgentAndItsUninstallEntry()
        {
            WindowsHost.RunInstaller("/q");

            WindowsHost.RunInstaller("/uninstallprompt");

            // AgentFolder itself must still exist, or GetDirectories throws; only its subfolders
            // have to be gone.
            Assert.Empty(Directory.GetDirectories(WindowsHost.AgentFolder));
            Assert.Null(Registry.LocalMachine.OpenSubKey(WindowsHost.UninstallKey));
        }

        [Fact]
        public void DeclinedTerminate_EndsStep1Unsuccessfully_AndLeavesTheClientRunning()
        {
            Process client = WindowsHost.StartClient();
            // Answer is set up before InstallStep1 because that call blocks in the box until the
            // background thread sets Cancel.
            WindowsHost.Answer("Terminate RALTEZA Mapper Client Processes", DialogResult.Cancel);

            Installer.Offline.BLL.Installer.InstallStep1Reponse res = new Installer.Offline.BLL.Installer(false).InstallStep1();

            Assert.False(res.InstallStepFinishedSuccesfully);
            // The client has to survive the declined prompt, so the test ends it itself.
            Assert.False(client.HasExited);
            client.Kill();
        }

        [Fact]
        public void Download_IsTrueOnlyForAFileThatArrived()
        {
            string work = Path.Combine(WindowsHost.Root, "download");
            Directory.CreateDirectory(work);
            File.WriteAllText(Path.Combine(work, "payload.zip"), "payload");
            File.WriteAllText(Path.Combine(work, "missing-md5.txt"), "0");

            // Local paths are passed through Uri.AbsoluteUri, so the Downloader receives file
            // URLs; a source that does not exist makes Download return false rather than throw.
            Assert.True(new Installer.Offline.BLL.Downloader(new Uri(Path.Combine(work, "payload.zip")).AbsoluteUri, Path.Combine(work, "copy.zip")).Download());
            Assert.False(new Installer.Offline.BLL.Downloader(new Uri(Path.Combine(work, "missing.zip")).AbsoluteUri, Path.Combine(work, "lost.zip")).Download());
        }

        [Fact]
        public void Zip_PutsAnArchiveOverAnEarlierCopy()
        {
            string work = Path.Combine(WindowsHost.Root, "zip");
            Directory.CreateDirectory(Path.Combine(work, "source", "sub"));
            File.WriteAllText(Path.Combine(work, "source", "a.txt"), "new");
            File.WriteAllText(Path.Combine(work, "source", "sub", "b.txt"), "new");
            string archive = Path.Combine(work, "archive.zip");
            ZipFile.CreateFromDirectory(Path.Combine(work, "source"), archive);
            string destination = Path.Combine(work, "destination");
            Directory.CreateDirectory(destination);
            File.WriteAllText(Path.Combine(destination, "a.txt"), "old");
            File.WriteAllText(Path.Combine(destination, "kept.txt"), "old");
            string temp = Path.Combine(work, "temp");
            Installer.Offline.BLL.Zip zip = new Installer.Offline.BLL.Zip(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SoldaTo.Compress.exe"));

            // The second unzip over the same temp folder checks that a run can delete that folder
            // and use it again.
            zip.Unzip(archive, destination, temp);
            zip.Unzip(archive, destination, temp);

            Assert.Equal("new", File.ReadAllText(Path.Combine(destination, "a.txt")));
            Assert.Equal("new", File.ReadAllText(Path.Combine(destination, "sub", "b.txt")));
            Assert.Equal("old", File.ReadAllText(Path.Combine(destination, "kept.txt")));
            File.WriteAllText(Path.Combine(work, "broken.zip"), "not an archive");
            // A file that is not a zip makes the extractor exit non-zero, which Zip turns into a
            // plain Exception; Assert.Throws requires that exact type and not a subclass.
            Assert.Throws<Exception>(() => zip.Unzip(Path.Combine(work, "broken.zip"), destination, null));
        }
    }
}
