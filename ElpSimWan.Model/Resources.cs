/*
 * Models study resources: a ResourcePackage bundles exam papers, exam topics and service pool
 * entries, and each topic names its TopicType. The package and every type it holds are marked
 * Serializable, so the whole graph can go through binary serialization; the query option types are
 * not marked.
 */
using System;
using System.Collections.Generic;

namespace ElpSimWan.Model
{
    [Serializable]
    public class ResourcePackage
    {
        public string ResPackageId { get; set; }
        public string ResPackageName { get; set; }
        public List<ExamPaper> ListExamPaper { get; set; }
        public List<ExamTopic> ListExamTopic { get; set; }
        public List<ServicePool> ServicePoolList { get; set; }
    }

    public class ResourceQueryOption
    {
        public string UserName { get; set; }
        public string ResourceType { get; set; }
        public string ProductUid { get; set; }
        public string ProductId { get; set; }
        public string TopicType { get; set; }
    }

    [Serializable]
    public class ServicePool
    {
        /// <summary>
        /// A plain int, not the ServiceType enum, so values outside that enum's range are kept as
        /// they come.
        /// </summary>
        public int ServiceType { get; set; }
        public string Value { get; set; }
        public string ServiceTime { get; set; }
    }

    [Serializable]
    public class ExamPaper
    {
        public Guid PaperID { get; set; }
        public string PaperName { get; set; }
        public int ExamStatus { get; set; }
    }

    public class ExamPaperQueryOption
    {
        public int ProductID { get; set; }
    }

    [Serializable]
    public class ExamTopic
    {
        public Guid TopicID { get; set; }
        public string Title { get; set; }
        public TopicType TopicType { get; set; }
    }

    public class ExamTopicQueryOption
    {
        public int Productid { get; set; }
    }

    [Serializable]
    public class TopicType
    {
        public string EnumString { get; set; }
        public string TopicTypeName { get; set; }
        public string TopicTypeShowName { get; set; }
    }
}
