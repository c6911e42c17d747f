/*
 * Shows the user's exam records and topic records in two grids, each paged ten rows at a time by
 * its paging control. Fetched pages are kept in static dictionaries, together with the total
 * counts the server returned, so every instance of the page shares them until ClearHisCache
 * empties the page caches. The exam grid also feeds a chart built from the records of its shown
 * page. Double-clicking a row opens its report; the tracking button switches to the result page
 * for the selected exam record.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ElpSimWan.Model;
using SimWanClient.mileFen.Dalrelio.Common;
using SimWanClient.mileFen.Dalrelio.Controls;

namespace SimWanClient.mileFen.Dalrelio.CommPage
{
    /// <summary>
    /// The user's exam and special-practice records, a page at a time; a double click opens the
    /// record's report.
    /// </summary>
    public partial class PageStudyHistory : Page
    {
        private const int PageSize = 10;
        // Pages already fetched, by page index; emptied by ClearHisCache.
        private static Dictionary<int, List<PaperExamRecord>> _examPages = new Dictionary<int, List<PaperExamRecord>>();
        private static Dictionary<int, List<TopicExamRecord>> _topicPages = new Dictionary<int, List<TopicExamRecord>>();
        private static int _examCount;
        private static int _topicCount;

        public PageStudyHistory()
        {
            InitializeComponent();
            pagingExam.PageSize = PageSize;
            pagingTopic.PageSize = PageSize;
            // Paging events reload by the control's current PageIndex; the event's own argument is
            // not used.
            pagingExam.EventPaging += e => LoadExamPage(pagingExam.PageIndex);
            pagingTopic.EventPaging += e => LoadTopicPage(pagingTopic.PageIndex);
            Loaded += PageStudyHistory_Loaded;
        }

        public static void ClearHisCache()
        {
            _examPages.Clear();
            _topicPages.Clear();
        }

        private void PageStudyHistory_Loaded(object sender, RoutedEventArgs e)
        {
            QuickReturn.AddSite(GetType().Name, this);
            LoadExamPage(1);
            // ResetPaging comes after the first load because the total count is filled in by the
            // server call; when page 1 is already cached no call is made, and the count from the
            // earlier fetch is used.
            pagingExam.ResetPaging(_examCount, PageSize);
            LoadTopicPage(1);
            pagingTopic.ResetPaging(_topicCount, PageSize);
        }

        private void LoadExamPage(int pageIndex)
        {
            List<PaperExamRecord> list;
            if (!_examPages.TryGetValue(pageIndex, out list))
            {
                PaperExamRecordQueryOption option = new PaperExamRecordQueryOption { UserName = GlobalVar.UserName, PageIndex = pageIndex, PageSize = PageSize };
                // A null reply is stored as an empty list, so that page shows empty and is not
                // fetched again until the cache is cleared.
                list = UserRequest.GetExamRecordList(option, out _examCount) ?? new List<PaperExamRecord>();
                _examPages[pageIndex] = list;
            }
            gridExam.ItemsSource = list;
            // The chart is rebuilt on every page change and covers only the ten or fewer records
            // of the shown page.
            chartHost.Child = new UcCharting(list);
        }

        private void LoadTopicPage(int pageIndex)
        {
            List<TopicExamRecord> list;
            if (!_topicPages.TryGetValue(pageIndex, out list))
            {
                TopicExamRecordQueryOption option = new TopicExamRecordQueryOption { UserName = GlobalVar.UserName, PageIndex = pageIndex, PageSize = PageSize };
                list = UserRequest.GetTopicRecordList(option, out _topicCount) ?? new List<TopicExamRecord>();
                _topicPages[pageIndex] = list;
            }
            gridTopic.ItemsSource = list;
        }

        private void GridExam_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            PaperExamRecord record = gridExam.SelectedItem as PaperExamRecord;
            if (record != null)
            {
                // The record's type name is turned back into an ExamType through its EnumString
                // and passed with the paper and record ids as strings.
                CommonPageSwitching.HisToReport(record.PaperID.ToString(), record.RecordID.ToString(),
                    CommHelper.StrToEnum<ExamType>(record.ExamRecordType.EnumString));
            }
        }

        /// <summary>
        /// Opens the result page of the selected exam record's paper, with its learning tracking.
        /// </summary>
        private void BtnTracking_Click(object sender, RoutedEventArgs e)
        {
            PaperExamRecord record = gridExam.SelectedItem as PaperExamRecord;
            if (record != null)
            {
                RecordCenter current = RecordCenter.FromExamRecord(record);
                // The converted record is set as both the current and the last record before the
                // page switch.
                GlobalVar.CurrentRecord = current;
                GlobalVar.LastRecordCenter = current;
                CommonPageSwitching.SwitchCommPage(EnumCommPages.PageExamResult);
            }
        }

        private void GridTopic_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            TopicExamRecord record = gridTopic.SelectedItem as TopicExamRecord;
            if (record != null)
            {
                CommonPageSwitching.HisToReport(record.TopicID.ToString(), record.RecordID.ToString(),
                    CommHelper.StrToEnum<ExamType>(record.TopicType.EnumString));
            }
        }
    }
}
