/*
 * Drives installation and removal of the agent on this machine in two public steps plus a separate
 * Uninstall. The constructor derives every folder from the PathProgramFilesx86 root and the
 * assembly version. Packaged zips are read from installationFilesDirectory, copied into the
 * per-version temp folder and unpacked by the compress executable that CopyZip places there, so
 * CopyZip must run before any CopyAndUnzip. InstallStep1 ensures .NET Framework 4.5, stopping
 * early if that needs a reboot, then removes the previous version. InstallStep2 copies files, runs
 * configuration, registers the uninstaller and sets service recovery.
 */
using System;
using System.Windows.Forms;
using System.IO;
using Microsoft.Win32;
using System.Diagnostics;
using System.Reflection;

namespace SoldaTo.Installer.Offline.BLL
{
    /// <summary>
    /// Summary description for Installer.
    /// </summary>
    public class Installer
    {
        private string rootUrl;
        private string tempFolder;
        private string pathProgramFilesx86;

        /// <summary>
        /// raltezaClientFolder and programDataFolder are built from the same format and root, so
        /// both name the same folder.
        /// </summary>
        private string raltezaClientFolder;

        private bool is64Bit;
        private string pathSoldaToZipExe;

        private string pathLocalDataInstaller;

        private string programDataFolder;

        private string installationFilesDirectory;

        /// <summary>
        /// Standard input of the running uninstall tool; SoldaToUninstall sets it and the output
        /// handler uses it to send the answer to the tool's prompt.
        /// </summary>
        private StreamWriter processStreamWriter = null;
        private bool isSilent = false;

        /// <summary>
        /// isSilent decides whether the uninstall prompt is answered "Y" automatically or through a
        /// message box. pathProgramFilesx86 is set first because GetTempFolder,
        /// GetRaltezaClientFolder and GetInstallationFilesDirectory all read it.
        /// </summary>
        public Installer(bool IsSilent)
        {
            OS o = new OS();
            this.pathProgramFilesx86 = o.PathProgramFilesx86();
            this.is64Bit = o.Is64Bit;

            this.tempFolder = this.GetTempFolder();
            this.pathSoldaToZipExe = string.Format("{0}\\SoldaTo.Compress.exe", this.tempFolder);

            this.raltezaClientFolder = this.GetRaltezaClientFolder();
            this.programDataFolder = string.Format("{0}\\Dalradex\\SoldaTo-Agent-Windows", this.pathProgramFilesx86);

            this.installationFilesDirectory = this.GetInstallationFilesDirectory();

            this.isSilent = IsSilent;
        }

        /// <summary>
        /// Uses a Files subfolder of the current directory, so "C:\Setup" gives "c:\setup\files\",
        /// with a trailing backslash so file names can be appended directly. The path is
        /// lowercased, and a current directory under windows\system32 is replaced by the
        /// Installer\Files folder of the installed agent.
        /// </summary>
        private string GetInstallationFilesDirectory()
        {
            string aux = string.Format("{0}\\Files\\", Directory.GetCurrentDirectory());

            aux = aux.ToLower();

            if (aux.Contains("\\windows\\system32"))
            {
                aux = string.Format("{0}\\DALRADEX\\SoldaTo-Agent-Windows\\Installer\\Files\\", this.pathProgramFilesx86);
            }
            return aux;
        }

        public string GetVersion()
        {
            Assembly a = this.GetType().Assembly;
            Version v = a.GetName().Version;
            return v.ToString(3);
        }

        public string GetVersionDetails()
        {
            Assembly a = this.GetType().Assembly;
            Version v = a.GetName().Version;
            return v.ToString(4);
        }

