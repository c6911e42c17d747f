/*
 * Static state shared by the whole client for the life of the process: login and user details,
 * exam and navigation flags, stored process ids, media volume, report pages and a few values read
 * from configuration. Pages read and write these members directly, so a value set on one page is
 * visible to the next. CurrentRecord has no field here and passes every read and write through to
 * RecordCenter. ClientUnique is built on its first read and kept afterwards. VideoClass and
 * IsStartInternet are computed again on every access.
 */
using ElpSimWan.Model;
using System;
using System.Collections.Generic;
using EvaluateLib.Interface;
using System.Windows.Controls;
using System.Windows;
using ElpSimWan.Model.PaperInfos;
using SimWanClient.mileFen.Dalrelio.Scenes;

namespace SimWanClient.mileFen.Dalrelio.Common
{
    public class GlobalVar
    {
        public static String[] StartArg { get; set; }
        private static string errorPageInfo = string.Empty;
        private static bool is32System = true;
        private static int helpProcessId = -1;//记录打开外部Html帮助文件的句柄ID
        /// <summary>
        /// Starts at -1, like helpProcessId, until a caller stores an id.
        /// </summary>
        private static int aboutProcessId = -1;
        /// <summary>
        /// Created once when the type initializes, so every caller adds to and reads from the same
        /// list.
        /// </summary>
        public static List<ElpSimWan.Model.EvalLogDetail> EvalLogDetail = new List<ElpSimWan.Model.EvalLogDetail>();
        public static IntPtr ShellHwnd = IntPtr.Zero;
        public static SaveUserInfoModel SavedUserInfo;
        public static bool IsBackSelPaper = false;
        public static bool AlreadyExam = false;
        public static IEvaluateEntry EvalMgr = null;
        public static string ClientKey = string.Empty;
        public static bool HasLogin = false;
        public static User UserInfo = null;
        public static string userRegFullName = string.Empty;
        public static string userRegPhoneNum = string.Empty;
        public static string userRegMobieNum = string.Empty;
        public static bool IsInExam = false;
        public static bool IsLogOff = false;
        public static bool IsStartRecord = false;
        public static bool IsDefaultHeaderImg = true;
        public static string ApplicatonName = string.Empty;
        public static string UploadUrl = string.Empty;
        public static string HeaderImage = string.Empty;
        public static string HeadUserName = string.Empty;
        public static SaveUserXMLInfoModel userXMLModelInfo;
        private static string _userSex = "1";

        /// <summary>
        /// 当前考试记录
        /// </summary>
        public static RecordCenter CurrentRecord
        {
            // Reads RecordCenter each time, so a record set through RecordCenter.SetCurrent
            // directly is also what this returns.
            get
            {
                return RecordCenter.GetCurrent();
            }
            set
            {
                RecordCenter.SetCurrent(value);
            }
        }

        /// <summary>
        /// 上次的考试记录(目前只有考完退出时赋值)
        /// </summary>
        private static RecordCenter _lastRecordCenter;
        public static RecordCenter LastRecordCenter
        {
            set { _lastRecordCenter = value; }

            get { return _lastRecordCenter; }
        }

        /// <summary>
        /// 是否重新考试
        /// </summary>
        private static bool _isReStartExam;
        public static bool IsReStartExam
        {
            set { _isReStartExam = value; }
            get { return _isReStartExam; }
        }

        /// <summary>
        /// 报表URL
        /// </summary>
        private static string _reportUrl;
        public static string ReportUrl
        {
            set { _reportUrl = value; }
            get { return _reportUrl; }
        }

        /// <summary>
        /// 网页版查看考生成绩的URL
        /// </summary>
        private static string _webRecordDetail;
        public static string WebRecordDetail
        {
            set { _webRecordDetail = value; }
            get { return _webRecordDetail; }
        }

        /// <summary>
        /// 客户端唯一标识
        /// </summary>
        private static string _clientUnique;
        public static string ClientUnique
        {
            get
            {
                // The id is made on first read and reused for the rest of the process, since
                // nothing here resets the field. Dashes become 'e', so the value is 36 characters
                // with no '-'.
                if (string.IsNullOrEmpty(_clientUnique))
                    _clientUnique = Guid.NewGuid().ToString().Replace("-", "e");
                return _clientUnique;
            }
        }

