/*
 * Downloads papers and single speaking topics from the server, stores each as a paper.json under
 * the resource folder and loads it back with media names turned into local paths. The other
 * members build paths in the same layout, list files missing on disk, read evaluation files and do
 * two small UI and cleanup tasks. GetPaperInfo writes the server's text and then calls
 * ResetPaperInfo, so the stored file keeps relative names and every load maps them afresh.
 * GetNoneResList expects a paper loaded that way, since it cuts APP_PATH off each path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ElpSimWan.Model;
using ElpSimWan.Model.PaperInfos;
using SimUtils;
using SimWanClient.mileFen.Dalrelio.WinDialogs;

namespace SimWanClient.mileFen.Dalrelio.Common
{
    /// <summary>
    /// Paper and media files. Below RES_DIR the layout is the one the server serves under its
    /// ResourcePath: Paper\{paperId}\paper.json, Topic\{SpeakRead|SpeakResponse|SpeakTopic}\{topicId}\{file},
    /// Common\{cue}.wav. Media names in the paper JSON are relative to their topic (or paper) folder.
    /// </summary>
    public static class ResourceUtil
    {
        public static readonly string APP_PATH = AppDomain.CurrentDomain.BaseDirectory;
        private static readonly string RES_DIR = Path.Combine("Resources", "ElpSimWan_mileFen_Dalrelio");

        /// <summary>
        /// Fetches the paper (or, for the speaking practices, the one topic) from the server, stores it
        /// as the paper file and loads it. Null when the server refuses or sends nothing.
        /// </summary>
        public static PaperInfoDalrelio GetPaperInfo(string paperId, string resPackageId, ExamType examType, out int serviceType)
        {
            int errorCode;
            string content;
            // Only the three speaking kinds fetch a single topic; every other ExamType fetches a
            // whole paper.
            bool isTopic = examType == ExamType.SpeakRead || examType == ExamType.SpeakResponse || examType == ExamType.SpeakTopic;
            if (isTopic)
            {
                // SpeakRead asks for SpeakReadPassage, SpeakResponse for
                // SpeakSimulateConversation, and SpeakTopic for SpeakLookAndOralTest.
                EnumTopicType topicType = examType == ExamType.SpeakRead ? EnumTopicType.SpeakReadPassage
                    : examType == ExamType.SpeakResponse ? EnumTopicType.SpeakSimulateConversation : EnumTopicType.SpeakLookAndOralTest;
                content = UserRequest.GetTopicContent(paperId, resPackageId, topicType, out serviceType, out errorCode);
            }
            else
            {
                content = UserRequest.GetPaperContent(paperId, resPackageId, out serviceType, out errorCode);
            }
            // The paper counts as refused when the error code is non-zero, the text is empty or
            // the text is "-1"; only a positive code is shown to the user, while a negative one is
            // only logged.
            if (errorCode != 0 || string.IsNullOrEmpty(content) || content == "-1")
            {
                ClientLog.Log.ErrorFormat("ResourceUtil::GetPaperInfo : paper {0} refused, error {1}", paperId, errorCode);
                if (errorCode > 0)
                {
                    new MyMessageBox(CommHelper.GetPurchaseErrorMessage(errorCode), "提示", MyMessageBoxButtons.Ok).ShowDialog();
                }
                return null;
            }
            if (isTopic)
            {
                // The topic is wrapped into an otherwise empty paper in the slot for its kind, so
                // the stored file always has the paper shape that ResetPaperInfo reads.
                Topic topic = content.JsonToObject<Topic>();
                PaperInfoDalrelio paper = new PaperInfoDalrelio();
                if (examType == ExamType.SpeakRead)
                    paper.ReadPassage = topic;
                else if (examType == ExamType.SpeakResponse)
                    paper.RolePlays = topic;
                else
                    paper.Retelling = topic;
                content = paper.ToJSON();
            }
            string file = PaperFile(paperId);
            // Creates the paper's own folder on its first download; the file is overwritten on
            // each later fetch.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, content);
            // Reloading from disk, instead of returning the parsed object, gives the caller the
            // paper with local media paths.
            return ResetPaperInfo(paperId);
        }

        /// <summary>
        /// Loads the stored paper file, with every media name turned into a full local path.
        /// </summary>
        public static PaperInfoDalrelio ResetPaperInfo(string paperId)
        {
            string file = PaperFile(paperId);
            if (!File.Exists(file))
            {
                return null;
            }
            PaperInfoDalrelio paper = File.ReadAllText(file).JsonToObject<PaperInfoDalrelio>();
            if (paper.Intro != null)
            {
                // The introduction's media is relative to the paper's folder, not to a topic
                // folder.
                paper.Intro.Media = LocalPath(Path.GetDirectoryName(file), paper.Intro.Media);
            }
            foreach (KeyValuePair<string, Topic> part in Parts(paper))
            {
                string dir = TopicDir(part.Key, part.Value.TopicId);
                // Example: Audio a.mp3 in the SpeakRead part of topic t1 becomes
                // APP_PATH\Resources\ElpSimWan_mileFen_Dalrelio\Topic\SpeakRead\t1\a.mp3; null or
                // empty names stay as they are.
                EachMedia(part.Value, name => LocalPath(dir, name));
            }
            return paper;
        }

        /// <summary>
        /// Paths, relative to APP_PATH, of the files the paper needs that are not on disk yet.
        /// </summary>
        public static List<string> GetNoneResList(PaperInfoDalrelio paper)
        {
            // The three shared cue sounds are checked for every paper.
            List<string> files = new List<string> { GetAuditionAudio(), GetDiAudio(), GetStartRecordAudio() };
            if (paper.Intro != null)
            {
                files.Add(paper.Intro.Media);
            }
            foreach (KeyValuePair<string, Topic> part in Parts(paper))
            {
                // The map returns each name unchanged, so this only collects the media paths as
                // they stand.
                EachMedia(part.Value, name => { files.Add(name); return name; });
                string dir = TopicDir(part.Key, part.Value.TopicId);
                // PY names are not mapped by ResetPaperInfo, so they are turned into local paths
                // here.
                files.AddRange(part.Value.TopicInfos.Select(p => LocalPath(dir, p.PY)));
            }
            // Empty names and existing files are dropped; each remaining full path loses the
            // APP_PATH prefix and its leading separator, so
            // APP_PATH\Resources\ElpSimWan_mileFen_Dalrelio\Common\Di.wav becomes
            // Resources\ElpSimWan_mileFen_Dalrelio\Common\Di.wav, and Distinct removes files
            // shared by several items.
            return files.Where(p => !string.IsNullOrEmpty(p) && !File.Exists(p))
                .Select(p => p.Substring(APP_PATH.Length).TrimStart(Path.DirectorySeparatorChar)).Distinct().ToList();
        }

        /// <summary>
        /// The evaluation paper named by py; type paper, EvalPaper or ST stands for part A, B or C.
        /// </summary>
        public static byte[] GetFileBytes(string topicId, EnumTopicType type, string py)
        {
            // Part A is read from the SpeakRead folder, B from SpeakResponse and any other type
            // from SpeakTopic; the result is null when the file is missing.
            string part = type == EnumTopicType.paper ? "SpeakRead" : type == EnumTopicType.EvalPaper ? "SpeakResponse" : "SpeakTopic";
            string file = LocalPath(TopicDir(part, topicId), py);
            return File.Exists(file) ? File.ReadAllBytes(file) : null;
        }

        public static string GetVideoFile(string topicId, EnumTopicType type, string fileName)
        {
            // The part folder here is the enum name of type itself.
            return Path.Combine(TopicDir(type.ToString(), topicId), fileName);
        }

        public static string GetResFile(string relativeOrName)
        {
            // A rooted argument comes back unchanged, since Path.Combine then drops APP_PATH.
            return Path.Combine(APP_PATH, relativeOrName);
        }

        public static string GetAuditionAudio()
        {
            return Path.Combine(APP_PATH, RES_DIR, "Common", "Audition.wav");
        }

        public static string GetDiAudio()
        {
            return Path.Combine(APP_PATH, RES_DIR, "Common", "Di.wav");
        }

        public static string GetStartRecordAudio()
        {
            return Path.Combine(APP_PATH, RES_DIR, "Common", "StartRecord.wav");
        }

        /// <summary>
        /// Collapses or expands a report section and turns its arrow over.
        /// </summary>
        public static void HideReportPanel(StackPanel panel, Image arrow)
        {
            bool hide = panel.Visibility == Visibility.Visible;
            panel.Visibility = hide ? Visibility.Collapsed : Visibility.Visible;
            // Rotating about the image's centre turns the arrow in place: 180 degrees while
            // collapsed, 0 while expanded.
            arrow.RenderTransformOrigin = new Point(0.5, 0.5);
            arrow.RenderTransform = new RotateTransform(hide ? 180 : 0);
        }

        public static void ClearTempDir()
        {
            try
            {
                string dir = Path.Combine(APP_PATH, "Resources", "Temp");
                if (Directory.Exists(dir))
                {
                    // The folder is deleted with everything in it; any failure is logged and
                    // swallowed, so the caller carries on.
                    Directory.Delete(dir, true);
                }
            }
            catch (Exception ex)
            {
                ClientLog.Log.Error("ResourceUtil::ClearTempDir", ex);
            }
        }

        private static string PaperFile(string paperId)
        {
            return Path.Combine(APP_PATH, RES_DIR, "Paper", paperId, "paper.json");
        }

        private static string TopicDir(string part, string topicId)
        {
            return Path.Combine(APP_PATH, RES_DIR, "Topic", part, topicId);
        }

        private static string LocalPath(string dir, string name)
        {
            return string.IsNullOrEmpty(name) ? name : Path.Combine(dir, name);
        }

        private static IEnumerable<KeyValuePair<string, Topic>> Parts(PaperInfoDalrelio paper)
        {
            var parts = new[]
            {
                new KeyValuePair<string, Topic>("SpeakRead", paper.ReadPassage),
                new KeyValuePair<string, Topic>("SpeakResponse", paper.RolePlays),
                new KeyValuePair<string, Topic>("SpeakTopic", paper.Retelling)
            };
            // Parts come in the fixed order SpeakRead, SpeakResponse, SpeakTopic, each keyed by
            // its folder name; parts with no topic or no TopicInfos are skipped.
            return parts.Where(p => p.Value != null && p.Value.TopicInfos != null);
        }

        private static void EachMedia(Topic topic, Func<string, string> map)
        {
            foreach (TopicInfo info in topic.TopicInfos)
            {
                // Each media field is replaced in place on the topic's own objects by what map
                // returns; PY is not among these fields.
                info.Video = map(info.Video);
                info.Audio = map(info.Audio);
                if (info.Answer != null)
                {
                    info.Answer.AnswerMedia = map(info.Answer.AnswerMedia);
                }
                if (info.CommInfo != null)
                {
                    foreach (CommInfo comm in info.CommInfo.Values)
                    {
                        comm.Media = map(comm.Media);
                    }
                }
            }
        }
    }
}
