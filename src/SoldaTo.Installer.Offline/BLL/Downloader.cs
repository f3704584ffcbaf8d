/*
 * Downloads one URL to a local path and reuses an existing local copy when its MD5 matches a text
 * checksum published next to the URL. Download retries an attempt that ended in a transfer error.
 * Each attempt in _download starts WebClient.DownloadFileAsync, then polls every 500 ms, pumping
 * window messages, until the completion handler sets FileDownloaded. The handlers and the polling
 * loop share the three result flags and progressPercentage, which are reset before each transfer,
 * and both check OutstandingOperation.CancelRequest to cancel the transfer. Progress text goes to
 * ProgressBar and failures go to Log.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using System.Diagnostics;

namespace SoldaTo.Installer.Offline.BLL
{
    /// <summary>
    /// Downloads a file and checks it against its published checksum.
    /// </summary>
    public class Downloader
    {
        private string url;
        private string localFile;

        /// <summary>
        /// These flags are written by WebClient_DownloadFileCompleted and read by the polling loop
        /// in _download; FileDownloaded means the transfer finished in any way, including with an
        /// error or a cancellation.
        /// </summary>
        private bool FileDownloaded = false;
        private bool FileDownloadCancelled = false;
        private bool FileDownloadError = false;

        private int progressPercentage = 0;

        public Downloader(string url, string localFile)
        {
            this.url = url;
            this.localFile = localFile;
        }

        /// <summary>
        /// Hashes the whole file and returns the hash as uppercase hex, two characters per byte, so
        /// a 16-byte MD5 gives a 32-character string.
        /// </summary>
        private string Md5Checksum(string filename)
        {
            string md5 = "";

            using (MD5 md5Instance = MD5.Create())
            {
                using (FileStream stream = System.IO.File.OpenRead(filename))
                {
                    byte[] hash = md5Instance.ComputeHash(stream);
                    StringBuilder hex = new StringBuilder(hash.Length);
                    for (int i = 0; i < hash.Length; i++)
                    {
                        hex.Append(hash[i].ToString("X2"));
                    }
                    md5 = hex.ToString();
                }
            }

            return md5;
        }

        private string DownloadAndReadMd5Checksum()
        {
            string md5_file;
            if (url.EndsWith(".zip"))
                md5_file = url.Replace(".zip", "-md5.txt");
            else if (url.EndsWith(".cab"))
                md5_file = url.Replace(".cab", "-md5.txt");
            else if (url.EndsWith(".exe"))
                md5_file = url.Replace(".exe", "-md5.txt");
            else
                throw new Exception("DownloadAndReadMd5Checksum, Unsuported file: " + url);

            using (WebClient client = new WebClient())
            {
                byte[] md5_original_bytes = client.DownloadData(md5_file);
                string md5_original = System.Text.Encoding.UTF8.GetString(md5_original_bytes);
                return md5_original;
            }
        }
        
        /// <summary>
        /// Returns true only if the local file exists and its hash equals the published one,
        /// ignoring case. A file that does not match is deleted so the next transfer starts clean,
        /// and no checksum is fetched when the file is absent.
        /// </summary>
        private bool IsAlreadyDownloaded()
        {
            bool res = false;

            if (System.IO.File.Exists(localFile))
            {
                string md5_original_str = DownloadAndReadMd5Checksum();
                string md5_download = Md5Checksum(localFile);
                res = (string.Compare(md5_original_str, md5_download, true) == 0);
                if (!res)
                    System.IO.File.Delete(this.localFile);
            }

            return res;
        }

        public bool Download()
        {
            return Download(false);
        }
        
        private class DownloadResponse
        {
            public bool Downloaded;
            public bool Cancelled;
            public bool Error;

            public DownloadResponse(bool downloaded) : this(downloaded, false, false)
            {}

            public DownloadResponse(bool downloaded, bool cancelled, bool error)
            {
                this.Downloaded = downloaded;
                this.Cancelled = cancelled;
                this.Error = error;
            }
        }
        
        /// <summary>
        /// When overwriteLocalFile is set, the file is deleted first, so IsAlreadyDownloaded
        /// returns false and the file is always fetched again. Any exception, including one while
        /// fetching the checksum, is logged and reported as not downloaded with no error flag, so
        /// Download does not retry it.
        /// </summary>
        private DownloadResponse _download(bool overwriteLocalFile)
        {
            try
            {
                if (overwriteLocalFile)
                {
                    if (System.IO.File.Exists(this.localFile))
                        System.IO.File.Delete(this.localFile);
                }
                
                if (this.IsAlreadyDownloaded())
                {
                    return new DownloadResponse(true);
                }
                else
                {
                    ProgressBar.NextStep(string.Format("Downloading file - {0}", Path.GetFileNameWithoutExtension(this.localFile)));

                    if (localFile.StartsWith("c:\\Dalradex\\"))
                        if (File.Exists(localFile))
                            File.Delete(localFile);

                    // Reset on each attempt because retries reuse this instance, and the flags
                    // would otherwise still hold the previous attempt's outcome.
                    FileDownloaded = false;
                    FileDownloadCancelled = false;
                    FileDownloadError = false;
                    progressPercentage = 0;

                    using (WebClient client = new WebClient())
                    {
                        client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(WebClient_DownloadProgressChanged);
                        client.DownloadFileCompleted += new AsyncCompletedEventHandler(WebClient_DownloadFileCompleted);

                        OutstandingOperation.Start();

                        client.DownloadFileAsync(new Uri(this.url), this.localFile);
                        // The loop ends only when the completion handler runs; DoEvents keeps
                        // window messages flowing while this thread waits in 500 ms steps.
                        while (!FileDownloaded)
                        {
                            if (OutstandingOperation.CancelRequest)
                            {
                                client.CancelAsync();
                                OutstandingOperation.CancelRequestConfirmation();
                            }

                            System.Windows.Forms.Application.DoEvents();
                            Thread.Sleep(500);
                        }
                    }

                    OutstandingOperation.Stop();

                    Trace.TraceInformation("_download: {0} -> {1}, downloaded: {2}, cancelled: {3}, error: {4}", url, localFile, FileDownloaded, FileDownloadCancelled, FileDownloadError);
                    // Success requires a finished transfer with no cancellation and no error; both
                    // flags are passed on so Download can tell an error from a cancel.
                    return (new DownloadResponse(FileDownloaded && !this.FileDownloadCancelled && !this.FileDownloadError, this.FileDownloadCancelled, this.FileDownloadError));
                }
            }
            catch (Exception exc)
            {
                Log.LogException(exc);
                return (new DownloadResponse(false));
            }
        }

        /// <summary>
        /// Makes one attempt and, while the result reports an error, up to three more, so at most
        /// four transfers. A cancelled attempt or one that failed with an exception is not retried,
        /// and only the last attempt's success is returned.
        /// </summary>
        public bool Download(bool overwriteLocalFile)
        {
            DownloadResponse res = _download(overwriteLocalFile);
            if (res.Error)
            {
                for (int i = 0; (res.Error && (i < 3)); i++)
                {
                    res = _download(overwriteLocalFile);
                }
            }
            
            return res.Downloaded;
        }

        private void WebClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            try
            {
                WebClient client = (WebClient)sender;

                if (OutstandingOperation.CancelRequest)
                {
                    client.CancelAsync();
                    OutstandingOperation.CancelRequestConfirmation();
                }

                string fileName = System.IO.Path.GetFileNameWithoutExtension(this.localFile);
            
                // Refreshes the message only when progress has moved more than five points since
                // the last value shown: starting from 0 it shows 6%, then nothing until at least
                // 12%.
                if ((e.ProgressPercentage - progressPercentage) > 5)
                {
                    progressPercentage = e.ProgressPercentage;

                    string m = string.Format("Downloading file - {0} - {1}%", fileName, this.progressPercentage);
                   ProgressBar.UpdateMessage(m);
                }
                
            }
            catch (Exception exc)
            {
                Log.LogException(exc);
            }
        }

        /// <summary>
        /// Runs once per transfer; FileDownloaded is set last, so the polling loop ends only after
        /// the error and cancel flags are already in place.
        /// </summary>
        private void WebClient_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            this.FileDownloadError = (e.Error != null);
            this.FileDownloadCancelled = e.Cancelled;
            this.FileDownloaded = true;

            if (e.Error != null)
            {
                Log.LogException(string.Format("Download error: {0}", this.url));
                Log.LogException(e.Error);
            }
        }
    }
}