        /// <summary>
        /// With uninstall set, deletes every subfolder of p one by one and ignores failures, so one
        /// locked folder does not stop the rest; files directly in p are kept. Otherwise only the
        /// desktop client subfolder is removed, and a failure there reaches RemoveFiles, which logs
        /// it.
        /// </summary>
        private void RemoveRaltezaDirectory(string p, bool uninstall)
        {
            if (uninstall)
            {
                if (Directory.Exists(p))
                {
                    DirectoryInfo d = new DirectoryInfo(p);
                    DirectoryInfo[] di = d.GetDirectories();

                    foreach (DirectoryInfo dii in di)
                    {
                        try
                        {
                            string dname = dii.FullName;
                            dii.Delete(true);
                            Trace.TraceInformation("RemoveRaltezaDirectory, removed: {0}", dname);
                        }
                        catch { }
                    }
                }
            }
            else
            {
                string dname = Path.Combine(p, "SoldaTo.Client.Windows.Desktop");
                if (Directory.Exists(dname))
                {
                    Directory.Delete(dname, true);
                    Trace.TraceInformation("RemoveRaltezaDirectory, removed: {0}", dname);
                }
            }
        }

        private void RemoveFiles(bool uninstall)
        {
            try
            {
                this.RemoveRaltezaDirectory(this.raltezaClientFolder, uninstall);
            }
            catch (Exception exc)
            {
                Log.LogException(exc);
            }
        }

        /// <summary>
        /// Runs the uninstall tool that CopyUninstall unpacked into the temp folder. Stdout is
        /// redirected and read line by line on another thread, so
        /// UninstallProcess_OutputDataReceived can reply through stdin while this thread waits. The
        /// writer is stored in processStreamWriter before reading starts, so the handler never sees
        /// it unset. Returns the tool's exit code.
        /// </summary>
        private int SoldaToUninstall()
        {
            string path = string.Format("{0}\\SoldaTo.Agent.Uninstall\\SoldaTo.Agent.Uninstall.exe", this.tempFolder);
            string args = "";
            Trace.TraceInformation("SoldaToAgentUninstall, path: {0}, args: {1}", path, args);
            Trace.Flush();

            using (Process UninstallProcess = new Process())
            {
                UninstallProcess.StartInfo.FileName = path;
                UninstallProcess.StartInfo.Arguments = args;
                UninstallProcess.StartInfo.CreateNoWindow = true;
                UninstallProcess.StartInfo.UseShellExecute = false;
                UninstallProcess.StartInfo.RedirectStandardOutput = true;
                UninstallProcess.StartInfo.RedirectStandardInput = true;
                UninstallProcess.OutputDataReceived += new DataReceivedEventHandler(UninstallProcess_OutputDataReceived);

                UninstallProcess.Start();
                this.processStreamWriter = UninstallProcess.StandardInput;
                UninstallProcess.BeginOutputReadLine();

                UninstallProcess.WaitForExit();
                if (this.processStreamWriter != null)
                {
                    this.processStreamWriter.Close();
                }

                Trace.TraceInformation("SoldaToUninstall, exitCode: {0}", UninstallProcess.ExitCode);

                return UninstallProcess.ExitCode;
            }
        }

