using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using SoldaTo.Installer.Offline;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SoldaTo.Tests
{
    /// <summary>
    /// What stubs/windows-host does for a start, done once for this test process: a registry and a
    /// Program Files folder of its own, stubs/ on PATH for sc, .NET Framework 4.8's registry entry,
    /// and a lowercase start folder that holds the installer's Files.
    /// </summary>
    static class WindowsHost
    {
        public const string UninstallKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\SoldaTo-Agent-Windows";
        public const string ServiceKey = "SYSTEM\\CurrentControlSet\\Services\\RaltezaPreviousVersionsService";

        public static readonly string Root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        public static readonly string ProgramFiles = Path.Combine(Root, "pf");
        public static readonly string AgentFolder = Path.Combine(ProgramFiles, "Dalradex", "SoldaTo-Agent-Windows");

        static WindowsHost()
        {
            string repository = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(repository, "SoldaTo.sln")))
                repository = Path.GetDirectoryName(repository.TrimEnd('/'));

            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            Environment.SetEnvironmentVariable("ProgramFiles(x86)", ProgramFiles);
            Environment.SetEnvironmentVariable("PATH", Path.Combine(repository, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH"));
            Registry.SetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full", "Release", 528040);

            string files = Path.Combine(Root, "start", "files");
            Directory.CreateDirectory(files);
            foreach (string file in Directory.GetFiles(Path.Combine(repository, "bin", "installer", "Files")))
                File.Copy(file, Path.Combine(files, Path.GetFileName(file)));
            Directory.SetCurrentDirectory(Path.Combine(Root, "start"));
        }

        /// <summary>
        /// A machine with nothing installed.
        /// </summary>
        public static void Reset()
        {
            if (Directory.Exists(ProgramFiles))
                Directory.Delete(ProgramFiles, true);
            Registry.LocalMachine.DeleteSubKeyTree(UninstallKey, false);
            Registry.LocalMachine.DeleteSubKeyTree(ServiceKey, false);
        }

        /// <summary>
        /// The installer's Main, as the program starts it.
        /// </summary>
        public static void RunInstaller(params string[] args)
        {
            typeof(Main).Assembly.EntryPoint.Invoke(null, new object[] { args });
        }

        /// <summary>
        /// A running process named as the client: a copy of sleep.
        /// </summary>
        public static Process StartClient()
        {
            string client = Path.Combine(Root, "SoldaTo.Client.Windows.Desktop");
            File.Copy("/bin/sleep", client, true);
            return Process.Start(client, "600");
        }

        /// <summary>
        /// Answers the next box with this title, from another thread, while the test waits in it.
        /// </summary>
        public static void Answer(string title, DialogResult result)
        {
            Thread answer = new Thread(() =>
            {
                while (true)
                {
                    try
                    {
                        foreach (Form form in Application.OpenForms)
                        {
                            if (form.Text == title && form.Visible)
                            {
                                form.Invoke(new Action(() => form.DialogResult = result));
                                return;
                            }
                        }
                    }
                    catch (InvalidOperationException) { }
                    Thread.Sleep(100);
                }
            });
            answer.IsBackground = true;
            answer.Start();
        }
    }
}
