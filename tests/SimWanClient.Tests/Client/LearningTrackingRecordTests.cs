/*
 * Checks how RecordCenter.FromExamRecord turns a server PaperExamRecord into the record the result
 * page uses. The exam detail is built as a ClientRecordDetail and stored as JSON text inside the
 * record. The test then checks that the ids, type, user, start time, recording path and per-item
 * scores all come back out of it.
 */
using System;
using ElpSimWan.Model;
using SimUtils;
using SimWanClient.mileFen.Dalrelio.Common;
using Xunit;

namespace SimWanClient.Tests
{
    // The study history opens a record's result page through RecordCenter.FromExamRecord.
    public class LearningTrackingRecordTests
    {
        [Fact]
        public void ExamRecordBecomesTheResultPagesRecord()
        {
            var detail = new ClientRecordDetail();
            detail.SpeakReadRecord.TotalScore = 7.6;
            detail.SpeakReadRecord.Detail = new SpeakRecordDetail { UserRecordPath = "read.wav", UserScore = 7 };
            detail.SpeakResponseRecord.TotalScore = 3;
            detail.SpeakResponseRecord.Detail.Add(new SpeakRecordDetail { UserScore = 1 });
            detail.SpeakResponseRecord.Detail.Add(new SpeakRecordDetail { UserScore = 2 });
            // RecordDetail.Detail carries the client detail as JSON text, so FromExamRecord has to
            // parse it back to reach the scores and paths.
            var record = new PaperExamRecord
            {
                RecordID = 12,
                PaperID = Guid.NewGuid(),
                ResPackageId = Guid.NewGuid(),
                PaperName = "Paper",
                UserName = "tom",
                ExamRecordType = new ExamRecordType { EnumString = "ExamMode" },
                RecordDetail = new RecordDetail { Detail = detail.ToJSON() },
                ExamEndTime = new DateTime(2020, 1, 1, 10, 0, 0),
                ExamDuration = 600
            };

            RecordCenter result = RecordCenter.FromExamRecord(record);

            // The expected code pins the format FromExamRecord builds from the read and response
            // scores set above.
            Assert.Equal("01,3-04,7", result.ExamCode);
            Assert.Equal(record.PaperID.ToString(), result.PaperId);
            Assert.Equal(record.ResPackageId.ToString(), result.ExamId);
            Assert.Equal("12", result.ExamRecordId);
            Assert.Equal(ExamType.ExamMode, result.CurrentExamType);
            Assert.Equal("tom", result.UserCode);
            // The start time is derived, not stored: the end time at 10:00 minus ExamDuration of
            // 600 seconds gives 9:50.
            Assert.Equal(new DateTime(2020, 1, 1, 9, 50, 0), result.StartTime);
            Assert.Equal("read.wav", result.Result.DetailPath);
            // Item results come out as the two response UserScores, 1 and 2, followed by the read
            // UserScore, 7. The 7.6 total is not part of this list.
            Assert.Equal(new[] { 1d, 2d, 7d }, ElpSimWan.Model.Extend.MapTools.Convert(result.Result.ItemResult));
        }
    }
}
