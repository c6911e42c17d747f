using System;
using System.IO;
using System.Net;

namespace SimWanClient.mileFen.Dalrelio.Common
{
    public static class DownloadUrlHttp
    {
        /// <summary>
        /// Saves what the url returns as fileName in the application folder.
        /// </summary>
        public static void DownloadUrlToFile(string url, string fileName)
        {
            using (WebClient client = new WebClient())
            {
                client.DownloadFile(url, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName));
            }
        }
    }
}
