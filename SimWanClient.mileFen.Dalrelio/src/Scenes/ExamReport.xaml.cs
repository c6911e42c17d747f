/*
 * Shows the score report for one exam record as a WPF page. It loads the record from a cache or
 * the server and deserializes its detail JSON into the shared RecordCenter. It then fills the
 * header, the three scored parts and the other testers' strip. The parameterless constructor
 * serves the exam just finished and uploads the user's recording unless it is a web experience.
 * The three-argument constructor rebuilds the shared record for a stored exam and sets _initState
 * to 1, which Loaded uses to choose the notice-bar buttons. Sharing runs on a BackgroundWorker
 * whose result URL is opened in the browser.
 */
using ElpSimWan.Model;
using SimUtils;
using SimWanClient.mileFen.Dalrelio.Common;
using SimWanClient.mileFen.Dalrelio.Notice;
using SimWanClient.mileFen.Dalrelio.WinDialogs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using SimWanClient.mileFen.Dalrelio.Controls;
using SimWanClient.mileFen.Dalrelio.CommPage;

namespace SimWanClient.mileFen.Dalrelio.Scenes
{
    public partial class ExamReport : Page
    {
        #region 属性
        /// <summary>
        /// Set only by GetExamData. Every Init method and most handlers read it, so they depend on
        /// that call having succeeded.
        /// </summary>
        private PaperExamRecord _paperExamRecord;
        /// <summary>
        /// Captures GlobalVar.CurrentRecord when the page object is created. The parameterless
        /// constructor uses it without a null check, so it needs a current record to exist.
        /// </summary>
        private RecordCenter _currentRecord = GlobalVar.CurrentRecord;
        private readonly INoticeCenter _noticeHelper = NoticeProxy.GetInstance();
        /// <summary>
        /// Sharing worker. InitEvents wires its events and turns on progress reporting.
        /// </summary>
        private BackgroundWorker _workerShare = new BackgroundWorker();
        #endregion

        #region 构造函数

        /// <summary>
        /// 0 means the report of the exam just finished and 1 means a stored record opened by id.
        /// ExamReport_Loaded picks the notice-bar buttons from this value.
        /// </summary>
        private int _initState = 0;
        public ExamReport()
        {
            InitializeComponent();
            InitExamReport();
            InitEvents();

            // Web experience registers no Loaded handler (see InitEvents), so its notice-bar state
            // is set here instead of on load.
            if (_currentRecord.CurrentExamType == ExamType.WebExperience)
            {
                InitReportState();
            }
            else
            {
                _initState = 0;
                // _initState stays 0, so on load the report buttons are shown and the back button
                // is hidden.
                CommHelper.UploadUserRecord(_currentRecord.CurrentPaperId, _currentRecord.UserRecordPath);
            }
        }

        /// <summary>
        /// Opens a stored record. The ids are written into the shared record before InitExamReport
        /// because GetExamData looks the record up by ExamRecordId.
        /// </summary>
        public ExamReport(string paperId, string recordId, ExamType examType)
        {
            InitializeComponent();

            // GlobalVar.CurrentRecord may be absent when a report is opened directly, so a fresh
            // record is created to hold the ids.
            if (_currentRecord == null)
                _currentRecord = RecordCenter.CreateNew();

            _currentRecord.CurrentPaperId = paperId;
            _currentRecord.CurrentExamType = examType;
            _currentRecord.ExamRecordId = recordId;

            InitExamReport();
            InitEvents();
            // No recording upload on this path, because the exam was not just taken.
            _initState = 1;
        }
        #endregion

        #region 信息初始化
        /// <summary>
        /// 初始化测试结果页面
        /// </summary>
        private void InitExamReport()
        {
            // On failure none of the parts are filled. GetExamData has already hidden LayoutRoot,
            // so the empty page is not shown.
            if (!GetExamData())
                return;
            InitCommData();
            InitReadData();
            InitRoleData();
            InitTopicData();
        }

