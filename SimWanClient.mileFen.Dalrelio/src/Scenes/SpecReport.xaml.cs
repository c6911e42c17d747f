/*
 * Loads one scored speaking practice record and shows it as a report page, with the panel that
 * matches the record's exam type. Control runs from a constructor through InitSpecReport to
 * GetReportData, InitEvents and SwitchSpecPart, and it stops after GetReportData if loading fails,
 * so page and worker events are then never wired. The page's record is the global
 * GlobalVar.CurrentRecord unless that is null in the paper-id constructor, and after a successful
 * load it also becomes GlobalVar.LastRecordCenter. Buttons pass requests to the notice helper or
 * open a browser. Sharing builds a URL on a BackgroundWorker while a wait popup is shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SimWanClient.mileFen.Dalrelio.Common;
using SimWanClient.mileFen.Dalrelio.Controls;
using ElpSimWan.Model;
using System.ComponentModel;
using SimWanClient.mileFen.Dalrelio.WinDialogs;
using SimWanClient.mileFen.Dalrelio.Notice;
using System.IO;
using SimUtils;

namespace SimWanClient.mileFen.Dalrelio.Scenes
{
    /// <summary>
    /// SpecReport.xaml 的交互逻辑
    /// </summary>
    public partial class SpecReport : Page
    {
        /// <summary>
        /// The field initializer runs before either constructor body, so this takes whatever global
        /// record exists at construction time; only the paper-id constructor checks it for null.
        /// </summary>
        private readonly RecordCenter _currentRecord = GlobalVar.CurrentRecord;
        private readonly INoticeCenter _noticeHelper = NoticeProxy.GetInstance();
        /// <summary>
        /// Its handlers are attached only in InitEvents, so nothing runs on it when loading the
        /// report fails.
        /// </summary>
        private BackgroundWorker _workerShare = new BackgroundWorker();
        public SpecReport()
        {
            InitializeComponent();
            // The parameterless constructor passes true here and the paper-id constructor passes
            // false.
            _noticeHelper.InitReportBtn(true);
            InitSpecReport();
            // This runs even when InitSpecReport returned early because loading failed, since the
            // constructor does not check the result.
            CommHelper.UploadUserRecord(_currentRecord.CurrentPaperId, _currentRecord.UserRecordPath);
        }

        /// <summary>
        ///     现场考试报告页
        /// </summary>
        /// <param name="paperId">试卷ID</param>
        /// <param name="recordId">成绩ID</param>
        /// <param name="examType">分项类型</param>
        public SpecReport(string paperId, string recordId, ExamType examType)
        {
            InitializeComponent();
            // The ids are set before InitSpecReport because GetReportData looks the record up by
            // ExamRecordId; the exam type set here is later replaced by the one stored in the
            // loaded record.
            if (_currentRecord == null) _currentRecord = RecordCenter.CreateNew();
            _currentRecord.CurrentPaperId = paperId;
            _currentRecord.CurrentExamType = examType;
            _currentRecord.ExamRecordId = recordId;
            _noticeHelper.InitReportBtn(false);
            InitSpecReport();
        }

        private ElpSimWan.Model.TopicExamRecord _topicExamRecord;
        private void InitSpecReport()
        {
            // Events are attached only after data has loaded, so a failed load leaves a collapsed
            // page with no key blocking, Loaded work or share worker.
            if (!GetReportData()) return;
            InitEvents();
            SwitchSpecPart();
        }

        private string _showPaperName;

        /// <summary>
        /// 获取报告数据
        /// </summary>
        /// <returns>是否成功加载</returns>
        private bool GetReportData()
        {
            try
            {
                // The cache is tried first and the server request is made only on a miss, so
                // reopening the same record id skips the request.
                _topicExamRecord=CacheManager.GetCacheSpecReport(_currentRecord.ExamRecordId)??UserRequest.GetTopicExamRecord(_currentRecord.ExamRecordId);

                // A record with a null RecordDetail throws here instead, which lands in the catch
                // below and collapses the page without showing the dialog.
                if (_topicExamRecord == null||string.IsNullOrEmpty(_topicExamRecord.RecordDetail.Detail))
                {
                    ClientLog.Log.Error("SpecReport::InitSpecReport:TopicExamRecord is null");
                    string message = "保存考试数据失败，建议您重启客户端！\r\n单击【确定】，关闭客户端。\r\n单击【取消】，停留在本页面。";
                    var dialog = new MyMessageBox(message, "提示", MyMessageBoxButtons.YesNo);
                    dialog.ShowDialog();
                    // Yes ends the application; any other answer keeps the client running but
                    // hides the page content and reports failure.
                    if (dialog.Result == MessageBoxResults.Yes) App.KillSelf();
                    LayoutRoot.Visibility = Visibility.Collapsed;
                    return false;
                }

                // Only records that passed the check above are cached, so an empty detail is
                // fetched again next time.
                CacheManager.SetCacheSpecReport(_currentRecord.ExamRecordId, _topicExamRecord);

                tblkTestName.Text = _topicExamRecord.Examtopic.Title;
                // The detail JSON becomes the ClientRecordDetail that InitReadData, InitRoleData
                // and InitTopicData read their scores and comments from.
                _currentRecord.ClientRecordDetail = _topicExamRecord.RecordDetail.Detail.JsonToObject<ClientRecordDetail>();
                // This overrides any exam type from the constructor, so SwitchSpecPart follows
                // what the stored record says.
                _currentRecord.CurrentExamType = _topicExamRecord.TopicType.EnumString.StrToEnum<ExamType>();
                _currentRecord.CurrentResPackageId = _topicExamRecord.ResPackageId.ToString();

                _currentRecord.ShowPaperName = _topicExamRecord.RecordName;

                _showPaperName = _topicExamRecord.RecordName;

                // Clearing first keeps exactly one share control in the panel.
                spnlShare.Children.Clear();
                var ucShare = new UcShare(LayoutRoot, _topicExamRecord.RecordID.ToString());
                ucShare.ShareClick += ucShare_ShareClick;
                spnlShare.Children.Add(ucShare);

                btnCommunity.Click += btnCommunity_Click;

                GlobalVar.LastRecordCenter = _currentRecord;

                return true;
            }
            catch (Exception ex)
            {
                // Any failure during loading or binding falls through to the collapse below and
                // reports failure.
                ClientLog.Log.ErrorFormat("SpecReport::GetReportData: {0}", ex);
            }
            LayoutRoot.Visibility = Visibility.Collapsed;
            return false;
        }

        /// <summary>
        /// 初始化事件
        /// </summary>
        private void InitEvents()
        {
            this.Loaded += SpecReport_Loaded;
            this.Unloaded += SpecReport_Unloaded;
            this.PreviewKeyDown += SpecReport_PreviewKeyDown;
            // DoWork calls ReportProgress, which throws InvalidOperationException unless this is
            // true.
            _workerShare.WorkerReportsProgress = true;
            _workerShare.DoWork += _workerShare_DoWork;
            _workerShare.ProgressChanged += _workerShare_ProgressChanged;
            _workerShare.RunWorkerCompleted += _workerShare_RunWorkerCompleted;
        }

       

        /// <summary>
        /// 切换分项报告
        /// </summary>
        private void SwitchSpecPart()
        {
            ExamType currentType = _currentRecord.CurrentExamType;
            // All three panels start hidden, so an exam type not listed in the switch shows no
            // panel and loads no data.
            bordSpeakRead.Visibility = Visibility.Collapsed;
            bordSpeakResponse.Visibility = Visibility.Collapsed;
            bordSpeadTopic.Visibility = Visibility.Collapsed;
            switch (currentType)
            {
                case ExamType.SpeakRead:
                    bordSpeakRead.Visibility = Visibility.Visible;
                    InitReadData();
                    break;
                case ExamType.SpeakResponse:
                    bordSpeakResponse.Visibility = Visibility.Visible;
                    InitRoleData();
                    break;
                case ExamType.SpeakTopic:
                    bordSpeadTopic.Visibility = Visibility.Visible;
                    InitTopicData();
                    break;
            }
        }

        /// <summary>
        /// 一读报告
        /// </summary>
        private void InitReadData()
        {
            if (_currentRecord.ClientRecordDetail.SpeakReadRecord == null)
            {
                ClientLog.Log.Error("SpecReport::InitReadData:SpeakReadRecord is null");
                return;
            }
            var speakReadRecord = _currentRecord.ClientRecordDetail.SpeakReadRecord;
            // A zero user score hides the level panel with Hidden, which keeps its layout space,
            // while the comment controls below are still filled.
            tblkScore.Text = speakReadRecord.Detail.UserScore.ToString("");
            tblkTolteScore.Text = speakReadRecord.GeneralScore.ToString("");
            if (speakReadRecord.Detail.UserScore == 0)
            {
                spnlPartA.Visibility = Visibility.Hidden;
            }
            else
            {
                spnlPartA.Visibility = Visibility.Visible;
                partACommentLevel.Text = speakReadRecord.ProAndIntLevel;
                partASpeedLevel.Text = speakReadRecord.SpeedLevel;
                partAContentLevel.Text = speakReadRecord.ContentLevel;
            }
            
            ucPartAComment.InitUcComment("语音语调", speakReadRecord.ProAndIntComment);
            ucPartASpeed.InitUcComment("语速与内容", speakReadRecord.SpeedAndContentComment);
            btnReadStandard.Click+=btnReadStandard_Click;
            // The user playback button is enabled only when a recording path is set and that file
            // exists on this machine; otherwise it is disabled and gets no handler.
            if(speakReadRecord.Detail.UserRecordPath==null||!File.Exists(speakReadRecord.Detail.UserRecordPath))
            {
                btnReadUser.IsEnabled = false;
            }
            else
            {
                btnReadUser.Click+=btnReadUser_Click;
            }
        }

        /// <summary>
        /// 角色扮演报告
        /// </summary>
        private void InitRoleData()
        {
            if (_currentRecord.ClientRecordDetail.SpeakResponseRecord == null)
            {
                ClientLog.Log.Error("SpecReport::InitRoleData:SpeakResponseRecord is null");
                return;
            }
            var speakResponseRecord = _currentRecord.ClientRecordDetail.SpeakResponseRecord;
            
            // Role play reads TotalScore rather than a Detail.UserScore, and it has no local
            // recording check; the detail button is always wired.
            tblkScore.Text = speakResponseRecord.TotalScore.ToString("");
            tblkTolteScore.Text = speakResponseRecord.GeneralScore.ToString("");
            if (speakResponseRecord.TotalScore == 0)
            {
                spnlPartB.Visibility = Visibility.Hidden;
            }
            else
            {
                spnlPartB.Visibility = Visibility.Visible;
                partBAskLevel.Text = speakResponseRecord.AskLevel;
                partBAnswerLevel.Text = speakResponseRecord.AnswerLevel;
            }
            partBQuestion.Text = speakResponseRecord.AskComment;
            partBAnswer.Text = speakResponseRecord.AnswerComment;

            btnAnswerDetail.Click+=btnAnswerDetail_Click;
        }

        /// <summary>
        /// 话题报告
        /// </summary>
        private void InitTopicData()
        {
            if (_currentRecord.ClientRecordDetail.SpeakTopicRecord == null)
            {
                ClientLog.Log.Error("SpecReport::InitTopicData:SpeakTopicRecord is null");
                return;
            }
            var speakTopicRecord = _currentRecord.ClientRecordDetail.SpeakTopicRecord;
            // The topic report repeats the read report's pattern: zero score hides the levels,
            // comments are always filled, and user playback needs an existing file.
            tblkScore.Text = speakTopicRecord.Detail.UserScore.ToString("");
            tblkTolteScore.Text = speakTopicRecord.GeneralScore.ToString("");
            if (speakTopicRecord.Detail.UserScore == 0)
            {
                spnlPartC.Visibility = Visibility.Hidden;
            }
            else
            {
                spnlPartC.Visibility = Visibility.Visible;
                // An empty or missing level shows a backslash placeholder instead of a blank
                // rating.
                partCLanguageLevel.Text = string.IsNullOrEmpty(speakTopicRecord.ContAndLanLevel) ? @"\" : speakTopicRecord.ContAndLanLevel;
                partCFluencyLevel.Text = string.IsNullOrEmpty(speakTopicRecord.FluencyLevel) ? @"\" : speakTopicRecord.FluencyLevel;
                partCCommentLevel.Text = string.IsNullOrEmpty(speakTopicRecord.SpeechLevel) ? @"\" : speakTopicRecord.SpeechLevel;

            }
            
            ucPartCLanguage.InitUcComment("内容与语言", speakTopicRecord.ContAndLanComment);
            ucPartCFluency.InitUcComment("流利", speakTopicRecord.FluencyComment);
            ucPartCComment.InitUcComment("语音语调", speakTopicRecord.SpeechComment);
            btnTopicStandard.Click += btnTopicStandard_Click;
            if (speakTopicRecord.Detail.UserRecordPath == null|| !File.Exists(speakTopicRecord.Detail.UserRecordPath))
            {
                btnTopicUser.IsEnabled = false;
            }
            else
            {
                btnTopicUser.Click += btnTopicUser_Click;
            }
        }

        




        private void SpecReport_Loaded(object sender, RoutedEventArgs e)
        {
            // The exam type used here is the one GetReportData took from the record.
            _noticeHelper.SetLeftMark(_currentRecord.CurrentExamType);

            // This writes to the global record; a record the second constructor created with
            // CreateNew is that global record too.
            GlobalVar.CurrentRecord.ShowPaperName=_showPaperName;
            // Registers this page under the name "SpecReport" with a null argument.
            QuickReturn.AddSite("SpecReport", null);
        }

        private void ucShare_ShareClick(object sender, ShareEventArgs e)
        {
            //分享
            if (!_workerShare.IsBusy)
            {
                // A click while a share is running is dropped, because RunWorkerAsync on a busy
                // worker throws; the event args go to DoWork as its argument.
                _workerShare.RunWorkerAsync(e);
            }
        }

        /// <summary>
        /// 话题报考查看考生表现
        /// </summary>
        private void btnTopicUser_Click(object sender, RoutedEventArgs e)
        {
            _noticeHelper.ShowRetellingContent(true);
        }
        /// <summary>
        /// 话题报考查看标准答案
        /// </summary>
        private void btnTopicStandard_Click(object sender, RoutedEventArgs e)
        {
            _noticeHelper.ShowRetellingContent(false);
        }

        private void btnReadUser_Click(object sender, RoutedEventArgs e)
        {
            _noticeHelper.CommonPlayVideo(true);
        }

        private void btnReadStandard_Click(object sender, RoutedEventArgs e)
        {
            _noticeHelper.CommonPlayVideo(false);
        }

        private void btnAnswerDetail_Click(object sender, RoutedEventArgs e)
        {
            _noticeHelper.ShowRolePlayDetail();
        }
        /// <summary>
        /// 访问社区
        /// </summary>
        private void btnCommunity_Click(object sender, RoutedEventArgs e)
        {
            CommHelper.OpenUrlInBrowser(CommHelper.ReadAppConfig("linkers", "BBSWebSite"), true, "");
        }
        #region 分享事件

        private void _workerShare_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // If DoWork threw, reading Result throws, and a null Result throws on ToString;
                // both are logged by the catch.
                string url = e.Result.ToString();
                CommHelper.OpenUrlInBrowser(url, false, "");
            }
            catch (Exception ex)
            {
                ClientLog.Log.Error("ExamReport::_workerShare_RunWorkerCompleted:", ex);
            }
            // The popup is hidden even if building the URL or opening the browser fails, since
            // that failure is caught above.
            _noticeHelper.ShowWaitPop(false, "正在分享，请稍候...");
        }

        private void _workerShare_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // ProgressChanged runs on the thread that started the worker, so the popup is shown
            // from the UI side at the first ReportProgress call in DoWork.
            _noticeHelper.ShowWaitPop(true, "正在分享，请稍候...");
        }

        private void _workerShare_DoWork(object sender, DoWorkEventArgs e)
        {
            // DoWork runs on a worker thread; it first signals progress so the wait popup appears,
            // then builds the share URL that RunWorkerCompleted opens.
            _workerShare.ReportProgress(0);
            // The share title is the record's topic type display name followed by the practice
            // label.
            string name = string.Format("{0}专项练习", _topicExamRecord.TopicType.TopicTypeShowName);
            var share = e.Argument as ShareEventArgs;

            // The score sent is the overall TotalScore of the parsed detail, and the end time and
            // record id come from the loaded record.
            e.Result = ShareUtils.GetShareUrl(share.ShareType, CommHelper.GetUserName(false),
                 _topicExamRecord.ExamEndTime.ToString(), _topicExamRecord.RecordID.ToString(),
                _currentRecord.ClientRecordDetail.TotalScore.ToString(), share.PicLocalPath, name);
        }
        #endregion
        /// <summary>
        /// Handling these keys in the tunneling PreviewKeyDown stops them before they reach any
        /// control inside the page.
        /// </summary>
        private void SpecReport_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            //屏蔽掉ALT+TAB键
            if (e.Key == Key.System ||
                e.Key == Key.F4 ||
                e.Key == Key.Space ||
                e.Key == Key.Tab ||
                e.Key == Key.Space ||
                e.Key == Key.LeftAlt ||
                e.Key == Key.RightAlt||
                e.Key==Key.Return)
            {
                e.Handled = true;
            }
        }

        private void SpecReport_Unloaded(object sender, RoutedEventArgs e)
        {
            // Each unload closes the report grid through the notice helper.
            _noticeHelper.CloseReportGrid();
        }
    }
}
