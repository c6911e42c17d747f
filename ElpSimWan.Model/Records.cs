/*
 * Exam records come at paper or topic level, each with ids, a decimal score, timing and a
 * RecordDetail whose text holds a serialized ClientRecordDetail. That detail splits into read,
 * response and topic sections, each with its own scores, levels, comments and SpeakRecordDetail
 * answers. MapTools.Convert turns a response section's answers into a list of their UserScore
 * values. The query options select a user's records one page at a time.
 */
using System;
using System.Collections.Generic;

namespace ElpSimWan.Model
{
    public class PaperExamRecord
    {
        public int RecordID { get; set; }
        public int ProductID { get; set; }
        public string UserName { get; set; }
        /// <summary>
        /// PaperID and ResPackageId are Guids here while ResourcePackage.ResPackageId is a string,
        /// so matching the two needs a conversion.
        /// </summary>
        public Guid PaperID { get; set; }
        public string PaperName { get; set; }
        public Guid ResPackageId { get; set; }
        public RecordDetail RecordDetail { get; set; }
        public ExamRecordType ExamRecordType { get; set; }
        /// <summary>
        /// Score is decimal while the detail's TotalScore and GeneralScore are double, so copying
        /// between them needs an explicit conversion.
        /// </summary>
        public decimal Score { get; set; }
        public int ExamDuration { get; set; }
        public DateTime ExamEndTime { get; set; }
        public string RecordName { get; set; }
        public bool IsExperience { get; set; }
        /// <summary>
        /// Nullable, unlike the int ids above, so an unset task stays null rather than 0.
        /// </summary>
        public int? StudyTaskID { get; set; }
    }

    public class PaperExamRecordQueryOption
    {
        public string UserName { get; set; }
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
    }

    public class TopicExamRecord
    {
        public int RecordID { get; set; }
        public int ProductID { get; set; }
        public string UserName { get; set; }
        public Guid TopicID { get; set; }
        /// <summary>
        /// Examtopic carries the topic's title and its own TopicType alongside the record's
        /// TopicType.
        /// </summary>
        public ExamTopic Examtopic { get; set; }
        public TopicType TopicType { get; set; }
        public Guid ResPackageId { get; set; }
        public RecordDetail RecordDetail { get; set; }
        public ExamRecordType ExamRecordType { get; set; }
        public decimal Score { get; set; }
        public int ExamDuration { get; set; }
        public DateTime ExamEndTime { get; set; }
        public string RecordName { get; set; }
    }

    public class TopicExamRecordQueryOption
    {
        public string UserName { get; set; }
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
    }

    public class RecordDetail
    {
        // JSON of a ClientRecordDetail.
        public string Detail { get; set; }
    }

    public class ExamRecordType
    {
        public string EnumString { get; set; }
    }

    // The user's answers to one paper or topic; the server fills in scores, levels and comments.
    public class ClientRecordDetail
    {
        public string ProductUid { get; set; }
        public double TotalScore { get; set; }
        public double GeneralScore { get; set; }
        public double Defeat { get; set; }
        public string GeneralComment { get; set; }
        /// <summary>
        /// The three sections start as empty objects, so a new detail can be filled in without null
        /// checks; a section never filled keeps zero scores and null texts.
        /// </summary>
        public SpeakReadRecord SpeakReadRecord { get; set; } = new SpeakReadRecord();
        public SpeakResponseRecord SpeakResponseRecord { get; set; } = new SpeakResponseRecord();
        public SpeakTopicRecord SpeakTopicRecord { get; set; } = new SpeakTopicRecord();
    }

    public class SpeakReadRecord
    {
        public string TopicId { get; set; }
        public double TotalScore { get; set; }
        public double GeneralScore { get; set; }
        public string ProAndIntLevel { get; set; }
        public string SpeedLevel { get; set; }
        public string ContentLevel { get; set; }
        public string ProAndIntComment { get; set; }
        public string SpeedAndContentComment { get; set; }
        /// <summary>
        /// A single answer, unlike SpeakResponseRecord's list; it starts null and must be checked
        /// before use, as in SpeakTopicRecord.
        /// </summary>
        public SpeakRecordDetail Detail { get; set; }
    }

    public class SpeakResponseRecord
    {
        public string TopicId { get; set; }
        public string VideoPath { get; set; }
        public double TotalScore { get; set; }
        public double GeneralScore { get; set; }
        public string AskLevel { get; set; }
        public string AnswerLevel { get; set; }
        public string AskComment { get; set; }
        public string AnswerComment { get; set; }
        /// <summary>
        /// Starts empty rather than null, so MapTools.Convert on an untouched record returns an
        /// empty list instead of throwing.
        /// </summary>
        public List<SpeakRecordDetail> Detail { get; set; } = new List<SpeakRecordDetail>();
    }

    public class SpeakTopicRecord
    {
        public string TopicId { get; set; }
        public double TotalScore { get; set; }
        public double GeneralScore { get; set; }
        public string ContAndLanLevel { get; set; }
        public string FluencyLevel { get; set; }
        public string SpeechLevel { get; set; }
        public string ContAndLanComment { get; set; }
        public string FluencyComment { get; set; }
        public string SpeechComment { get; set; }
        public SpeakRecordDetail Detail { get; set; }
    }

    // One answered question.
    public class SpeakRecordDetail
    {
        public int Index { get; set; }
        public string Question { get; set; }
        public string LengthyWriting { get; set; }
        public List<string> Answer { get; set; }
        public string AnswerAudio { get; set; }
        public string UserRecordPath { get; set; }
        /// <summary>
        /// UserScore is the value MapTools.Convert collects; the fields after it hold further
        /// per-answer measures as doubles.
        /// </summary>
        public double UserScore { get; set; }
        public double Accurancy { get; set; }
        public double Fluency { get; set; }
        public double Integrity { get; set; }
        public double PauseTimes { get; set; }
        public double PauseTotleTime { get; set; }
        public double SpeakSpeed { get; set; }
    }
}
