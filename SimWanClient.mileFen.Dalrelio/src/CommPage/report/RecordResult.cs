using System.Collections.Generic;
using ElpSimWan.Model;

namespace SimWanClient.mileFen.Dalrelio.CommPage.report
{
    /// <summary>
    /// A record's result: the user's read-aloud recording and the answered items with their scores.
    /// </summary>
    public class RecordResult
    {
        public string DetailPath { get; set; }
        public List<SpeakRecordDetail> ItemResult { get; set; }
    }
}
