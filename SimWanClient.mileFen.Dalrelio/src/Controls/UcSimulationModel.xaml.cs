/*
 * Left-hand navigation panel of the exam shell. Most buttons only raise a public event for
 * SimShell or another host to handle, and do nothing when no handler is attached. btnGoTo_Click
 * clears every highlight, marks the chosen button and raises the event for its Tag; the exam and
 * practice-list tags ask for confirmation first and, during an exam, mark the record as left by
 * dialog. InitHomeBtn and BtnQuickReturn_OnClick set the quick-return button from QuickReturn
 * state, and CenterCommonFrame_Navigated clears some highlights when the common frame reaches
 * certain pages.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using SimFramework;
using SimWanClient.mileFen.Dalrelio.Common;
using SimWanClient.mileFen.Dalrelio.Notice;
using SimWanClient.mileFen.Dalrelio.WinDialogs;

namespace SimWanClient.mileFen.Dalrelio.Controls
{
    /// <summary>
    /// 模拟考试模块
    /// </summary>
    public partial class UcSimulationModel : UserControl
    {

        /// <summary>
        /// Each event is raised by its button and only when it has a subscriber; a click with no
        /// subscriber does nothing.
        /// </summary>
        public event EventHandler StartExam;
        public event EventHandler GoToReport;
        public event EventHandler StartRoleExam;//继续考试

        public event EventHandler GobackRoleInfo;

        public event EventHandler VoiceTest;
        public event EventHandler ActionReloadRecord;
        public event EventHandler RestartExam;
        public event EventHandler LoadAllRecord;

        private void btnStartExam_Click(object sender, RoutedEventArgs e)
        {
            if (StartExam != null)
            {
                // Raised with new EventArgs; the routed args are not passed on.
                StartExam(this, new EventArgs());
            }
        }
        #region 继续考试
        private void btnStartRoleExam_Click(object sender, RoutedEventArgs e)
        {
            if (StartRoleExam != null)
            {
                StartRoleExam(this, new EventArgs());
            }
        }
        #endregion
        #region 提交请求

        private void btnSubmitAnswer_Click(object sender, RoutedEventArgs e)
        {
            // Passes the routed args on rather than new EventArgs.
            if (SubmitExam != null)
            {
                SubmitExam(this, e);
            }
        }

        #endregion

        private void btnGotoReport_Click(object sender, RoutedEventArgs e)
        {
            if (GoToReport != null)
            {
                GoToReport(this, e);
            }
        }

        /// <summary>
        /// Raises GobackRoleInfo and then StartRoleExam, in that order, each only when it has a
        /// subscriber.
        /// </summary>
        private void btnReadingDuiBaoShi_Click(object sender, RoutedEventArgs e)
        {
            if (GobackRoleInfo != null)
            {
                GobackRoleInfo(this, e);
            }
            if (StartRoleExam != null)
            {
                StartRoleExam(this, new EventArgs());
            }
        }

        #region 状态信息
        internal void CenterCommonFrame_Navigated(object sender, NavigationEventArgs e)
        {
            try
            {
                // Only navigations with content are handled. For the five listed pages, five
                // highlights are cleared; the paper-list, frequent-error, training and degree
                // buttons keep theirs.
                if (e != null && e.Content != null)
                {
                    ClientLog.Log.Info(string.Format("UcSimulationModel::CenterCommonFrame_Navigated : Content={0} Source={1}", e.Content, e.Uri == null ? "" : e.Uri.OriginalString));

                    switch (CommonPageSwitching.CurrentPage)
                    {
                        case EnumCommPages.PageStudentInfo:
                        case EnumCommPages.PageReport:
                        case EnumCommPages.PageReviewAnalyse:
                        case EnumCommPages.PageHistory:
                        case EnumCommPages.PageDegreeOfTraining:
                            btnGoToPanel.Background = Brushes.Transparent;
                            btnGoToReport.Background = Brushes.Transparent;
                            btnGoToAnalysis.Background = Brushes.Transparent;
                            btnGoToHistory.Background = Brushes.Transparent;
                            btnGoToStudentInfo.Background = Brushes.Transparent;
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                ClientLog.Log.Error("UcSimulationModel.CenterCommonFrame_Navigated", ex);
            }
        }

        #endregion

        private void btnReadingTest_Click(object sender, RoutedEventArgs e)
        {
            if (VoiceTest != null)
            {
                VoiceTest(this, new EventArgs());
            }
        }

        private void btnReRecord_Click(object sender, RoutedEventArgs e)
        {
            if (ActionReloadRecord != null)
            {
                ActionReloadRecord(this, new EventArgs());
            }
        }

        public event EventHandler SelExam;

        private void btnSelExam_Click(object sender, RoutedEventArgs e)
        {
            if (SelExam != null)
            {
                SelExam(this, e);
            }
        }

        private void BtnQuickReturn_OnClick(object sender, RoutedEventArgs e)
        {
            // When QuickReturn.GoBack succeeds, the button is set again as not quick-back.
            // Otherwise it is collapsed.
            if (QuickReturn.GoBack())
            {
                InitHomeBtn(false);
            }
            else
            {
                btnBackExamBreak.Visibility = Visibility.Collapsed;
            }
        }
        public void InitHomeBtn(bool isQuickBack)
        {
            // isQuickBack collapses the button. Otherwise IsBackQuickPage may show it, but
            // HasMenuBack decides last, and false collapses it again.
            if (isQuickBack)
            {
                btnBackExamBreak.Visibility = Visibility.Collapsed;
            }
            else
            {
                if (CommonPageSwitching.IsBackQuickPage)
                    btnBackExamBreak.Visibility = Visibility.Visible;

                if (QuickReturn.HasMenuBack)
                    btnBackExamBreak.Visibility = Visibility.Visible;
                else
                {
                    btnBackExamBreak.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void btnExamAgain_Click(object sender, RoutedEventArgs e)
        {
            if (ExamAgain != null)
            {
                ExamAgain(this, e);
            }
        }

        public event EventHandler GoToPaperList;
        public event EventHandler GoToPanel;
        public event EventHandler REPORT;
        public event EventHandler ANALYSIS;
        public event EventHandler HISTORY;
        public event EventHandler STUDENTINFO;
        public event EventHandler DEGREEOFTRAINING;
        public event EventHandler TRAINING;
        public event EventHandler OftenError;

        private void btnGoTo_Click(object sender, RoutedEventArgs e)
        {
            // All nine highlights are cleared first, so only the clicked button ends up marked.
            btnGoToPaperList.Background = Brushes.Transparent;
            btnGoToPanel.Background = Brushes.Transparent;

            btnGoToReport.Background = Brushes.Transparent;
            btnGoToAnalysis.Background = Brushes.Transparent;
            btnOftenError.Background = Brushes.Transparent;
            btnGoToHistory.Background = Brushes.Transparent;
            btnGoToStudentInfo.Background = Brushes.Transparent;
            btnTraining.Background = Brushes.Transparent;
            btnDegreeOfTraining.Background = Brushes.Transparent;

            Button btn = sender as Button;
            if (btn == null)
                return;

            // Tags "exam" and "mode" lead to the exam list and the practice list. During an exam,
            // SubmitOrBackListAction asks to leave without submitting. Outside an exam, the
            // paper-list button is highlighted during the confirmation and cleared again on No.
            if (btn.Tag.ToString().Equals("exam") || btn.Tag.ToString().Equals("mode"))
            {
                if (GlobalVar.IsInExam)
                {
                    SubmitOrBackListAction(btn.Tag.ToString());
                }
                else
                {
                    btnGoToPaperList.Background = (Brush)FindResource("LeftNavigation_SelectBackground");
                    MyMessageBox msgBox = new MyMessageBox("确定离开本考试环境吗？", "提示", MyMessageBoxButtons.YesNo);
                    msgBox.Owner = Window.GetWindow(this);
                    msgBox.ShowDialog();
                    if (msgBox.Result == MessageBoxResults.Yes)
                    {
                        if (btn.Tag.ToString().Equals("exam"))
                        {
                            CommonPageSwitching.SwitchCommPage(EnumCommPages.PageExamList);
                        }
                        else
                        {
                            CommonPageSwitching.SwitchCommPage(EnumCommPages.PagePracticeList);
                        }
                    }
                    else
                    {
                        btnGoToPaperList.Background = Brushes.Transparent;
                    }
                }
            }
            else if (btn.Tag.ToString().Equals("panel"))
            {
                // For panel and report, the highlight is set only when a subscriber exists. The
                // remaining tags highlight first and raise their event only if subscribed.
                if (GoToPanel != null)
                {
                    btnGoToPanel.Background = (Brush)FindResource("LeftNavigation_SelectBackground");
                    GoToPanel(this, e);
                }
            }
            else if (btn.Tag.ToString().Equals("report"))
            {
                if (REPORT != null)
                {
                    btnGoToReport.Background = (Brush)FindResource("LeftNavigation_SelectBackground");
                    REPORT(this, e);
                }

            }
            else if (btn.Tag.ToString().Equals("analysis"))
            {
                btnGoToAnalysis.Background = (Brush)FindResource("LeftNavigation_SelectBackground");
                if (ANALYSIS != null)
                {
                    ANALYSIS(this, e);
                }
            }
            else if (btn.Tag.ToString().Equals("OftenError"))
            {
                btnOftenError.Background = (Brush)FindResource("LeftNavigation_SelectBackground");
                if (OftenError != null)
                {
                    OftenError(this, e);
                }
            }
            else if (btn.Tag.ToString().Equals("history"))
            {
                btnGoToHistory.Background = (Brush)FindResource("LeftNavigation_SelectBackground");
                if (HISTORY != null)
                {
                    HISTORY(this, e);
                }
            }
            else if (btn.Tag.ToString().Equals("student"))
            {
                btnGoToStudentInfo.Background = (Brush)FindResource("LeftNavigation_SelectBackground");
                if (STUDENTINFO != null)
                {
                    STUDENTINFO(this, e);
                }
            }
            else if (btn.Tag.ToString().Equals("train"))
            {
                btnTraining.Background = (Brush)FindResource("LeftNavigation_SelectBackground");
                if (TRAINING != null)
                {
                    TRAINING(this, e);
                }
            }
            else if (btn.Tag.ToString().Equals("degree"))
            {
                btnDegreeOfTraining.Background = (Brush)FindResource("LeftNavigation_SelectBackground");
                if (DEGREEOFTRAINING != null)
                {
                    DEGREEOFTRAINING(this, e);
                }
            }
        }

        /// <summary>
        /// On Yes, IsBackSelPaper is cleared and the record's result is set to ErrorFormDialogBack
        /// before leaving. "exam" and "mode" go straight to their lists; any other tag collapses
        /// the quick-return button, deletes that tag's quick-return site and runs the tag's page
        /// action.
        /// </summary>
        private void SubmitOrBackListAction(string tag)
        {
            MyMessageBox msgBox;
            msgBox = new MyMessageBox("考试尚未结束,确定不交卷离开吗？", "提示", MyMessageBoxButtons.YesNo);
            msgBox.Owner = Window.GetWindow(this);
            msgBox.ShowDialog();

            if (msgBox.Result == MessageBoxResults.Yes)
            {
                GlobalVar.IsBackSelPaper = false;
                GlobalVar.CurrentRecord.ExamResult = ExamReslutType.ErrorFormDialogBack;
                switch (tag)
                {
                    case "exam":
                        CommonPageSwitching.SwitchCommPage(EnumCommPages.PageExamList);
                        break;
                    case "mode":
                        CommonPageSwitching.SwitchCommPage(EnumCommPages.PagePracticeList);
                        break;
                    default:
                        InitHomeBtn(true);
                        DeleteQuickReturn(tag);
                        ClickActionPage(tag);
                        break;
                }
            }
        }

        /// <summary>
        /// Sets all nine navigation buttons back to unhighlighted and enabled.
        /// </summary>
        public void SetGotoButtons()
        {
            btnGoToPaperList.Background = Brushes.Transparent;
            btnGoToPanel.Background = Brushes.Transparent;
            btnGoToReport.Background = Brushes.Transparent;
            btnGoToAnalysis.Background = Brushes.Transparent;
            btnOftenError.Background = Brushes.Transparent;
            btnGoToHistory.Background = Brushes.Transparent;
            btnGoToStudentInfo.Background = Brushes.Transparent;
            btnTraining.Background = Brushes.Transparent;
            btnDegreeOfTraining.Background = Brushes.Transparent;

            btnGoToPaperList.IsEnabled = true;
            btnGoToPanel.IsEnabled = true;
            btnGoToReport.IsEnabled = true;
            btnGoToAnalysis.IsEnabled = true;
            btnOftenError.IsEnabled = true;
            btnGoToHistory.IsEnabled = true;
            btnGoToStudentInfo.IsEnabled = true;
            btnTraining.IsEnabled = true;
            btnDegreeOfTraining.IsEnabled = true;
        }
        /// <summary>
        /// Maps a tag to the QuickReturn site it removes; "mode" maps to PageSpecialList. Unknown
        /// tags, including "degree" here, remove nothing.
        /// </summary>
        private void DeleteQuickReturn(string tag)
        {
            switch (tag)
            {
                case "exam":
                    QuickReturn.DeleteSite("PageExamList", null);
                    break;
                case "mode":
                    QuickReturn.DeleteSite("PageSpecialList", null);
                    break;
                case "panel":
                    QuickReturn.DeleteSite("PageNavigation", null);
                    break;
                case "report":
                    QuickReturn.DeleteSite("PageReport", null);
                    break;
                case "history":
                    QuickReturn.DeleteSite("PageStudyHistory", null);
                    break;
                case "student":
                    QuickReturn.DeleteSite("StudentInfo", null);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Each case deletes its quick-return site before acting. Exam and mode also reset
        /// CurrentExamTestTypePage to 0 and IsForwardCombination to false. Events are raised here
        /// with null args, unlike in the click handlers.
        /// </summary>
        private void ClickActionPage(string tag)
        {
            switch (tag)
            {
                case "exam":
                    QuickReturn.DeleteSite("PageExamList", null);
                    GlobalVar.CurrentExamTestTypePage = 0;
                    GlobalVar.IsForwardCombination = false;
                    CommonPageSwitching.SwitchCommPage(EnumCommPages.PageExamList);
                    break;
                case "mode":
                    QuickReturn.DeleteSite("PageSpecialList", null);
                    GlobalVar.CurrentExamTestTypePage = 0;
                    GlobalVar.IsForwardCombination = false;
                    CommonPageSwitching.SwitchCommPage(EnumCommPages.PagePracticeList);
                    break;
                case "panel":
                    QuickReturn.DeleteSite("PageNavigation", null);
                    CommonPageSwitching.SwitchCommPage(EnumCommPages.PageNavigation);
                    if (GoToPanel != null)
                    {
                        btnGoToPanel.Background = (Brush)FindResource("LeftNavigation_SelectBackground");
                        GoToPanel(this, null);
                    }
                    break;
                case "report":
                    QuickReturn.DeleteSite("PageReport", null);
                    // IsResetReport is cleared before REPORT is raised.
                    GlobalVar.IsResetReport = false;
                    if (REPORT != null)
                    {
                        btnGoToReport.Background = (Brush)FindResource("LeftNavigation_SelectBackground");
                        REPORT(this, null);
                    }
                    break;
                case "history":
                    QuickReturn.DeleteSite("PageStudyHistory", null);
                    if (HISTORY != null)
                    {
                        btnGoToHistory.Background = (Brush)FindResource("LeftNavigation_SelectBackground");
                        HISTORY(this, null);
                    }
                    break;
                case "student":
                    QuickReturn.DeleteSite("StudentInfo", null);
                    if (STUDENTINFO != null)
                    {
                        btnGoToStudentInfo.Background = (Brush)FindResource("LeftNavigation_SelectBackground");
                        STUDENTINFO(this, null);
                    }
                    break;
                case "degree":
                    QuickReturn.DeleteSite("DegreeOfTraining", null);
                    if (DEGREEOFTRAINING != null)
                    {
                        btnDegreeOfTraining.Background = (Brush)FindResource("LeftNavigation_SelectBackground");
                        DEGREEOFTRAINING(this, null);
                    }
                    break;
            }
        }

        private void BtnToPaperList_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // During an exam, the confirmation text and the ExamResult mark depend on the exam
                // type. The previous ExamResult is kept so that No can restore it.
                if (GlobalVar.IsInExam)
                {
                    GlobalVar.IsBackSelPaper = false;
                    MyMessageBox msgBox;
                    ExamReslutType examResult = GlobalVar.CurrentRecord.ExamResult;
                    string msg = "练习尚未结束，确定要返回吗？";
                    // ExamMode and ExperienceMode mark ErrorFormDialogBack. The three speaking
                    // types, or any run started from a task, mark ErrorFormDialogBackSpecialTrain.
                    // PracticeMode not started from a task keeps its result and only gets the
                    // practice text.
                    if (GlobalVar.CurrentRecord.CurrentExamType == ExamType.ExamMode)
                    {
                        msg = "考试尚未结束，确定要返回吗？";
                        GlobalVar.CurrentRecord.ExamResult = ExamReslutType.ErrorFormDialogBack;
                    }
                    else if (GlobalVar.CurrentRecord.CurrentExamType == ExamType.ExperienceMode)
                    {
                        msg = "考试尚未结束，是否确定返回？";
                        GlobalVar.CurrentRecord.ExamResult = ExamReslutType.ErrorFormDialogBack;
                    }
                    else if (GlobalVar.CurrentRecord.CurrentExamType == ExamType.SpeakRead
                        || GlobalVar.CurrentRecord.CurrentExamType == ExamType.SpeakResponse
                        || GlobalVar.CurrentRecord.CurrentExamType == ExamType.SpeakTopic
                        || !(GlobalVar.IsFromTaskToExam == null || GlobalVar.IsFromTaskToExam == false))
                    {
                        msg = "确定要返回学习计划吗？";
                        if (GlobalVar.CurrentRecord.CurrentExamType == ExamType.SpeakRead
                        || GlobalVar.CurrentRecord.CurrentExamType == ExamType.SpeakResponse
                        || GlobalVar.CurrentRecord.CurrentExamType == ExamType.SpeakTopic)
                        {
                            msg = "确定退出专项练习吗？";
                        }
                        GlobalVar.CurrentRecord.ExamResult = ExamReslutType.ErrorFormDialogBackSpecialTrain;
                    }
                    msgBox = new MyMessageBox(msg, "温馨提示", MyMessageBoxButtons.YesNo);

                    msgBox.Owner = Window.GetWindow(this);
                    msgBox.ShowDialog();

                    if (msgBox.Result == MessageBoxResults.Yes)
                    {
                        // On Yes the shell hides its back-to-paper button, and
                        // Director.ResetInstance is called once for each property: auto-play off,
                        // then click-stop off. IsBackSelPaper is set last.
                        SimShell shell = Application.Current.MainWindow as SimShell;
                        if (shell != null)
                        {
                            shell.ShowBackSelPaper(false);
                        }
                        Director.ResetInstance(NoticeProxy.GetInstance().Shell).IsAuto = false;
                        Director.ResetInstance(NoticeProxy.GetInstance().Shell).IsClickStop = false;
                        GlobalVar.IsBackSelPaper = true;
                    }
                    else
                    {
                        GlobalVar.CurrentRecord.ExamResult = examResult;
                    }
                }
                else
                {
                    // Outside an exam, BackSelPaper is raised at once with no confirmation.
                    if (BackSelPaper != null)
                    {
                        BackSelPaper(this, e);
                    }
                }
            }
            catch (Exception ex)
            {
                ClientLog.Log.Error("SimulationModel::BtnToPaperList_Click::|" + ex.ToString());
            }
        }

        /// <summary>
        /// 加载整个录音
        /// </summary>
        private void btnAllRecord_Click(object sender, RoutedEventArgs e)
        {
            // Passes the original sender and args through to the LoadAllRecord subscribers.
            if (LoadAllRecord != null)
            {
                LoadAllRecord(sender, e);
            }
        }
    }
}
