/*
 * Shows one topic of a study plan with a practise-or-done link and raises PlanTaskEvent when that
 * link is clicked. The host sets TaskTopicModel and TopicType and assigns PlanTaskEvent before the
 * control loads. The Loaded handler then fills in the title and chooses the link text and style,
 * and a click passes the topic id, type and title to the host in PlanTaskEventArgs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ElpSimWan.Model;
using SimWanClient.mileFen.Dalrelio.Common;
using SimWanClient.mileFen.Dalrelio.CommPage;
using System.Windows.Resources;

namespace SimWanClient.mileFen.Dalrelio.Controls
{
    /// <summary>
    /// UcPlanListView.xaml 的交互逻辑
    /// </summary>
    public partial class UcPlanListView : UserControl
    {
        /// <summary>
        /// A public delegate field rather than an event, invoked directly on click, so the host
        /// must assign it before the link can be clicked.
        /// </summary>
        public EventHandler<PlanTaskEventArgs> PlanTaskEvent;
        private TaskTopicModel _taskTopicModel;
        private string _topicType;

        public TaskTopicModel TaskTopicModel
        {
            get { return _taskTopicModel; }
            set { _taskTopicModel = value; }
        }

        public string TopicType
        {
            get { return _topicType; }
            set { _topicType = value; }
        }

        public UcPlanListView()
        {
            InitializeComponent();
            this.InitEvents();
        }

        private void InitEvents()
        {
            this.Loaded += PlanTask_Load;
        }

        private void partice_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (TaskTopicModel == null)
                TaskTopicModel = new TaskTopicModel();
            PlanTaskEventArgs plan = new PlanTaskEventArgs(TaskTopicModel.TopicId.ToString(), TopicType, TaskTopicModel.TopicTitle);
            PlanTaskEvent(sender, plan);           
        }

        private void PlanTask_Load(object sender, RoutedEventArgs e)
        {
            if (TaskTopicModel != null)
            {
                // Loaded runs again each time the control re-enters the visual tree.
                partice.MouseLeftButtonDown -= partice_MouseLeftButtonDown;
                title.Text = TaskTopicModel.TopicTitle;
                // Performance is compared as exact text, so only lowercase false counts as
                // unfinished, and a topic with no exams counts as unfinished whatever Performance
                // holds; for example, Examcout 2 with Performance true shows 已完成.
                if (TaskTopicModel.Examcout == 0 || TaskTopicModel.Performance == "false")
                {
                    partice.Text = "开始练习";
                    partice.MouseLeftButtonDown += partice_MouseLeftButtonDown;
                    partice.Cursor = Cursors.Hand;
                }
                else
                {
                    partice.Text = "已完成";
                    // The completed link stays clickable and raises PlanTaskEvent in the same way
                    // as the unfinished one.
                    partice.MouseLeftButtonDown += partice_MouseLeftButtonDown;
                    partice.TextDecorations = null;
                    partice.Foreground = new BrushConverter().ConvertFromString("#FF669900") as Brush;
                }
            }
            else
            {
                // With no model the control shows blank text and no click handler is attached.
                title.Text = "";
                partice.Text = "";
            }
        }
    }

    /// <summary>
    /// Carries the clicked topic's id as text, its type and its title to whatever PlanTaskEvent
    /// calls.
    /// </summary>
    public class PlanTaskEventArgs : EventArgs
    {
        string _topicId;
        string _topicType;
        string _topicName;

        public PlanTaskEventArgs(string topicId, string topicType, string topicName)
        {
            this.TopicId = topicId;
            this.TopicType = topicType;
            this.TopicName = topicName;
        }

        public string TopicId
        {
            get { return _topicId; }
            set { _topicId = value; }
        }

        public string TopicType
        {
            get { return _topicType; }
            set { _topicType = value; }
        }

        public string TopicName
        {
            get { return _topicName; }
            set { _topicName = value; }
        }
    }
}