        private bool GetExamData()
        {
            try
            {
                // Cache lookup first, then the server. A successful result is cached below, so the
                // second call made by ExamReport_Loaded usually hits the cache.
                _paperExamRecord = CacheManager.GetCacheExamReport(_currentRecord.ExamRecordId);
                if (_paperExamRecord == null)
                    _paperExamRecord = UserRequest.GetExamRecord(_currentRecord.ExamRecordId);


                // A missing record or an empty detail JSON counts as failure. Yes in the dialog
                // kills the client; No leaves the user on this page with the layout hidden.
                if (_paperExamRecord == null || string.IsNullOrEmpty(_paperExamRecord.RecordDetail.Detail))
                {
                    ClientLog.Log.Error("ExamReport::GetExamData:PaperExamRecord is null");
                    string message = "保存考试数据失败，建议您重启客户端！\r\n单击【确定】，关闭客户端。\r\n单击【取消】，停留在本页面。";
                    var pop = new MyMessageBox(message, "提示", MyMessageBoxButtons.YesNo);
                    pop.ShowDialog();
                    if (pop.Result ==MessageBoxResults.Yes)
                    App.KillSelf();

                    LayoutRoot.Visibility = Visibility.Hidden;
                    return false;
                }

                CacheManager.SetCacheExamReport(_currentRecord.ExamRecordId, _paperExamRecord);

                // All scores, comments and part records shown on the page come from this
                // deserialized detail.
                _currentRecord.ClientRecordDetail = SimUtils.SerializeHelper.JsonToObject<ClientRecordDetail>(_paperExamRecord.RecordDetail.Detail);
                _currentRecord.CurrentResPackageId = _paperExamRecord.ResPackageId.ToString();
                // Except for web experience, the exam type passed in is replaced by the record's
                // own type, written both here and to GlobalVar. InitEvents runs after this, so it
                // sees the replaced type.
                if (_currentRecord.CurrentExamType != ExamType.WebExperience)
                    GlobalVar.CurrentRecord.CurrentExamType = _currentRecord.CurrentExamType = _paperExamRecord.ExamRecordType.EnumString.StrToEnum<ExamType>();

                // Keeps this record as the last one viewed, for use by other pages.
                GlobalVar.LastRecordCenter = _currentRecord;
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions are only logged, with no dialog. Control then falls through to hide
                // the layout and return false.
                ClientLog.Log.ErrorFormat("ExamReport::GetExamData: {0}", ex);
            }

            LayoutRoot.Visibility = Visibility.Hidden;
            return false;
        }

        /// <summary>
        /// 得到系统信息并展示在界面上
        /// </summary>
        private void InitCommData()
        {
            // Clearing first keeps a single share control even if this runs more than once.
            spnlShare.Children.Clear();
            var ucShare = new UcShare(LayoutRoot, _paperExamRecord.RecordID.ToString());
            ucShare.ShareClick += new System.EventHandler<ShareEventArgs>(ucShare_ShareClick);
            spnlShare.Children.Add(ucShare);

            tblkTestName.Text = _paperExamRecord.PaperName;
            // Defeat is shown as a percentage: a value of 85 displays as "85%".
            tblkDefeat.Text = string.Format("{0}%", _currentRecord.ClientRecordDetail.Defeat.ToString());
            tblkScore.Text = _currentRecord.ClientRecordDetail.TotalScore.ToString("");
            tblkTotleScore.Text = _currentRecord.ClientRecordDetail.GeneralScore.ToString();
            tblkProblem.Text = _currentRecord.ClientRecordDetail.GeneralComment;

            #region show others results
            // The strip appears only when exactly three results come back, one per control, each
            // with its own background colour. A null list or any other count hides the border.
            List<ElpSimWan.Model.UserDynamic> others = UserRequest.GetExamOthers(_paperExamRecord.PaperID.ToString(), CommHelper.GetUserName(false));
            if (others != null && others.Count == 3)
            {
                bordOtherTestor.Visibility = Visibility.Visible;
                this.ucOthersA.InitUcTestor(others[0],"#FFFDF0F0");
                this.ucOthersB.InitUcTestor(others[1], "#FFFBF4E6");
                this.ucOthersC.InitUcTestor(others[2], "#FFF0FFFA");    
            }
            else
            {
                bordOtherTestor.Visibility = Visibility.Hidden;
            }
            #endregion

        }

