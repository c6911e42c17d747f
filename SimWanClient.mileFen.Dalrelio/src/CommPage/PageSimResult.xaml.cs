/*
 * Code-behind of the result page shown after a paper is finished. On its first load it builds the
 * title from the record's paper name and an exam name fetched through DBHelper, adds a
 * UcLearningTrackingInfo panel, and feeds that panel the score codes and records of
 * GlobalVar.LastRecordCenter. Selecting a row sets GlobalVar.LastRecordCenter and the result used
 * for playback; double-clicking rebuilds the exam scripts for that record's type and opens the
 * report through CommonPageSwitching. Other buttons contact the teacher, lock the paper by
 * submitting each record to the server, and return to the review page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SimWanClient.mileFen.Dalrelio.Common;
using SimWanClient.mileFen.Dalrelio.Common.ExamScripts;
using SimWanClient.mileFen.Dalrelio.Common.ExamScripts.CommWorkItems;
using SimWanClient.mileFen.Dalrelio.CommPage.report;
using SimWanClient.mileFen.Dalrelio.Controls;
using SimWanClient.mileFen.Dalrelio.Notice;
using SimWanClient.mileFen.Dalrelio.WinDialogs;
using ElpSimWan.Model;
using ElpSimWan.Model.Enum;
using ElpSimWan.Model.Extend;
using ElpSimWan.Model.PaperInfos;
using System.IO;

namespace SimWanClient.mileFen.Dalrelio.CommPage
{
    /// <summary>
    /// PageSimResult.xaml 的交互逻辑
    /// </summary>
    public partial class PageSimResult
    {
        /// <summary>
        /// When set, a message to the teacher carries this page's score report.
        /// </summary>
        public bool CallCurrTearch { get; set; }

        #region <![CDATA[内部字段]]>

        /// <summary>
        /// Result of the row last selected in lvwExamList. Only lstview_SelectionChanged sets it,
        /// and btnDetailPlay_Click reads it.
        /// </summary>
        private RecordResult _lastResult;
        /// <summary>
        /// Guards pageLoaded so its work runs once, although Loaded fires again each time the page
        /// enters the visual tree.
        /// </summary>
        private bool lifeLoaded;

        #endregion

        /// <summary>
        /// Narrows the twelve reading-item columns of ucReadingSpeakItem to 80 each. If
        /// InitializeComponent or a column assignment fails, the error is logged and the page stays
        /// only partly set up.
        /// </summary>
        public PageSimResult()
        {
            try
            {
                InitializeComponent();
                #region 初始化朗读考试UC

                ucReadingSpeakItem.ZhengOrCi.Width = 80;
                ucReadingSpeakItem.RedCircle.Width = 80;
                ucReadingSpeakItem.SpwachContribute.Width = 80;
                ucReadingSpeakItem.CosTrac.Width = 80;
                ucReadingSpeakItem.ShortPause.Width = 80;
                ucReadingSpeakItem.LongPause.Width = 80;
                ucReadingSpeakItem.AudioRepetition.Width = 80;
                ucReadingSpeakItem.ImportWord.Width = 80;
                ucReadingSpeakItem.ImportWordChange.Width = 80;
                ucReadingSpeakItem.SpecialChanges.Width = 80;
                ucReadingSpeakItem.AudioTime.Width = 80;
                ucReadingSpeakItem.PerSecondWord.Width = 80;

                #endregion
            }
            catch (Exception ex)
            {
                ClientLog.Log.Error("【PageSimResult：PageSimResult方法】", ex);
            }
        }

        #region <![CDATA[事件处理]]>

        private void pageLoaded(object sender, RoutedEventArgs e)  //考试审阅页面的页面加载函数
        {
            try
            {
                // The flag is set before the work starts, so an exception further down still
                // prevents a second attempt.
                if (lifeLoaded) return;
                lifeLoaded = true;
                UcLearningTrackingInfo trackingInfo = new UcLearningTrackingInfo();
                // A recommended-course click is passed to UcMultimedia_OnClick, which shows the
                // downloaded page in the shell's video grid.
                trackingInfo.RecommendedCourse_OnClick += UcMultimedia_OnClick;
                ucUcLearningTrackingInfo.Children.Add(trackingInfo);
                lblTitle.Text = GlobalVar.CurrentRecord.ShowPaperName;
                string orgId = GlobalVar.UserInfo.OrgID;
                string examName;
                // ServiceType 1 takes the name from GetOnlineExamName. Any other value looks the
                // name up with the user's OrgID.
                if (GlobalVar.LastRecordCenter.ServiceType == 1)
                {
                    examName = DBHelper.DBHelperInstance.GetOnlineExamName(GlobalVar.LastRecordCenter.ExamId);
                }
                else
                {
                    examName = DBHelper.DBHelperInstance.GetExamName(orgId, GlobalVar.LastRecordCenter.ExamId);
                }
                // With an exam name, the title becomes "name-paper" followed by three spaces and a
                // trimmed copy of the name. For example, exam "Mid Term Test A" and paper "P1"
                // give "Mid Term Test A-P1   MidTermTestA". The spaces are removed, and the name
                // is cut to 15 characters, only in that trailing copy.
                if (!string.IsNullOrEmpty(examName))
                {
                    lblTitle.Text = examName + "-" + lblTitle.Text;
                    examName = examName.Replace(" ", "");
                    if (examName.Length > 15)
                    {
                        examName = examName.Substring(0, 15);
                    }
                    lblTitle.Text = lblTitle.Text + "   " + examName;
                }
                else
                {
                    // Without an exam name, a custom paper name of type "EX" is tried instead.
                    // Only its trimmed form is appended, with no prefix.
                    examName = DBHelper.DBHelperInstance.GetCustomPaperName(orgId, GlobalVar.LastRecordCenter.ExamId, "EX");
                    if (!string.IsNullOrEmpty(examName))
                    {
                        examName = examName.Replace(" ", "");
                        if (examName.Length > 15)
                        {
                            examName = examName.Substring(0, 15);
                        }
                        lblTitle.Text = lblTitle.Text + "   " + examName;
                    }
                }
                {
                    // ExamCode, ExamIds and CustomIds hold lists separated by '-'.
                    // SwitchChar.ToString turns each value into text before it is split.
                    string[] examCode = SwitchChar.ToString(GlobalVar.CurrentRecord.ExamCode).Split('-');
                    string[] examIds = SwitchChar.ToString(GlobalVar.CurrentRecord.ExamIds).Split('-');
                    string[] customIds = SwitchChar.ToString(GlobalVar.CurrentRecord.CustomIds).Split('-');
                    trackingInfo.InitReport(examCode.ToList(), examIds.ToList(), customIds.ToList());
                }
                // When BaseInfo is collapsed, only the report part above is filled. The record
                // list and the panel's records are left unset.
                if (BaseInfo.Visibility == Visibility.Collapsed)
                {
                    return;
                }

                List<RecordCenter> lstRecord = GlobalVar.LastRecordCenter.GetListRecord();
                // Each record's ItemNO is set to its index, starting at 0, before the list becomes
                // the DataContext.
                for (int i = 0; i < lstRecord.Count; i++)
                {
                    lstRecord[i].ItemNO = i;
                }
                DataContext = lstRecord;
                trackingInfo.InitRecord(lstRecord, true);
            }
            catch (Exception ex)
            {
                ClientLog.Log.Error("【PageSimResult：pageLoaded方法】", ex);
            }
        }

        /// <summary>
        /// 播放录音
        /// </summary>
        private void btnDetailPlay_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Nothing plays while the detail text is blank. BaseInfo_Loaded relies on this
                // when it calls the handler with null arguments.
                if (txtReadingDetail.Text.IsNullOrWhiteSpace())
                {
                    return;
                }
                // While resources are still loading, the shell's content-frame wait popup is shown
                // instead of playing.
                if (GlobalVar.IsLoadingResources)
                {
                    SimShell win = Window.GetWindow(this) as SimShell;
                    if (win != null) win.ShowContenFrameWaitPop(true);
                    return;
                }
                // DetailPath comes from the row selected last. An empty path plays nothing.
                var fullpath = _lastResult.DetailPath;
                if (string.IsNullOrEmpty(fullpath))
                {
                    return;
                }
                if (File.Exists(fullpath))
                {
                    // Plays the recording through the notice proxy with an empty completion
                    // callback; a missing file shows a message instead.
                    NoticeProxy.GetInstance().PlayAudio(fullpath, false, false, "", "", () => { });
                }
                else
                {
                    MyMessageBox msgBox = new MyMessageBox("对不起，没有找到对应录音文件！", "提示", MyMessageBoxButtons.Ok);
                    msgBox.Owner = Window.GetWindow(this);
                    msgBox.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ClientLog.Log.Error("PageSimResult::btnDetailPlay_Click", ex);
            }
        }

        private void lvwExamList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click opens the report in review mode.
            BaseInfo_reportBtn(true);
        }

        private void lstview_SelectionChanged(object sender, SelectionChangedEventArgs e) //鼠标点击选中查看想听成绩报告
        {
            try
            {
                if (lvwExamList.SelectedItems.Count > 0)
                {
                    // A selection that is not a RecordCenter is ignored. Otherwise the row becomes
                    // the globally viewed record and supplies the playback result.
                    RecordCenter record = lvwExamList.SelectedItem as RecordCenter;
                    if (record == null) return;
                    GlobalVar.LastRecordCenter = record; //当前查看的成绩详细的对象设置为选中的答题对象
                    _lastResult = record.Result;
                }
            }
            catch (Exception ex)
            {
                ClientLog.Log.Error("【PageSimResult：lstview_SelectionChanged】", ex);
            }
        }

        /// <summary>
        /// 按钮事件自定义
        /// </summary>
        public void BaseInfo_reportBtn(bool review)
        {
            try
            {
                if (lvwExamList.SelectedItems.Count > 0)
                {
                    // BeforeSwitchPage runs first, and its ActionCenter is handed to
                    // AfterSwitchPage once the report page is shown, so the two calls bracket the
                    // switch.
                    ActionCenter actionCenter = CommonPageSwitching.BeforeSwitchPage(review);
                    GlobalVar.LastRecordCenter = lvwExamList.SelectedItem as RecordCenter;  //将当前选中的对象设置为待查看的成绩对象
                    GlobalVar.CurrentExamType = GlobalVar.LastRecordCenter.CurrentExamType; //设置当前考试的类型
                    // Only ExamMode records are viewed outside audition. Every other type sets
                    // IsInAudition.
                    if (GlobalVar.LastRecordCenter.CurrentExamType == ExamType.ExamMode)
                    {
                        GlobalVar.IsInAudition = false;
                    }
                    else
                    {
                        GlobalVar.IsInAudition = true;
                    }
                    // The exam director's Start and Paper missions are rebuilt for this exam type
                    // before the report page is shown.
                    ConstructScriptItem(GlobalVar.CurrentExamType);
                    CommonPageSwitching.SwitchCommPage(EnumCommPages.PageReport);
                    CommonPageSwitching.AfterSwitchPage(actionCenter);
                }
                else
                {
                    MyMessageBox msgBox = new MyMessageBox("对不起，您没有选中记录！", "提示", MyMessageBoxButtons.Ok);
                    msgBox.Owner = Window.GetWindow(this);
                    msgBox.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ClientLog.Log.Error("【ocxPageSimResult.ocxPageSimResultExamListControl_OnClickEvent】", ex);
            }
        }

        /// <summary>
        /// 联系教师
        /// </summary>
        private void btnCallTeacher_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // On the common result page, contacting the teacher locks the papers of every
                // classmate, so the user must confirm. Other result pages go straight to the
                // teacher list.
                if (CommonPageSwitching.CurrExamResultPageByType == EnumExamResultPageType.CommonResultPage)
                {
                    MyMessageBox msgBox = new MyMessageBox("点击联系教师给本班老师留言后，所有同学的试卷都会被锁定；" +
                        "", "提示", MyMessageBoxButtons.YesNo);
                    msgBox.Owner = Window.GetWindow(this);
                    msgBox.ShowDialog();

                    if (msgBox.Result == MessageBoxResults.Yes)
                    {
                        // The order is: hide and clear the list page, switch to it, start the call
                        // with the current result page, then flag that page so the message carries
                        // its score report.
                        CommonPageSwitching.RelationTeacherListPage.Show = false;
                        CommonPageSwitching.RelationTeacherListPage.ClearExam();
                        CommonPageSwitching.SwitchCommPage(EnumCommPages.PageRelationTeacherList);
                        CommonPageSwitching.RelationTeacherListPage.CallTeacher(CommonPageSwitching.CurrExamResultPage, true);
                        CommonPageSwitching.CurrExamResultPage.CallCurrTearch = true; //在[联系教师]的读取预客户端的输出中输出成绩报告
                    }
                }
                else
                {
                    CommonPageSwitching.RelationTeacherListPage.Show = false;
                    CommonPageSwitching.SwitchCommPage(EnumCommPages.PageRelationTeacherList);
                    CommonPageSwitching.RelationTeacherListPage.CallTeacher(CommonPageSwitching.CurrExamResultPage);
                }
            }
            catch (Exception ex)
            {
                ClientLog.Log.Error("【PageSimResult：btnCallTeacher_Click】", ex);
            }
        }

        /// <summary>
        /// 锁定试卷
        /// </summary>
        private void btnLockPaper_Click(object sender, RoutedEventArgs e)
        {
            // A class must be chosen before locking. Without GlobalVar.ClassId nothing is sent.
            if (GlobalVar.ClassId.IsNullOrWhiteSpace())
            {
                MyMessageBox msgBox = new MyMessageBox("请先选择班级！", "提示", MyMessageBoxButtons.Ok);
                msgBox.Owner = Window.GetWindow(this);
                msgBox.ShowDialog();
                return;
            }
            // CallCurrTearch is cleared before the confirmation and again after the loop.
            CommonPageSwitching.CurrExamResultPage.CallCurrTearch = false;
            MyMessageBox confirmBox = new MyMessageBox("确定锁定不再修改您的试卷？", "提示", MyMessageBoxButtons.YesNo);
            confirmBox.Owner = Window.GetWindow(this);
            confirmBox.FindResource("YesNoWidth");
            confirmBox.ShowDialog();
            if (confirmBox.Result == MessageBoxResults.Yes)
            {
                // Each record of the last result is handled on its own. An exception for one
                // record is logged and the loop moves on to the next.
                List<RecordCenter> lstRecord = GlobalVar.LastRecordCenter.GetListRecord();
                foreach (RecordCenter recordCenter in lstRecord)
                {
                    try
                    {
                        // Experience result pages insert the result and the speaking details
                        // directly. Other pages submit through the class schedule and then lock.
                        if (CommonPageSwitching.CurrExamResultPageByType == EnumExamResultPageType.ExperienceResultPage)
                        {
                            UserRequest.InstExamResult(recordCenter.PaperId, recordCenter.PaperName, recordCenter.UserCode, (int)recordCenter.CurrentExamType);
                            if (recordCenter.ClientRecordDetail.SpeakReadRecord != null)
                            {
                                // For reading, only the last speaking-detail id gets the
                                // evaluation detail. For example, ids [11,12,13] send [13].
                                List<int> lstSpeakDetailId = UserRequest.InstStuSpeakDetail(recordCenter.ClientRecordDetail.SpeakReadRecord);
                                if (lstSpeakDetailId != null && lstSpeakDetailId.Count > 0)
                                {
                                    UserRequest.InstEvalDetail(lstSpeakDetailId.GetRange(lstSpeakDetailId.Count - 1, 1), MapTools.Convert(recordCenter.Result.ItemResult));
                                }
                            }
                            else if (recordCenter.ClientRecordDetail.SpeakResponseRecord != null)
                            {
                                List<int> lstSpeakDetailIds = UserRequest.InstStuSpeakDetail(recordCenter.ClientRecordDetail.SpeakResponseRecord);
                                if (lstSpeakDetailIds != null && lstSpeakDetailIds.Count > 0)
                                {
                                    // For response questions the last four ids are sent. For
                                    // example, ids [1,2,3,4,5,6] give GetRange(2, 4), which is
                                    // [3,4,5,6].
                                    UserRequest.InstEvalDetail(lstSpeakDetailIds.GetRange(lstSpeakDetailIds.Count - 4, 4), MapTools.Convert(recordCenter.Result.ItemResult));
                                }
                            }
                            else if (recordCenter.ClientRecordDetail.SpeakTopicRecord != null)
                            {
                                List<int> lstSpeakDetailIds = UserRequest.InstStuSpeakDetail(recordCenter.ClientRecordDetail.SpeakTopicRecord);
                                if (lstSpeakDetailIds != null && lstSpeakDetailIds.Count > 0)
                                {
                                    // For topic questions only the last id is sent, as for
                                    // reading.
                                    UserRequest.InstEvalDetail(lstSpeakDetailIds.GetRange(lstSpeakDetailIds.Count - 1, 1), MapTools.Convert(recordCenter.Result.ItemResult));
                                }
                            }
                        }
                        else
                        {
                            // Checked again for each record. A missing class here returns from the
                            // whole handler, before the page switch below.
                            if (GlobalVar.ClassId.IsNullOrWhiteSpace())
                            {
                                MyMessageBox msgBox = new MyMessageBox("请先选择班级！", "提示", MyMessageBoxButtons.Ok);
                                msgBox.Owner = Window.GetWindow(this);
                                msgBox.ShowDialog();
                                return;
                            }
                            SchedulePaper schedule = UserRequest.GetSchedulePaper(recordCenter.ExamId, recordCenter.ServiceType, GlobalVar.ClassId);
                            if (schedule != null)
                            {
                                // The schedule must match the record's paper and exam type and
                                // have LockResultItem below 3. Otherwise the record is skipped
                                // without a message.
                                if (recordCenter.PaperId == schedule.PaperId && recordCenter.CurrentExamType == (ExamType)schedule.ExamType && schedule.LockResultItem < 3)
                                {
                                    var result = new StartPageResult { ExamTime = recordCenter.StartTime };
                                    // The record takes the schedule's session code before it is
                                    // submitted.
                                    recordCenter.SessionCode = schedule.SessionCode;
                                    bool isSubmitted = result.SubmitAnswer(recordCenter);

                                    // RefreshTeacherMes runs whether or not the submit succeeded.
                                    // The session code is passed through SwitchChar.ToInt32 with
                                    // -1 as its fallback argument.
                                    UserRequest.RefreshTeacherMes(recordCenter.ExamId, (int)recordCenter.CurrentExamType, SwitchChar.ToString(recordCenter.UserCode), SwitchChar.ToInt32(recordCenter.SessionCode, -1));
                                    if (!isSubmitted)
                                    {
                                        MyMessageBox msgBox = new MyMessageBox("您的成绩提交后台失败，请退出确认您的网络环境是否通畅再进入查看！", "错误提示");
                                        msgBox.Owner = Window.GetWindow(this);
                                        msgBox.ShowDialog();
                                    }
                                    else
                                    {
                                        // Locking follows only a successful submit, and always
                                        // with isFirst false.
                                        LockResult(recordCenter, false);
                                    }
                                }
                            }
                            else
                            {
                                // Without a schedule the user has no lock permission. The message
                                // appears once for each record that has no schedule.
                                MyMessageBox msgBox = new MyMessageBox("对不起，您暂无“锁定试卷”权限！", "提示", MyMessageBoxButtons.Ok);
                                msgBox.Owner = Window.GetWindow(this);
                                msgBox.ShowDialog();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ClientLog.Log.Error("PageSimResult.btnLockPaperw error:", ex);
                    }
                }
                CommonPageSwitching.CurrExamResultPage.CallCurrTearch = false;
                CommonPageSwitching.AfterSwitchPage();
                // After the loop, the result page is shown with the first record of the list as
                // CurrentRecord.
                GlobalVar.CurrentRecord = lstRecord[0];
                CommonPageSwitching.SwitchCommPage(EnumCommPages.PageExamResult);
            }
        }
        #endregion


        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            Switch();
        }

        private void Switch()
        {

            // Going back replaces CurrentRecord with a new, empty RecordCenter before the review
            // page is shown.
            GlobalVar.CurrentRecord = new RecordCenter();
            CommonPageSwitching.BeforeGetBackPage();
            CommonPageSwitching.SwitchCommPage(EnumCommPages.PageReview);
        }

        /// <summary>
        /// 在一级分类的情况下重新构造考试脚本
        /// </summary>
        private void ConstructScriptItem(ExamType type)
        {
            try
            {
                // Both the Start and Paper missions must exist. If either is missing, the scripts
                // are left unchanged.
                Mission startMission = GlobalVar.CurrentExamPaperDirector.AllItem.Find(item => item.Name == "Start");
                if (startMission == null) return;
                Mission paperMission = GlobalVar.CurrentExamPaperDirector.AllItem.Find(item => item.Name == "Paper");
                if (paperMission == null) return;
                // The item state of both missions is cleared, and then one start item and one
                // PageResult are added. Types not listed below leave both missions cleared.
                startMission.Item.ClearItemState();
                paperMission.Item.ClearItemState();
                switch (type)
                {
                    case ExamType.WebExperience:
                    case ExamType.ExamMode:
                    case ExamType.PracticeMode:
                    case ExamType.ExperienceMode:
                    case ExamType.SpeakTopic:
                        startMission.Item.AddMemberItem(new StartPageResult());
                        paperMission.Item.AddMemberItem(new PageResult());
                        break;
                    case ExamType.SpeakRead:
                        startMission.Item.AddMemberItem(new SpeakReadStartPageResult());
                        paperMission.Item.AddMemberItem(new PageResult());
                        break;
                    case ExamType.SpeakResponse:
                        startMission.Item.AddMemberItem(new SpeakResponseStartPageResult());
                        paperMission.Item.AddMemberItem(new PageResult());
                        break;
                }
            }
            catch (Exception ex)
            {
                ClientLog.Log.Error("PageSimResult::ConstructScriptItem::", ex);
            }
        }

        private void LockResult(RecordCenter recordCenter, bool isFirst)
        {
            try
            {
                // isFirst only changes the fourth argument to LockResultClass: 1 for the first
                // lock, 0 otherwise. This page only passes false.
                if (isFirst)
                {
                    UserRequest.LockResultClass(recordCenter.UserCode, recordCenter.ExamId, recordCenter.SessionCode, 1, 1, 0);
                    return;
                }
                UserRequest.LockResultClass(recordCenter.UserCode, recordCenter.ExamId, recordCenter.SessionCode, 0, 1, 0);
            }
            catch (Exception ex)
            {
                ClientLog.Log.Error("PageSimResult.LockResult error:", ex);
            }
        }

        private void BaseInfo_Loaded(object sender, RoutedEventArgs e)
        {
            // Loading BaseInfo runs the playback handler with null arguments, which returns early
            // while the detail text is blank.
            btnDetailPlay_Click(null, null);
        }

        private void UcMultimedia_OnClick(object sender, EventUcMultimediaArgs e)
        {
            try
            {
                // Only the VidoeWebPlay page is handled. Every AxWebBrower in the shell's
                // playVideoGrid loads express.html from the app folder, the file that
                // UcLearningTrackingInfo downloads, and then the grid is made visible.
                if (e.CurrPage == UcMultimediaEnumPages.VidoeWebPlay)
                {
                    SimShell mainWindow = System.Windows.Application.Current.MainWindow as SimShell;
                    if (mainWindow != null)
                    {
                        string fileWebPath = AppDomain.CurrentDomain.BaseDirectory + @"express.html";
                        foreach (var child in mainWindow.playVideoGrid.Children)
                        {
                            if (child as AxWebBrower != null)
                            {
                                (child as AxWebBrower).LoadUrl(fileWebPath);
                            }
                        }
                        mainWindow.playVideoGrid.Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                ClientLog.Log.Error("PageSimResult.UcMultimedia_OnClick error:", ex);
            }
        }
    }
}
