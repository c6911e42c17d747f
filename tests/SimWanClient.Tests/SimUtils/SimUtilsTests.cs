/*
 * Each test gets its own temporary folder, created in the constructor and deleted in Dispose, for
 * files that the SimUtils helpers write and read. The tests cover a multipart POST to a
 * LoopbackServer, a zip archive built by Zipper and extracted by System.IO.Compression, a SHA-1
 * hex signature, and DownloadHelper's events on success and on an HTTP failure. They also cover
 * reading a JSON reply into a Hashtable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using SimUtils;
using Xunit;

namespace SimWanClient.Tests
{
    public class SimUtilsTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets a new GUID folder.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "simutils_" + Guid.NewGuid().ToString("N"));

        public SimUtilsTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // Recursive delete removes whatever a test left behind; a file still held open would
            // make this throw.
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void MultipartPostCarriesFieldsAndFile()
        {
            string file = Path.Combine(_dir, "Alldat.datz");
            File.WriteAllText(file, "zip-bytes");
            string body = null, contentType = null;
            // The handler runs on the listener thread, so body and contentType are read only after
            // the using block has disposed the server.
            using (LoopbackServer server = new LoopbackServer(ctx =>
            {
                contentType = ctx.Request.ContentType;
                body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                LoopbackServer.Reply(ctx, Encoding.UTF8.GetBytes("{\"ErrorCode\":0}"), "application/json; charset=utf-8");
            }))
            {
                string reply = new WebUtils().DoPost(server.Url, new Dictionary<string, string> { { "action", "Save" } },
                    new Dictionary<string, FileItem> { { "distFile", new FileItem(file) } });

                Assert.Equal("{\"ErrorCode\":0}", reply);
            }
            // The boundary is the text after boundary= in the header; 9 is the length of that
            // marker.
            string boundary = contentType.Substring(contentType.IndexOf("boundary=") + 9);
            Assert.StartsWith("multipart/form-data", contentType);
            // The exact layout is pinned: the field part has no space after the colons, a
            // text/plain type, and a blank line before the value.
            Assert.Contains("--" + boundary + "\r\nContent-Disposition:form-data;name=\"action\"\r\nContent-Type:text/plain\r\n\r\nSave", body);
            // The file part carries its file name and an octet-stream type, and the body ends with
            // the closing boundary plus two dashes.
            Assert.Contains("name=\"distFile\";filename=\"Alldat.datz\"\r\nContent-Type:application/octet-stream\r\n\r\nzip-bytes\r\n--" + boundary + "--", body);
        }

        [Fact]
        public void DatzArchiveRoundTrips()
        {
            string a = Path.Combine(_dir, "ReadPassage.dat"), b = Path.Combine(_dir, "RolePlay1.dat");
            File.WriteAllBytes(a, new byte[] { 1, 2, 3 });
            File.WriteAllText(b, "role play");
            string zip = Path.Combine(_dir, "Alldat.datz"), outDir = Path.Combine(_dir, "out");

            // The archive must be a standard zip, since ZipFile.ExtractToDirectory reads it back.
            Zipper.MakeZipFile(new[] { a, b }, zip);
            ZipFile.ExtractToDirectory(zip, outDir);

            // Only bare names are compared, so entries are stored without folder paths and extract
            // side by side.
            Assert.Equal(new[] { "ReadPassage.dat", "RolePlay1.dat" }, Directory.GetFiles(outDir).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(outDir, "ReadPassage.dat")));
            Assert.Equal("role play", File.ReadAllText(Path.Combine(outDir, "RolePlay1.dat")));
        }

        [Fact]
        public void Sha1SignatureIsUpperHexOfUtf8()
        {
            // The expected value is the SHA-1 digest of the UTF-8 bytes of abc, written as
            // uppercase hex with no separators.
            Assert.Equal("A9993E364706816ABA3E25717850C26C9CD0D89D", Encryption.SHA1Encypt("abc"));
        }

        [Fact]
        public void DownloadReportsProgressAndCompletion()
        {
            // 300000 bytes whose values wrap modulo 256; the size lets the download raise progress
            // events before it completes.
            byte[] content = Enumerable.Range(0, 300000).Select(i => (byte)i).ToArray();
            string target = Path.Combine(_dir, "paper.mp3");
            using (LoopbackServer server = new LoopbackServer(ctx => LoopbackServer.Reply(ctx, content, "application/octet-stream")))
            {
                AsyncCompletedEventArgs done = Download(server.Url + "res/paper.mp3", target, out int progressEvents);

                Assert.Null(done.Error);
                Assert.False(done.Cancelled);
                Assert.True(progressEvents > 0);
                Assert.Equal(content, File.ReadAllBytes(target));
            }
        }

        [Fact]
        public void DownloadReportsFailure()
        {
            // A handler that only sets 404 sends an empty error response; the helper must report
            // it through Error and not throw.
            using (LoopbackServer server = new LoopbackServer(ctx => ctx.Response.StatusCode = 404))
            {
                AsyncCompletedEventArgs done = Download(server.Url + "missing.mp3", Path.Combine(_dir, "missing.mp3"), out _);

                Assert.IsType<WebException>(done.Error);
                Assert.False(done.Cancelled);
            }
        }

        [Fact]
        public void JsonReplyReadsAsHashtable()
        {
            // The reply mixes a number, a boolean, an array and a nested object, so each kind's
            // form inside the Hashtable is checked.
            Hashtable ht = "{\"ErrorCode\":0,\"IsExist\":true,\"Result\":[{\"Id\":7}],\"Record\":{\"ExamEndTime\":\"2020-01-02T03:04:05\"}}".JsonToObject<Hashtable>();

            Assert.Equal(0, Convert.ToInt32(ht["ErrorCode"]));
            Assert.True((bool)ht["IsExist"]);
            // A nested array comes back as a value whose ToString is JSON text again, so it is
            // parsed a second time.
            Assert.Equal(7, ht["Result"].ToString().JsonToObject<List<Dictionary<string, int>>>()[0]["Id"]);
            // A nested object is serialized back with ToJSON, and the date text comes through
            // unchanged.
            Assert.Equal("2020-01-02T03:04:05", ht["Record"].ToJSON().JsonToObject<Dictionary<string, string>>()["ExamEndTime"]);
            // Empty input gives null rather than throwing.
            Assert.Null("".JsonToObject<Hashtable>());
        }

        private static AsyncCompletedEventArgs Download(string url, string path, out int progressEvents)
        {
            int progress = 0;
            AsyncCompletedEventArgs result = null;
            ManualResetEvent finished = new ManualResetEvent(false);
            DownloadHelper helper = new DownloadHelper();
            // Progress events may come from another thread, so the count is kept with Interlocked.
            helper.DownloadProgressChanged += (s, e) => Interlocked.Increment(ref progress);
            helper.DownloadFileCompleted += (s, e) =>
            {
                result = e;
                finished.Set();
            };
            // DownloadFile returns before the download ends. Completion is seen only through the
            // event, which sets finished.
            helper.DownloadFile(url, path);
            // A 20 second limit; if the completed event never fires, the test fails here rather
            // than hanging.
            Assert.True(finished.WaitOne(20000));
            progressEvents = progress;
            return result;
        }
    }
}
