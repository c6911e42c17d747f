namespace SimWanClient.mileFen.Dalrelio.Common
{
    /// <summary>
    /// Exam name look-ups. An exam is a resource package; the server answers by its id.
    /// </summary>
    public class DBHelper
    {
        private static readonly DBHelper Instance = new DBHelper();

        public static DBHelper DBHelperInstance
        {
            get { return Instance; }
        }

        public string GetOnlineExamName(string examId)
        {
            return DoRequest.GetExamName(string.Empty, examId, "online");
        }

        public string GetExamName(string orgId, string examId)
        {
            return DoRequest.GetExamName(orgId, examId, "exam");
        }

        /// <summary>
        /// kind names the custom paper's kind, "EX" for exams.
        /// </summary>
        public string GetCustomPaperName(string orgId, string examId, string kind)
        {
            return DoRequest.GetExamName(orgId, examId, kind);
        }
    }
}
