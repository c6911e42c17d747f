/*
 * User control on the result page that shows the teacher's guidance message, the score summary,
 * and recommended video courses. InitReport groups the "code,score" exam codes into per-type
 * totals with an overall total, and loads the teacher messages for the current exam. InitRecord
 * picks a teacher message by current page and class, fills RecordInfo, and then either lists
 * recommended courses or moves the lower grid rows up. Clicking a course downloads its page to
 * express.html and raises RecommendedCourse_OnClick so the host can show it. The UI work of both
 * Init methods is queued through DispatcherHelper.CheckBeginInvokeOnUI.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ElpSimWan.Model;
using ElpSimWan.Model.Enum;
using SimWanClient.mileFen.Dalrelio.Common;
using SimWanClient.mileFen.Dalrelio.WinDialogs;

namespace SimWanClient.mileFen.Dalrelio.Controls
{
    /// <summary>
    /// 教师指导信息控件
    /// </summary>
    public partial class UcLearningTrackingInfo : UserControl
    {
        public UcLearningTrackingInfo()
        {
            try
            {
                InitializeComponent();
                // The countdown grid starts hidden. ShowButton shows it only when the submit
                // button reads the hand-in text.
                countDownGrid.Visibility = Visibility.Collapsed;
            }
            catch (Exception e)
            {
                ClientLog.Log.Error("UcLearningTrackingInfo.InitializeComponent", e);
            }
        }

        #region <![CDATA[倒计时窗口]]>

        #region <![CDATA[事件]]>

        //提交试卷
        public EventHandler SubmitExam;

        #endregion

        #region <![CDATA[属性]]>

        /// <summary>
        /// 老师留言
        /// </summary>
        public string TeacherMemo
        {
            get { return txtSimMemo.Text; }
            set { txtSimMemo.Text = value; }
        }

        #endregion

        #region <![CDATA[内部字段]]>

        /// <summary>
        /// Teacher messages loaded by InitReport. The first one is put back into txtSimMemo on
        /// review pages and on a mouse-down on the grid.
        /// </summary>
        private readonly List<string> _lstAllMessage = new List<string>();

        /// <summary>
        /// Label for each question slot: a score followed by 分, the not-recorded text, or null.
        /// Slot i stands for question code i+1.
        /// </summary>
        private readonly List<string> _radioSource = new List<string>();

        /// <summary>
        /// Same slots as _radioSource, but it holds only the not-recorded text or null. InitReport
        /// indexes both lists by i up to _gridSource.Count, so they must have equal length.
        /// </summary>
        private readonly List<string> _gridSource = new List<string>();

        #endregion

        #region <![CDATA[方法]]>

        /// <summary>
        /// 初始化录音记录
        /// </summary>
        /// <param name="recordCenters">答题信息对象集合</param>
        /// <param name="isVideo">显示视频</param>
        public void InitRecord(List<RecordCenter> recordCenters, bool isVideo)
        {
            // Queued to the UI thread. The first record supplies the exam id, session code and
            // paper id used below.
            DispatcherHelper.CheckBeginInvokeOnUI(delegate
            {
                countDownGrid.Visibility = Visibility.Collapsed;
                TeacherGuidance teacherMemos = new TeacherGuidance();

                // On the review and student-info pages, the cached first message is reused. With a
                // class, the message comes from GetTeacherGuidance for that class. Otherwise it
                // comes from GetTeacherGuidanceById, keyed by user name when ServiceType is 1 and
                // by the user's teacher id for any other value.
                if (CommonPageSwitching.CurrentPage == EnumCommPages.PageReview || CommonPageSwitching.CurrentPage == EnumCommPages.PageStudentInfo)
                {
                    if (_lstAllMessage.Count > 0)
                    {
                        txtSimMemo.Text = _lstAllMessage[0];
                    }
                }
                else if (!GlobalVar.ClassId.IsNullOrWhiteSpace())
                {
                    // Without an exam id there is no lookup, and txtSimMemo keeps its previous
                    // text.
                    if (!string.IsNullOrEmpty(recordCenters[0].ExamId))
                    {
                        List<string> lstTeacherMemo = UserRequest.GetTeacherGuidance(ServiceType.PaperExam, recordCenters[0].ExamId, recordCenters[0].SessionCode, GlobalVar.ClassId);
                        if (lstTeacherMemo != null && lstTeacherMemo.Count > 0)
                        {
                            txtSimMemo.Text = lstTeacherMemo[0];
                        }
                    }
                }
                else
                {
                    if (recordCenters[0].ServiceType == 1)
                    {
                        teacherMemos = UserRequest.GetTeacherGuidanceById(ServiceType.PaperExam, recordCenters[0].ExamId, recordCenters[0].SessionCode,
                                                                    GlobalVar.UserName);
                    }
                    else
                    {
                        teacherMemos = UserRequest.GetTeacherGuidanceById(ServiceType.PaperExam, recordCenters[0].ExamId, recordCenters[0].SessionCode,
                                                                    GlobalVar.MyTeacher.TeacherID);
                    }
                    // An empty memo leaves the current text in place.
                    if (!string.IsNullOrEmpty(teacherMemos.Memo))
                    {
                        txtSimMemo.Text = teacherMemos.Memo;
                    }
                }
                RecordInfo.InitRecord(recordCenters, true);
                if (isVideo)
                {
                    InitRecommendedInfo(recordCenters[0].PaperId);
                }
                else
                {
                    // Without video, the course panel is hidden and each row below moves up: score
                    // grid to row 2, and so on down to the submit panel at row 5.
                    recommendedCourses.Visibility = Visibility.Hidden;

                    Grid.SetRow(scoreGrid, 2);
                    Grid.SetRow(totalgrade, 3);
                    Grid.SetRow(userResponses, 4);
                    Grid.SetRow(submitPanel, 5);
                }
            });
        }

        /// <summary>
        /// 初始化报告
        /// </summary>
        /// <param name="examCode"></param> 
        /// <param name="examIDS"></param>
        /// <param name="customIDS"></param>
        public void InitReport(List<string> examCode, List<string> examIDS, List<string> customIDS)
        {
            try
            {
                // The list is cleared at once, while the refill happens later in the queued
                // delegate.
                _lstAllMessage.Clear();
                DispatcherHelper.CheckBeginInvokeOnUI(delegate
                {
                    // An empty code list is bound as it is, so totalgrade then shows nothing.
                    if (examCode.Count == 0)
                    {
                        totalgrade.DataContext = examCode;
                    }
                    else
                    {
                        // Groups by question code, the text before the comma, and sums the scores
                        // after it. Codes 01 to 03 stay separate groups even though GetTestName
                        // gives all three the same name.
                        var scoreGroup = from s in examCode
                                         group s by s.Split(',')[0]
                                             into typeGroup
                                             select new
                                             {
                                                 TestType = typeGroup.Key,
                                                 Score = typeGroup.Sum(e => SwitchChar.ToInt32(e.Split(',')[1], 2))
                                             };
                        var examcodes = from s in scoreGroup
                                        select new
                                        {
                                            TestType = GetTestName(s.TestType),
                                            Score = s.Score
                                        };

                        List<object> examcodeList = examcodes.Cast<object>().ToList();
                        // A total string is inserted at index 0, ahead of the per-type entries.
                        // For example, codes "01,3", "02,4" and "04,6" give "13分", so the bound
                        // list mixes one string with anonymous objects.
                        examcodeList.Insert(0, string.Format("{0}分", examcodes.Sum(i => i.Score)));
                        totalgrade.DataContext = examcodeList;
                    }
                    List<string> schedule = UserRequest.GetSchedule(GlobalVar.LastRecordCenter.ServiceType, GlobalVar.LastRecordCenter.ExamId, GlobalVar.LastRecordCenter.SessionCode);
                    List<string> teaMsg;
                    // With no schedule rows, the messages come from the special-access lesson rule
                    // without a session. Otherwise they come from the paper exam and its session.
                    if (schedule.Count <= 0)
                    {
                        teaMsg = UserRequest.GetTeacherGuidance(ServiceType.SpecialAccess, GlobalVar.LastRecordCenter.LessonRuleID, null, GlobalVar.ClassId);
                    }
                    else
                    {
                        teaMsg = UserRequest.GetTeacherGuidance(ServiceType.PaperExam, GlobalVar.LastRecordCenter.ExamId, GlobalVar.LastRecordCenter.SessionCode, GlobalVar.ClassId);
                    }
                    // teaMsg is used directly, so GetTeacherGuidance must return a list, which may
                    // be empty.
                    _lstAllMessage.AddRange(teaMsg);
                    if (teaMsg.Count == 0)
                    {
                        txtSimMemo.Text = null;
                    }
                    else
                    {
                        txtSimMemo.Text = teaMsg[0];
                    }
                    // Each slot i is matched against code i+1: zero-padded for 1 to 9 ("01" to
                    // "09"), plain digits from 10 up. A score of "0" marks the slot not-recorded
                    // in both lists; any other score is written as score text to _radioSource
                    // only.
                    for (int i = 0; i < _gridSource.Count; i++)
                    {
                        _radioSource[i] = null;
                        _gridSource[i] = null;
                        if (examCode.Count > 0)
                        {
                            for (int j = 0; j < examCode.Count; j++)
                            {
                                string[] parts = examCode[j].Split(',');
                                if ((i + 1) < 10)
                                {
                                    if (parts[0] == "0" + (i + 1))
                                    {
                                        if (parts[1] != "0")
                                        {
                                            _radioSource[i] = parts[1] + "分";
                                        }
                                        else
                                        {
                                            _radioSource[i] = "未录音";
                                            _gridSource[i] = "未录音";
                                        }
                                    }
                                }
                                else
                                {
                                    if (parts[0] == (i + 1).ToString())
                                    {
                                        if (parts[0] == "5")
                                        {
                                            _radioSource[i] = parts[1] + "分";
                                        }
                                        else
                                        {
                                            if (parts[1] != "0")
                                            {
                                                _radioSource[i] = parts[1] + "分";
                                            }
                                            else
                                            {
                                                _radioSource[i] = "未录音";
                                                _gridSource[i] = "未录音";
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Rebuilds the two summary texts from the slot lists.
                    RefreshQuestion();
                });
            }
            catch (Exception ex)
            {
                ClientLog.Log.Error("UcLearningTrackingInfo.InitReport", ex);
            }
        }
        /// <summary>
        /// Counts equal labels in each slot list. The _gridSource summary is written to radioData
        /// and the _radioSource summary to gridData.
        /// </summary>
        private void RefreshQuestion()
        {
            var gridGroups = from s in _gridSource
                                  group s by s
                                      into item
                                      select new
                                      {
                                          Key = item.Key,
                                          Count = item.Count()
                                      };
            StringBuilder gridSummary = new StringBuilder();
            foreach (var entry in gridGroups)
            {
                if (entry.Count > 0)
                {
                    if (entry.Key == "未录音")
                    {
                        // Not-recorded slots read as the not-recorded label, the count and 题. Null
                        // slots form their own group, and the null key adds nothing to the text,
                        // so four null slots give "4分".
                        gridSummary.Append("未录音" + entry.Count + "题" + " ");
                    }
                    else
                    {
                        gridSummary.Append(entry.Key + entry.Count + "分" + " ");
                    }
                }
            }
            if (gridSummary.Length > 0)
            {
                // The trailing space is dropped. When no group exists nothing is written, and the
                // previous text stays.
                radioData.Text = gridSummary.ToString().Substring(0, gridSummary.Length - 1);
            }

            var radioGroups = from s in _radioSource
                                   group s by s
                                       into item
                                       select new
                                       {
                                           Key = item.Key,
                                           Count = item.Count()
                                       };
            StringBuilder radioSummary = new StringBuilder();
            foreach (var entry in radioGroups)
            {
                if (entry.Count > 0)
                {
                    if (entry.Key == "未录音")
                    {
                        radioSummary.Append("未录音" + entry.Count + "题" + " ");
                    }
                    else
                    {
                        // Score labels already end in 分, so two slots of "3分" read "3分2题".
                        radioSummary.Append(entry.Key + entry.Count + "题" + " ");
                    }
                }
            }
            if (radioSummary.Length > 0)
            {
                gridData.Text = radioSummary.ToString().Substring(0, radioSummary.Length - 1);
            }
        }
        private string GetTestName(string type)
        {
            // Maps question codes 01 to 05 to section names. Codes 01 to 03 share one name, and
            // any other code gives null.
            switch (type)
            {
                case "01":
                    return "听力";
                case "02":
                    return "听力";
                case "03":
                    return "听力";
                case "04":
                    return "朗读短文";
                case "05":
                    return "自由交谈";
                default:
                    return null;
            }
        }

        /// <summary>
        /// 显示倒计时
        /// </summary>
        public void ShowButton()
        {
            // An empty memo is given a default prompt before the countdown is handled.
            if (txtSimMemo.Text.IsNullOrEmpty())
            {
                txtSimMemo.Text = "请提交考试";
            }
            // The countdown grid shows only when the submit button's content is exactly the
            // hand-in text. Content that is not a string never matches.
            if (submit.Content as string == "交卷")
            {
                countDownGrid.Visibility = Visibility.Visible;
            }
            else
            {
                countDownGrid.Visibility = Visibility.Collapsed;
            }
            RecordInfo.InitMenu(true);
        }

        private void submit_Click(object sender, RoutedEventArgs e)
        {
            // The button text picks the action. The submit-answer text raises SubmitExam; any
            // other text hides the small video and opens the quick-return child window with the
            // teacher memo.
            bool isQuickBack = submit.Content as string == "提交答案";
            if (isQuickBack)
            {
                if (SubmitExam != null)
                {
                    SubmitExam(this, e);
                }
            }
            else
            {
                try
                {
                    CommonPageSwitching.ShowSmallVideo(Visibility.Hidden);
                    QuickReturn.CommonShowChildWindow(true, false, TeacherMemo, "返回指导", null, this);
                }
                catch (Exception ex)
                {
                    ClientLog.Log.Error("【UcLearningTrackingInfo.ocxUcLearningTrackingInfoButton_Click】", ex);
                }
            }
        }

        #endregion

        private void Grid_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (_lstAllMessage.Count > 0)
            {
                // Clicking the grid puts the first cached teacher message back over whatever text
                // is shown.
                txtSimMemo.Text = _lstAllMessage[0];
            }
        }

        #endregion

        #region <![CDATA[事件]]>

        public event UcMultiMedia.EventUcMultimedia RecommendedCourse_OnClick;

        #endregion

        /// <summary>
        /// Course entries from GetVideoClass. The click handler takes the text before the first
        /// underscore as the course id, so each entry is read as "id_name".
        /// </summary>
        private List<string> recommendedList = new List<string>();

        private void InitRecommendedInfo(string paperId)
        {
            try
            {
                // The list is cleared and then replaced by the server result, so a failed call
                // leaves it empty and logs the error.
                recommendedList.Clear();
                recommendedList = UserRequest.GetVideoClass(paperId);
                SetRecommendedInfo();
            }
            catch (Exception ex)
            {
                ClientLog.Log.Error("【UcLearningTrackingInfo：InitRecommendedInfo方法】", ex);
            }
        }

        private void SetRecommendedInfo()
        {
            try
            {
                this.recommendedCourses.Children.Clear();
                // Courses are laid out three per tile; seven courses give tiles of 3, 3 and 1
                // buttons. Within a tile, the first two buttons sit side by side on the top row
                // and the third sits below the first.
                for (int i = 0; i < recommendedList.Count; i = i + 3)
                {
                    System.Windows.Controls.Grid grid = new System.Windows.Controls.Grid();
                    grid.Background = new System.Windows.Media.ImageBrush() { ImageSource = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/SimWanClient.mileFen.Dalrelio;component/Images/pop_course_back.png", UriKind.Relative)) };
                    grid.Height = 94;
                    grid.Margin = new Thickness(-20, 117, 0, 0);
                    grid.Width = 216;
                    for (int k = 0; k < 3; k++)
                    {
                        if (i + k < recommendedList.Count)
                        {
                            Button coursebtn = new Button();
                            coursebtn.Content = recommendedList[i + k];
                            coursebtn.BorderBrush = null;
                            coursebtn.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                            coursebtn.Height = 20;
                            coursebtn.Width = 85;
                            coursebtn.HorizontalAlignment = HorizontalAlignment.Left;
                            coursebtn.VerticalAlignment = VerticalAlignment.Top;
                            coursebtn.Padding = new Thickness(0, 0, 0, 0);
                            if (k == 0)
                            {
                                coursebtn.Margin = new Thickness(6, 12, 0, 0);
                            }
                            else if (k == 1)
                            {
                                coursebtn.Margin = new Thickness(122, 12, 0, 0);
                            }
                            else
                            {
                                coursebtn.Margin = new Thickness(6, 53, 0, 0);
                            }

                            coursebtn.Click += new RoutedEventHandler(RecommendedCourse_Click);
                            grid.Children.Add(coursebtn);
                        }
                    }
                    recommendedCourses.Children.Add(grid);
                }
            }
            catch (Exception ex)
            {
                ClientLog.Log.Error("【UcLearningTrackingInfo：SetRecommendedInfo方法】", ex);
            }
        }

        private void RecommendedCourse_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button button = sender as Button;
                // The id comes from the last entry that contains the button text. For example,
                // entries "12_Tenses" and "34_Tenses Review" both contain "Tenses", so "34" is
                // used. No match leaves the id empty.
                string RecommendedName = button.Content.ToString();
                string id = string.Empty;
                foreach (string s in recommendedList)
                {
                    if (s.Contains(RecommendedName))
                    {
                        id = s.Split('_')[0];
                    }
                }
                // The URL is the VideoClass prefix, then the id, then COURSE_TYPE=1. The host is
                // told to play only if loading returned true, and the event carries VideoClass
                // rather than this URL.
                string url = string.Format("{0}{1}&COURSE_TYPE={2}", GlobalVar.VideoClass, id, 1);
                CommonPageSwitching.CurrAction = string.Empty;
                if (RecommendedCourse_LoadDataByWeb(url))
                {
                    if (RecommendedCourse_OnClick != null)
                    {
                        RecommendedCourse_OnClick(this, new EventUcMultimediaArgs(UcMultimediaEnumPages.VidoeWebPlay, GlobalVar.VideoClass));
                    }
                }
            }
            catch (Exception ex)
            {
                ClientLog.Log.Error("【UcLearningTrackingInfo：RecommendedCourse_Click方法】", ex);
            }
        }

        private bool RecommendedCourse_LoadDataByWeb(string url)
        {
            try
            {
                // Without internet a message is shown and false is returned. With internet the old
                // express.html is deleted first, so a failed download leaves no old page behind.
                if (GlobalVar.IsStartInternet)
                {
                    try
                    {
                        File.Delete(AppDomain.CurrentDomain.BaseDirectory + "express.html");
                    }
                    catch (IOException ioe)
                    {
                        ClientLog.Log.Error("【UcLearningTrackingInfo：LoadDataByWeb删除文件方法】IOException", ioe);
                    }
                    catch (Exception ex)
                    {
                        ClientLog.Log.Error("【UcLearningTrackingInfo：LoadDataByWeb删除文件方法】Exception", ex);
                    }
                    SimShell mainWindow = System.Windows.Application.Current.MainWindow as SimShell;
                    if (mainWindow != null)
                    {
                        // The current paper id is appended, and the full URL is stored in
                        // TempProperties under "pop_Html_url".
                        url = url + "&ExamplePaperID=" + GlobalVar.CurrentRecord.CurrentPaperId;
                        GlobalVar.TempProperties["pop_Html_url"] = url;
                        CommonPageSwitching.CurrAction = string.Empty;
                        System.Action downloadAction = delegate
                                                                       {
                                                                           EmptyPlayer.StopAll();
                                                                           DownloadUrlHttp.DownloadUrlToFile(url, "express.html");
                                                                       };

                        // The page is downloaded before the caller opens express.html.
                        downloadAction();
                    }
                    // Returns true whenever internet is on, including when the main window is not
                    // a SimShell and nothing was downloaded.
                    return true;
                }
                else
                {
                    new MyMessageBox("请先连接网络！", "提示", MyMessageBoxButtons.Ok).ShowDialog();
                    return false;
                }
            }
            catch (Exception ex)
            {
                ClientLog.Log.Error("【UcLearningTrackingInfo：LoadDataByWeb方法】", ex);
                return false;
            }
        }
    }
}
