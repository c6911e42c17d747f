namespace ElpSimWan.Model
{
    // A teacher of one of the user's classes.
    public class Teacher
    {
        public string TeacherID { get; set; }
        public string TeacherName { get; set; }
        public string ClassId { get; set; }
        public string ClassName { get; set; }
    }

    // One teacher's guidance on an exam session.
    public class TeacherGuidance
    {
        public string Memo { get; set; }
    }

    // A class's schedule of an exam: the paper it uses and how far its results are locked.
    public class SchedulePaper
    {
        public string PaperId { get; set; }
        public int ExamType { get; set; }
        public int LockResultItem { get; set; }
        public string SessionCode { get; set; }
    }
}

namespace ElpSimWan.Model.Enum
{
    // What a teacher's guidance is attached to: an exam session or a lesson rule.
    public enum ServiceType
    {
        PaperExam,
        SpecialAccess
    }
}

namespace ElpSimWan.Model.Extend
{
    using System.Collections.Generic;
    using System.Linq;

    public static class MapTools
    {
        // The scores of a record's answered items, in order.
        public static List<double> Convert(List<SpeakRecordDetail> items)
        {
            return items.Select(p => p.UserScore).ToList();
        }
    }
}