        /// <summary>
        /// 获取用户名
        /// </summary>
        public static string UserName
        {
            get
            {
                // Gives "" rather than throwing when no user is stored. It can still be null if
                // the stored user's own UserName is null.
                return UserInfo == null ? "" : UserInfo.UserName;
            }
        }

        /// <summary>
        /// The nullable type allows three states, and null means nothing has been set yet.
        /// </summary>
        private static bool? _isFromTaskToExam;
        public static bool? IsFromTaskToExam
        {
            set { _isFromTaskToExam = value; }
            get { return _isFromTaskToExam; }
        }

        private static int _taskID = 0;
        /// <summary>
        /// 任务编号
        /// </summary>
        public static int TaskID
        {
            set { _taskID = value; }
            get { return _taskID; }
        }

        /// <summary>
        /// The setter stores any value as given with no clamping, so callers must keep it in the
        /// range their player expects.
        /// </summary>
        private static double _mediaVolume = 0.7;//全剧本的，音乐音量
        public static double MediaVolume
        {
            get
            {
                return _mediaVolume;
            }

            set
            {
                _mediaVolume = value;
            }
        }

        //当前报告页面
        private static Page _currentReportPage;

        public static Page CurrentReportPage
        {
            get { return _currentReportPage; }
            set { _currentReportPage = value; }
        }

        public static string ErrorPageInfo
        {
            get
            {
                if (String.IsNullOrEmpty(errorPageInfo))
                {

                }
                return errorPageInfo;
            }
        }

        /// <summary>
        /// Defaults to true until a caller sets it.
        /// </summary>
        public static bool Is32System
        {
            get
            {
                return is32System;
            }

            set
            {
                is32System = value;
            }
        }

        public static int HelpProcessId
        {
            get
            {
                return helpProcessId;
            }

            set
            {
                helpProcessId = value;
            }
        }

        public static int AboutProcessId
        {
            get
            {
                return aboutProcessId;
            }

            set
            {
                aboutProcessId = value;
            }
        }

        //网址配置文件
        private static string _distFile;
        public static string DistFile
        {
            get { return _distFile; }
            set
            {
                _distFile = value;
            }
        }

        public static Window SumitExamDialog { get; set; }

        public static string GdWebSite { get; set; }
        public static string QQZoneShare { get; set; }
        /// <summary>
        /// Held as a string that defaults to "1". The setter accepts any text.
        /// </summary>
        public static string UserSex
        {
            get
            {
                return _userSex;
            }

            set
            {
                _userSex = value;
            }
        }
        public static string RealName { get; set; }

        #region 学习跟踪
        public static bool IsLoadingResources = false;
        /// <summary>
        /// None until an exam flow sets a type.
        /// </summary>
        public static ExamType CurrentExamType = ExamType.None;
        public static bool IsInAudition = false;
        /// <summary>
        /// One director is created at type initialization and shared by every page that reads this
        /// field.
        /// </summary>
        public static ExamScripts.ExamPaperDirector CurrentExamPaperDirector = new ExamScripts.ExamPaperDirector();
        /// <summary>
        /// A shared bag with string keys. The indexer overwrites an existing key, but Add throws on
        /// a duplicate.
        /// </summary>
        public static Dictionary<string, object> TempProperties = new Dictionary<string, object>();
        public static int CurrentExamTestTypePage = 0;
        public static bool IsForwardCombination = false;
        public static bool IsResetReport = false;

        /// <summary>
        /// The user's class and its teacher, chosen on the contact-teacher page.
        /// </summary>
        public static string ClassId = string.Empty;
        /// <summary>
        /// Starts as an empty Teacher rather than null, so readers can touch its members before a
        /// teacher is chosen.
        /// </summary>
        public static Teacher MyTeacher = new Teacher();

        /// <summary>
        /// Start of a recommended course's page address (server config linkers/VideoClass).
        /// </summary>
        public static string VideoClass
        {
            // Not cached: each read goes back to CommHelper.ReadAppConfig, so a changed setting
            // shows up on the next access.
            get { return CommHelper.ReadAppConfig("linkers", "VideoClass"); }
        }

        public static bool IsStartInternet
        {
            // Reflects CommHelper.HasNetWork at the moment of the read. It is not a stored flag.
            get { return CommHelper.HasNetWork; }
        }
        #endregion
    }
}
