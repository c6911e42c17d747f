using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using SimWanClient.mileFen.Dalrelio.Common;
using Xunit;

namespace SimWanClient.Tests
{
    /// <summary>
    /// The share picture goes through the client's UploadFile to the server replacement, started
    /// in-process on a free loopback port, and comes back from the address the server names.
    /// </summary>
    public class UploadFileServerTests
    {
        [Fact]
        public void SharePictureIsStoredFoundAgainAndServedBack()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string prefix = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            string state = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string picture = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".gif");
            byte[] bytes = { 71, 73, 70, 56, 57, 97, 1, 2, 3 };
            File.WriteAllBytes(picture, bytes);
            using (ClientServer.Program.Start(prefix, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"), state))
            {
                var parms = new Dictionary<string, string> { { "userName", "amy" }, { "fileName", "42.gif" }, { "method", "IsImgExist" } };
                Hashtable before = UploadFile.GetInstance().UploadNoThread(prefix + "upload/img", parms, null);
                Assert.Equal(false, before["IsExist"]);

                parms["method"] = "UploadImg";
                var files = new Dictionary<string, SimUtils.FileItem> { { "42.gif", new SimUtils.FileItem(picture) } };
                Hashtable uploaded = UploadFile.GetInstance().UploadNoThread(prefix + "upload/img", parms, files);
                Assert.Equal(true, uploaded["result"]);

                parms["method"] = "IsImgExist";
                Hashtable after = UploadFile.GetInstance().UploadNoThread(prefix + "upload/img", parms, null);
                Assert.Equal(true, after["IsExist"]);
                Assert.Equal(bytes, new WebClient().DownloadData(prefix.TrimEnd('/') + after["picUrl"]));
            }
        }
    }
}
