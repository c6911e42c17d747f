/*
 * Models study plans. A StudyTask for a resource package keeps its plan as JSON text in
 * StudyTaskDetail, which parses into StudyPlanTask groups of TaskTopicModel entries, each group
 * tagged with a topic type's enum string. StudyCard lists a package's services by name, and
 * StudyTaskQueryOption selects a user's tasks for a product.
 */
using System;
using System.Collections.Generic;

namespace ElpSimWan.Model
{
    public class StudyCard
    {
        public string ResPackageName { get; set; }
        public List<StudyCardService> Services { get; set; }
    }

    public class StudyCardService
    {
        public string ServiceName { get; set; }
    }

    public class StudyPlan
    {
        public int Index { get; set; }
        public int TaskID { get; set; }
    }

    public class StudyTask
    {
        public Guid ResPackageId { get; set; }
        public StudyTaskDetail StudyTaskDetail { get; set; }
    }

    public class StudyTaskDetail
    {
        // JSON of a List<StudyPlanTask>.
        public string TaskDetail { get; set; }
    }

    public class StudyPlanTask
    {
        public string TopicTypeEnumString { get; set; }
        public List<TaskTopicModel> TaskTopicList { get; set; }
    }

    public class TaskTopicModel
    {
        public Guid TopicId { get; set; }
        public string TopicTitle { get; set; }
        public int Examcout { get; set; }
        public string Performance { get; set; }
    }

    public class StudyTaskQueryOption
    {
        public string UserName { get; set; }
        public int PageSize { get; set; }
        public string ProductUid { get; set; }
    }
}
