/*
 * Models user accounts and related data. A User carries login, contact and organisation fields
 * plus the UserMachine it is bound to. The other types hold a user's activity summary, a
 * validation-code image, feedback text and one logged evaluation step.
 */
namespace ElpSimWan.Model
{
    public class User
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Nickname { get; set; }
        public string Email { get; set; }
        public string MobilePhone { get; set; }
        public string PhoneNumber { get; set; }
        public int ProductID { get; set; }
        // The user's organisation, used to look up exam names.
        public string OrgID { get; set; }
        /// <summary>
        /// UserMachine repeats UserName, so the two names should agree when both are set.
        /// </summary>
        public UserMachine UserMachine { get; set; }
    }

    public class UserMachine
    {
        public string UserName { get; set; }
        public string SerialNumber { get; set; }
        public string MachineCode { get; set; }
        public string ActiveCode { get; set; }
    }

    public class UserDynamic
    {
        public string UserName { get; set; }
        /// <summary>
        /// Score and exam time are strings here, not numbers, so readers must parse them before any
        /// arithmetic.
        /// </summary>
        public string UserScore { get; set; }
        public string UserExamTime { get; set; }
        public string UserImg { get; set; }
        public string DiscuzLink { get; set; }
    }

    public class ScoresRanking
    {
    }

    public class ValidateCodeModel
    {
        public byte[] ImageBuffer { get; set; }
    }

    public class Feedback
    {
        public string UserName { get; set; }
        public string ContentText { get; set; }
    }

    public class EvalLogDetail
    {
        public int ErrCode { get; set; }
        public string EvalDetail { get; set; }
        public string EvalStep { get; set; }
        public string From { get; set; }
    }
}
