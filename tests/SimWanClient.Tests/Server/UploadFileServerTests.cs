/*
 * Starts the server program in-process with a fresh state folder and drives it through the
 * client's UploadFile.UploadNoThread. The share-picture test checks that IsImgExist is false
 * before any upload, that repeated uploads succeed, that the picture is then found, and that its
 * picUrl returns the same bytes. The recording test converts generated WAV files with Wave2speex,
 * posts them with the recording fields, and checks that the stored files start with Ogg and Speex
 * headers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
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
        private static IDisposable StartServer(string prefix, string state)
        {
            // The server's bundled data folder is passed alongside the per-test state folder.
            // Disposing the returned object stops the server.
            return ClientServer.Program.Start(prefix, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"), state);
        }

        [Fact]
        public void SharePictureIsStoredFoundAgainAndServedBack()
        {
            // The port was free when probed; another process could take it before the server
            // starts.
            string prefix = LoopbackServer.FreeUrl();
            // A fresh state folder means the server begins with no stored pictures or uploads.
            string state = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string picture = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".gif");
            // Arbitrary content, compared byte for byte after the round trip.
            byte[] bytes = { 71, 73, 70, 56, 57, 97, 1, 2, 3 };
            File.WriteAllBytes(picture, bytes);
            using (StartServer(prefix, state))
            {
                var parms = new Dictionary<string, string> { { "userName", "amy" }, { "fileName", "42.gif" }, { "method", "IsImgExist" } };
                // With no files the request still reaches the server; before any upload it must
                // report the picture as absent.
                Hashtable before = UploadFile.GetInstance().UploadNoThread(prefix + "upload/img", parms, null);
                Assert.Equal(false, before["IsExist"]);

                parms["method"] = "UploadImg";
                var files = new Dictionary<string, SimUtils.FileItem> { { "42.gif", new SimUtils.FileItem(picture) } };
                // Shared again and again: each upload lets its connection go.
                for (int i = 0; i < 3; i++)
                {
                    Hashtable uploaded = UploadFile.GetInstance().UploadNoThread(prefix + "upload/img", parms, files);
                    Assert.Equal(true, uploaded["result"]);
                }

                parms["method"] = "IsImgExist";
                Hashtable after = UploadFile.GetInstance().UploadNoThread(prefix + "upload/img", parms, null);
                Assert.Equal(true, after["IsExist"]);
                // picUrl is a path that starts with a slash, so the prefix's trailing slash is
                // removed before joining.
                Assert.Equal(bytes, new WebClient().DownloadData(prefix.TrimEnd('/') + after["picUrl"]));
            }
        }

        /// <summary>
        /// Recordings converted by Wave2speex and posted with UploadAudioFiles' fields are stored as Ogg Speex.
        /// </summary>
        [Fact]
        public void RecordingsAreUploadedAsOggSpeex()
        {
            string prefix = LoopbackServer.FreeUrl();
            string state = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // The recordings are created inside the state folder, next to where the server stores
            // uploads.
            string record = Directory.CreateDirectory(Path.Combine(state, "record")).FullName;
            var files = new Dictionary<string, SimUtils.FileItem>();
            foreach (string name in new[] { "1", "2" })
            {
                string wav = Path.Combine(record, name + ".wav");
                using (var writer = new NAudio.Wave.WaveFileWriter(wav, new NAudio.Wave.WaveFormat(16000, 16, 1)))
                {
                    // One second of a 440 Hz sine at 16 kHz and half amplitude gives the encoder
                    // real sound to compress.
                    for (int i = 0; i < 16000; i++)
                        writer.WriteSample((float)(0.5 * Math.Sin(2 * Math.PI * 440 * i / 16000)));
                }
                string spx = Path.Combine(record, name + ".spx");
                SimUtils.DllImporter.Wave2speex(wav, spx);
                files.Add(name + ".spx", new SimUtils.FileItem(spx));
            }
            using (StartServer(prefix, state))
            {
                var parms = new Dictionary<string, string> { { "method", "UploadFile" }, { "proname", "test" }, { "filetype", "UserRecord" }, { "mcode", "M1" }, { "paperId", "7" } };
                // The reply is not checked; the stored files are inspected after the server is
                // disposed.
                UploadFile.GetInstance().UploadNoThread(prefix + "upload/file", parms, files);
            }
            // Files are filed under uploads, record, mcode and paperId. AllDirectories also finds
            // them in any deeper folders the server adds.
            string[] stored = Directory.GetFiles(Path.Combine(state, "uploads", "record", "M1", "7"), "*.spx", SearchOption.AllDirectories);
            Assert.Equal(2, stored.Length);
            foreach (string spx in stored)
            {
                // At least 80 bytes are needed, or GetString throws. That span holds the Ogg page
                // header and the start of the Speex header packet.
                string head = System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(spx), 0, 80);
                Assert.StartsWith("OggS", head);
                Assert.Contains("Speex   ", head);
            }
        }
    }
}
