/*
 * Reads the /q and /uninstallprompt switches and sets up a trace log file. It then either
 * uninstalls with the progress bar disabled or runs the Main form, shown normally or through
 * SilentInstall when /q is given. The log sits in a Logs folder created level by level under the
 * PathProgramFilesx86 root and is named after today's date in yyyyMMdd form, so runs on the same
 * day share one file. Errors after logging is ready are logged, set exit code 1 and are shown
 * unless silent.
 */
using System;
using System.IO;
using System.Windows.Forms;

using System.Diagnostics;

namespace SoldaTo.Installer.Offline
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            // Read before the outer try so both handlers can use it to choose between logging and
            // a message box.
            bool silentInstall = ArgsHaveParam(args, "/q");
            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                BLL.OS Os = new BLL.OS();
                string pathProgramFilesx86 = Os.PathProgramFilesx86();
                string logPath = string.Format("{0}\\Dalradex", pathProgramFilesx86);
                if (!Directory.Exists(logPath)) Directory.CreateDirectory(logPath);
                logPath += "\\SoldaTo-Agent-Windows";
                if (!Directory.Exists(logPath)) Directory.CreateDirectory(logPath);
                logPath += "\\Installer";
                if (!Directory.Exists(logPath)) Directory.CreateDirectory(logPath);
                logPath += "\\Logs";
                if (!Directory.Exists(logPath)) Directory.CreateDirectory(logPath);

                string logTraceFile = string.Format("{0}\\Log_Agent_{1}.txt", logPath, DateTime.Now.ToString("yyyyMMdd"));
                TextWriterTraceListener myTextListener = new TextWriterTraceListener(logTraceFile, "myListener");
                // TraceOptions.DateTime adds the time to each entry written through
                // TraceInformation and TraceError.
                myTextListener.TraceOutputOptions = TraceOptions.DateTime;
                Trace.Listeners.Add(myTextListener);

                Trace.TraceInformation("SoldaTo Agent Installer {0}", typeof(Program).Assembly.GetName().Version);
                Trace.Flush();

                try
                {
                    bool uninstall = ArgsHaveParam(args, "/uninstallprompt");
                    if (uninstall)
                    {
                        BLL.ProgressBar.Enabled = false;
                        Trace.TraceInformation("Uninstall");
                        BLL.Installer p = new BLL.Installer(silentInstall);
                        p.Uninstall(true);
                    }
                    else
                    {
                        BLL.ProgressBar.Enabled = true;
                        Main f = new Main(silentInstall);
                        f.LogPath = logPath;
                        if (silentInstall)
                        {
                            f.SilentInstall();
                        }
                        else
                        {
                            Application.Run(f);
                        }
                    }
                }
                catch (Exception ex)
                {
                    BLL.Log.LogException(ex);
                    Environment.ExitCode = 1;
                    if (!silentInstall)
                    {
                        MessageBox.Show(string.Format("Exception message: {0}", ex.Message), "Unexpected error", MessageBoxButtons.OK);
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the inner handler, such as creating the log folders or
                // file; in silent mode the error still goes to Log.
                if (silentInstall)
                {
                    BLL.Log.LogException(ex);
                }
                else
                {
                    MessageBox.Show(string.Format("Exception message: {0}", ex.Message), "Unexpected error", MessageBoxButtons.OK);
                }
            }
            finally
            {
                Trace.Flush();
            }
        }

        /// <summary>
        /// Compares each argument, lowercased, against param, so param must be given in lower case;
        /// "/Q" on the command line matches "/q".
        /// </summary>
        private static bool ArgsHaveParam(string[] args, string param)
        {
            bool res = false;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].ToLower() == param)
                {
                    res = true;
                    break;
                }
            }

            return res;
        }

        /// <summary>
        /// Returns the argument after the first one that, lowercased, equals param, or an empty
        /// string when param is absent.
        /// </summary>
        private static string ArgsGetParamValue(string[] args, string param)
        {
            string res = "";
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].ToLower() == param)
                {
                    res = args[i + 1];
                    break;
                }
            }

            return res;
        }
    }
}
