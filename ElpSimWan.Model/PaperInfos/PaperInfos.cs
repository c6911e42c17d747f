/*
 * Holds a paper's content for the client. PaperInfoDalrelio gathers an intro and three Topic
 * sections. Each Topic lists TopicInfo items, and each item carries its texts, media, key points,
 * an answer and a CommInfo map of extra content and media keyed by CommResType.
 */
using System.Collections.Generic;

namespace ElpSimWan.Model.PaperInfos
{
    public class PaperInfoDalrelio
    {
        public CommInfo Intro { get; set; }
        public Topic ReadPassage { get; set; }
        public Topic RolePlays { get; set; }
        public Topic Retelling { get; set; }
    }

    public class PaperInfoZaltadex
    {
    }

    public class Topic
    {
        public string TopicId { get; set; }
        public List<TopicInfo> TopicInfos { get; set; }
    }

    public class TopicInfo
    {
        // A number as text.
        public string Id { get; set; }
        public string LengthyWriting { get; set; }
        public string OrignalPassage { get; set; }
        public string Video { get; set; }
        public string Audio { get; set; }
        public string PY { get; set; }
        public List<string> KeyPoint { get; set; }
        public TopicAnswer Answer { get; set; }
        /// <summary>
        /// Holds at most one CommInfo per CommResType because dictionary keys are unique; an item
        /// with no entry for a kind has no content of that kind.
        /// </summary>
        public Dictionary<CommResType, CommInfo> CommInfo { get; set; }
    }

    public class TopicAnswer
    {
        public string Question { get; set; }
        public string AnswerMedia { get; set; }
        public List<string> AnswerChoices { get; set; }
    }

    public class CommInfo
    {
        public string Content { get; set; }
        public string Media { get; set; }
    }

    public enum CommResType
    {
        SampleInfo,
        TestInfo,
        ReadyInfo,
        ReadingInfo,
        ExplanationAudioStart,
        ExplanationAudioSeven,
        ExplanationAudioEnd,
        PartC_01,
        PartC_02
    }
}
