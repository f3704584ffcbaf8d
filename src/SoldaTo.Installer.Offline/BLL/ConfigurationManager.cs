/*
 * Runs the configuration executable in the Configuration subfolder of the client folder given to
 * the constructor and turns its exit code into a success and reboot result. Configure is the entry
 * point: it updates the progress message, then calls StartConfiguration with fixed switches, which
 * blocks until the child process exits. Exit code 0 means success, 1 means success with a reboot,
 * and any other code means failure.
 */
using System.Diagnostics;

namespace SoldaTo.Installer.Offline.BLL
{
    /// <summary>
    /// Summary description for Configuration.
    /// </summary>
    public class ConfigurationManager
    {
        private string raltezaClientFolder;

        public ConfigurationManager(string raltezaClientFolder)
        {
            this.raltezaClientFolder = raltezaClientFolder;
        }

        /// <summary>
        /// Blocks the calling thread until the child exits, with no window and no shell, and
        /// returns its exit code; if the executable is missing, Process.Start throws to the caller.
        /// </summary>
        private int StartConfiguration(string args)
        {
            string path = string.Format("{0}\\Configuration\\SoldaTo.Agent.Configuration.exe", this.raltezaClientFolder);
            Trace.TraceInformation("StartConfiguration, path: {0}, args: {1}", path, args);

            using (Process ConfigProcess = new Process())
            {
                ConfigProcess.StartInfo.FileName = path;
                ConfigProcess.StartInfo.Arguments = args;
                ConfigProcess.StartInfo.CreateNoWindow = true;
                ConfigProcess.StartInfo.UseShellExecute = false;

                ConfigProcess.Start();
                ConfigProcess.WaitForExit();

                return ConfigProcess.ExitCode;
            }
        }

        /// <summary>
        /// Both flags default to false, so any exit code other than 0 or 1 reads as a failure
        /// without a reboot.
        /// </summary>
        public struct ConfigureResponse
        {
            public bool Success;
            public bool RebootRequired;
        }

        /// <summary>
        /// Runs SoldaTo.Agent.Configuration without a reboot prompt
        /// </summary>
        /// <returns>
        /// whether it succeeded and whether a reboot is required
        /// </returns>
        public ConfigureResponse Configure()
        {
            ConfigureResponse res = new ConfigureResponse();
            res.Success = false;
            res.RebootRequired = false;

            ProgressBar.UpdateMessage("Configuring RALTEZA software");

            int exitCode = StartConfiguration("-configure -withoutRebootMessageBox");
            if (exitCode == 0)
            {
                res.Success = true;
            }
            else if (exitCode == 1)
            {
                res.Success = true;
                res.RebootRequired = true;
            }
            Trace.TraceInformation("Configure, Success: {0}, RebootRequired: {1}, exitCode: {2}", res.Success, res.RebootRequired, exitCode);

            return res;
        }
    }
}
