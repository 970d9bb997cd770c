using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;

namespace EvveLio.DataTransfer
{
    /// <summary>
    /// Downloads data links with a WebClient, checking the MD5 of what arrives; the async path
    /// reports through the two events.
    /// </summary>
    [ComVisible(false)]
    public class Downloader
    {
        public event AsyncCompletedEventHandler downloadComplete;
        public event DownloadProgressChangedEventHandler progressChanged;

        private WebClient asyncClient;

        public Downloader()
        {
            asyncClient = new WebClient();
            asyncClient.DownloadFileCompleted += (s, e) => { if (downloadComplete != null) downloadComplete(this, e); };
            asyncClient.DownloadProgressChanged += (s, e) => { if (progressChanged != null) progressChanged(this, e); };
        }

        /// <summary>
        /// False (and no file left behind) when the MD5 of the download differs from checksum.
        /// </summary>
        public bool downloadFile(string url, string destinationPath, string checksum)
        {
            using (WebClient client = new WebClient())
            {
                client.DownloadFile(url, destinationPath);
            }
            if (!String.IsNullOrEmpty(checksum) && FileManager.getMD5FromFile(destinationPath, new VSS.StandardFile()) != checksum)
            {
                File.Delete(destinationPath);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Downloads a delta and applies it to newPath; the patched file must hash to newChecksum.
        /// </summary>
        public bool downloadAndPatch(string url, string checksum, byte[] signature, string newPath, string newChecksum)
        {
            byte[] delta;
            using (WebClient client = new WebClient())
            {
                delta = client.DownloadData(url);
            }
            return JahDiff.patchFile(newPath, signature, delta, newChecksum);
        }

        public bool downloadFileAsync(string url, string destinationPath, object userState)
        {
            asyncClient.DownloadFileAsync(new Uri(url), destinationPath, userState);
            return true;
        }

        public void cancelDownloads()
        {
            asyncClient.CancelAsync();
        }
    }
}