        /// <summary>
        /// 初始化事件
        /// </summary>
        private void InitEvents()
        {
            // Loaded, Unloaded and the study-plan buttons are wired only outside web experience. A
            // web-experience page therefore never reloads data on load or closes the report grid
            // on unload.
            if (_currentRecord.CurrentExamType != ExamType.WebExperience)
            {
                this.Loaded += new RoutedEventHandler(ExamReport_Loaded);
                this.Unloaded += new RoutedEventHandler(ExamReport_Unloaded);
                this.btnStudyPlan.Click += new RoutedEventHandler(btnStudyPlan_Click);
                this.btnGoStudyPlan.Click += new RoutedEventHandler(btnStudyPlan_Click);
            }

            // Experience mode undoes the study-plan wiring just added. Removing a new delegate
            // works because delegates compare equal by target and method.
            if (_currentRecord.CurrentExamType == ExamType.ExperienceMode)
            {
                this.btnStudyPlan.Click -= new RoutedEventHandler(btnStudyPlan_Click);
                this.btnGoStudyPlan.Click -= new RoutedEventHandler(btnStudyPlan_Click);
                this.btnStudyPlan.IsEnabled = false;
                this.btnGoStudyPlan.IsEnabled = false;
            }

            this.btnReadStandard.Click += new RoutedEventHandler(btnReadStandard_Click);
            this.btnReadUser.Click += new RoutedEventHandler(btnReadUser_Click);
            this.btnAnswerDetail.Click += new RoutedEventHandler(btnAnswerDetail_Click);
            this.btnTopicStandard.Click += new RoutedEventHandler(btnTopicStandard_Click);
            this.btnTopicUser.Click += new RoutedEventHandler(btnTopicUser_Click);
            this.btnCommunity.Click += new RoutedEventHandler(btnCommunity_Click);
            this.btnContractA.Click += new RoutedEventHandler(btnContractA_Click);
            this.btnContractB.Click += new RoutedEventHandler(btnContractB_Click);
            this.btnContractC.Click += new RoutedEventHandler(btnContractC_Click);
            this.btnExamAgain.Click += new RoutedEventHandler(btnExamAgain_Click);

            this.PreviewKeyDown += new KeyEventHandler(ExamReport_PreviewKeyDown);

            // Must be true, otherwise the ReportProgress call in DoWork throws
            // InvalidOperationException.
            this._workerShare.WorkerReportsProgress = true;
            this._workerShare.DoWork += new DoWorkEventHandler(_workerShare_DoWork);
            this._workerShare.ProgressChanged += new ProgressChangedEventHandler(_workerShare_ProgressChanged);
            this._workerShare.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_workerShare_RunWorkerCompleted);
        }

        #region 跟读
        /// <summary>
        /// 初始化跟读部分数据
        /// </summary>
        private void InitReadData()
        {
            // Each part initializer returns early when its record is null, leaving that part's
            // controls at their XAML defaults.
            SpeakReadRecord readRecord = _currentRecord.ClientRecordDetail.SpeakReadRecord;
            if (readRecord == null)
            {
                ClientLog.Log.Error("ExamReport::InitReadData:SpeakReadRecord is null");
                return;
            }

            partAScore.Text = readRecord.Detail.UserScore.ToString("");
            partATotleScore.Text = readRecord.GeneralScore.ToString("");
            // A zero score hides only the level panel. The comment controls below are filled
            // either way.
            if (readRecord.Detail.UserScore == 0)
            {
                this.spnlPartA.Visibility = Visibility.Hidden;
            }
            else
            {
                this.spnlPartA.Visibility = Visibility.Visible;
                partACommentLevel.Text = readRecord.ProAndIntLevel;
                partASpeedLevel.Text = readRecord.SpeedLevel;
                partAContentLevel.Text = readRecord.ContentLevel;
            }

            this.ucPartAComment.InitUcComment("语音语调", readRecord.ProAndIntComment);
            this.ucPartASpeed.InitUcComment("语速与内容", readRecord.SpeedAndContentComment);

            // The play-own-recording button is disabled when the path is null or the file is no
            // longer on disk.
            if (readRecord.Detail.UserRecordPath == null || !System.IO.File.Exists(readRecord.Detail.UserRecordPath))
                this.btnReadUser.IsEnabled = false;
        }

        #endregion

        #region 情景对话
        /// <summary>
        /// 初始化情景对话答题信息
        /// </summary>
        private void InitRoleData()
        {
            SpeakResponseRecord roleRecord = _currentRecord.ClientRecordDetail.SpeakResponseRecord;
            if (roleRecord == null)
            {
                ClientLog.Log.Error("ExamReport::InitRoleData:SpeakResponseRecord is null");
                return;
            }

            partBScore.Text = roleRecord.TotalScore.ToString("");
            partBTotleScore.Text = roleRecord.GeneralScore.ToString("");

            // This part is judged on TotalScore, while the read and topic parts use
            // Detail.UserScore.
            if (roleRecord.TotalScore == 0)
            {
                this.spnlPartB.Visibility = Visibility.Hidden;
            }
            else
            {
                this.spnlPartB.Visibility = Visibility.Visible;
                partBAskLevel.Text = roleRecord.AskLevel;
                partBAnswerLevel.Text = roleRecord.AnswerLevel;
            }

            partBQuestion.Text = roleRecord.AskComment;
            partBAnswer.Text = roleRecord.AnswerComment;
        }
        #endregion