        /// <summary>
        /// Reacts only to an output line that is exactly "kill". In silent mode it answers "Y";
        /// otherwise it shows an OK/Cancel box and writes "Y" for OK or "N" for Cancel. This runs
        /// on a different thread from the one waiting in SoldaToUninstall.
        /// </summary>
        private void UninstallProcess_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.Data) && (e.Data == "kill"))
            {
                if (this.isSilent)
                {
                    this.processStreamWriter.WriteLine("Y");
                    this.processStreamWriter.Close();
                }
                else 
                {
                    DialogResult res = MessageBox.Show("There are running SoldaTo Mapper Client Processes." + System.Environment.NewLine + "Click OK to terminate them.", "Terminate RALTEZA Mapper Client Processes", MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);

                    if (res == DialogResult.OK)
                    {
                        this.processStreamWriter.WriteLine("Y");
                    }
                    else if (res == DialogResult.Cancel)
                    {
                        this.processStreamWriter.WriteLine("N");
                    }
                    this.processStreamWriter.Close();
                }
            }
        }

        /// <summary>
        /// The uninstall tool must be unpacked before it runs, and files and the uninstaller
        /// registry entry are removed only when it exits with 0. Any other exit code throws, which
        /// InstallStep1 turns into an unsuccessful step.
        /// </summary>
        private void UninstallPreviousOnline(bool uninstall)
        {
            CopyUninstall();

            int exitCode = this.SoldaToUninstall();
            if (exitCode == 0)
            {
                this.RemoveFiles(uninstall);

                RegistryManager rm = new RegistryManager();
                rm.RemoveUninstaller();
            }
            else
            {
                throw new Exception("RALTEZA Agent processes still running");
            }
        }

        private void UninstallPreviousInstallShield()
        {
            RegistryManager rm = new RegistryManager();
            RegistryManager.ResponseSearchPreviousRaltezaInstallShield res = rm.SearchPreviousRaltezaInstallShield();
            if (res.Exists)
            {
                UninstallPreviousInstallShield(res.UninstallString);
            }
        }

        /// <summary>
        /// Runs MsiExec with the registered uninstall string minus its "MsiExec.exe" text plus
        /// /quiet, so "MsiExec.exe /X{id}" gives " /X{id} /quiet". It pumps window messages every
        /// 500 ms until the process exits. The removal is case-sensitive, so other casings stay in
        /// the arguments. Returns the exit code, or -1 for a null or empty string.
        /// </summary>
        private int UninstallPreviousInstallShield(string unistallString)
        {
            if (!String.IsNullOrEmpty(unistallString))
            {
                string path = "MsiExec.exe";
                string args = string.Format("{0} /quiet", unistallString.Replace(path, ""));

                Process P = new Process();
                P.StartInfo.FileName = path;
                P.StartInfo.Arguments = args;

                if (P.Start())
                {
                    do
                    {
                        if (!P.HasExited)
                        {
                            System.Windows.Forms.Application.DoEvents();
                        }
                    } while (!P.WaitForExit(500));
                }

                Trace.TraceInformation("UnistallPreviousInstallShield: {0} {1}, ExitCode: {2}", path, args, P.ExitCode);

                return P.ExitCode;
            }
            else
            {
                return -1;
            }
        }

        public void Uninstall(bool uninstall)
        {
            this.UninstallPreviousOnline(uninstall);
        }

        private string GetInstallerExe()
        {
            Assembly a = this.GetType().Assembly;

            string codeBase = a.CodeBase;
            Uri uri = new Uri(codeBase);

            Trace.TraceInformation("GetInstallerExe, asm.CodeBase: {0}, localPath: {1}", a.CodeBase, uri.LocalPath);

            return uri.LocalPath;
        }

        private void CreateDirectory(string path)
        {
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
        }

        private void CreateInitialDirectoryStructure()
        {
            this.CreateDirectory(this.tempFolder);
        }

        private void CreateDirectoryStructure()
        {
            this.CreateDirectory(string.Format("{0}\\Dalradex", this.pathProgramFilesx86));
            this.CreateDirectory(this.raltezaClientFolder);
            this.CreateDirectory(this.programDataFolder);

            this.CreateDirectory(this.programDataFolder + @"\Configuration");
            this.CreateDirectory(this.programDataFolder + @"\Uninstall");
            
            this.pathLocalDataInstaller = this.programDataFolder + @"\Installer";
            this.CreateDirectory(pathLocalDataInstaller);
            
            this.CreateDirectory(this.programDataFolder + @"\Temp");
        }

        private void DownloadAndUnzip(string url, string tempZipFile, string destinationDirectory)
        {
            DownloadAndUnzip(url, tempZipFile, destinationDirectory, null);
        }

        /// <summary>
        /// Copies fileName from installationFilesDirectory over tempZipFile when the source exists,
        /// then unzips tempZipFile with the compress executable. If the source is absent, whatever
        /// already sits at tempZipFile is unzipped.
        /// </summary>
        private void CopyAndUnzip(string fileName, string tempZipFile, string destinationDirectory, string tempUnzipDirectory)
        {
            string file = string.Format("{0}{1}", this.installationFilesDirectory, fileName);

            if (System.IO.File.Exists(file))
            {
                System.IO.File.Copy(file, tempZipFile, true);
            }
            else
            {
                file = string.Format("{0}\\{1}", this.tempFolder, fileName);
            }

            Zip unzip = new Zip(this.pathSoldaToZipExe);
            unzip.Unzip(tempZipFile, destinationDirectory, tempUnzipDirectory);
            
        }

        /// <summary>
        /// Unpacks only when Download reports success and the zip is present; a failed download
        /// causes no error here.
        /// </summary>
        private void DownloadAndUnzip(string url, string tempZipFile, string destinationDirectory, string tempUnzipDirectory)
        {
            Downloader downloader = new Downloader(url, tempZipFile);
            if (downloader.Download())
            {
                if (System.IO.File.Exists(tempZipFile))
                {
                    Zip unzip = new Zip(this.pathSoldaToZipExe);
                    unzip.Unzip(tempZipFile, destinationDirectory, tempUnzipDirectory);
                }
            }
        }

        /// <summary>
        /// Dots become dashes, so version 1.2.3 gives a folder name ending in "-1-2-3" under the
        /// agent's Temp folder, and each installer version gets its own folder.
        /// </summary>
        private string GetTempFolder()
        {
            string version = this.GetVersion().Replace(".", "-");

            return string.Format("{0}\\Dalradex\\SoldaTo-Agent-Windows\\Temp\\SoldaTo-Agent-Windows-{1}", this.pathProgramFilesx86, version);
        }

        private string GetRaltezaClientFolder()
        {
            return string.Format("{0}\\Dalradex\\SoldaTo-Agent-Windows", this.pathProgramFilesx86);
        }

        /// <summary>
        /// Must run before any CopyAndUnzip, which unzips with the executable copied here to
        /// pathSoldaToZipExe; an existing copy is overwritten.
        /// </summary>
        private void CopyZip()
        {
            ProgressBar.NextStep("Copying file - SoldaTo.Compress.exe");
            
            string file = string.Format("{0}{1}", this.installationFilesDirectory, "SoldaTo.Compress.exe");

            System.IO.File.Copy(file, string.Format("{0}\\SoldaTo.Compress.exe", this.tempFolder), true);
        }

        private void CopyUninstall()
        {
            ProgressBar.NextStep("Copying file - SoldaTo.Agent.Uninstall");
            this.CopyAndUnzip(
                "SoldaTo.Agent.Uninstall.zip",
                string.Format("{0}\\{1}", this.tempFolder, "SoldaTo.Agent.Uninstall.zip"),
                string.Format("{0}\\SoldaTo.Agent.Uninstall", this.tempFolder),
                null
            );
        }
        
        /// <summary>
        /// The folder tree is created first because pathLocalDataInstaller is assigned there and
        /// the copies below need it. The running executable is copied into the Installer folder,
        /// and InstallStep2 registers that copy as the uninstaller.
        /// </summary>
        private void CopyFiles()
        {
            this.CreateDirectoryStructure();

            ProgressBar.NextStep("Copying file - SoldaTo.Agent.Installer.Offline");
            File.Copy(this.GetInstallerExe(), string.Format("{0}\\SoldaTo.Agent.Installer.Offline.exe", this.pathLocalDataInstaller), true);

            ProgressBar.NextStep("Copying file - SoldaTo.PreviousVersions.Service");
            this.CopyAndUnzip(
                "SoldaTo.PreviousVersions.Service.zip", 
                string.Format("{0}\\{1}", this.tempFolder, "SoldaTo.PreviousVersions.Service.zip"),
                string.Format("{0}\\SoldaTo.PreviousVersions.Service", this.raltezaClientFolder),
                string.Format("{0}\\SoldaTo.PreviousVersions.Service", this.tempFolder)
            );

            ProgressBar.NextStep("Copying file - SoldaTo.Agent.Configuration");
            this.CopyAndUnzip(
                "SoldaTo.Agent.Configuration.zip",
                string.Format("{0}\\{1}", this.tempFolder, "SoldaTo.Agent.Configuration.zip"),
                string.Format("{0}\\Configuration", this.raltezaClientFolder),
                string.Format("{0}\\SoldaTo.Agent.Configuration", this.tempFolder)
            );
        }
        
        public struct InstallStep1Reponse
        {
            public bool RebootRequiredToContinueInstallation;
            public bool InstallStepFinishedSuccesfully;
        }

        /// <summary>
        /// The result's fields start false. If installing the framework needs a reboot, the rest is
        /// skipped and only RebootRequiredToContinueInstallation is set. Otherwise the step reports
        /// success when removing the previous version does not throw.
        /// </summary>
        public InstallStep1Reponse InstallStep1()
        {
            InstallStep1Reponse resInstallStep1 = new InstallStep1Reponse();

            this.CreateInitialDirectoryStructure();
            
            ProgressBar.NextStep("Installing .NET framework 4.5");
            NetFramework net = new NetFramework();
            if (!net.InstallNet45Full(this.tempFolder).RebootRequired)
            {
                this.CopyZip();

                ProgressBar.NextStep("Uninstalling old version");
                try
                {
                    this.Uninstall(false);
                    resInstallStep1.InstallStepFinishedSuccesfully = true;
                }
                catch (Exception)
                {
                    resInstallStep1.InstallStepFinishedSuccesfully = false;
                }
            }
            else
            {
                resInstallStep1.RebootRequiredToContinueInstallation = true;
            }

            return resInstallStep1;
        }

        public struct InstallStep2Reponse
        {
            public bool RebootRequiredAfterInstallation;
            public bool Success;
        }

        /// <summary>
        /// Configuration runs after CopyFiles because it starts the configuration executable those
        /// copies unpack. Success and the reboot flag come from Configure, but the uninstaller
        /// entry and service recovery are set either way. Exceptions from copying or from
        /// SetRecoveryOptions reach the caller.
        /// </summary>
        public InstallStep2Reponse InstallStep2()
        {
            InstallStep2Reponse resInstallStep2 = new InstallStep2Reponse();

            ProgressBar.NextStep("Unregister RALTEZA Windows Client from Windows startup");
            RegistryManager rm = new RegistryManager();
            rm.RemoveRaltezaFromStartup();

            ProgressBar.NextStep("Copying files");
            this.CopyFiles();

            ConfigurationManager conf = new ConfigurationManager(this.raltezaClientFolder);
            ConfigurationManager.ConfigureResponse res = conf.Configure();
            resInstallStep2.RebootRequiredAfterInstallation = res.RebootRequired;
            resInstallStep2.Success = res.Success;

            ProgressBar.NextStep("Updating system");
            rm = new RegistryManager();
            string file = string.Format("{0}\\SoldaTo.Agent.Installer.Offline.exe", this.pathLocalDataInstaller);
            rm.CreateUninstaller(file);

            SetRecoveryOptions("RaltezaPreviousVersionsService");

            return resInstallStep2;
        }

        /// <summary>
        /// Calls sc failure on the service so it restarts 60000 ms (60 s) after a failure, with
        /// reset= 0; sc requires the space after each "=". A nonzero exit code is logged and thrown
        /// as InvalidOperationException.
        /// </summary>
        private void SetRecoveryOptions(string serviceName)

        {
            using (var process = new Process())

            {
                var startInfo = process.StartInfo;
                startInfo.FileName = "sc";
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;

                
                startInfo.Arguments = $"failure \"{serviceName}\" reset= 0 actions= restart/60000";

                process.Start();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    Log.LogException("Error setting recovery options of RaltezaPreviousVersionsService");
                    throw new InvalidOperationException();

                }
            }
        }

    }
}
