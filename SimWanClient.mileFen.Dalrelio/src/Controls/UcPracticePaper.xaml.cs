/*
 * A WPF user control that shows one topic's title and a category label once it has loaded. When
 * its practice button is clicked, it turns the topic type name into an ExamType and raises
 * PracticeEvent with that type, the topic id, the resource package id and the title. The owner
 * must set ExamTopic and ResPackageId before these events run. The Loaded handler shows nothing
 * when ExamTopic is null, but the click handler reads ExamTopic without checking it.
 * PracticeEventArgs just carries those four values to the subscriber.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SimWanClient.mileFen.Dalrelio.Common;

namespace SimWanClient.mileFen.Dalrelio.Controls
{
    /// <summary>
    /// UcPracticePaper.xaml 的交互逻辑
    /// </summary>
    public partial class UcPracticePaper : UserControl
    {
        public event EventHandler<PracticeEventArgs> PracticeEvent;

        int paperIndex;
        public int PaperIndex
        {
            get { return paperIndex; }
            set { paperIndex = value; }
        }

        private ElpSimWan.Model.ExamTopic m_ExamTopic;
        /// <summary>
        ///专项模式的信息类
        /// </summary>
        public ElpSimWan.Model.ExamTopic ExamTopic
        {
            get { return m_ExamTopic; }
            set { m_ExamTopic = value; }
        }

        private string _resPackageId;
        /// <summary>
        /// 资源包Id
        /// </summary>
        public string ResPackageId
        {
            get { return _resPackageId; }
            set { _resPackageId = value; }
        }

        public delegate void EventShowWhiteBack(bool show);

        public event EventShowWhiteBack EventShow;

        public UcPracticePaper()
        {
            InitializeComponent();
            InitEvents();
        }

        private void InitEvents()
        {
            // The button and Loaded handlers are attached here in code, so the constructor has to
            // call this method right after InitializeComponent.
            btnTopicPriactice.Click += new RoutedEventHandler(BtnSpecialPractice_Click);
            Loaded += new RoutedEventHandler(UcPracticePaper_Loaded);
        }

        private void BtnSpecialPractice_Click(object sender, RoutedEventArgs e)
        {
            // The enum value is parsed from the topic type's string name, so that name has to
            // match an ExamType member such as SpeakRead.
            ExamType type = 
                CommHelper.StrToEnum<ExamType>(ExamTopic.TopicType.EnumString);
            PracticeEventArgs args =
                new PracticeEventArgs(type,ExamTopic.TopicID.ToString(),ResPackageId,ExamTopic.Title);
            // With no subscriber the event field is null, so it is checked before being raised.
            if (PracticeEvent != null)
            {
                PracticeEvent(sender, args);
            }
        }

        private void UcPracticePaper_Loaded(object sender, RoutedEventArgs e)
        {
            if (ExamTopic != null)
            {
                tbPaperName.Text = ExamTopic.Title;
                // Only the three speaking topic type names get their own label. Any other name,
                // including a different spelling, falls back to the fourth, general label.
                rCategory.Text = ExamTopic.TopicType.EnumString == "SpeakRead" ? "[模仿朗读]" :
                   ExamTopic.TopicType.EnumString == "SpeakResponse" ? "[角色扮演]" :
                   ExamTopic.TopicType.EnumString == "SpeakTopic" ? "[故事复述]" : "[不限]";
            }
        }
    }

    public class PracticeEventArgs : EventArgs
    {
        /// <summary>
        /// All four values are stored as given, with no checks. The topic id arrives already turned
        /// into a string by the caller.
        /// </summary>
        public PracticeEventArgs(ExamType type, string paperId, string resPackageId,string showPaperName)
        {
            PracticeType = type;
            PaperId = paperId;
            ResPackageId = resPackageId;
            ShowPaperName = showPaperName;
        }

        ExamType _practiceType;

        public ExamType PracticeType
        {
            get { return _practiceType; }
            set { _practiceType = value; }
        }
        string _paperId;

        public string PaperId
        {
            get { return _paperId; }
            set { _paperId = value; }
        }

        string _resPackageId;
        /// <summary>
        /// 资源包Id
        /// </summary>
        public string ResPackageId
        {
            get { return _resPackageId; }
            set { _resPackageId = value; }
        }

        string _showPaperName;
        /// <summary>
        /// 要显示的试卷名称
        /// </summary>
        public string ShowPaperName
        {
            get { return _showPaperName; }
            set { _showPaperName = value; }
        }
    }
}