        #region 看图说话
        /// <summary>
        /// 初始化看图说话答题信息
        /// </summary>
        private void InitTopicData()
        {
            SpeakTopicRecord topicRecord = _currentRecord.ClientRecordDetail.SpeakTopicRecord;
            if (topicRecord == null)
            {
                ClientLog.Log.Error("ExamReport::InitTopicData:SpeakTopicRecord is null");
                return;
            }

            partCScore.Text = topicRecord.Detail.UserScore.ToString("");
            partCTotleScore.Text = topicRecord.GeneralScore.ToString("");

            if (topicRecord.Detail.UserScore == 0)
            {
                this.spnlPartC.Visibility = Visibility.Hidden;
            }
            else
            {
                this.spnlPartC.Visibility = Visibility.Visible;
                // Empty level strings are shown as a backslash placeholder instead of blank text.
                partCLanguageLevel.Text = string.IsNullOrEmpty(topicRecord.ContAndLanLevel) ? "\\" : topicRecord.ContAndLanLevel;
                partCFluencyLevel.Text = string.IsNullOrEmpty(topicRecord.FluencyLevel) ? "\\" : topicRecord.FluencyLevel;
                partCCommentLevel.Text = string.IsNullOrEmpty(topicRecord.SpeechLevel) ? "\\" : topicRecord.SpeechLevel;
            }

            this.ucPartCLanguage.InitUcComment("内容与语言", topicRecord.ContAndLanComment);
            this.ucPartCFluency.InitUcComment("流利", topicRecord.FluencyComment);
            this.ucPartCComment.InitUcComment("语音语调", topicRecord.SpeechComment);

            if (topicRecord.Detail.UserRecordPath == null || !System.IO.File.Exists(topicRecord.Detail.UserRecordPath))
                this.btnTopicUser.IsEnabled = false;
        }
        #endregion

        #endregion

        #region 初始化trybtn状态
        /// <summary>
        /// 体验模考成绩页面，成绩得到时更改结果页面按钮状态
        /// </summary>
        private void InitReportState()
        {
            // Used only for web experience. The study plan is unavailable, and the notice bar
            // hides both back buttons while the submit-or-exam control is set to (true, false).
            this.btnStudyPlan.IsEnabled = false;
            this.btnGoStudyPlan.IsEnabled = false;
            _noticeHelper.SetLeftMark(_currentRecord.CurrentExamType);
            _noticeHelper.ShowBackBtn(false);
            _noticeHelper.ShowBackSelPaper(false);
            _noticeHelper.ShowSubmitOrExam(true, false);
        }
        #endregion

        #region 界面加载和卸载事件

        /// <summary>
        /// 界面加载的时候执行
        /// </summary>
        private void ExamReport_Loaded(object sender, RoutedEventArgs e)
        {
            // Reloads data on every load, normally from the cache filled by the constructor. If
            // the reload fails, the page is not registered and the notice bar is left unchanged.
            if (!GetExamData())
                return;

            // Registers this page under "PageReport" so QuickReturn can come back to it.
            QuickReturn.AddSite("PageReport", this);
            _noticeHelper.SetLeftMark(_currentRecord.CurrentExamType);
            GlobalVar.IsFromTaskToExam = false;

            // Just-finished exam: the back tag and back button are turned off and the report
            // buttons are set to the true state. A stored record (state 1) gets the false state
            // and keeps a back button.
            if (_initState == 0)
            {
                _noticeHelper.ChangeBackTag(false);
                _noticeHelper.InitReportBtn(true);
                _noticeHelper.ShowBackBtn(false);
            }

            else if (_initState == 1)
            {
                _noticeHelper.InitReportBtn(false);
                _noticeHelper.ShowBackBtn(true);
            }
        }

        /// <summary>
        /// 离开考试报告页面时关闭报告面板
        /// </summary>
        private void ExamReport_Unloaded(object sender, RoutedEventArgs e)
        {
            // Only wired outside web experience, through InitEvents.
            _noticeHelper.CloseReportGrid();
        }

        #endregion

        #region 底部按钮功能

        private void btnStudyPlan_Click(object sender, RoutedEventArgs e)
        {
            // A record with no study task passes -1 as the task id.
            PageStudyPlanDetail page = new PageStudyPlanDetail { TaskId = _paperExamRecord.StudyTaskID ?? -1 };
            _noticeHelper.SwitchCommPage(page);
            _noticeHelper.ShowCommonOrExamMainFram(true);
            _noticeHelper.ShowBackBtn(true);
        }

