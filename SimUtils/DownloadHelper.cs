using System;
using System.ComponentModel;
using System.Net;

namespace SimUtils
{
    /// <summary>
    /// Asynchronous single-file downloader over WebClient; one file at a time per instance. The
    /// events may be raised on any thread.
    /// </summary>
    public class DownloadHelper
    {
        private readonly WebClient _client = new WebClient();

        public event EventHandler<AsyncCompletedEventArgs> DownloadFileCompleted;
        public event EventHandler<DownloadProgressChangedEventArgs> DownloadProgressChanged;

        public DownloadHelper()
        {
            _client.DownloadProgressChanged += (s, e) => DownloadProgressChanged?.Invoke(this, e);
            _client.DownloadFileCompleted += (s, e) => DownloadFileCompleted?.Invoke(this, e);
        }

        public void DownloadFile(string url, string savePath)
        {
            _client.DownloadFileAsync(new Uri(url), savePath);
        }

        public void Cancel()
        {
            _client.CancelAsync();
        }
    }
}
