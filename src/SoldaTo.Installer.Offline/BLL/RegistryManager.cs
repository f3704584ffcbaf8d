/*
 * Reads and writes keys under HKLM and HKCU through Microsoft.Win32.Registry. Each call opens and
 * disposes its own keys, so no state is kept between calls. The Uninstall entry is written under
 * one fixed subkey name and deleted as a whole tree. The search walks the Uninstall subkeys and
 * stops at the first match. Changes made and the search result are written to Trace.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;

namespace SoldaTo.Installer.Offline.BLL
{
    /// <summary>
    /// The installer's registry entries: Windows startup, the Uninstall entry, and the search for
    /// an InstallShield install of an older version.
    /// </summary>
    public class RegistryManager
    {
        private const string RunKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run";
        private const string UninstallKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
        private const string ClientStartupName = "SoldaTo.Client.Windows.Desktop";
        private const string UninstallerName = "SoldaTo-Agent-Windows";

        /// <summary>
        /// Result of SearchPreviousRaltezaInstallShield: when nothing matches, it keeps its
        /// defaults, Exists false and UninstallString null.
        /// </summary>
        public struct ResponseSearchPreviousRaltezaInstallShield
        {
            public bool Exists;
            public string UninstallString;
        }

        public void RemoveRaltezaFromStartup()
        {
            // A Run value may sit in either hive, so both are checked; a missing key or value in
            // one of them is skipped.
            this.RemoveRaltezaFromStartup(Registry.LocalMachine);
            this.RemoveRaltezaFromStartup(Registry.CurrentUser);
        }

        private void RemoveRaltezaFromStartup(RegistryKey root)
        {
            // The key is opened writable because DeleteValue needs that, and the value is read
            // first because DeleteValue throws for a value that is absent.
            using (RegistryKey key = root.OpenSubKey(RunKey, true))
            {
                if (key != null && key.GetValue(ClientStartupName) != null)
                {
                    key.DeleteValue(ClientStartupName);
                    Trace.TraceInformation("RemoveRaltezaFromStartup, removed: {0}\\{1}", key.Name, ClientStartupName);
                }
            }
        }

        public void CreateUninstaller(string file)
        {
            // CreateSubKey opens the key if it already exists, so a reinstall overwrites these
            // values in place.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(string.Format("{0}\\{1}", UninstallKey, UninstallerName)))
            {
                key.SetValue("DisplayName", "SoldaTo Agent for Windows");
                key.SetValue("DisplayVersion", this.GetType().Assembly.GetName().Version.ToString(3));
                key.SetValue("Publisher", "Dalradex");
                // The path is quoted so that spaces under Program Files keep it one argument;
                // /uninstallprompt is the switch the tests pass to the installer to uninstall.
                key.SetValue("UninstallString", string.Format("\"{0}\" /uninstallprompt", file));
            }
            Trace.TraceInformation("CreateUninstaller, file: {0}", file);
        }

        public void RemoveUninstaller()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(UninstallKey, true))
            {
                if (key != null)
                {
                    // With false, a missing subkey is not an error, so a second removal does
                    // nothing.
                    key.DeleteSubKeyTree(UninstallerName, false);
                    Trace.TraceInformation("RemoveUninstaller, removed: {0}", UninstallerName);
                }
            }
        }

        /// <summary>
        /// An Uninstall entry whose DisplayName contains RALTEZA and whose UninstallString runs
        /// MsiExec.exe.
        /// </summary>
        public ResponseSearchPreviousRaltezaInstallShield SearchPreviousRaltezaInstallShield()
        {
            ResponseSearchPreviousRaltezaInstallShield res = new ResponseSearchPreviousRaltezaInstallShield();

            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(UninstallKey))
            {
                if (key != null)
                {
                    foreach (string name in key.GetSubKeyNames())
                    {
                        using (RegistryKey entry = key.OpenSubKey(name))
                        {
                            // Convert.ToString turns a missing value (null) into an empty string,
                            // so Contains never sees null; both matches are case-sensitive.
                            string displayName = Convert.ToString(entry.GetValue("DisplayName"));
                            string uninstallString = Convert.ToString(entry.GetValue("UninstallString"));
                            if (displayName.Contains("RALTEZA") && uninstallString.Contains("MsiExec.exe"))
                            {
                                res.Exists = true;
                                res.UninstallString = uninstallString;
                                // The first match wins, and later entries are not looked at.
                                break;
                            }
                        }
                    }
                }
            }
            Trace.TraceInformation("SearchPreviousRaltezaInstallShield, exists: {0}, uninstallString: {1}", res.Exists, res.UninstallString);

            return res;
        }
    }
}
