/*
 * Makes sure .NET Framework 4.5 or later is present. InstallNet45Full checks the registry and,
 * only when the framework is missing, downloads the full installer into the given folder, runs it
 * quietly without a restart and reports whether its exit code asks for a reboot.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace SoldaTo.Installer.Offline.BLL
{
    public class NetFramework
    {
        public struct InstallNetResponse
        {
            public bool RebootRequired;
            public int ExitCode;
        }

        /// <summary>
        /// Reads the Version and Release values of the v4 Full key; a missing Release counts as 0,
        /// and only a release of 378389 or more counts as installed. Any exception while reading is
        /// logged and treated as not installed.
        /// </summary>
        private bool InstalledNet45Full()
        {
            try
            {
                bool res = false;

                string keyname = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full";

                object value = Registry.GetValue(keyname, "Version", null);
                string version = "";
                if (value != null)
                {
                    version = value.ToString();
                }

                value = Registry.GetValue(keyname, "Release", null);
                long release = 0;
                if (value != null)
                {
                    release = Convert.ToInt64(value);
                }

                res = (release >= 378389);
                Trace.TraceInformation("InstalledNet45Full, detected version: {0}, detected release:  {1}, .NET Framework 4.5 Full: {2}", version, release, res);

                return res;
            }
            catch (Exception exc)
            {
                Log.LogException(exc);

                return false;
            }
        }

        /// <summary>
        /// Downloads synchronously over any existing file of that name; a failure throws out of
        /// InstallNet45Full.
        /// </summary>
        private void Download(string fileName)
        {
            string site = "https://download.microsoft.com/download/b/a/4/ba4a7e71-2906-4b2d-a0e1-80cf16844f5f/dotnetfx45_full_x86_x64.exe";
            using (WebClient client = new WebClient())
                client.DownloadFile(site, fileName);
            Trace.TraceInformation("Download: {0}, downloaded: {1}", fileName, File.Exists(fileName));
        }

        /// <summary>
        /// Runs the installer with quiet, no-restart switches and waits in 500 ms slices, pumping
        /// window messages between them so the interface stays responsive.
        /// </summary>
        private int Install(string fileName)
        {
            string parameters = " /q /norestart";

            using (System.Diagnostics.Process P = new Process())
            {
                P.StartInfo.FileName = fileName;
                P.StartInfo.Arguments = parameters;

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

                Trace.TraceInformation("Install: {0}, ExitCode: {1}", fileName, P.ExitCode);

                return P.ExitCode;
            }
        }

        /// <summary>
        /// ExitCode stays -1 when nothing was installed. Exit codes 1641 and 3010 set
        /// RebootRequired; any other code, including a failure, does not.
        /// </summary>
        public InstallNetResponse InstallNet45Full(string tempFolder)
        {
            InstallNetResponse res = new InstallNetResponse();
            res.ExitCode = -1;

            if (!this.InstalledNet45Full())
            {
                string fileName = string.Format("{0}\\dotnetfx45_full_x86_x64.exe", tempFolder);

                this.Download(fileName);

                res.ExitCode = this.Install(fileName);

                res.RebootRequired = ((res.ExitCode == 1641) || (res.ExitCode == 3010));
            }
            else
            {
                res.RebootRequired = false;
            }

            return res;
        }
    }
}
