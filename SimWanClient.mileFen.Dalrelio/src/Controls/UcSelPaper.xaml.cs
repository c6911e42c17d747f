/*
 * Shows one exam paper as a card whose single button starts or resumes it, and reports the click
 * to its owner through ExamEvent. The owner must set ExamPaper, ResPackageId and the button's Tag
 * before the card loads. On load, the Tag text "继续考试" selects the orange style and clears the
 * button content, and any other Tag selects the green style. On click the card builds an
 * ExamEventArgs whose PaperState is true only for ExamStatus 1, and starting the exam is left to
 * the subscriber.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using ElpSimWan.Model;
using SimWanClient.mileFen.Dalrelio.Common;
using SimWanClient.mileFen.Dalrelio.WinDialogs;
using SimWanClient.mileFen.Dalrelio.Notice;

namespace SimWanClient.mileFen.Dalrelio.Controls
{
    /// <summary>
    /// UcSelPaper.xaml 的交互逻辑
    /// </summary>
    public partial class UcSelPaper : UserControl
    {
        #region Event

        public event EventHandler<ExamEventArgs> ExamEvent;

        #endregion


        #region private member

        /// <summary>
        ///  试卷索引
        /// </summary>
        int _paperOrder = 0;

        ExamPaper _examPaper;

        string _resPackageId;

        /// <summary>
        /// Both styles are looked up from application resources when each card is constructed.
        /// </summary>
        readonly Style _greenStyle = (Style)Application.Current.Resources["green_btn"];
        readonly Style _orangeStyle = (Style)Application.Current.Resources["orange_btn"];

        #endregion

        #region Poperty
        

        /// <summary>
        /// 记录索引编号
        /// </summary>
        public int PaperIndex
        {
            get { return _paperOrder; }
            set { _paperOrder = value; }
        }

        public ExamPaper ExamPaper
        {
            get { return _examPaper; }
            set { _examPaper = value; }
        }

        public string ResPackageId
        {
            get { return _resPackageId; }
            set { _resPackageId = value; }
        }

        #endregion
         

        #region 构造函数

        public UcSelPaper()
        {
            //加载资源  
            InitializeComponent();
            InitEvents();
        }

        #endregion

        #region Private Method

        /// <summary>
        /// 初始化相关事件
        /// </summary>
        private void InitEvents()
        {
            btnExam.Click += new RoutedEventHandler(BtnExam_Click);
            this.Loaded += UcSelPaper_Loaded;
        }

        /// <summary>
        /// 开始考试
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnExam_Click(object sender, RoutedEventArgs e)
        {
            // ExamPaper must be set before a click; the card itself makes no decision about counts
            // or confirmation.
            string paperId = this.ExamPaper.PaperID.ToString();
            string resPackageId = ResPackageId;
            string paperName = ExamPaper.PaperName;
            ExamEventArgs args = new ExamEventArgs(paperId, resPackageId,paperName, (bool)(this.ExamPaper.ExamStatus==1 ? true : false));
            if (ExamEvent != null) ExamEvent(sender, args);
        }

        private void UcSelPaper_Loaded(object sender, RoutedEventArgs e)
        {
            // Tag must be set before load, since ToString on a null Tag throws; Content is cleared
            // only in the continue case.
            if (btnExam.Tag.ToString() == "继续考试")
            {
                btnExam.Style = this._orangeStyle;
                btnExam.Content = null;
            }
            else
            {
                btnExam.Style = this._greenStyle;
            }

            // The name is filled in only when a paper is present, though a click would still need
            // ExamPaper.
            if (ExamPaper != null)
            {
                tbPaperName.Text = ExamPaper.PaperName;
            }
        }

        #endregion
    }

    /// <summary>
    /// PaperState here belongs to a single paper (ExamStatus 1), unlike the package-wide flag of
    /// the same name in UcResourcePackage.
    /// </summary>
    public class ExamEventArgs : EventArgs
    {

        string _paperId;
        string _resPackageId;
        bool _paperState;
        string _showPaperName;

        public ExamEventArgs(string paperId, string resPackageId,string showPaperName, bool paperState)
        {
            this.PaperId = paperId;
            this.ResPackageId = resPackageId;
            this.ShowPaperName = showPaperName;
            this.PaperState = paperState;
        }

        public string PaperId
        {
            get { return _paperId; }
            set { _paperId = value; }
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

        public string ShowPaperName
        {
            get { return _showPaperName; }
            set { _showPaperName = value; }
        }
    }

}
