/*
 * Displays one resource package as a card. It lays out the package's exam papers or practice
 * topics as child cards in two columns, sums up the remaining services, and turns a child's start
 * request into a call to NoticeProxy.StartExam. Which list a constructor receives picks paper or
 * topic mode. ResPackageId, ResourcePackageName and ServiceList must be set before the control
 * loads, because the Loaded handler reads them, and binding runs before the service summary
 * because the summary reads PaperState. Every started exam or practice records the package name in
 * GlobalVar.CurrentRecord.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using ElpSimWan.Model;
using SimWanClient.mileFen.Dalrelio.WinDialogs;
using SimWanClient.mileFen.Dalrelio.Common;
using SimWanClient.mileFen.Dalrelio.Notice;

namespace SimWanClient.mileFen.Dalrelio.Controls
{
    /// <summary>
    /// UcResourcePackage.xaml 的交互逻辑
    /// </summary>
    public partial class UcResourcePackage : UserControl
    {
        #region Private Field
        /// <summary>
        /// Holds only the most recently created paper card, since each bind iteration overwrites
        /// it; the earlier cards are kept only in the panels' Children.
        /// </summary>
        UcSelPaper _paper;

        /// <summary>
        /// Like _paper, this holds only the last topic card created by BindExamTopic.
        /// </summary>
        UcPracticePaper _topicPaper;

        #endregion

        #region Event
        
        /// <summary>
        /// Raised by the delete button with the package id and PaperState; this control removes
        /// nothing itself, so any removal is left to subscribers.
        /// </summary>
        public event EventHandler<DeleteResourcePackageArgs> DeleteResourcePackageEvent;

        #endregion

        /// <summary>
        /// Paper mode: the list is only stored here and bound on Loaded, so ListPaper can still
        /// replace it before the control loads.
        /// </summary>
        public UcResourcePackage(IList<ExamPaper> examPaperTemp)
        {
            InitializeComponent();
            _examPaperTemp = examPaperTemp;
            this.Loaded += UcResourcePackage_Loaded;            
            btnDeleteRes.Click += new RoutedEventHandler(Btn_DeleteResourcePackage);
        }

        
        /// <summary>
        /// Topic mode: used only when no paper list is set by load time, because the Loaded handler
        /// checks the paper list first.
        /// </summary>
        public UcResourcePackage(IList<ExamTopic> examTopicTemp)
        {
            InitializeComponent();
            _examTopicTemp = examTopicTemp;
            this.Loaded += UcResourcePackage_Loaded;
            btnDeleteRes.Click += new RoutedEventHandler(Btn_DeleteResourcePackage);
        }

        #region Private Propersites

        /// <summary>
        /// Remaining exam count taken from a type-0 service entry; it stays 0 when the package has
        /// none, which sends a not-yet-started paper to the no-count branch of sel_ExamEvent.
        /// </summary>
        int _surplusValue = 0;

        string _resPackageId;

        string _resourcePackageName;

        /// <summary>
        /// 保存资源包的服务信息
        /// </summary>
        List<ServicePool> _serviceList;

        IList<ExamPaper> _examPaperTemp = null;

        IList<ExamTopic> _examTopicTemp = null;

        /// <summary>
        /// True when any bound paper has ExamStatus 1; BindExamPaper resets and recomputes it, but
        /// topic mode leaves it unchanged.
        /// </summary>
        bool _paperState = false;

        #endregion

        #region Properties

        public string ResPackageId
        {
            get { return _resPackageId; }
            set { _resPackageId = value; }
        }

        public string ResourcePackageName
        {
            get { return _resourcePackageName; }
            set { _resourcePackageName = value; }
        }

        /// <summary>
        /// Iterated on load, so it must be non-null by then; for service types 0 and 1 each Value
        /// must be integer text, because Convert.ToInt32 throws otherwise, while type 2 values are
        /// parsed as dates with TryParse.
        /// </summary>
        public List<ServicePool> ServiceList
        {
            get { return _serviceList; }
            set { _serviceList = value; }
        }

        public bool PaperState
        {
            get { return _paperState; }
            set { _paperState = value; }
        }

        public IList<ExamPaper> ListPaper
        {
            get
            {
                return _examPaperTemp;
            }
            set
            {
                _examPaperTemp = value;
            }
        }
        public IList<ExamTopic> ListTopic
        {
            get
            {
                return _examTopicTemp;
            }
            set
            {
                _examTopicTemp = value;
            }
        }

        #endregion 

        /// <summary>
        /// 时间格式装换
        /// </summary>
        /// <param name="time">单位：秒</param>
        /// <returns></returns>
        private string TimeFormatConversion(int time)
        {
            // Splits the seconds into whole sixties and a remainder and labels them as written:
            // 150 gives 2 and 30, so "2小时30分钟"; 45 gives "45分钟"; 0 or any negative input falls
            // into the first branch and gives "0分钟".
            int minuteTotal = time / 60;
            int second = time - (minuteTotal * 60);
            string newTime = "";
            if (minuteTotal <= 0 && second <= 0)
            {
                newTime = "0分钟";
            }
            else if (minuteTotal <= 0)
            {
                newTime = second + "分钟";
            }
            else
            {
                newTime = minuteTotal + "小时" + second + "分钟";
            }
            return newTime;
        }

        /// <summary>
        /// 加载试卷
        /// </summary>
        /// <param name="resPackageId"></param>
        private void BindExamPaper(string resPackageId)
        {
            // Both columns are cleared and PaperState reset first, so a repeated bind neither
            // duplicates cards nor keeps a stale in-progress flag.
            wpPaperList.Children.Clear();
            wpPaperList2.Children.Clear();
            PaperState = false;
            for (int i = 0; i < _examPaperTemp.Count; i++)
            {
                _paper = new UcSelPaper();
                _paper.ExamPaper = _examPaperTemp[i];
                _paper.ResPackageId = resPackageId;
                _paper.ExamEvent += new EventHandler<ExamEventArgs>(sel_ExamEvent);
                // ExamStatus 1 marks a paper already started; its Tag makes the card use the
                // continue style when it loads, and the package flag lets the type-0 summary hide
                // the delete button.
                if (_examPaperTemp[i].ExamStatus == 1)
                {
                    PaperState = true;
                    _paper.btnExam.Tag = "继续考试";
                }
                else
                {
                    _paper.btnExam.Tag = "考试";
                }
                // Cards alternate between the two panels: with five papers, indices 0, 2 and 4 go
                // to the first panel and 1 and 3 to the second.
                if (i % 2 == 0)
                {
                    wpPaperList.Children.Add(_paper);
                }
                else
                {
                    wpPaperList2.Children.Add(_paper);
                }
            }
        }

        /// <summary>
        /// 加载专项
        /// </summary>
        /// <param name="resPackageId"></param>
        private void BindExamTopic(string resPackageId)
        {
            // Uses the same two-column alternation as paper binding, but PaperState is not
            // touched, so in topic mode it keeps whatever value it last had.
            wpPaperList.Children.Clear();
            wpPaperList2.Children.Clear();
            for (int i = 0; i < _examTopicTemp.Count; i++)
            {
                _topicPaper = new UcPracticePaper();
                _topicPaper.ExamTopic = _examTopicTemp[i];
                _topicPaper.ResPackageId = resPackageId;
                _topicPaper.PracticeEvent += new EventHandler<PracticeEventArgs>(Sel_PracticeEvent);
                if (i % 2 == 0)
                {
                    wpPaperList.Children.Add(_topicPaper);
                }
                else
                {
                    wpPaperList2.Children.Add(_topicPaper);
                }
            }
        }

        /// <summary>
        /// 绑定资源包状态
        /// </summary>
        private void InitRespackageState()
        {
            // Every service entry writes the same text blocks and delete-button visibility, so the
            // last entry in ServiceList decides what is finally shown; strTime and deleButtonFlag
            // carry over between entries to join time-based services into one line.
            tbResPackageName.Text = ResourcePackageName;
            string strTime = "";
            bool deleButtonFlag = true;
            bool isHaveTimeService = false;
            rSurplusValue.Text = "";
            for (int i = 0; i < ServiceList.Count; i++)
            {
                //Service_Type: 服务类型 int 0 – 考试服务; 1 – 准备时段服务; 2 – 情景练习时段服务; 3 – 专项练习时段服务; 4 – BootCamp服务
                if (ServiceList[i].ServiceType == 0)
                {
                    // Type 0 counts exam uses: deletion is offered only when no paper is in
                    // progress and the remaining count is zero.
                    if (PaperState || Convert.ToInt32(ServiceList[i].Value) != 0)
                    {
                        btnDeleteRes.Visibility = Visibility.Collapsed;
                        tbResInfo.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        btnDeleteRes.Visibility = Visibility.Visible;
                        tbResInfo.Visibility = Visibility.Collapsed;
                    }
                    ProInfo.Text = "剩余模拟考试：";
                    rSurplusValue.Text = ServiceList[i].Value;
                    rCategory.Text = "次";
                    _surplusValue = Convert.ToInt32(ServiceList[i].Value);
                }
                else
                {
                    // Every non-zero type reaches the shared display code below, including types
                    // without their own branch, which leave strTime unchanged.
                    if (ServiceList[i].ServiceType == 1)
                    {
                        isHaveTimeService = true;
                        if (Convert.ToInt32(ServiceList[i].Value) > 0)
                        {
                            deleButtonFlag = false;
                        }
                        // The type-1 value is in seconds; any positive amount keeps the delete
                        // button hidden.
                        strTime += TimeFormatConversion(Convert.ToInt32(ServiceList[i].Value)) + "(时长)";
                    }
                    else if (ServiceList[i].ServiceType == 2)
                    {
                        DateTime dt, dt2 ;
                        string day = "0";
                        var parse = DateTime.TryParse(ServiceList[i].Value, out dt);
                        
                        // Days run from ServiceTime to Value and are rounded up only when a
                        // part-day remains: a span of 2 days 3 hours gives 3, but exactly 2 days,
                        // a zero or negative span, or a failed parse leaves 0.
                        if (DateTime.TryParse(ServiceList[i].ServiceTime,out dt2) && parse)
                        {
                            TimeSpan span = dt - dt2;
                            if (span.Hours > 0 || span.Minutes > 0 || span.Seconds > 0)
                            {
                                day = (span.Days + 1).ToString();
                            }
                        }
                        // A "+" joins this period to an earlier entry that already cleared
                        // deleButtonFlag; otherwise strTime is emptied, which also drops text from
                        // an earlier type-1 entry whose value was zero.
                        if (!deleButtonFlag)
                        {
                            strTime += "+";
                        }
                        else
                        {
                            strTime = "";
                        }
                        if (Convert.ToInt32(day) > 0)
                        {
                            deleButtonFlag = false;
                        }
                        else
                        {
                            day = "0";
                        }
                        // With a duration service present, a zero period is left out and the
                        // dangling "+" trimmed, so "2小时30分钟(时长)+" becomes "2小时30分钟(时长)"; without
                        // one, "0天(时段)" is still shown.
                        if (isHaveTimeService)
                        {
                            strTime += day == "0" ? "" : day + "天(时段)";
                            strTime = strTime.TrimEnd(new char[] { '+' });
                        }
                        else
                        {
                            strTime += day + "天(时段)";
                        }
                    }
                    // For non-exam types the accumulated flag, not PaperState, decides whether
                    // deletion is offered.
                    if (deleButtonFlag)
                    {
                        btnDeleteRes.Visibility = Visibility.Visible;
                        tbResInfo.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        btnDeleteRes.Visibility = Visibility.Collapsed;
                        tbResInfo.Visibility = Visibility.Visible;
                    }
                    ProInfo.Text = "剩余专项练习：";
                    rSurplusValue.Text = strTime;
                    rCategory.Text = "";
                }
            }
        }

        void UcResourcePackage_Loaded(object sender, RoutedEventArgs e)
        {
            // The paper list wins if both lists are set; with neither, no cards are added but the
            // service summary still runs.
            string resourcePackageId = ResPackageId;
            if (_examPaperTemp != null)
            {
                BindExamPaper(resourcePackageId);
            }
            else if (_examTopicTemp != null)
            {
                BindExamTopic(resourcePackageId);
            }
            InitRespackageState();
        }


        void sel_ExamEvent(object sender, ExamEventArgs e)
        {
            // e.PaperState is the clicked paper's own in-progress flag; a paper already started
            // skips to the else branch and resumes without any count check.
            if (!e.PaperState)
            {
                // While uses remain, a paper not yet started needs the user's confirmation before
                // the exam begins.
                if (_surplusValue > 0)
                {
                    System.Text.StringBuilder tipMessage = new System.Text.StringBuilder();
                    tipMessage.Append("是否确定使用“"+e.ShowPaperName+"”进行模拟考试？\r\n\r\n\r\n");
                    tipMessage.Append("单击【确定使用】按钮，将扣除1次模拟考试次数；");
                    tipMessage.Append("若中途退出考试，下次使用时，可单击【继续考试】按钮，完成本试卷的考试过程。\r\n\r\n");
                    MyMessageBox myMessage = null;
                    // Dispatcher.Invoke runs the modal dialog synchronously, so myMessage is
                    // assigned and closed before its Result is read below.
                    this.Dispatcher.Invoke(new Action(delegate()
                        {
                            myMessage = new MyMessageBox(tipMessage.ToString(), "提示", MyMessageBoxButtons.YesNo);
                            myMessage.icon.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                            myMessage.messegeBoxPanle.Width = 370;
                            myMessage.BtnOk.Content = "确定使用";
                            myMessage.BtnCancel.Content = "重选试卷";
                            myMessage.ShowDialog();
                        }));
                    
                    if (myMessage.Result == MessageBoxResults.Yes)
                    {
                        NoticeProxy.GetInstance().StartExam(e.PaperId, e.ResPackageId, ExamType.ExamMode.ToString(), e.ShowPaperName, false);
                        
                        //保存当前使用资源包名称
                        GlobalVar.CurrentRecord.CurrentResPackageName = this.ResourcePackageName;
                    }
                }
                else
                {
                    // No uses left: if any paper in the package is in progress the user is only
                    // told to continue it; otherwise the exam starts without a prompt.
                    if (PaperState)
                    {
                        this.Dispatcher.Invoke(new Action(delegate()
                            {
                                MyMessageBox myMessage
                                        = new MyMessageBox("您目前已无剩余考试次数，请续购资源包或是使用尚未完成考试的试卷，进行【继续考试】!",
                                        "提示", MyMessageBoxButtons.Ok);
                                myMessage.ShowDialog();
                        }));
                       
                    }
                    else 
                    {
                        NoticeProxy.GetInstance().StartExam(
                            e.PaperId,
                            e.ResPackageId, 
                            ExamType.ExamMode.ToString(),
                            e.ShowPaperName, false);
                        GlobalVar.CurrentRecord.CurrentResPackageName = this.ResourcePackageName;
                    }
                }
            }
            else
            {
                NoticeProxy.GetInstance().StartExam(e.PaperId, e.ResPackageId, ExamType.ExamMode.ToString(), e.ShowPaperName, false);
               
                //保存当前使用资源包名称
                GlobalVar.CurrentRecord.CurrentResPackageName = this.ResourcePackageName;
            }
        }

        void Sel_PracticeEvent(object sender, PracticeEventArgs e)
        {
            // Practice starts with no prompt or count check, and the practice type's name is
            // passed as the mode string.
            NoticeProxy.GetInstance().StartExam(e.PaperId, e.ResPackageId, e.PracticeType.ToString(), e.ShowPaperName, false);
            
            //保存当前使用资源包名称
            GlobalVar.CurrentRecord.CurrentResPackageName = this.ResourcePackageName;
        }

      


        #region private Button desktop Event

        private void Btn_DeleteResourcePackage(object sender, RoutedEventArgs e)
        {
            // PaperState is passed along so subscribers can see whether the package has a paper in
            // progress.
            DeleteResourcePackageArgs args = new DeleteResourcePackageArgs(
                this.ResPackageId,
                this.PaperState);
            if (DeleteResourcePackageEvent != null) DeleteResourcePackageEvent(sender,args);
        }

        #endregion
    }
    /// <summary>
    /// Payload of DeleteResourcePackageEvent: the package id and the package-wide in-progress flag
    /// as they were when the delete button was clicked.
    /// </summary>
    public class DeleteResourcePackageArgs : EventArgs
    {
        private string _resPackageId;
        private bool _paperState;

        public DeleteResourcePackageArgs(string resPackageId, bool paperState)
        {
            this.ResPackageId = resPackageId;
            this.PaperState = paperState;
        }

        public string ResPackageId
        {
            get { return _resPackageId; }
            set { _resPackageId = value; }
        }

        public bool PaperState
        {
            get { return _paperState; }
            set { _paperState = value; }
        }
    }
}
