/*
 * Main window of the client. It holds CenterCommonFrame for ordinary pages and MainFrame
 * (FrameContainer) for a running exam or report, and ShowCommonOrExamMainFram switches which of
 * them is visible. StartExam and its variants create a new RecordCenter in GlobalVar, download
 * missing paper resources, choose the script file for the exam type and start the Director on it.
 * Leaving an exam while answering goes through a confirmation and a BackgroundWorker that stops
 * recording and waits for the evaluation queue; BackSelPaper then restores the list pages. The
 * window also holds the pre-exam countdown, wait popups, replay players for reading, topic and
 * role-play answers, the avatar and user name, and a window hook that hands WM_COPYDATA messages
 * to ClientCorrespond.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ElpSimWan.Model;
using ElpSimWan.Model.PaperInfos;
using EvaluateLib.Dynamic;
using SimFramework;
using SimUtils;
using SimWanClient.mileFen.Dalrelio.Common;
using SimWanClient.mileFen.Dalrelio.CommPage;
using SimWanClient.mileFen.Dalrelio.Controls;
using SimWanClient.mileFen.Dalrelio.Notice;
using SimWanClient.mileFen.Dalrelio.WinDialogs;

namespace SimWanClient.mileFen.Dalrelio
{
    /// <summary>
    /// 主窗体
    /// </summary>
    public partial class SimShell : BaseShell
    {
        #region <![CDATA[内部字段]]>

        /// <summary>
        /// Message id of the standard Windows WM_COPYDATA message, matched in WndProc.
        /// </summary>
        private const int WM_COPYDATA = 0x004A;

        /// <summary>
        /// Notice center created in Initialize. It is used for timer resets, submission, audio
        /// playback and volume changes.
        /// </summary>
        private INoticeCenter _noticeHelper;
        /// <summary>
        /// Created on the first countdown and reused afterwards; it ticks once per second.
        /// </summary>
        private DispatcherTimer _startExamTimer;
        /// <summary>
        /// Callback run when the start countdown passes zero.
        /// </summary>
        private Action _startExamBack;
        /// <summary>
        /// Storyboards fetched on first use by ShowWaitPop and ShowContenFrameWaitPop.
        /// </summary>
        private Storyboard _rotationStory;
        private Storyboard _contentFrameRotationStory;
        /// <summary>
        /// Detail of the reading or topic record being replayed. CommonPlayVideo and
        /// ShowRetellingContent set it.
        /// </summary>
        private SpeakRecordDetail _speakDetail;
        /// <summary>
        /// Role-play details indexed by the title tab; null until ShowRolePlayDetail runs.
        /// </summary>
        private List<SpeakRecordDetail> _lisRole;
        private SpeakRecordDetail _playHistory;
        private Avatareditor headWin;
        private UcRegisteSuccess _regSuccessControl = null;
        /// <summary>
        /// Reading replay state: null means stopped with no source, true playing, false paused.
        /// </summary>
        private bool? _readingIsPlaying = null;
        private BitmapImage playimage = new BitmapImage(new Uri("/SimWanClient.mileFen.Dalrelio;component/Images/voice_play.png", UriKind.RelativeOrAbsolute));
        private BitmapImage pauseimage = new BitmapImage(new Uri("/SimWanClient.mileFen.Dalrelio;component/Images/voice_stop.png", UriKind.RelativeOrAbsolute));
        /// <summary>
        /// Seconds left on the start countdown.
        /// </summary>
        private int _spendTime = 0;
        private string _scriptPath = string.Empty;
        /// <summary>
        /// Runs the exit wait off the UI thread and reports progress once, which shows the wait
        /// popup.
        /// </summary>
        private BackgroundWorker backPapre = new BackgroundWorker();
        /// <summary>
        /// The page BackSelPaper goes to when the sidebar chose one (IsNull otherwise).
        /// </summary>
        private EnumCommPages _sidebarPage = EnumCommPages.IsNull;
        private bool _backClick = false;
        /// <summary>
        /// Chosen reading replay source: the user recording by default, or the answer video.
        /// SetReadingBtnVisible keeps the two flags opposite.
        /// </summary>
        private bool isReadingUserPressed = true;
        private bool isReadingAnsPressed = false;
        /// <summary>
        /// Reading video source and user recording path, used again when play is pressed after a
        /// reset.
        /// </summary>
        private string _readoriginalsrc = string.Empty;
        private string _readusersrc = string.Empty;
        /// <summary>
        /// The same pair of flags for the topic replay, kept opposite by SetRetelBtnVisible.
        /// </summary>
        private bool isAnsPressed = false;
        private bool isUserPressed = true;
        /// <summary>
        /// Topic player state: null means stopped, false playing, true paused.
        /// </summary>
        private bool? isPause = null;
        /// <summary>
        /// Whether the role-play video counts as playing; the pause button toggles it.
        /// </summary>
        private bool _rolePlayIsVideoPlay = false;

        #endregion

        public SimShell()
        {
            // Order: controls first, then notice center and title, then the evaluation engine, and
            // last the event wiring.
            InitializeComponent();
            Initialize();
            InitEngine();
            WindowEventsInit();
        }

        private void Initialize()
        {
            // FrameContainer is the base shell's exam frame, and it is pointed at MainFrame here.
            FrameContainer = MainFrame;
            // Invoke from the UI thread runs the delegate at once.
            Dispatcher.Invoke(new Action(() =>
            {
                Title = ProductInfo.AppName;
            }));
            MidtermNoticeCenter noticeCenter = new MidtermNoticeCenter(this);
            _noticeHelper = NoticeProxy.CreateInstance(noticeCenter);
            // Starts in non-exam mode, with the maximum size limited to the work area.
            SetWinMaxState(false);
        }

        private void WindowEventsInit()
        {
            Loaded += SimShell_Loaded;
            btnClose.Click += BtnClose_Click;
            btnMax.Click += BtnMax_Click;
            btnMax2.Click += BtnMax_Click;
            btnMin.Click += BtnMin_Click;
            btnUpdate.Click += BtnUpdate_Click;
            btnHelp.Click += BtnHelp_Click;
            btnBack.Click += BtnBack_Click;
            Simulation.SubmitExam += Simulation_SubmitExam;
            Simulation.BackSelPaper += Simulation_BackSelPaper;
            Simulation.ExamAgain += Simulation_ExamAgain;
            // GoToPanel, REPORT and HISTORY all go through Simulation_GoTo. REPORT is ignored
            // while LastRecordCenter is null.
            Simulation.GoToPanel += (s, e) => Simulation_GoTo(EnumCommPages.PageNavigation);
            Simulation.REPORT += (s, e) => { if (GlobalVar.LastRecordCenter != null) Simulation_GoTo(EnumCommPages.PageReport); };
            Simulation.HISTORY += (s, e) => Simulation_GoTo(EnumCommPages.PageHistory);
            CenterCommonFrame.Navigated += Simulation.CenterCommonFrame_Navigated;
            panelWindowMove.MouseDoubleClick += PanelWindowMove_MouseDoubleClick;
            panelWindowMove.MouseLeftButtonDown += PanelWindowMove_MouseLeftButtonDown;
            Closing += Shell_Closing;
            Closed += Shell_Closed;
            StateChanged += SimShell_StateChanged;
            PreviewKeyDown += SimShell_PreviewKeyDown;
            selectTitleTabControl.SelectionChanged += selectTitleTabControl_SelectionChanged;
            // ReportProgress needs WorkerReportsProgress set; without it, it throws
            // InvalidOperationException.
            backPapre.WorkerReportsProgress = true;
            backPapre.RunWorkerCompleted += backPapre_RunWorkerCompleted;
            backPapre.DoWork += backPapre_DoWork;
            backPapre.ProgressChanged += backPapre_ProgressChanged;
            // Back and forward commands on both frames are bound to an empty handler, so keyboard
            // or mouse navigation cannot leave the current page.
            CenterCommonFrame.CommandBindings.Add(new CommandBinding(NavigationCommands.BrowseBack, OnBrowseBack));
            CenterCommonFrame.CommandBindings.Add(new CommandBinding(NavigationCommands.BrowseForward, OnBrowseBack));
            MainFrame.CommandBindings.Add(new CommandBinding(NavigationCommands.BrowseBack, OnBrowseBack));
            MainFrame.CommandBindings.Add(new CommandBinding(NavigationCommands.BrowseForward, OnBrowseBack));
        }

        /// <summary>
        /// 屏蔽框架的前进后退导航
        /// </summary>
        private void OnBrowseBack(object sender, ExecutedRoutedEventArgs args)
        {
        }

        #region <![CDATA[开始考试]]>

        public bool StartExam(string paperId, string resPackageId, ExamType examType, string showPaperName, bool isFromTaskToExam)
        {
            // A new record is created first, and everything below writes into
            // GlobalVar.CurrentRecord.
            RecordCenter.CreateNew();
            GlobalVar.IsFromTaskToExam = isFromTaskToExam;
            GlobalVar.CurrentRecord.CurrentPaperId = paperId;
            GlobalVar.CurrentRecord.CurrentResPackageId = resPackageId;
            GlobalVar.CurrentRecord.CurrentExamType = examType;
            GlobalVar.CurrentRecord.ShowPaperName = showPaperName;
            // Resources are checked and downloaded before the UI is set. If either step fails,
            // false is returned and the UI is left as it was, but the new record stays in place.
            if (GetExamResource() && SetUiInfoBeforeStartExam(examType, isFromTaskToExam))
            {
                GlobalVar.IsInExam = true;
                ShowCommonOrExamMainFram(false);
                ShowBackBtn(false);
                ShowBackSelPaper(true);
                ShowBottom(true);
                // ServiceType 1 starts the online upload listener for this resource package.
                if (GlobalVar.CurrentRecord.ServiceType == 1)
                {
                    UpOnlineListener.GetInstance().StartRun(resPackageId, 1);
                }
                // The director is reset to the shell and runs the script chosen by
                // SetUiInfoBeforeStartExam.
                IDirector director = Director.ResetInstance(NoticeProxy.GetInstance().Shell);
                director.StartAction(_scriptPath, true);
                QuickReturn.AddSite("ExamPage", null);
                return true;
            }
            return false;
        }

        public void ExamMoreOnce(string paperId, string resPackageId, ExamType examType, string showPaperName)
        {
            string status;
            string remainCount = "-1";
            List<ServicePool> servicePools = UserRequest.GetUserExamStatus(GlobalVar.UserName, paperId, resPackageId, out status);
            // The remaining count is the value of the last service pool with ServiceType 0, or
            // "-1" when there is none.
            for (int i = 0; i < servicePools.Count; i++)
            {
                if (servicePools[i].ServiceType == 0)
                {
                    remainCount = servicePools[i].Value;
                }
            }
            // Status "1", or a count that is not positive, starts the exam at once. Only a
            // positive count asks first, and the exam starts when the box result is Yes.
            if (status != "1")
            {
                if (Convert.ToInt32(remainCount) > 0)
                {
                    StringBuilder tipMessage = new StringBuilder();
                    tipMessage.Append("是否确定使用“ " + showPaperName + " ”进行模拟考试？\r\n\r\n\r\n");
                    tipMessage.Append("单击【确定使用】按钮，将扣除1次模拟考试次数；");
                    tipMessage.Append("若中途退出考试，下次使用时，可单击【继续考试】按钮，完成本试卷的考试过程。\r\n\r\n");
                    MyMessageBox myMessage = null;
                    Dispatcher.Invoke(new Action(() =>
                    {
                        myMessage = new MyMessageBox(tipMessage.ToString(), "提示", MyMessageBoxButtons.Ok);
                        myMessage.icon.Source = new BitmapImage(new Uri("../Images/Dexplore.png", UriKind.RelativeOrAbsolute));
                        myMessage.icon.VerticalAlignment = VerticalAlignment.Top;
                        myMessage.messegeBoxPanle.Width = 370d;
                        myMessage.BtnOk.Content = "确定使用";
                        myMessage.ShowDialog();
                    }));
                    if (myMessage.Result == MessageBoxResults.Yes)
                    {
                        StartExam(paperId, resPackageId, examType, showPaperName, false);
                    }
                }
                else
                {
                    StartExam(paperId, resPackageId, examType, showPaperName, false);
                }
            }
            else
            {
                StartExam(paperId, resPackageId, examType, showPaperName, false);
            }
        }

        /// <summary>
        /// Web experience start: the paper id, paper name and user name are read as URL parameters
        /// from the first start argument. IsInExam is set before the resources are checked.
        /// </summary>
        public void ExperienceExam()
        {
            GlobalVar.IsInExam = true;
            RecordCenter.CreateNew();
            GlobalVar.IsFromTaskToExam = false;
            GlobalVar.CurrentRecord.CurrentPaperId = UrlAnalysis.GetURlValue(GlobalVar.StartArg[0].ToString(), "PaperId");
            GlobalVar.CurrentRecord.CurrentResPackageId = "";
            GlobalVar.CurrentRecord.CurrentExamType = ExamType.WebExperience;
            GlobalVar.CurrentRecord.ShowPaperName = UrlAnalysis.GetURlValue(GlobalVar.StartArg[0].ToString(), "PaperName");
            GlobalVar.UserInfo = new User();
            GlobalVar.UserInfo.UserName = UrlAnalysis.GetURlValue(GlobalVar.StartArg[0].ToString(), "UserName");
            GlobalVar.RealName = GlobalVar.UserInfo.UserName;
            SetUserInfo(GlobalVar.RealName);
            if (GetExamResource() && SetUiInfoBeforeStartExam(ExamType.WebExperience, false))
            {
                ShowCommonOrExamMainFram(false);
                ShowBackBtn(false);
                // The back-to-paper button stays hidden for web experience runs.
                ShowBackSelPaper(false);
                ShowBottom(true);
                IDirector director = Director.ResetInstance(NoticeProxy.GetInstance().Shell);
                director.StartAction(_scriptPath, true);
                QuickReturn.AddSite("ExamPage", null);
            }
        }

        #endregion

        #region <![CDATA[页面切换]]>

        public void SwitchCommPage(Page commPage)
        {
            ShowCommonOrExamMainFram(true);
            // Every back entry is removed before the new content is set, so the frame's journal
            // does not grow.
            while (CenterCommonFrame.NavigationService.RemoveBackEntry() != null)
            {
            }
            CenterCommonFrame.Content = commPage;
        }

        public void SwitchToReport(Page reportPage)
        {
            ShowCommonOrExamMainFram(false);
            // Same journal clearing for the exam frame before the report page is set.
            while (FrameContainer.NavigationService.RemoveBackEntry() != null)
            {
            }
            FrameContainer.Content = reportPage;
        }

        public void ShowCommonOrExamMainFram(bool isShowCommonFram)
        {
            // Switching to the common frame puts an empty page in the exam frame and hides its
            // border. Switching to the exam side blanks and hides the common frame. Each step runs
            // only when visibility really changes, so repeated calls do not replace content.
            if (isShowCommonFram)
            {
                if (ExamBorder.Visibility != Visibility.Hidden)
                {
                    FrameContainer.Content = new PageEmpty();
                    ExamBorder.Visibility = Visibility.Hidden;
                }
                if (CenterCommonFrame.Visibility != Visibility.Visible)
                {
                    CenterCommonFrame.Refresh();
                    CenterCommonFrame.Visibility = Visibility.Visible;
                }
            }
            else
            {
                if (ExamBorder.Visibility != Visibility.Visible)
                {
                    ExamBorder.Visibility = Visibility.Visible;
                }
                if (CenterCommonFrame.Visibility != Visibility.Hidden)
                {
                    CenterCommonFrame.Content = new PageEmpty();
                    CenterCommonFrame.Visibility = Visibility.Hidden;
                }
            }
        }

        public void ShowBackSelPaper(bool isShow)
        {
            // Web experience always hides the button, whatever isShow is.
            isShow = GlobalVar.CurrentRecord.CurrentExamType == ExamType.WebExperience ? false : isShow;
            Simulation.ShowBackSelPaper(isShow);
        }

        public void ShowBackBtn(bool show)
        {
            if (show)
            {
                if (btnBack != null && btnBack.Visibility != Visibility.Visible)
                    btnBack.Visibility = Visibility.Visible;
            }
            else
            {
                if (btnBack != null && btnBack.Visibility != Visibility.Hidden)
                    btnBack.Visibility = Visibility.Hidden;
            }
        }

        public void ShowSubmitOrExam(bool IsShow, bool SubmitOrExam)
        {
            Simulation.ShowSubmitOrExam(IsShow, SubmitOrExam);
        }

        public void ShowBottom(bool UCMediaShow)
        {
            // The bottom row is 50 units tall when shown and 0 otherwise.
            if (UCMediaShow)
                RowBottom.Height = new GridLength(50d);
            else
                RowBottom.Height = new GridLength(0d);
        }

        public void InitReportBtn(bool IsExam)
        {
            // Report layout: the bottom row is hidden, the exam frame is shown, and the
            // submit/exam button is shown unless the run came from a task. IsExam chooses between
            // the back-to-paper button and the shell's back button.
            ShowBottom(false);
            ShowCommonOrExamMainFram(false);
            if (GlobalVar.IsFromTaskToExam == true)
                ShowSubmitOrExam(false, false);
            else
                ShowSubmitOrExam(true, false);
            if (IsExam)
            {
                ShowBackBtn(false);
                ShowBackSelPaper(true);
            }
            else
            {
                ShowBackBtn(true);
                ShowBackSelPaper(false);
            }
        }

        public void ChangeBackTag(bool isBack)
        {
            // The Tag carries the button text: a plain back label for task runs, and a
            // back-to-question-bank label otherwise.
            if (isBack)
                Simulation.BtnBackSel.Tag = "返回";
            else
                Simulation.BtnBackSel.Tag = "返回题库";
        }

        #endregion

        #region <![CDATA[等待提示]]>

        public void ShowWaiteEvalPop(bool isShow)
        {
            ShowWaitPop(isShow, "正在提交录音，此过程大约需要10秒钟，请稍候…");
        }

        public void ShowWaitPop(bool isShow, string text)
        {
            // The storyboard resource is fetched once. FindResource throws if RotationStory is
            // missing.
            if (_rotationStory == null)
                _rotationStory = (Storyboard)FindResource("RotationStory");
            ClientLog.Log.DebugFormat("shell::ShowWaiteEvalPop : isShow={0},text={1}", isShow, text);
            if (isShow)
            {
                lblWaitText.Content = text;
                _rotationStory.Begin();
                if (PopWaiteEval.Visibility != Visibility.Visible)
                    PopWaiteEval.Visibility = Visibility.Visible;
            }
            else
            {
                _rotationStory.Stop();
                if (PopWaiteEval.Visibility != Visibility.Hidden)
                    PopWaiteEval.Visibility = Visibility.Hidden;
            }
        }

        public void ShowTransBack(bool show)
        {
            if (show)
            {
                if (lbTransBack.Visibility != Visibility.Visible)
                    lbTransBack.Visibility = Visibility.Visible;
            }
            else
            {
                if (lbTransBack.Visibility != Visibility.Hidden)
                    lbTransBack.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Works like ShowWaitPop for the content-frame popup, except that here the popup is hidden
        /// before the animation stops.
        /// </summary>
        public void ShowContenFrameWaitPop(bool isShow)
        {
            if (_contentFrameRotationStory == null)
                _contentFrameRotationStory = (Storyboard)FindResource("RotationStory1");
            ClientLog.Log.DebugFormat("SimShell::ShowContenFrameWaitPop : isShow={0}", isShow);
            if (isShow)
            {
                _contentFrameRotationStory.Begin();
                if (PopContentFramWaiteEval.Visibility != Visibility.Visible)
                    PopContentFramWaiteEval.Visibility = Visibility.Visible;
            }
            else
            {
                if (PopContentFramWaiteEval.Visibility != Visibility.Hidden)
                    PopContentFramWaiteEval.Visibility = Visibility.Hidden;
                _contentFrameRotationStory.Stop();
            }
        }

        #endregion

        #region <![CDATA[开考倒计时]]>

        public void ShowCountDownStartExam(Action startBack)
        {
            // The countdown starts at 5 and the display counts 4, 3, 2, 1, 0 over five ticks. The
            // sixth tick drops below zero, so the callback fires about six seconds after the
            // start.
            _startExamBack = startBack;
            string stuName = "";
            // Name shown: a fixed "Student" for web experience; otherwise the nickname, or the
            // user name when the nickname is empty.
            if (GlobalVar.CurrentRecord.CurrentExamType == ExamType.WebExperience)
            {
                stuName = "Student";
            }
            else
            {
                if (string.IsNullOrEmpty(GlobalVar.UserInfo.Nickname))
                {
                    stuName = GlobalVar.UserInfo.UserName;
                }
                else
                {
                    stuName = GlobalVar.UserInfo.Nickname;
                }
            }
            txtPopExamStuName.Text = stuName;
            txtPopExamStuName.ToolTip = stuName;
            showChildWindowGrid.Visibility = Visibility.Visible;
            _spendTime = 5;
            txtBlockContent.Text = _spendTime + "秒";
            // The timer is created and its Tick handler attached only once, so repeated countdowns
            // do not stack handlers.
            if (_startExamTimer == null)
            {
                _startExamTimer = new DispatcherTimer();
                _startExamTimer.Interval = new TimeSpan(0, 0, 1);
                _startExamTimer.Tick += Timer_Tick;
            }
            _startExamTimer.Start();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // Every tick marks the record as out of audition.
            GlobalVar.CurrentRecord.IsInAudition = false;
            _spendTime--;
            if (_spendTime < 0)
            {
                _spendTime = 0;
                _startExamTimer.Stop();
                showChildWindowGrid.Visibility = Visibility.Collapsed;
                ShowBackSelPaper(true);
                _startExamBack();
            }
            txtBlockContent.Text = _spendTime + "秒";
        }

        #endregion

        private void InitEngine()
        {
            // The evaluation engine is loaded from EvalEngine\eval\bin under the app folder, with
            // one dependency DLL and an empty config path.
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            string xercesDll = Path.Combine(baseDir, "EvalEngine\\eval\\bin\\xerces-c_2_7.dll");
            string engineDll = Path.Combine(baseDir, "EvalEngine\\eval\\bin\\iFlySEc.dll");
            string configPath = string.Empty;
            List<string> dependDlls = new List<string>(new string[] { xercesDll });
            GlobalVar.EvalMgr = new EvaluateEntryDynamic(configPath, engineDll, dependDlls);
        }

        /// <summary>
        /// Clears the exam flags and timers, shows the common frame and empties MainFrame. Exam,
        /// practice and experience runs return to the exam list. The others return to the previous
        /// page when they came from a task, otherwise to the practice list. A page chosen in the
        /// sidebar (Simulation_GoTo) goes before all of these.
        /// </summary>
        private void BackSelPaper()
        {
            // The online listener is stopped first for ServiceType 1.
            if (GlobalVar.CurrentRecord.ServiceType == 1)
            {
                UpOnlineListener.GetInstance().StopCurrent();
            }
            ShowBackBtn(true);
            GlobalVar.IsBackSelPaper = false;
            GlobalVar.IsStartRecord = false;
            GlobalVar.IsInExam = false;
            _noticeHelper.ResetTimerTick();
            ShowCommonOrExamMainFram(true);
            MainFrame.Content = null;
            // _sidebarPage is used and then reset, so the next return follows the exam-type rules
            // again.
            if (_sidebarPage != EnumCommPages.IsNull)
            {
                CommonPageSwitching.SwitchCommPage(_sidebarPage);
                _sidebarPage = EnumCommPages.IsNull;
            }
            else if (GlobalVar.CurrentRecord.CurrentExamType == ExamType.ExamMode
                || GlobalVar.CurrentRecord.CurrentExamType == ExamType.PracticeMode
                || GlobalVar.CurrentRecord.CurrentExamType == ExamType.ExperienceMode)
            {
                CommonPageSwitching.SwitchCommPage(EnumCommPages.PageExamList);
            }
            else
            {
                // Speaking and web-experience runs go back to the previous page only when they
                // were started from a task.
                if (GlobalVar.IsFromTaskToExam == true || GlobalVar.CurrentRecord.CurrentExamType == ExamType.ExperienceMode)
                {
                    CommonPageSwitching.GetBackPage();
                }
                else
                {
                    CommonPageSwitching.SwitchCommPage(EnumCommPages.PagePracticeList);
                }
            }
        }

        /// <summary>
        /// Leaves the exam or report area for a page chosen in the sidebar. A running exam, once
        /// past the countdown, is left only on Yes and is stopped as on going back to the paper list.
        /// </summary>
        private void Simulation_GoTo(EnumCommPages page)
        {
            if (GlobalVar.IsInExam && !GlobalVar.CurrentRecord.IsInAudition)
            {
                MyMessageBox msgBox = new MyMessageBox("考试尚未结束,确定不交卷离开吗？", "提示", MyMessageBoxButtons.YesNo) { Owner = this };
                msgBox.ShowDialog();
                if (msgBox.Result != MessageBoxResults.Yes)
                    return;
                // The page is stored before the worker starts, and BackSelPaper reads it when the
                // worker completes.
                _sidebarPage = page;
                GlobalVar.IsBackSelPaper = true;
                backPapre.RunWorkerAsync();
            }
            else
            {
                _sidebarPage = page;
                BackSelPaper();
            }
        }

        /// <summary>
        /// Sets the mode label. Only the experience types disable the student-info button.
        /// </summary>
        public void SetLeftMark(ExamType type)
        {
            switch (type)
            {
                case ExamType.ExamMode:
                    Simulation.tbLeftMark.Text = "模拟考试";
                    Simulation.BtnStuInfo.IsEnabled = true;
                    break;
                case ExamType.PracticeMode:
                    Simulation.tbLeftMark.Text = "练习模式";
                    Simulation.BtnStuInfo.IsEnabled = true;
                    break;
                case ExamType.WebExperience:
                case ExamType.ExperienceMode:
                    Simulation.tbLeftMark.Text = "体验模式";
                    Simulation.BtnStuInfo.IsEnabled = false;
                    break;
                default:
                    Simulation.tbLeftMark.Text = "专项练习";
                    Simulation.BtnStuInfo.IsEnabled = true;
                    break;
            }
        }

        private bool SetUiInfoBeforeStartExam(ExamType examType, bool isFromTaskToExam)
        {
            // The back label and mode label are set first, then the script path is chosen by type.
            // Types not listed keep the previous _scriptPath.
            ChangeBackTag(isFromTaskToExam);
            SetLeftMark(examType);
            switch (examType)
            {
                case ExamType.ExamMode:
                case ExamType.WebExperience:
                case ExamType.ExperienceMode:
                    // Exam and experience runs start in audition and block next-play. The control
                    // buttons appear only when isShowControlBtn parses as true, and bool.Parse
                    // throws if the setting is missing.
                    GlobalVar.CurrentRecord.IsInAudition = true;
                    _scriptPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Scripts\\ExamScript.xml");
                    CommonMedia.IsCanNextPlay(false);
                    if (bool.Parse(ConfigurationManager.AppSettings["isShowControlBtn"]))
                        ShowSubmitOrExam(true, true);
                    else
                        ShowSubmitOrExam(false, true);
                    break;
                case ExamType.PracticeMode:
                    _scriptPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Scripts\\PracticeScript.xml");
                    ShowSubmitOrExam(true, true);
                    break;
                case ExamType.SpeakRead:
                    _scriptPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Scripts\\SpeakRead.xml");
                    ShowSubmitOrExam(true, true);
                    break;
                case ExamType.SpeakResponse:
                    _scriptPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Scripts\\SpeakResponse.xml");
                    ShowSubmitOrExam(true, true);
                    break;
                case ExamType.SpeakTopic:
                    _scriptPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Scripts\\SpeakTopic.xml");
                    ShowSubmitOrExam(true, true);
                    break;
            }
            // A missing script file stops the start with a message.
            if (!File.Exists(_scriptPath))
            {
                new MyMessageBox("对不起，缺少脚本文件，请重新安装客户端！", "错误提示", MyMessageBoxButtons.Ok) { Owner = this }.ShowDialog();
                ClientLog.Log.Error("ShellMidtermSimGD::StartExam:Script is not exists");
                return false;
            }
            return true;
        }

        private bool GetExamResource()
        {
            PaperInfoDalrelio paperInfo = GlobalVar.CurrentRecord.GetPaperInfo();
            // Without paper info the start stops here.
            if (paperInfo == null)
            {
                return false;
            }
            List<string> noneResList = ResourceUtil.GetNoneResList(paperInfo);
            // Only when some resources are missing: free space is checked, and the resources are
            // then downloaded through a modal dialog.
            if (noneResList.Count > 0)
            {
                // The drive letter is the first character of the app assembly's path.
                string drive = Application.ResourceAssembly.Location.Substring(0, 1);
                long freeSpace = CommHelper.GetHardDiskFreeSpace(drive);
                // Free space of 50 or less blocks the download, but a result of exactly 0 does
                // not.
                if (freeSpace <= 50L && freeSpace != 0L)
                {
                    new MyMessageBox("磁盘空间不足,无法下载资源", "警告", MyMessageBoxButtons.Ok) { Owner = this }.ShowDialog();
                    CenterCommonFrame.Refresh();
                    return false;
                }
                DownloadPaperDialog downloadDialog = new DownloadPaperDialog(noneResList, null);
                downloadDialog.RefreshPageEvent += DownloadDialog_RefreshPageEvent;
                downloadDialog.DiskExceptionEvent += DownloadDialog_DiskExceptionEvent;
                downloadDialog.ShowDialog();
                EventDownloadArg downloadResult = downloadDialog.DownloadResult;
                // A null result or an incomplete download returns false and leaves CurrentPaper
                // unchanged. On success the paper info is reloaded.
                if (downloadResult != null && downloadResult.Complete)
                    paperInfo = GlobalVar.CurrentRecord.ResetPaperInfo();
                else
                    return false;
            }
            GlobalVar.CurrentRecord.CurrentPaper = paperInfo;
            return true;
        }

        #region <![CDATA[窗体操作]]>

        private void BtnMaxClick()
        {
            // Toggles between maximized and normal and swaps which of the two max buttons is
            // visible.
            if (WindowState == WindowState.Maximized)
            {
                WindowState = WindowState.Normal;
                btnMax.Visibility = Visibility.Collapsed;
                btnMax2.Visibility = Visibility.Visible;
            }
            else
            {
                WindowState = WindowState.Maximized;
                btnMax2.Visibility = Visibility.Collapsed;
                btnMax.Visibility = Visibility.Visible;
            }
        }

        private void SetWinMaxState(bool isSimExam)
        {
            // In simulation-exam mode the maximum size is unlimited. Otherwise it is capped to the
            // work area.
            if (isSimExam)
            {
                if (MaxWidth != double.PositiveInfinity)
                {
                    MaxWidth = double.PositiveInfinity;
                    MaxHeight = double.PositiveInfinity;
                }
            }
            else
            {
                if (MaxWidth == double.PositiveInfinity)
                {
                    MaxHeight = SystemParameters.WorkArea.Height;
                    MaxWidth = SystemParameters.WorkArea.Width;
                }
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BtnMax_Click(object sender, RoutedEventArgs e)
        {
            BtnMaxClick();
        }

        private void BtnMin_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void SimShell_StateChanged(object sender, EventArgs e)
        {
            // Setting WindowState to its current value changes nothing. What this handler really
            // does is match the two max buttons to the state.
            if (WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Minimized;
            }
            else if (WindowState == WindowState.Maximized)
            {
                WindowState = WindowState.Maximized;
                btnMax2.Visibility = Visibility.Collapsed;
                btnMax.Visibility = Visibility.Visible;
            }
            else if (WindowState == WindowState.Normal)
            {
                WindowState = WindowState.Normal;
                btnMax2.Visibility = Visibility.Visible;
                btnMax.Visibility = Visibility.Collapsed;
            }
        }

        private void BtnUpdate_Click(object sender, RoutedEventArgs e)
        {
            upgNoticeTip.Visibility = Visibility.Hidden;
            // Maps the upgrade result code to a message. Codes not listed show nothing.
            Upgrade.CheckAndStartProcess(upResult =>
            {
                string message = string.Empty;
                switch (upResult)
                {
                    case -100:
                        message = "升级程序已经最小化在托盘中运行！";
                        break;
                    case 0:
                        message = "当前已是最新版本，不需升级！";
                        break;
                    case 1:
                        message = "发现新版本，请下载安装新版本后再使用！";
                        break;
                    case 101:
                        message = "检查您的网络连接是否正常！";
                        break;
                    case 102:
                        message = "连接服务器失败，暂不能升级！";
                        break;
                    case 103:
                        message = "升级服务异常，暂不能升级！";
                        break;
                }
                if (!string.IsNullOrEmpty(message))
                {
                    new MyMessageBox(message, "升级提示", MyMessageBoxButtons.Ok) { Owner = this }.ShowDialog();
                }
            });
        }

        private void DownloadDialog_DiskExceptionEvent(object sender, EventDownloadArg e)
        {
            // Only disk errors whose innermost exception is an IOException are reported here; an
            // HTTP error has no inner exception.
            if (e.Error.GetBaseException() is IOException)
            {
                new MyMessageBox("磁盘已满！", "错误", MyMessageBoxButtons.Ok) { Topmost = true, Owner = this }.ShowDialog();
            }
        }

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            CommHelper.RunHelp();
        }

        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            // Back shows the common frame, clears the exam frame and returns to the previous
            // common page. _backClick then stops a following title-bar double-click from toggling
            // maximize.
            ShowCommonOrExamMainFram(true);
            MainFrame.Content = null;
            CommonPageSwitching.GetBackPage();
            _backClick = true;
        }

        private void PanelWindowMove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _backClick = false;
            // DragMove blocks until the mouse button is released.
            DragMove();
        }

        private void PanelWindowMove_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (_backClick)
            {
                _backClick = false;
            }
            else
            {
                BtnMaxClick();
            }
        }

        private void SimShell_Loaded(object sender, RoutedEventArgs e)
        {
            // On load: background evaluation starts, config is loaded, the upgrade check starts in
            // the background, and then any start-up action is handled.
            EvaluateManger.StartRunBackEval();
            ConfigManager.LoadAppConfig();
            ShowUpgNoticeTip();
            ClientCorrespond.AnalysisAction();
        }

        #endregion

        #region <![CDATA[注册]]>

        public void ShowRegistPanel(bool show)
        {
            if (show)
            {
                // Each show replaces any earlier registration control with a new one. Hiding only
                // hides the panel.
                PanelRegister.Children.Clear();
                UcRegisterUser registerUser = new UcRegisterUser();
                registerUser.txtCancleRegiste.MouseLeftButtonDown += BtnBackMouseLeftButtonDown;
                registerUser.RegistCompleted += regUser_RegistCompleted;
                PanelRegister.Children.Add(registerUser);
                PanelRegister.Visibility = Visibility.Visible;
            }
            else
            {
                PanelRegister.Visibility = Visibility.Hidden;
            }
        }

        private void regUser_RegistCompleted(object sender, RegistCompletedEventArgs e)
        {
            if (e.Result)
            {
                ShowRegistPanel(false);
                // The success control is created once and reused, so later successes only show its
                // panel.
                if (_regSuccessControl == null)
                {
                    _regSuccessControl = new UcRegisteSuccess();
                    _regSuccessControl.BtnOk.Click += BtnRegInfoOkClick;
                    ShowRegistPanel(false);
                    PanelRegisterInfo.Children.Clear();
                    PanelRegisterInfo.Children.Add(_regSuccessControl);
                }
                PanelRegisterInfo.Visibility = Visibility.Visible;
            }
        }

        private void BtnRegInfoOkClick(object sender, RoutedEventArgs e)
        {
            // After confirming, the user counts as logged in and the name is refreshed before the
            // home page is shown.
            GlobalVar.HasLogin = true;
            SetUserInfo(CommHelper.GetUserName(true));
            CommonPageSwitching.SwitchCommPage(EnumCommPages.PageNavigation);
            PanelRegisterInfo.Visibility = Visibility.Hidden;
        }

        private void BtnBackMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CommonPageSwitching.CurrHomePage.IsTabIndexWork(true);
            PanelRegister.Visibility = Visibility.Hidden;
        }

        #endregion

        #region <![CDATA[考试操作]]>

        private void Simulation_SubmitExam(object sender, EventArgs e)
        {
            // The translucent back layer covers the window during the confirmation and is removed
            // either way. On Yes, timers are reset, the bottom row is hidden and submission is
            // requested through the notice center.
            ShowTransBack(true);
            MyMessageBox msgBox = new MyMessageBox("练习尚未结束，是否确定提交试卷？", "温馨提示", MyMessageBoxButtons.YesNo);
            msgBox.Owner = this;
            msgBox.ShowDialog();
            if (msgBox.Result != MessageBoxResults.Yes)
            {
                ShowTransBack(false);
            }
            else
            {
                ShowTransBack(false);
                _noticeHelper.ResetTimerTick();
                ShowBottom(false);
                _noticeHelper.SubmitExamOrNextPlay(true, false);
            }
        }

        private void Simulation_BackSelPaper(object sender, EventArgs e)
        {
            // While answering, leaving needs confirmation and waits on backPapre. In audition or
            // outside an exam, BackSelPaper runs at once.
            if (GlobalVar.IsInExam && !GlobalVar.CurrentRecord.IsInAudition)
            {
                GlobalVar.IsBackSelPaper = false;
                ShowTransBack(true);
                string msg = "练习尚未结束，确定要返回题库吗？";
                ExamType examType = GlobalVar.CurrentRecord.CurrentExamType;
                // The message is chosen by type: exam, experience, speaking started from a task,
                // or other speaking. All other types keep the practice text.
                bool isSpecialTrain = examType == ExamType.SpeakRead
                                      || examType == ExamType.SpeakResponse
                                      || examType == ExamType.SpeakTopic;
                if (examType == ExamType.ExamMode)
                {
                    msg = "考试尚未结束，确定要返回题库吗？";
                }
                else if (examType == ExamType.ExperienceMode)
                {
                    msg = "考试尚未结束，是否确定返回？";
                }
                else if (isSpecialTrain && GlobalVar.IsFromTaskToExam == true)
                {
                    msg = "确定要返回学习计划吗？";
                }
                else if (isSpecialTrain)
                {
                    msg = "确定退出专项练习吗？";
                }
                MyMessageBox msgBox = new MyMessageBox(msg, "温馨提示", MyMessageBoxButtons.YesNo);
                msgBox.Owner = this;
                msgBox.ShowDialog();
                if (msgBox.Result != MessageBoxResults.Yes)
                {
                    ShowTransBack(false);
                }
                else
                {
                    GlobalVar.IsBackSelPaper = true;
                    // IsBackSelPaper is set before the worker starts. RunWorkerAsync throws
                    // InvalidOperationException if the worker is still busy.
                    backPapre.RunWorkerAsync();
                    ShowTransBack(false);
                }
            }
            else
            {
                BackSelPaper();
            }
        }

        private void DownloadDialog_RefreshPageEvent(object sender, EventArgs e)
        {
            CenterCommonFrame.Refresh();
        }

        private void backPapre_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs off the UI thread. The progress report shows the wait popup on the UI thread;
            // then recording stops and timers reset, and after a one-second pause the queue is
            // polled every 500 ms until it is empty.
            backPapre.ReportProgress(0);
            GlobalVar.EvalMgr.StopRecord();
            _noticeHelper.ResetTimerTick();
            Thread.Sleep(1000);
            while (EvalQueueManager.GetInstance().Count != 0)
            {
                Thread.Sleep(500);
            }
        }

        private void backPapre_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Completed runs on the UI thread that started the worker. The pages are restored
            // before the wait popup is hidden.
            BackSelPaper();
            ShowWaitPop(false, "正在为您退出本次考试...");
        }

        private void backPapre_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            ShowWaitPop(true, "正在为您退出本次考试...");
        }

        private void Simulation_ExamAgain(object sender, EventArgs e)
        {
            // Repeats the last record's paper. Exam and practice modes go through the count check
            // in ExamMoreOnce; all other types start directly.
            RecordCenter lastRecord = GlobalVar.LastRecordCenter;
            if (lastRecord == null) return;
            string paperId = lastRecord.CurrentPaperId;
            string resPackageId = lastRecord.CurrentResPackageId;
            string showPaperName = lastRecord.ShowPaperName;
            ExamType examType = lastRecord.CurrentExamType;
            if (examType == ExamType.ExamMode || examType == ExamType.PracticeMode)
            {
                ExamMoreOnce(paperId, resPackageId, examType, showPaperName);
            }
            else
            {
                StartExam(paperId, resPackageId, examType, showPaperName, false);
            }
        }

        #endregion

        private void Shell_Closing(object sender, CancelEventArgs e)
        {
            string msg = "是否确定退出客户端？";
            // A different warning is used while answering. No cancels the close; Yes shuts the
            // application down, which raises the App Exit handler.
            if (GlobalVar.IsInExam && !GlobalVar.CurrentRecord.IsInAudition)
            {
                msg = "答题过程尚未结束，确定退出客户端吗？";
            }
            MyMessageBox msgBox = new MyMessageBox(msg, "退出提示", MyMessageBoxButtons.YesNo);
            msgBox.Owner = this;
            msgBox.ShowDialog();
            if (msgBox.Result != MessageBoxResults.Yes)
            {
                e.Cancel = true;
            }
            else
            {
                Application.Current.Shutdown();
            }
        }

        private void Shell_Closed(object sender, EventArgs e)
        {
        }

        private void HiddenNoticeTip(object sender, MouseButtonEventArgs e)
        {
            upgNoticeTip.Visibility = Visibility.Hidden;
        }

        private void SimShell_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // System keys, Alt, F4 and F5 are marked handled.
            if (e.Key == Key.System || e.Key == Key.F4 || e.Key == Key.LeftAlt || e.Key == Key.RightAlt || e.Key == Key.F5)
            {
                e.Handled = true;
            }
            // Tab and Space are blocked unless the home page, the exam list or the special list is
            // shown, or registration is open.
            if (e.Key == Key.Tab || e.Key == Key.Space)
            {
                if (CenterCommonFrame.Content != CommonPageSwitching.CurrHomePage
                    && PanelRegister.Visibility != Visibility.Visible
                    && CenterCommonFrame.Content != CommonPageSwitching.CurrListExamPage
                    && CenterCommonFrame.Content != CommonPageSwitching.CurrListSpecialPage)
                {
                    e.Handled = true;
                }
            }
            // F1 opens help.
            if (e.Key == Key.F1)
            {
                CommHelper.RunHelp();
            }
        }

        #region <![CDATA[朗读视频回放]]>

        /// <summary>
        /// Cycles the reading replay through _readingIsPlaying. From the null state the sources are
        /// reloaded and only the video is started; the user recording starts from
        /// mediaPlayVideo_MediaOpened.
        /// </summary>
        private void btnPlayVideo_Click(object sender, RoutedEventArgs e)
        {
            if (_readingIsPlaying == false)
            {
                mediaPlayVideo.Play();
                mediaPlayAudio.Play();
                btnPlayImage.Source = pauseimage;
                _readingIsPlaying = true;
            }
            else if (_readingIsPlaying == true)
            {
                // Pausing happens only if the video can pause. Otherwise the state stays playing.
                if (mediaPlayVideo.CanPause)
                {
                    mediaPlayVideo.Pause();
                    if (mediaPlayAudio.CanPause)
                        mediaPlayAudio.Pause();
                    btnPlayImage.Source = playimage;
                    _readingIsPlaying = false;
                }
            }
            else
            {
                // From the stopped state, the saved sources are loaded again; _readingIsPlaying
                // turns true in MediaOpened.
                mediaPlayVideo.Source = new Uri(_readoriginalsrc, UriKind.RelativeOrAbsolute);
                if (!string.IsNullOrEmpty(_readusersrc))
                {
                    mediaPlayAudio.Source = new Uri(_readusersrc, UriKind.RelativeOrAbsolute);
                }
                mediaPlayVideo.Play();
            }
        }

        private void ResetReadingMedia()
        {
            // Full reset: both players are stopped, closed and cleared, the state goes back to
            // null, and the play icon is shown.
            mediaPlayAudio.Stop();
            mediaPlayAudio.Close();
            mediaPlayAudio.Source = null;
            mediaPlayVideo.Stop();
            mediaPlayVideo.Close();
            mediaPlayVideo.Source = null;
            _readingIsPlaying = null;
            btnPlayImage.Source = playimage;
        }

        public void CommonPlayVideo(bool isUserVoice)
        {
            // The reading answer video is found by topic id and file name through
            // ResourceUtil.GetVideoFile, and the result overwrites AnswerAudio on the stored
            // detail.
            _speakDetail = GlobalVar.LastRecordCenter.ClientRecordDetail.SpeakReadRecord.Detail;
            _speakDetail.AnswerAudio = ResourceUtil.GetVideoFile(GlobalVar.LastRecordCenter.ClientRecordDetail.SpeakReadRecord.TopicId, EnumTopicType.SpeakRead, Path.GetFileName(_speakDetail.AnswerAudio));
            try
            {
                if (File.Exists(_speakDetail.AnswerAudio))
                {
                    // User-voice replay also needs the user recording on disk.
                    if (isUserVoice && !File.Exists(_speakDetail.UserRecordPath))
                    {
                        MyMessageBox msgBox = new MyMessageBox("您没有成功地进行本大题的答题录音！", "提示", MyMessageBoxButtons.Ok);
                        msgBox.ShowDialog();
                        return;
                    }
                    ReadingPlayVideo(isUserVoice);
                }
                else
                {
                    MyMessageBox msgBox = new MyMessageBox("对不起，没有找到视频文件！", "提示", MyMessageBoxButtons.Ok);
                    msgBox.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ClientLog.Log.Error("SimShell::CommonPlayVideo:", ex);
            }
        }

        public void ReadingPlayVideo(bool isPlayUserAudio)
        {
            // The user source is kept only when the recording exists, and the user-record button
            // is enabled on the same condition.
            if (File.Exists(_speakDetail.UserRecordPath))
                _readusersrc = _speakDetail.UserRecordPath;
            else
                _readusersrc = string.Empty;
            _readoriginalsrc = _speakDetail.AnswerAudio;
            if (_speakDetail.UserRecordPath == null || !File.Exists(_speakDetail.UserRecordPath))
            {
                btnReadingUserRecord.IsEnabled = false;
            }
            else
            {
                btnReadingUserRecord.IsEnabled = true;
            }
            // The reset comes after the paths are saved, so the sources set below start on cleared
            // players.
            ResetReadingMedia();
            if (playVideoGrid.Visibility != Visibility.Visible)
            {
                playVideoGrid.Visibility = Visibility.Visible;
            }
            // isPlayUserAudio only chooses which source is heard; both players are loaded.
            SetReadingBtnVisible(isPlayUserAudio);
            if (!string.IsNullOrEmpty(_readusersrc))
            {
                mediaPlayAudio.Source = new Uri(_readusersrc, UriKind.RelativeOrAbsolute);
            }
            if (File.Exists(_readoriginalsrc))
            {
                // Close stays disabled until the video opens or fails.
                btnReadingClose.IsEnabled = false;
                mediaPlayVideo.Source = new Uri(_readoriginalsrc, UriKind.RelativeOrAbsolute);
                mediaPlayVideo.Play();
                ClientLog.Log.Info("开始播放");
            }
            VolumeControl();
            // Setting the slider to the global volume runs sliderVideoVolume_ValueChanged when the
            // value changes.
            sliderVideoVolume.Value = GlobalVar.MediaVolume;
            btnPlayVideo.Focus();
        }

        private void VolumeControl()
        {
            // Only one player is heard: the user recording with the video muted, or the video's
            // own sound with the recording muted. The slider volume goes to the player that is
            // heard.
            if (isReadingUserPressed)
            {
                mediaPlayAudio.IsMuted = false;
                mediaPlayAudio.Volume = sliderVideoVolume.Value;
                mediaPlayVideo.IsMuted = true;
            }
            else
            {
                mediaPlayVideo.IsMuted = false;
                mediaPlayVideo.Volume = sliderVideoVolume.Value;
                mediaPlayAudio.IsMuted = true;
            }
        }

        private void mediaPlayVideo_MediaOpened(object sender, RoutedEventArgs e)
        {
            btnPlayImage.Source = pauseimage;
            btnReadingClose.IsEnabled = true;
            // The user recording starts with the video only when the video's duration is known.
            if (mediaPlayVideo.NaturalDuration.HasTimeSpan)
            {
                _readingIsPlaying = true;
                if (mediaPlayAudio.Source != null)
                {
                    mediaPlayAudio.Play();
                }
            }
        }

        private void mediaPlayVideo_MediaFailed(object sender, MediaPlayer.Base.ExceptionRoutedEventArgs e)
        {
            btnReadingClose.IsEnabled = true;
        }

        private void mediaPlayVideo_MediaEnded(object sender, RoutedEventArgs e)
        {
            ResetReadingMedia();
        }

        private void mediaPlayAudio_MediaEnded(object sender, RoutedEventArgs e)
        {
            // When the user recording ends first, only the audio player is reset and the video
            // keeps playing.
            mediaPlayAudio.Stop();
            mediaPlayAudio.Close();
            mediaPlayAudio.Source = null;
        }

        private void btnStopVideo_Click(object sender, RoutedEventArgs e)
        {
            ResetReadingMedia();
        }

        private void sliderVideoVolume_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (isReadingUserPressed)
            {
                if (mediaPlayAudio != null)
                    mediaPlayAudio.Volume = sliderVideoVolume.Value;
            }
            else
            {
                if (mediaPlayVideo != null)
                    mediaPlayVideo.Volume = sliderVideoVolume.Value;
            }
            // Every slider change is also passed to the notice center.
            _noticeHelper.SliderVoiceChange(sliderVideoVolume.Value);
        }

        private void btnReadingClose_Click(object sender, RoutedEventArgs e)
        {
            ResetReadingMedia();
            playVideoGrid.Visibility = Visibility.Hidden;
        }

        private void btnReadingUserRecord_Click(object sender, RoutedEventArgs e)
        {
            // The switch is skipped when that source is already selected.
            if (!isReadingUserPressed)
            {
                SetReadingBtnVisible(true);
                VolumeControl();
            }
        }

        private void btnReadingAnswerVoice_Click(object sender, RoutedEventArgs e)
        {
            if (!isReadingAnsPressed)
            {
                SetReadingBtnVisible(false);
                VolumeControl();
            }
        }

        private void SetReadingBtnVisible(bool uRecVisible)
        {
            // The highlight is the "select_bg" Path inside each button's template. A missing part
            // is skipped, but the flags still change.
            System.Windows.Shapes.Path userBg = btnReadingUserRecord.Template.FindName("select_bg", btnReadingUserRecord) as System.Windows.Shapes.Path;
            System.Windows.Shapes.Path answerBg = btnReadingAnswerVoice.Template.FindName("select_bg", btnReadingAnswerVoice) as System.Windows.Shapes.Path;
            if (uRecVisible)
            {
                if (userBg != null && userBg.Visibility != Visibility.Visible)
                    userBg.Visibility = Visibility.Visible;
                if (answerBg != null && answerBg.Visibility != Visibility.Hidden)
                    answerBg.Visibility = Visibility.Hidden;
                isReadingUserPressed = true;
                isReadingAnsPressed = false;
            }
            else
            {
                if (userBg != null && userBg.Visibility != Visibility.Hidden)
                    userBg.Visibility = Visibility.Hidden;
                if (answerBg != null && answerBg.Visibility != Visibility.Visible)
                    answerBg.Visibility = Visibility.Visible;
                isReadingUserPressed = false;
                isReadingAnsPressed = true;
            }
        }

        #endregion

        #region <![CDATA[话题简述回放]]>

        private void btnRetelPopContentClose_Click(object sender, RoutedEventArgs e)
        {
            popRetelContent.Visibility = Visibility.Hidden;
            ResetRetelMedia();
        }

        private void mediaRetelling_MediaEnded(object sender, RoutedEventArgs e)
        {
            ResetRetelMedia();
        }

        public void ShowRetellingContent(bool isUserVoice)
        {
            _speakDetail = GlobalVar.LastRecordCenter.ClientRecordDetail.SpeakTopicRecord.Detail;
            try
            {
                MyMessageBox msgBox;
                // Topic replay needs a reference answer, and user-voice replay also needs the
                // recording file.
                if (_speakDetail.Answer == null)
                {
                    msgBox = new MyMessageBox("对不起，没有找到参考答案！", "提示", MyMessageBoxButtons.Ok);
                    msgBox.ShowDialog();
                    ClientLog.Log.Error("SimShell::ShowRetellingContent:ShowRetellingAnswer speakRecord.Answer is null");
                    return;
                }
                if (isUserVoice && !File.Exists(_speakDetail.UserRecordPath))
                {
                    msgBox = new MyMessageBox("您没有成功地进行本大题的答题录音！", "提示", MyMessageBoxButtons.Ok);
                    msgBox.ShowDialog();
                    return;
                }
                if (!isUserVoice)
                {
                    string topicId = GlobalVar.LastRecordCenter.ClientRecordDetail.SpeakTopicRecord.TopicId;
                    string fileName = Path.GetFileName(_speakDetail.AnswerAudio);
                    if (fileName != null)
                        _speakDetail.AnswerAudio = Path.Combine("Resources\\ElpSimWan_mileFen_Dalrelio\\Topic\\SpeakTopic\\", topicId, fileName);
                    _speakDetail.AnswerAudio = ResourceUtil.GetResFile(_speakDetail.AnswerAudio);
                    if (!File.Exists(_speakDetail.AnswerAudio))
                    {
                        msgBox = new MyMessageBox("对不起，没有找到录音文件！", "提示", MyMessageBoxButtons.Ok);
                        msgBox.ShowDialog();
                        return;
                    }
                }
                RetellingPlayVideo(isUserVoice);
            }
            catch (Exception ex)
            {
                ClientLog.Log.Error("SimShell::ShowRetellingContent:", ex);
            }
        }

        public void RetellingPlayVideo(bool isUserVoice)
        {
            // Setting the slider runs SliderRetelVolume_ValueChanged when the value changes.
            SliderRetelVolume.Value = GlobalVar.MediaVolume;
            SetRetelBtnVisible(true);
            txtRetellingContent.Text = _speakDetail.Question ?? "";
            if (popRetelContent.Visibility != Visibility.Visible)
                popRetelContent.Visibility = Visibility.Visible;
            if (_speakDetail.UserRecordPath == null || !File.Exists(_speakDetail.UserRecordPath))
            {
                btnRetellingUserRecord.IsEnabled = false;
            }
            else
            {
                btnRetellingUserRecord.IsEnabled = true;
            }
            // Both branches reset first, leaving isPause null, so RetellPlay loads and plays the
            // source just selected.
            if (isUserVoice)
            {
                SetRetelBtnVisible(true);
                ResetRetelMedia();
                RetellPlay();
            }
            else
            {
                SetRetelBtnVisible(false);
                ResetRetelMedia();
                RetellPlay();
            }
        }

        private void SliderRetelVolume_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            _noticeHelper.SliderVoiceChange(SliderRetelVolume.Value);
        }

        private void btnRetellingUserRecord_Click(object sender, RoutedEventArgs e)
        {
            // Switching source resets the player, and the next play press loads the new source.
            if (!isUserPressed)
            {
                SetRetelBtnVisible(true);
                ResetRetelMedia();
            }
        }

        private void btnRetellingAnswerVoice_Click(object sender, RoutedEventArgs e)
        {
            if (!isAnsPressed)
            {
                SetRetelBtnVisible(false);
                ResetRetelMedia();
            }
        }

        private void SetRetelBtnVisible(bool uRecVisible)
        {
            System.Windows.Shapes.Path userBg = btnRetellingUserRecord.Template.FindName("select_bg", btnRetellingUserRecord) as System.Windows.Shapes.Path;
            System.Windows.Shapes.Path answerBg = btnRetellingAnswerVoice.Template.FindName("select_bg", btnRetellingAnswerVoice) as System.Windows.Shapes.Path;
            if (uRecVisible)
            {
                if (userBg != null && userBg.Visibility != Visibility.Visible)
                    userBg.Visibility = Visibility.Visible;
                if (answerBg != null && answerBg.Visibility != Visibility.Hidden)
                    answerBg.Visibility = Visibility.Hidden;
                isUserPressed = true;
                isAnsPressed = false;
            }
            else
            {
                if (userBg != null && userBg.Visibility != Visibility.Hidden)
                    userBg.Visibility = Visibility.Hidden;
                if (answerBg != null && answerBg.Visibility != Visibility.Visible)
                    answerBg.Visibility = Visibility.Visible;
                isUserPressed = false;
                isAnsPressed = true;
            }
        }

        private void ShowRetelPlayOrPause(bool isPlaying)
        {
            if (isPlaying)
            {
                if (btnRetelPlay.Visibility != Visibility.Collapsed)
                {
                    btnRetelPlay.Visibility = Visibility.Collapsed;
                }
                if (btnRetelPause.Visibility != Visibility.Visible)
                {
                    btnRetelPause.Visibility = Visibility.Visible;
                }
            }
            else
            {
                if (btnRetelPlay.Visibility != Visibility.Visible)
                {
                    btnRetelPlay.Visibility = Visibility.Visible;
                }
                if (btnRetelPause.Visibility != Visibility.Collapsed)
                {
                    btnRetelPause.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void btnRetelPlay_Click(object sender, RoutedEventArgs e)
        {
            RetellPlay();
        }

        private void RetellPlay()
        {
            // By isPause: true resumes, null loads through PlayRetellingAudio, and false pauses
            // when the player can pause.
            if (isPause == true)
            {
                mediaRetelling.Play();
                isPause = false;
                ShowRetelPlayOrPause(true);
            }
            else if (!isPause.HasValue)
            {
                PlayRetellingAudio();
            }
            else
            {
                if (mediaRetelling.CanPause)
                {
                    mediaRetelling.Pause();
                    isPause = true;
                    ShowRetelPlayOrPause(false);
                }
            }
        }

        private void PlayRetellingAudio()
        {
            try
            {
                // The answer path is rebuilt each time from the topic folder and file name. A
                // missing answer file stops playback even when the user recording is selected.
                string answerPath = Path.Combine("Resources\\ElpSimWan_mileFen_Dalrelio\\Topic\\SpeakTopic", GlobalVar.LastRecordCenter.ClientRecordDetail.SpeakTopicRecord.TopicId, Path.GetFileName(_speakDetail.AnswerAudio));
                _speakDetail.AnswerAudio = ResourceUtil.GetResFile(answerPath);
                MyMessageBox msgBox;
                if (!File.Exists(_speakDetail.AnswerAudio))
                {
                    msgBox = new MyMessageBox("对不起，没有找到参考答案！", "提示", MyMessageBoxButtons.Ok);
                    msgBox.Owner = this;
                    msgBox.ShowDialog();
                    ClientLog.Log.Error(_speakDetail.AnswerAudio + "reportpage not has the standard topic answer");
                    return;
                }
                string playPath = string.Empty;
                if (isUserPressed)
                {
                    // The user recording path is joined to the app base directory; an absolute
                    // path is kept as it is by Path.Combine.
                    if (_speakDetail.UserRecordPath != null)
                        playPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, _speakDetail.UserRecordPath);
                }
                else
                {
                    playPath = _speakDetail.AnswerAudio;
                }
                if (File.Exists(playPath))
                {
                    // new Uri(string) here needs an absolute path.
                    mediaRetelling.Source = new Uri(playPath);
                    mediaRetelling.Play();
                }
                else
                {
                    msgBox = new MyMessageBox("您没有成功地进行本大题的答题录音！", "提示", MyMessageBoxButtons.Ok);
                    msgBox.Owner = this;
                    msgBox.ShowDialog();
                    ClientLog.Log.Error(playPath + "reportpage not has topic userrecord filepath");
                }
            }
            catch (Exception ex)
            {
                ClientLog.Log.Error("PlayReadingAudio error", ex);
            }
        }

        private void mediaRetelling_MediaOpened(object sender, RoutedEventArgs e)
        {
            // The buttons switch to playing only when a duration is known. Otherwise a message is
            // shown and the player is reset.
            if (mediaRetelling.NaturalDuration.HasTimeSpan)
            {
                isPause = false;
                ShowRetelPlayOrPause(true);
            }
            else
            {
                new MyMessageBox("对不起，视频加载失败！", "提示", MyMessageBoxButtons.Ok) { Owner = this }.ShowDialog();
                ResetRetelMedia();
            }
        }

        private void mediaRetelling_MediaFailed(object sender, MediaPlayer.Base.ExceptionRoutedEventArgs e)
        {
            new MyMessageBox("对不起，视频加载失败！", "提示", MyMessageBoxButtons.Ok) { Owner = this }.ShowDialog();
            ResetRetelMedia();
        }

        private void ResetRetelMedia()
        {
            // Resets to stopped, with isPause null so that the next play loads the source again.
            mediaRetelling.Stop();
            mediaRetelling.Close();
            mediaRetelling.Source = null;
            ShowRetelPlayOrPause(false);
            isPause = null;
        }

        #endregion

        #region <![CDATA[角色扮演回放]]>

        private void selectTitleTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _noticeHelper.ResetTimerTick();
            // The selected tab indexes _lisRole. Tabs 0 to 2 show the prompt text and up to three
            // answer lines in the second callout set; later tabs show the question and answers in
            // the first set.
            if (_lisRole != null)
            {
                // SelectedIndex is used directly as the list index.
                _playHistory = _lisRole[selectTitleTabControl.SelectedIndex];
                // Without a user recording, both user-answer buttons are disabled.
                if (_playHistory.UserRecordPath == null)
                {
                    rolePlayBtnAns.IsEnabled = false;
                    rolePlayBtnAns2.IsEnabled = false;
                }
                else
                {
                    rolePlayBtnAns.IsEnabled = true;
                    rolePlayBtnAns2.IsEnabled = true;
                }
                if (selectTitleTabControl.SelectedIndex < 3)
                {
                    Callout_gray.Visibility = Visibility.Collapsed;
                    Callout_green.Visibility = Visibility.Collapsed;
                    Callout_gray2.Visibility = Visibility.Visible;
                    Callout_green2.Visibility = Visibility.Visible;
                    txtBlockFirstAsk2.Visibility = Visibility.Collapsed;
                    txtBlockSecondAsk2.Visibility = Visibility.Collapsed;
                    txtBlockThirdAsk2.Visibility = Visibility.Collapsed;
                    txtQuestion.Text = _playHistory.LengthyWriting;
                    // Up to three answers are shown; when there are more, only the first three
                    // appear.
                    if (_playHistory.Answer.Count == 1)
                    {
                        txtBlockFirstAsk2.Visibility = Visibility.Visible;
                        txtBlockFirstAsk2.Text = "■ " + _playHistory.Answer[0];
                    }
                    else if (_playHistory.Answer.Count == 2)
                    {
                        txtBlockFirstAsk2.Visibility = Visibility.Visible;
                        txtBlockSecondAsk2.Visibility = Visibility.Visible;
                        txtBlockFirstAsk2.Text = "■ " + _playHistory.Answer[0];
                        txtBlockSecondAsk2.Text = "■ " + _playHistory.Answer[1];
                    }
                    else if (_playHistory.Answer.Count >= 3)
                    {
                        txtBlockFirstAsk2.Visibility = Visibility.Visible;
                        txtBlockSecondAsk2.Visibility = Visibility.Visible;
                        txtBlockThirdAsk2.Visibility = Visibility.Visible;
                        txtBlockFirstAsk2.Text = "■ " + _playHistory.Answer[0];
                        txtBlockSecondAsk2.Text = "■ " + _playHistory.Answer[1];
                        txtBlockThirdAsk2.Text = "■ " + _playHistory.Answer[2];
                    }
                    txtBlockFirstAns2.Text = _playHistory.Question;
                }
                else
                {
                    Callout_gray.Visibility = Visibility.Visible;
                    Callout_green.Visibility = Visibility.Visible;
                    Callout_gray2.Visibility = Visibility.Collapsed;
                    Callout_green2.Visibility = Visibility.Collapsed;
                    txtBlockFirstAns.Visibility = Visibility.Collapsed;
                    txtBlockSecondAns.Visibility = Visibility.Collapsed;
                    txtBlockThirdAns.Visibility = Visibility.Collapsed;
                    txtQuestion.Text = "";
                    txtBlockFirstAsk.Text = "■ " + _playHistory.Question;
                    if (_playHistory.Answer.Count == 1)
                    {
                        txtBlockFirstAns.Visibility = Visibility.Visible;
                        txtBlockFirstAns.Text = "■ " + _playHistory.Answer[0];
                    }
                    else if (_playHistory.Answer.Count == 2)
                    {
                        txtBlockFirstAns.Visibility = Visibility.Visible;
                        txtBlockSecondAns.Visibility = Visibility.Visible;
                        txtBlockFirstAns.Text = "■ " + _playHistory.Answer[0];
                        txtBlockSecondAns.Text = "■ " + _playHistory.Answer[1];
                    }
                    else if (_playHistory.Answer.Count >= 3)
                    {
                        txtBlockFirstAns.Visibility = Visibility.Visible;
                        txtBlockSecondAns.Visibility = Visibility.Visible;
                        txtBlockThirdAns.Visibility = Visibility.Visible;
                        txtBlockFirstAns.Text = "■ " + _playHistory.Answer[0];
                        txtBlockSecondAns.Text = "■ " + _playHistory.Answer[1];
                        txtBlockThirdAns.Text = "■ " + _playHistory.Answer[2];
                    }
                }
                NumSub.Text = (selectTitleTabControl.SelectedIndex + 1).ToString();
            }
        }

        private void RolePlayClick(string audioPath)
        {
            // Any answer playback pauses the role-play video first and shows the play icon.
            rolePlayMediaElementVideo.Pause();
            _rolePlayIsVideoPlay = false;
            imgPauseVideo.Source = playimage;
            _noticeHelper.ResetTimerTick();
            if (!File.Exists(audioPath))
            {
                new MyMessageBox("对不起，没有找到您的录音文件！", "提示", MyMessageBoxButtons.Ok) { Owner = this }.ShowDialog();
            }
            else
            {
                _noticeHelper.PlayAudio(audioPath, false, false, "", "", () => { });
            }
        }

        public void ShowRolePlayDetail()
        {
            SpeakResponseRecord responseRecord = GlobalVar.LastRecordCenter.ClientRecordDetail.SpeakResponseRecord;
            rolePlayMediaElementVideo.Stop();
            rolePlayMediaElementVideo.Close();
            sliderRoleVolume.Value = GlobalVar.MediaVolume;
            rolePlayBtnPauseVideo.IsEnabled = false;
            rolePlayBtnStopVideo.IsEnabled = false;
            imgPauseVideo.Source = pauseimage;
            _noticeHelper.ResetTimerTick();
            // Rewrites each detail's AnswerAudio into the topic's SpeakResponse resource folder.
            // The ask buttons resolve it with GetResFile when clicked.
            foreach (SpeakRecordDetail detail in responseRecord.Detail)
            {
                string topicId = responseRecord.TopicId;
                string fileName = Path.GetFileName(detail.AnswerAudio);
                if (fileName != null)
                    detail.AnswerAudio = Path.Combine("Resources\\ElpSimWan_mileFen_Dalrelio\\Topic\\SpeakResponse\\", topicId, fileName);
            }
            _lisRole = responseRecord.Detail;
            _rolePlayIsVideoPlay = true;
            // _lisRole is set first, so the SelectionChanged raised by moving to tab 0 fills the
            // texts.
            selectTitleTabControl.SelectedIndex = 0;
            PopRolePlayGrid.Visibility = Visibility.Visible;
            try
            {
                string videoPath = responseRecord.VideoPath;
                if (File.Exists(videoPath))
                {
                    // Close stays disabled until the video opens or fails.
                    rolePlaybtnClose.IsEnabled = false;
                    rolePlayMediaElementVideo.Source = new Uri(videoPath, UriKind.RelativeOrAbsolute);
                    rolePlayMediaElementVideo.Play();
                }
                else
                {
                    new MyMessageBox("对不起，没有找到视频文件！", "提示", MyMessageBoxButtons.Ok) { Owner = this }.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ClientLog.Log.Error("SimShell::ShowRolePlayDetail:", ex);
            }
        }

        private void rolePlaybtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Moving to tab 1 on close makes the next ShowRolePlayDetail's move to tab 0 a real
            // change, which refills the texts.
            selectTitleTabControl.SelectedIndex = 1;
            PopRolePlayGrid.Visibility = Visibility.Hidden;
            _noticeHelper.ResetTimerTick();
            rolePlayMediaElementVideo.Stop();
            rolePlayMediaElementVideo.Close();
        }

        private void rolePlayBtnPauseVideo_Click(object sender, RoutedEventArgs e)
        {
            _noticeHelper.ResetTimerTick();
            // Toggles between pause and play and swaps the icon to match.
            if (_rolePlayIsVideoPlay)
            {
                _rolePlayIsVideoPlay = false;
                imgPauseVideo.Source = playimage;
                rolePlayMediaElementVideo.Pause();
            }
            else
            {
                _rolePlayIsVideoPlay = true;
                imgPauseVideo.Source = pauseimage;
                rolePlayMediaElementVideo.Play();
            }
        }

        private void rolePlayBtnStopVideo_Click(object sender, RoutedEventArgs e)
        {
            _noticeHelper.ResetTimerTick();
            rolePlayMediaElementVideo.Stop();
            rolePlayMediaElementVideo.Close();
            imgPauseVideo.Source = playimage;
            _rolePlayIsVideoPlay = false;
        }

        private void sliderRoleVolume_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            _noticeHelper.SliderVoiceChange(sliderRoleVolume.Value);
        }

        private void rolePlayMediaElementVideo_MediaOpened(object sender, RoutedEventArgs e)
        {
            rolePlaybtnClose.IsEnabled = true;
            rolePlayBtnPauseVideo.IsEnabled = true;
            rolePlayBtnStopVideo.IsEnabled = true;
        }

        private void rolePlayMediaElementVideo_MediaEnded(object sender, RoutedEventArgs e)
        {
            imgPauseVideo.Source = playimage;
            rolePlayMediaElementVideo.Stop();
            rolePlayMediaElementVideo.Close();
            _rolePlayIsVideoPlay = false;
        }

        private void rolePlayMediaElementVideo_MediaFailed(object sender, RoutedEventArgs e)
        {
            rolePlaybtnClose.IsEnabled = true;
        }

        private void rolePlayBtnAns_Click(object sender, RoutedEventArgs e)
        {
            RolePlayClick(_playHistory.UserRecordPath);
        }

        private void rolePlayBtnAsk_Click(object sender, RoutedEventArgs e)
        {
            string audioPath = ResourceUtil.GetResFile(_playHistory.AnswerAudio);
            RolePlayClick(audioPath);
        }

        private void rolePlayBtnAsk2_Click(object sender, RoutedEventArgs e)
        {
            string audioPath = ResourceUtil.GetResFile(_playHistory.AnswerAudio);
            RolePlayClick(audioPath);
        }

        private void rolePlayBtnAns2_Click(object sender, RoutedEventArgs e)
        {
            RolePlayClick(_playHistory.UserRecordPath);
        }

        #endregion

        public void CloseReportGrid()
        {
            // Closes all three replay overlays and resets their players, and moves the role-play
            // tab to 1.
            ResetReadingMedia();
            playVideoGrid.Visibility = Visibility.Hidden;
            selectTitleTabControl.SelectedIndex = 1;
            PopRolePlayGrid.Visibility = Visibility.Hidden;
            _noticeHelper.ResetTimerTick();
            rolePlayMediaElementVideo.Stop();
            rolePlayMediaElementVideo.Close();
            popRetelContent.Visibility = Visibility.Hidden;
            ResetRetelMedia();
        }

        #region <![CDATA[头像与用户信息]]>

        public void SetHeaderImage(string imgUrl)
        {
            // Only an existing file is passed on, and only while the avatar editor exists.
            if (File.Exists(imgUrl))
            {
                if (headWin != null)
                {
                    headWin.TempHeaderImgPath = imgUrl;
                }
            }
        }

        public void ChangeHeaderImg(ImageSource img, string userName, bool isBoy)
        {
            try
            {
                // A null image keeps the current header. Sex is stored as "1" for boy and "2"
                // otherwise, and the editor is closed at the end through HideHeaderPanel(false).
                if (img != null)
                {
                    Simulation.imgHeader.Source = img;
                    ExamBeginImg.Source = Simulation.imgHeader.Source;
                }
                if (isBoy)
                {
                    if (GlobalVar.UserSex != "1")
                        GlobalVar.UserSex = "1";
                }
                else
                {
                    if (GlobalVar.UserSex != "2")
                        GlobalVar.UserSex = "2";
                }
                Simulation.txtUserName.Text = GlobalVar.HeadUserName;
                Simulation.txtUserName.ToolTip = GlobalVar.HeadUserName;
                txtPopExamStuName.Text = Simulation.txtUserName.Text;
                HideHeaderPanel(false);
            }
            catch (Exception ex)
            {
                ClientLog.Log.Error("SimWanClient.Student25.btnHeaderOK_Click error", ex);
            }
        }

        public void ShowHeaderBlackLabel(bool show)
        {
            if (headWin != null)
            {
                headWin.ShowBlackLabel(show);
            }
        }

        public void HideHeaderPanel(bool show)
        {
            try
            {
                // true opens a new modal avatar editor each time. false closes the current editor,
                // if there is one, and enables the student-info button again.
                if (show)
                {
                    headWin = new Avatareditor();
                    headWin.SetInfo(Simulation.imgHeader.Source);
                    headWin.Owner = this;
                    headWin.ShowDialog();
                }
                else
                {
                    if (headWin != null)
                        headWin.Close();
                    Simulation.BtnStuInfo.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                ClientLog.Log.Error("ShellMidtermSimGD.HideHeaderPanel error:" + show, ex);
            }
        }

        /// <summary>
        /// Loads the avatar and sex saved for GlobalVar.RealName (UserInfo\userInfo.xml), then shows
        /// the saved header image when present, otherwise a default avatar by UserSex; other
        /// values leave the image unchanged. The name is applied even if loading the image fails.
        /// </summary>
        public void SetUserInfo(string name)
        {
            GlobalVar.userXMLModelInfo = SaveUserInfoXML.GetUserInfo();
            GlobalVar.HeaderImage = GlobalVar.userXMLModelInfo.UserImage;
            GlobalVar.UserSex = GlobalVar.userXMLModelInfo.UserSex;
            try
            {
                if (File.Exists(GlobalVar.HeaderImage))
                {
                    BitmapImage headerImage = CommHelper.GetImage(GlobalVar.HeaderImage);
                    Simulation.imgHeader.Source = headerImage;
                    ExamBeginImg.Source = headerImage;
                }
                else
                {
                    if (GlobalVar.UserSex == "2")
                    {
                        Simulation.imgHeader.Source = new BitmapImage(new Uri("../Images/girl.jpg", UriKind.RelativeOrAbsolute));
                        ExamBeginImg.Source = new BitmapImage(new Uri("../Images/girl.jpg", UriKind.RelativeOrAbsolute));
                    }
                    else if (GlobalVar.UserSex == "1")
                    {
                        Simulation.imgHeader.Source = new BitmapImage(new Uri("../Images/boy.jpg", UriKind.RelativeOrAbsolute));
                        ExamBeginImg.Source = new BitmapImage(new Uri("../Images/boy.jpg", UriKind.RelativeOrAbsolute));
                    }
                }
            }
            catch (Exception ex)
            {
                ClientLog.Log.Error("ShellMidtermSimGD Loaded error:", ex);
            }
            Simulation.txtUserName.Text = name;
            Simulation.txtUserName.ToolTip = name;
            txtPopExamStuName.Text = name;
        }

        #endregion

        private void ShowUpgNoticeTip()
        {
            // On a worker thread: when an upgrade exists, the tip appears after 2 seconds and is
            // hidden about 20 seconds later.
            CommHelper.ThreadStart(() =>
            {
                if (Upgrade.CheckUpgrade())
                {
                    Thread.Sleep(2000);
                    Dispatcher.Invoke(new Action(() =>
                    {
                        upgNoticeTip.Visibility = Visibility.Visible;
                    }));
                    Thread.Sleep(20000);
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        upgNoticeTip.Visibility = Visibility.Hidden;
                    }));
                }
            });
        }

        #region <![CDATA[进程消息]]>

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The handle exists once OnSourceInitialized runs, so the hook can be added here.
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            if (source != null)
            {
                source.AddHook(WndProc);
            }
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_COPYDATA)
            {
                // lParam points to the copy-data structure. Only lpData is logged before
                // ClientCorrespond handles the message.
                CopyDataStruct copyData = (CopyDataStruct)Marshal.PtrToStructure(lParam, typeof(CopyDataStruct));
                ClientLog.Log.InfoFormat("SimShell::WndProc : URL={0}", copyData.lpData);
                ClientCorrespond.MessageDispose(copyData);
            }
            // handled is never set, so WPF still processes every message, WM_COPYDATA included.
            return hwnd;
        }

        #endregion
    }
}