        private void btnCommunity_Click(object sender, RoutedEventArgs e)
        {
            // The forum address is read from the app config, section "linkers", key "BBSWebSite".
            CommHelper.OpenUrlInBrowser(CommHelper.ReadAppConfig("linkers", "BBSWebSite"), true);
        }

        private void btnExamAgain_Click(object sender, RoutedEventArgs e)
        {
            // Retakes the same paper and resource package, with the exam type passed as its enum
            // name.
            _noticeHelper.ExamMoreOnce (_currentRecord.CurrentPaperId, _currentRecord.CurrentResPackageId, _currentRecord.CurrentExamType.ToString(), _currentRecord.ShowPaperName);
        }
        #endregion

        #region 收缩面板
        private void btnContractC_Click(object sender, RoutedEventArgs e)
        {
              // Each contract button collapses its own part panel and updates that part's arrow
              // image.
              ResourceUtil.HideReportPanel(this.spnlSpeakTopic, this.imgContractC);
        }
        private void btnContractB_Click(object sender, RoutedEventArgs e)
        {
            ResourceUtil.HideReportPanel(this.spnlSpeakResponse, this.imgContractB);
        }
        private void btnContractA_Click(object sender, RoutedEventArgs e)
        {           
                 ResourceUtil.HideReportPanel(this.spnlSpeakRead , this.imgContractA);
        }
        #endregion

        #region 工作线程
        private void _workerShare_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The share URL built in DoWork. A failure to build it or to open the browser is only
            // logged, and the wait popup is closed either way.
            try
            {
                string url = e.Result.ToString();
                CommHelper.OpenUrlInBrowser(url, false);
            }
            catch (Exception ex)
            {
                ClientLog.Log.Error("ExamReport::_workerShare_RunWorkerCompleted:", ex);
            }
            _noticeHelper.ShowWaitPop(false, "正在分享，请稍候...");
        }

        private void _workerShare_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // ProgressChanged is raised on the UI thread, so the wait popup can be shown here,
            // though not from DoWork.
            _noticeHelper.ShowWaitPop(true, "正在分享，请稍候...");
        }

        private void _workerShare_DoWork(object sender, DoWorkEventArgs e)
        {
            // Progress 0 is reported only to trigger the wait popup before the network call
            // starts.
            _workerShare.ReportProgress(0);

            //获取分享链接
            ShareEventArgs args = e.Argument as ShareEventArgs;
            // The URL becomes e.Result. If this call throws, reading e.Result in
            // RunWorkerCompleted throws as well, and that is why the read is wrapped in a try
            // there.
            e.Result = ShareUtils.GetShareUrl(args.ShareType, CommHelper.GetUserName(false),
                                            _paperExamRecord.ExamEndTime.ToString(), _paperExamRecord.RecordID.ToString(),
                                             _currentRecord.ClientRecordDetail.TotalScore.ToString(), args.PicLocalPath, "模拟考试");
        }

        /// <summary>
        /// 分享考试结果
        /// </summary>
        private void ucShare_ShareClick(object sender, ShareEventArgs e)
        {
            // Clicks made while a share is still running are ignored, since RunWorkerAsync on a
            // busy worker throws.
            if (!_workerShare.IsBusy)
            {
                _workerShare.RunWorkerAsync(e);
            }
        }
        #endregion

        #region 播放录音文件

        private void btnTopicUser_Click(object sender, RoutedEventArgs e)
        {
            // The user-recording button passes true and the standard button passes false, to the
            // same notice-center call.
            NoticeProxy.GetInstance().ShowRetellingContent(true);

        }

        private void btnTopicStandard_Click(object sender, RoutedEventArgs e)
        {
            NoticeProxy.GetInstance().ShowRetellingContent(false);
        }

        private void btnReadUser_Click(object sender, RoutedEventArgs e)
        {
            // Same pattern for the read part: true for the user's recording, false for the
            // standard.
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
        #endregion

        #region 按键控制
        //屏蔽系统键 alt F4 空格 Tab 回车
        private void ExamReport_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marking the key handled in the preview phase stops it before child controls get
            // KeyDown. For example, Space or Enter cannot activate a focused button on this page.
            if (e.Key == Key.System
                || e.Key == Key.F4
                || e.Key == Key.Space
                || e.Key == Key.Tab
                || e.Key == Key.Space
                || e.Key == Key.LeftAlt
                || e.Key == Key.RightAlt
                || e.Key == Key.Return)
            {
                e.Handled = true;
            }
        }
        #endregion
    }
}
