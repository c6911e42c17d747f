/*
 * Builds a paper folder and a topic folder under the app's resource tree, each named by a fresh
 * GUID. A paper.json is written naming media files, but only two of those files are put on disk.
 * The test then checks three things: that ResetPaperInfo rewrites media names to full local paths,
 * that the byte and video lookups find files by topic id, and that GetNoneResList reports exactly
 * the absent files as paths relative to APP_PATH. Dispose removes just the two GUID folders, so
 * the shared resource tree is left as it was.
 */
using System;
using System.IO;
using ElpSimWan.Model;
using ElpSimWan.Model.PaperInfos;
using SimWanClient.mileFen.Dalrelio.Common;
using Xunit;

namespace SimWanClient.Tests
{
    // The paper layout the server replacement serves: paper file, topic folders, cue sounds.
    public class ResourceUtilTests : IDisposable
    {
        private readonly string _paperId = Guid.NewGuid().ToString();
        private readonly string _topicId = Guid.NewGuid().ToString();
        /// <summary>
        /// The root every paper and topic path below is built from. Both writes and expected values
        /// depend on it.
        /// </summary>
        private readonly string _res = Path.Combine(ResourceUtil.APP_PATH, "Resources", "ElpSimWan_mileFen_Dalrelio");

        public void Dispose()
        {
            // Only this instance's GUID folders are deleted. Other content under Resources stays,
            // and a folder that was never created is skipped.
            foreach (string dir in new[] { Path.Combine(_res, "Paper", _paperId), Path.Combine(_res, "Topic", "SpeakRead", _topicId) })
            {
                if (Directory.Exists(dir))
                    Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void StoredPaperLoadsWithLocalPathsAndListsMissingFiles()
        {
            string paperDir = Path.Combine(_res, "Paper", _paperId);
            string topicDir = Path.Combine(_res, "Topic", "SpeakRead", _topicId);
            Directory.CreateDirectory(paperDir);
            Directory.CreateDirectory(topicDir);
            // The ReadPassage section names its TopicId, which is what sends its media to the
            // topic folder rather than the paper folder.
            File.WriteAllText(Path.Combine(paperDir, "paper.json"), "{\"Intro\":{\"Media\":\"intro.wav\"},\"ReadPassage\":{\"TopicId\":\"" + _topicId
                + "\",\"TopicInfos\":[{\"Id\":\"1\",\"Video\":\"read.wmv\",\"Audio\":\"read.wav\",\"PY\":\"read.ppr\",\"CommInfo\":{\"SampleInfo\":{\"Media\":\"sample.wav\"}}}]}}");
            // Only read.ppr and read.wav exist on disk. Every other name in the JSON should be
            // reported missing.
            File.WriteAllBytes(Path.Combine(topicDir, "read.ppr"), new byte[] { 1, 2 });
            File.WriteAllText(Path.Combine(topicDir, "read.wav"), "");

            PaperInfoDalrelio paper = ResourceUtil.ResetPaperInfo(_paperId);

            TopicInfo info = paper.ReadPassage.TopicInfos[0];
            // Video and sample media resolve against the topic folder; Intro, outside any topic,
            // resolves against the paper folder.
            Assert.Equal(Path.Combine(topicDir, "read.wmv"), info.Video);
            Assert.Equal(Path.Combine(topicDir, "sample.wav"), info.CommInfo[CommResType.SampleInfo].Media);
            Assert.Equal(Path.Combine(paperDir, "intro.wav"), paper.Intro.Media);
            // PY keeps its bare name; it is read later through GetFileBytes.
            Assert.Equal("read.ppr", info.PY);
            // Lookup is by topic id, so the bytes written to the topic folder come back even with
            // EnumTopicType.paper.
            Assert.Equal(new byte[] { 1, 2 }, ResourceUtil.GetFileBytes(_topicId, EnumTopicType.paper, "read.ppr"));
            Assert.Equal(Path.Combine(topicDir, "read.wmv"), ResourceUtil.GetVideoFile(_topicId, EnumTopicType.SpeakRead, "read.wmv"));

            var missing = ResourceUtil.GetNoneResList(paper);
            string topicRel = Path.Combine("Resources", "ElpSimWan_mileFen_Dalrelio", "Topic", "SpeakRead", _topicId);
            Assert.Contains(Path.Combine(topicRel, "read.wmv"), missing);
            Assert.Contains(Path.Combine(topicRel, "sample.wav"), missing);
            Assert.Contains(Path.Combine("Resources", "ElpSimWan_mileFen_Dalrelio", "Paper", _paperId, "intro.wav"), missing);
            // The common cue sound is listed even though paper.json never names it.
            Assert.Contains(Path.Combine("Resources", "ElpSimWan_mileFen_Dalrelio", "Common", "Di.wav"), missing);
            // An empty file still counts as present, so read.wav is not listed.
            Assert.DoesNotContain(Path.Combine(topicRel, "read.wav"), missing);
            Assert.DoesNotContain(Path.Combine(topicRel, "read.ppr"), missing);
        }

        [Fact]
        public void UnknownPaperIsNull()
        {
            // A GUID with no paper folder gives null rather than throwing.
            Assert.Null(ResourceUtil.ResetPaperInfo(Guid.NewGuid().ToString()));
        }
    }
}
