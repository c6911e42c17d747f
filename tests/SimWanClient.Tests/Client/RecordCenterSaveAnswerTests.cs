/*
 * Checks that RecordCenter.SaveAnswer files each answer under the record part that matches its
 * RecordDetailType. It also checks that CreateNew leaves a recording folder on disk.
 */
using System.IO;
using ElpSimWan.Model;
using SimWanClient.mileFen.Dalrelio.Common;
using Xunit;

namespace SimWanClient.Tests
{
    // The scenes file their answers as Speak, RolePlayingScore and SpeakAnswer.
    public class RecordCenterSaveAnswerTests
    {
        [Fact]
        public void AnswersSavedUnderTheScenesNamesReachTheRecord()
        {
            var record = new RecordCenter { ClientRecordDetail = new ClientRecordDetail() };
            var read = new SpeakRecordDetail { UserRecordPath = "ReadPassage.wav" };
            var topic = new SpeakRecordDetail { UserRecordPath = "Retelling.wav" };
            // An entry with Index 2 is already present, so the later save with the same Index must
            // replace it rather than add a second one, as Assert.Single requires.
            record.ClientRecordDetail.SpeakResponseRecord.Detail.Add(new SpeakRecordDetail { Index = 2 });

            record.SaveAnswer(RecordDetailType.Speak, read);
            record.SaveAnswer(RecordDetailType.RolePlayingScore, new SpeakRecordDetail { Index = 2, UserRecordPath = "RolePlay1.wav" });
            record.SaveAnswer(RecordDetailType.SpeakAnswer, topic);

            // Assert.Same requires the saved object itself to be stored, not a copy.
            Assert.Same(read, record.ClientRecordDetail.SpeakReadRecord.Detail);
            Assert.Equal("RolePlay1.wav", Assert.Single(record.ClientRecordDetail.SpeakResponseRecord.Detail).UserRecordPath);
            Assert.Same(topic, record.ClientRecordDetail.SpeakTopicRecord.Detail);
        }

        [Fact]
        public void NewRecordHasItsRecordingFolder()
        {
            RecordCenter record = RecordCenter.CreateNew();

            // Only the folder's existence is checked; its location comes from CreateNew.
            Assert.True(Directory.Exists(record.UserRecordPath));
        }
    }
}
