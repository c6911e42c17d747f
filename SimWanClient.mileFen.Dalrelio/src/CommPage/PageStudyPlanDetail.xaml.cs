/*
 * Shows a study plan's recommended topics in three panels and starts practice on the topic the
 * user picks. On load the page fetches the task for TaskId, keeps its resource package id, and
 * parses the task detail JSON into StudyPlanTask items. Each item goes to the part A, B or C panel
 * by its topic type. Every topic becomes a UcPlanListView whose PlanTaskEvent starts an exam
 * through the notice center, and the MoreTest button switches to the practice list page. TaskId
 * must be set before the page loads.
 */
using ElpSimWan.Model;
using Newtonsoft.Json;
using SimWanClient.mileFen.Dalrelio.Common;
using SimWanClient.mileFen.Dalrelio.Controls;
using SimWanClient.mileFen.Dalrelio.Notice;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace SimWanClient.mileFen.Dalrelio.CommPage
{
    public partial class PageStudyPlanDetail : Page
    {
        /// <summary>
        /// Set when the page loads and later sent to StartExam as a string in StartPartice.
        /// </summary>
        private Guid resPackageId { get; set; }
        public int TaskId { get; set; }
        private void InitEvent()
        {
            MoreTest.Click += MoreTest_Click;
            this.Loaded += PageStudyPlanDetail_Loaded;
        }
        public PageStudyPlanDetail()
        {
            InitializeComponent();
            InitEvent();
        }

        private void BindPlanDetail(string planDetail)
        {
            // The panels are cleared first because WPF raises Loaded again when the page re-enters
            // the visual tree, and a rebind would otherwise add duplicate entries.
            panelPartAPlan.Children.Clear();
            panelPartBPlan.Children.Clear();
            panelPartCPlan.Children.Clear();
            if (!string.IsNullOrEmpty(planDetail))
            {
                // A null or empty list binds nothing and leaves all three panels empty.
                List<StudyPlanTask> planTasks = JsonConvert.DeserializeObject<List<StudyPlanTask>>(planDetail);
                if (planTasks != null && planTasks.Count > 0)
                {
                    foreach (StudyPlanTask item in planTasks)
                    {
                        // Topic types other than these three are skipped.
                        switch (item.TopicTypeEnumString)
                        {
                            case "SpeakRead":
                                // 题型是朗读

                                BindTopicType(item, "SpeakRead", panelPartAPlan);
                                break;
                            case "SpeakResponse":

                                BindTopicType(item, "SpeakResponse", panelPartBPlan);
                                break;
                            case "SpeakTopic":

                                BindTopicType(item, "SpeakTopic", panelPartCPlan);

                                break;
                            default:
                                break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Each topic of a task becomes one list entry. A task with no topics gets a placeholder
        /// message instead, and its panel is limited to a height of 50 to 152 and centered.
        /// </summary>
        private void BindTopicType(StudyPlanTask studyPlanTask, string type, StackPanel panel)
        {
            if (studyPlanTask.TaskTopicList != null && studyPlanTask.TaskTopicList.Count > 0)
            {
                foreach (TaskTopicModel item in studyPlanTask.TaskTopicList)
                {
                    UcPlanListView planListView = new UcPlanListView();

                    planListView.TopicType = type;
                    planListView.TaskTopicModel = item;
                    planListView.PlanTaskEvent += StartPartice;
                    panel.Children.Add(planListView);
                }
            }
            else
            {
                TextBlock lbTextBlock = new TextBlock();
                lbTextBlock.Text = "暂无学习计划推荐";
                lbTextBlock.FontSize = 16;

                lbTextBlock.VerticalAlignment = System.Windows.VerticalAlignment.Center;

                lbTextBlock.Margin = new Thickness(0, 15, 0, 0);
                panel.MinHeight = 50;
                panel.MaxHeight = 152;
                panel.Children.Add(lbTextBlock);
                panel.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                panel.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            }
        }

        void PageStudyPlanDetail_Loaded(object sender, RoutedEventArgs e)
        {
            // Registers this page with QuickReturn under its class name.
            QuickReturn.AddSite(this.GetType().Name, this);
            // If no task comes back, nothing is bound and resPackageId is left unset.
            StudyTask task = UserRequest.GetStudyDetail(TaskId);
            if (task != null)
            {
                resPackageId = task.ResPackageId;


                string taskDetail = task.StudyTaskDetail.TaskDetail;
                BindPlanDetail(taskDetail);
            }
        }
        private void StartPartice(object sender, PlanTaskEventArgs p)
        {
            // GlobalVar.TaskID is set before StartExam so the exam that starts can read the
            // current task.
            GlobalVar.TaskID = TaskId;
            NoticeProxy.GetInstance().StartExam(p.TopicId, resPackageId.ToString(), p.TopicType, p.TopicName, true);

        }


        private void MoreTest_Click(object sender, RoutedEventArgs e)
        {
            CommonPageSwitching.SwitchCommPage(EnumCommPages.PagePracticeList);
        }

    }
}
