/*
 * Runs the external extractor as a child process, waits for it and turns a non-zero exit code into
 * an exception. Extraction first deletes its target folder. Merging into a folder that must keep
 * other files therefore goes through the temporary directory and then a recursive copy, which
 * overwrites files of the same name and leaves all other files as they are.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace SoldaTo.Installer.Offline.BLL
{
    /// <summary>
    /// Unzips an archive with SoldaTo.Compress.exe.
    /// </summary>
    public class Zip
    {
        private string pathSoldaToZipExe;

        public Zip(string pathSoldaToZipExe)
        {
            this.pathSoldaToZipExe = pathSoldaToZipExe;
        }

        /// <summary>
        /// With a tempUnzipDirectory the archive is unzipped there and its files are copied over
        /// destinationDirectory; with null it is unzipped straight into destinationDirectory.
        /// </summary>
        public void Unzip(string zipFile, string destinationDirectory, string tempUnzipDirectory)
        {
            if (tempUnzipDirectory == null)
            {
                this.Extract(zipFile, destinationDirectory);
            }
            else
            {
                this.Extract(zipFile, tempUnzipDirectory);
                this.CopyDirectory(tempUnzipDirectory, destinationDirectory);
            }
        }

        private void Extract(string zipFile, string directory)
        {
            // ExtractToDirectory refuses files that exist, so the target is emptied first.
            if (Directory.Exists(directory))
                Directory.Delete(directory, true);

            using (Process ZipProcess = new Process())
            {
                ZipProcess.StartInfo.FileName = this.pathSoldaToZipExe;
                // Both paths are quoted so that a path with spaces stays one argument.
                ZipProcess.StartInfo.Arguments = string.Format("\"{0}\" \"{1}\"", zipFile, directory);
                ZipProcess.StartInfo.CreateNoWindow = true;
                ZipProcess.StartInfo.UseShellExecute = false;

                ZipProcess.Start();
                // Blocks until the extractor exits; ExitCode can only be read after that.
                ZipProcess.WaitForExit();

                Trace.TraceInformation("Unzip: {0} -> {1}, exitCode: {2}", zipFile, directory, ZipProcess.ExitCode);
                if (ZipProcess.ExitCode != 0)
                {
                    throw new Exception(string.Format("Unzip failed: {0}", zipFile));
                }
            }
        }

        private void CopyDirectory(string sourceDirectory, string destinationDirectory)
        {
            // Creates the destination one level at a time as the recursion descends; a folder that
            // already exists is accepted.
            Directory.CreateDirectory(destinationDirectory);

            foreach (string file in Directory.GetFiles(sourceDirectory))
            {
                // Overwrite is true, so a file from the archive replaces the file of the same
                // name, while files found only in the destination stay, as kept.txt does in the
                // tests.
                File.Copy(file, Path.Combine(destinationDirectory, Path.GetFileName(file)), true);
            }
            foreach (string directory in Directory.GetDirectories(sourceDirectory))
            {
                this.CopyDirectory(directory, Path.Combine(destinationDirectory, Path.GetFileName(directory)));
            }
        }
    }
}
