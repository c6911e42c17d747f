using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace SimWanClient.mileFen.Dalrelio.Common.ExamScripts
{
    /// <summary>
    /// The missions of the paper being run, by name ("Start", "Paper").
    /// </summary>
    public class ExamPaperDirector
    {
        private readonly List<Mission> _allItem = new List<Mission>();

        public List<Mission> AllItem
        {
            get { return _allItem; }
        }
    }

    public class Mission
    {
        private readonly MissionItem _item = new MissionItem();

        public string Name { get; set; }

        public MissionItem Item
        {
            get { return _item; }
        }
    }

    /// <summary>
    /// The work items a mission runs.
    /// </summary>
    public class MissionItem
    {
        private readonly List<object> _members = new List<object>();

        public void ClearItemState()
        {
            _members.Clear();
        }

        public void AddMemberItem(object member)
        {
            _members.Add(member);
        }
    }

    /// <summary>
    /// What BeforeSwitchPage hands to AfterSwitchPage: the site and page to come back to.
    /// </summary>
    public class ActionCenter
    {
        public string Site { get; set; }
        public Page Page { get; set; }
    }
}

namespace SimWanClient.mileFen.Dalrelio.Common.ExamScripts.CommWorkItems
{
    /// <summary>
    /// Opening work item of a result run; SubmitAnswer sends a record's result to its class.
    /// </summary>
    public class StartPageResult
    {
        public DateTime ExamTime { get; set; }

        public bool SubmitAnswer(RecordCenter record)
        {
            return DoRequest.InstExamResult(record.PaperId, record.PaperName, record.UserCode, (int)record.CurrentExamType,
                record.ExamId, record.SessionCode, ExamTime, record.ClientRecordDetail.TotalScore);
        }
    }

    public class SpeakReadStartPageResult : StartPageResult
    {
    }

    public class SpeakResponseStartPageResult : StartPageResult
    {
    }

    public class PageResult
    {
    }
}
