/*
 * Wraps the client's server calls. Most public methods put an action name, a handler type and
 * their arguments into a form dictionary and post it through WebPost or WebPostEval to the handler
 * URL read from app config. The JSON reply is parsed into a Hashtable, and its ErrorCode decides
 * whether the method returns a parsed model, a message or a fallback. Both post paths add product
 * and machine fields, and they sign each request with a new uid, a timestamp and a hash key once
 * GlobalVar.UserInfo holds a named user; Login stores that user together with GlobalVar.ClientKey.
 * Validate checks every parsed reply and closes the client on two session codes. WebPost and
 * WebGet meet a network failure with a Retry/Cancel dialog where Cancel closes the client, while
 * WebPostEval only reports NetError; static fields shared by all calls cache the URL, count
 * retries and keep a second dialog from opening.
 */
using static SimWanClient.mileFen.Dalrelio.Common.ClientLog;
using ElpSimWan.Model;
using ElpSimWan.Model.Enum;
using SimUtils;
using SimWanClient.mileFen.Dalrelio.Notice;
using SimWanClient.mileFen.Dalrelio.WinDialogs;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace SimWanClient.mileFen.Dalrelio.Common
{
    /// <summary>
    /// All members are static, so the cached handler URL, the retry counter and the dialog flag are
    /// shared by every request the client makes. The public methods differ mainly in the action
    /// name, the handler type, which reply field they parse and what they return on failure: null,
    /// an empty object, an empty list or a message.
    /// </summary>
    public static class DoRequest
    {
        /// <summary>
        /// One WebUtils instance performs every GET and POST made by this class, whichever method
        /// starts the request.
        /// </summary>
        private static readonly WebUtils WebUtil = new WebUtils();
        /// <summary>
        /// Filled on first use by GetClientHandlerUrl from the handlers section of the app config
        /// and reused afterwards. If the config yields an empty value, the cache stays empty and
        /// the config is read again on the next request.
        /// </summary>
        private static string _clientHandleUrl = string.Empty;
        /// <summary>
        /// Shared by WebGet, WebPost and WebPostEval. Each successful request resets it to 0, and
        /// so does each failure that ends without a retry.
        /// </summary>
        private static int _webRetryCount = 0;
        /// <summary>
        /// True while a network-failure dialog from WebGet or WebPost is open. A failing WebPost
        /// that finds it set returns a NetError table at once instead of prompting. Cancel leaves
        /// it set, because the client is closed on that path.
        /// </summary>
        private static bool _isShowMessageBox = false; //防止连续弹出

        /// <summary>
        /// On success, stores the user in GlobalVar.UserInfo and the reply's key in
        /// GlobalVar.ClientKey, which later requests use for signing. A non-zero code returns null
        /// with a message in errorInfo. An exception, including one from a missing "Result" or
        /// "ClientKey", returns null with the generic failure text in errorInfo.
        /// </summary>
        public static User Login(string userName, string password, out string errorInfo)
        {
            errorInfo = "";
            try
            {
                // The keys are case-insensitive. WebPost later adds userId and userName for a
                // signed-in user, and under this comparer those name the same entries as the
                // userId and username set here, so SafeAdd decides which value is sent.
                var dic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

                // The user name goes out twice, under username and under userId, before the
                // password, action and handler fields.
                CommHelper.SafeAdd(dic, "username", userName);
                CommHelper.SafeAdd(dic, "userId", userName);
                CommHelper.SafeAdd(dic, "password", password);
                CommHelper.SafeAdd(dic, "action", "Login");
                CommHelper.SafeAdd(dic, "handle", HandleType.UserHandler.ToString());

                // While GlobalVar.UserInfo is not yet set, WebPost sends this request without the
                // uid, datetime, clientKey and hashKey fields, because it signs only for a stored
                // user.
                Hashtable hashResult = WebPost(dic);

                var errorCode = Convert.ToInt32(hashResult["ErrorCode"]);
                if (errorCode == 0)
                {
                    // Result carries the user as a JSON string, which is parsed here. ClientKey is
                    // a separate top-level field of the same reply.
                    var user = hashResult["Result"].ToString().JsonToObject<User>();
                    GlobalVar.UserInfo = user;
                    // From here on, WebPost and WebPostEval sign every request with this key and
                    // the stored user name.
                    GlobalVar.ClientKey = hashResult["ClientKey"].ToString();
                    errorInfo = "";
                    return user;
                }
                // The server's code and Result are logged before the code is turned into a message
                // for the user.
                Log.ErrorFormat("Login error result:{0},{1}", errorCode, hashResult["Result"]);
                // -1 and -2 map to the same user-name-or-password message, -3 maps to the security
                // question message, and any other non-zero code maps to the generic login failure
                // text.
                if (errorCode == -1) errorInfo = "用户名不存在或密码错误!";
                else if (errorCode == -2) errorInfo = "用户名不存在或密码错误!";
                else if (errorCode == -3) errorInfo = "安全提问错误!";
                else errorInfo = "登录异常!";
            }
            catch (Exception ex)
            {
                // Reached on any exception in the try block, including a parse failure of Result.
                // WebPost reports its own network failures as codes in the table rather than as
                // exceptions.
                Log.Error("Login error:", ex);
                errorInfo = "登录异常!";
            }
            // Reached after every non-zero code and after every caught exception; only a code of 0
            // returns a user.
            return null;
        }


        public static string SynLogin(string username, string password)
        {
            // This dictionary is created without a comparer, so its keys are case-sensitive. For a
            // signed-in user, username here and the userName that WebPost adds are two separate
            // form entries.
            var dic = new Dictionary<string, string>();
            CommHelper.SafeAdd(dic, "username", username);
            CommHelper.SafeAdd(dic, "password", password);
            CommHelper.SafeAdd(dic, "action", "SynLogin");
            CommHelper.SafeAdd(dic, "handle", HandleType.UserHandler.ToString());

            Hashtable hashResult = WebPost(dic);

            var errorCode = Convert.ToInt32(hashResult["ErrorCode"]);
            if (errorCode == 0)
            {
                // A missing Result is returned as the text -1 rather than as an empty string, so
                // callers can tell it apart from a failed call, which gives an empty string.
                var result = (hashResult["Result"] ?? -1).ToString();
                return result;
            }
            return string.Empty;
        }


        public static string SynLogout()
        {
            // Only the action and handler are sent. The user identity comes from the fields that
            // WebPost adds when GlobalVar.UserInfo is set.
            var dic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            CommHelper.SafeAdd(dic, "action", "SynLogout");
            CommHelper.SafeAdd(dic, "handle", HandleType.UserHandler.ToString());

            Hashtable hashResult = WebPost(dic);

            var errorCode = Convert.ToInt32(hashResult["ErrorCode"]);
            if (errorCode == 0)
            {
                var result = (hashResult["Result"] ?? -1).ToString();
                return result;
            }
            return string.Empty;
        }

        /// <summary>
        /// 添加用户注册
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public static string AddUser(User user)
        {
            // The whole User object travels as a single JSON form field named user.
            var strUser = user.ToJSON();
            var dic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            CommHelper.SafeAdd(dic, "user", strUser);
            CommHelper.SafeAdd(dic, "action", "AddUser");
            CommHelper.SafeAdd(dic, "handle", HandleType.UserHandler.ToString());

            Hashtable hashResult = WebPost(dic);

            var errorCode = Convert.ToInt32(hashResult["ErrorCode"]);
            // Logged at info level for every reply, successful or not, with the code and the raw
            // Result.
            Log.InfoFormat("AddUser error result:{0},{1}", errorCode, hashResult["Result"]);
            if (errorCode == ((int)ErrorCodeType.NoError))
            {
                // Result arrives quoted, for example "-3". Stripping the quotes and trimming gives
                // -3, which the switch maps to the user-name-already-exists message.
                var result = hashResult["Result"].ToString().Replace("\"", "");
                switch (result.Trim())
                {
                    // 0 means the user was added, which is returned as an empty string. A code not
                    // listed here, or a non-zero ErrorCode, falls through to the generic
                    // registration-failed text.
                    case "0":
                        return "";
                    case "-1":
                        return "用户名不合法";
                    case "-2":
                        return "包含不允许注册的词语";
                    case "-3":
                        return "用户名已经存在";
                    case "-4":
                        return "Email 格式有误";
                    case "-5":
                        return "Email 不允许注册";
                    case "-6":
                        return "该 Email 已经被注册";
                }
            }
            return "注册失败";
        }

        /// <summary>
        /// 检查用户名
        /// </summary>
        /// <param name="username"></param>
        /// <returns></returns>
        public static string CheckUserName(string username)
        {
            var dic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            // The dictionary is case-insensitive, so this username entry and the userName that
            // WebPost adds for a signed-in user are the same key.
            CommHelper.SafeAdd(dic, "username", username);
            CommHelper.SafeAdd(dic, "action", "CheckUserName");
            CommHelper.SafeAdd(dic, "handle", HandleType.UserHandler.ToString());

            Hashtable hashResult = WebPost(dic);

            var errorCode = Convert.ToInt32(hashResult["ErrorCode"]);
            if (errorCode == ((int)ErrorCodeType.NoError))
            {
                // Unlike AddUser, success here is 1, not 0. An empty return tells the caller the
                // name can be used; any other text is the reason it cannot.
                var result = hashResult["Result"].ToString().Replace("\"", "");
                switch (result.Trim())
                {
                    case "1":
                        return "";
                    case "-1":
                        return "用户名不合法";
                    case "-2":
                        return "包含不允许注册的词语";
                    case "-3":
                        return "用户名已经存在";
                }
            }
            else if (errorCode == Convert.ToInt32(ErrorCodeType.NetError))
            {
                return "网络异常";
            }

            return "未知错误";
        }

        /// <summary>
        /// 检查电子邮件
        /// </summary>
        /// <param name="email"></param>
        /// <returns></returns>
        public static string CheckEmail(string email)
        {
            var dic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            CommHelper.SafeAdd(dic, "email", email);
            CommHelper.SafeAdd(dic, "action", "CheckEmail");
            CommHelper.SafeAdd(dic, "handle", HandleType.UserHandler.ToString());

            // This is the same URL that WebPost(dic) reads itself, so calling the URL overload
            // directly changes nothing in what is sent.
            var url = GetClientHandlerUrl();
            Hashtable hashResult = WebPost(url, dic);

            var errorCode = Convert.ToInt32(hashResult["ErrorCode"].ToString());
            if (errorCode == 0)
            {
                var result = hashResult["Result"].ToString().Replace("\"", "");
                switch (result.Trim())
                {
                    // Success is 1, as in CheckUserName. -4 to -6 are the same e-mail codes that
                    // AddUser lists.
                    case "1":
                        return "";
                    case "-4":
                        return "格式错误";
                    case "-5":
                        return "不允许注册";
                    case "-6":
                        return "该Email已经被注册";
                }
            }
            else if (errorCode == Convert.ToInt32(ErrorCodeType.NetError))
            {
                return "网络异常";
            }
            return "未知错误";
        }

        /// <summary>
        /// 获取我的试卷
        /// </summary>
        /// <param name="option"></param>
        /// <param name="recordCount"></param>
        /// <returns></returns>
        public static List<ExamPaper> GetUserExamPaperList(ExamPaperQueryOption option, out int recordCount)
        {
            // The query option is serialized into one JSON field. The reply carries the list in
            // Result and the total count in RecordCount.
            var strOption = option.ToJSON();
            var dic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            CommHelper.SafeAdd(dic, "option", strOption);
            CommHelper.SafeAdd(dic, "action", "GetUserExamPaperList");
            CommHelper.SafeAdd(dic, "handle", HandleType.ExamHandler.ToString());

            Hashtable hashResult = WebPost(dic);

            // The ?? -1 default sends a reply without ErrorCode down the failure branch instead of
            // into Convert.
            var errorCode = Convert.ToInt32((hashResult["ErrorCode"] ?? -1).ToString());
            if (errorCode == 0)
            {
                // A missing RecordCount reads as 0. int.Parse throws if the field is present but
                // is not an integer.
                recordCount = int.Parse((hashResult["RecordCount"] ?? 0).ToString());
                var result = hashResult["Result"].ToString().JsonToObject<List<ExamPaper>>();
                return result;
            }
            // On a non-zero code the out count is 0 and an empty list is returned instead of null.
            recordCount = 0;
            return new List<ExamPaper>();
        }

        public static List<ResourcePackage> GetUserAllResourceList(ResourceQueryOption option, bool fullRes)
        {
            var strOption = option.ToJSON();
            var dic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            CommHelper.SafeAdd(dic, "option", strOption);
            // bool.ToString sends the flag as True or False.
            CommHelper.SafeAdd(dic, "fullRes", fullRes.ToString());
            CommHelper.SafeAdd(dic, "action", "GetUserAllResourceList");
            CommHelper.SafeAdd(dic, "handle", HandleType.ExamHandler.ToString());

            Hashtable hashResult = WebPost(dic);

            var errorCode = Convert.ToInt32((hashResult["ErrorCode"] ?? -1).ToString());
            if (errorCode == 0)
            {
                var result = hashResult["Result"].ToString().JsonToObject<List<ResourcePackage>>();
                return result;
            }
            return new List<ResourcePackage>();
        }

        public static ResourcePackage GetResPackage(ResourceQueryOption option)
        {
            var strOption = option.ToJSON();
            var dic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            CommHelper.SafeAdd(dic, "option", strOption);
            CommHelper.SafeAdd(dic, "action", "GetResPackage");
            CommHelper.SafeAdd(dic, "handle", HandleType.ExamHandler.ToString());

            Hashtable hashResult = WebPost(dic);

            var errorCode = Convert.ToInt32((hashResult["ErrorCode"] ?? -1).ToString());
            if (errorCode == 0)
            {
                var result = hashResult["Result"].ToString().JsonToObject<ResourcePackage>();
                return result;
            }
            // Returns null, not an empty package, on failure, so callers must check before use.
            return null;
        }

        /// <summary>
        /// 获取我的题目
        /// </summary>
        /// <param name="option"></param>
        /// <param name="recordCount"></param>
        /// <returns></returns>
        public static List<ExamTopic> GetUserExamTopicList(ExamTopicQueryOption option, out int recordCount)
        {
            var strOption = option.ToJSON();
            var dic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            CommHelper.SafeAdd(dic, "option", strOption);
            CommHelper.SafeAdd(dic, "action", "GetUserExamTopicList");
            CommHelper.SafeAdd(dic, "handle", HandleType.ExamHandler.ToString());

            Hashtable hashResult = WebPost(dic);
            var errorCode = Convert.ToInt32((hashResult["ErrorCode"] ?? -1).ToString());
            if (errorCode == 0)
            {
                // The count comes from TopicCount here, not from RecordCount as in the paper and
                // record lists.
                recordCount = int.Parse((hashResult["TopicCount"] ?? 0).ToString());
                var result = hashResult["Result"].ToString().JsonToObject<List<ExamTopic>>();
                return result;
            }
            recordCount = 0;
            return new List<ExamTopic>();
        }

        /// <summary>
        /// 获取考试记录
        /// </summary>
        /// <param name="option"></param>
        /// <param name="recordCount"></param>
        /// <returns></returns>
        public static List<PaperExamRecord> GetExamRecordList(PaperExamRecordQueryOption option, out int recordCount)
        {
            var strOption = option.ToJSON();
            var dic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            CommHelper.SafeAdd(dic, "option", strOption);
            CommHelper.SafeAdd(dic, "action", "GetExamRecordList");
            CommHelper.SafeAdd(dic, "handle", HandleType.RecordHandler.ToString());

            Hashtable hashResult = WebPost(dic);

            var errorCode = Convert.ToInt32((hashResult["ErrorCode"] ?? -1).ToString());
            if (errorCode == 0)
            {
                // On success the total comes from RecordCount; a missing field reads as 0.
                recordCount = Convert.ToInt32((hashResult["RecordCount"] ?? 0).ToString());
                var result = hashResult["Result"].ToString().JsonToObject<List<PaperExamRecord>>();
                return result;
            }
            recordCount = 0;
            return new List<PaperExamRecord>();
        }

        /// <summary>
        /// 获取练习记录
        /// </summary>
        /// <param name="option"></param>
        /// <param name="recordCount"></param>
        /// <returns></returns>
        public static List<TopicExamRecord> GetTopicRecordList(TopicExamRecordQueryOption option,
                                                               out int recordCount)
        {
            var strOption = option.ToJSON();
            var dic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            CommHelper.SafeAdd(dic, "option", strOption);
            CommHelper.SafeAdd(dic, "action", "GetTopicRecordList");
            CommHelper.SafeAdd(dic, "handle", HandleType.RecordHandler.ToString());

            Hashtable hashResult = WebPost(dic);

            var errorCode = Convert.ToInt32((hashResult["ErrorCode"] ?? -1).ToString());
            if (errorCode == 0)
            {
                recordCount = Convert.ToInt32((hashResult["RecordCount"] ?? 0).ToString());
                var result = hashResult["Result"].ToString().JsonToObject<List<TopicExamRecord>>();
                return result;
            }
            recordCount = 0;
            return new List<TopicExamRecord>();
        }

        /// <summary>
        /// 获取验证码
        /// </summary>
        /// <returns></returns>
        public static ValidateCodeModel GetValidateCode(string userName)
        {
            var dic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            CommHelper.SafeAdd(dic, "action", "GetValidateCode");
            CommHelper.SafeAdd(dic, "userName", userName);
            CommHelper.SafeAdd(dic, "handle", HandleType.CommHandler.ToString());

            Hashtable hashResult = WebPost(dic);

            var errorCode = Convert.ToInt32((hashResult["ErrorCode"] ?? -1).ToString());
            if (errorCode == 0)
            {
                var result = hashResult["Result"].ToString().JsonToObject<ValidateCodeModel>();
                return result;
            }
            // Returns an empty model, not null, when the call fails.
            return new ValidateCodeModel();
        }

        /// <summary>
        /// 删除用户资源包
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="resPackageId"></param>
        /// <param name="examType"></param>
        /// <returns></returns>
        public static bool DeleteUserResPackage(string userName, string resPackageId, int examType)
        {
            var dic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            CommHelper.SafeAdd(dic, "action", "DeleteUserResPackage");
            CommHelper.SafeAdd(dic, "userName", userName);
            CommHelper.SafeAdd(dic, "resPackageId", resPackageId);
            // examType is sent as its decimal text.
            CommHelper.SafeAdd(dic, "examType", examType.ToString());
            CommHelper.SafeAdd(dic, "handle", HandleType.ExamHandler.ToString());

            Hashtable hashResult = WebPost(dic);

            var errorCode = Convert.ToInt32((hashResult["ErrorCode"] ?? -1).ToString());
            if (errorCode == 0)
            {
                // Convert.ToBoolean turns a missing Result into false. It accepts a JSON boolean
                // or the text true or false; other text throws.
                var result = Convert.ToBoolean(hashResult["Result"]);
                return result;
            }
            return false;
        }

        /// <summary>
        /// 根据学习卡号订阅
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="studyCode"></param>
        /// <param name="validateCode"></param>
        /// <param name="retryCount"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public static StudyCard SubscribeByStudyCode(string userName,
                                                     string studyCode,
                                                     string validateCode,
                                                     out int retryCount,
                                                     out int error)
        {
            var dic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            CommHelper.SafeAdd(dic, "action", "SubscribeByStudyCode");
            CommHelper.SafeAdd(dic, "userName", userName);
            CommHelper.SafeAdd(dic, "studyCode", studyCode);
            CommHelper.SafeAdd(dic, "validateCode", validateCode);
            CommHelper.SafeAdd(dic, "handle", HandleType.ExamHandler.ToString());

            Hashtable hashResult = WebPost(dic);

            // Both out values are filled before the success check, so callers get the server's
            // ErrorCode and RetryCount even on failure; a missing RetryCount reads as -1.
            error = Convert.ToInt32((hashResult["ErrorCode"] ?? -1).ToString());
            retryCount = Convert.ToInt32((hashResult["RetryCount"] ?? -1).ToString());
            if (error == 0)
            {
                var result = hashResult["Result"].ToString().JsonToObject<StudyCard>();
                return result;
            }
            // Failure returns an empty StudyCard rather than null, so callers tell success by the
            // error value.
            return new StudyCard();
        }

        /// <summary>
        /// 根据试卷记录ID获取测试记录
        /// </summary>
        /// <param name="recordId"></param>
        /// <returns></returns>
        public static PaperExamRecord GetExamRecord(string recordId)
        {
            var dic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            CommHelper.SafeAdd(dic, "recordId", recordId);
            CommHelper.SafeAdd(dic, "action", "GetExamRecord");
            CommHelper.SafeAdd(dic, "handle", HandleType.RecordHandler.ToString());

            Hashtable hashResult = WebPost(dic);

            var errorCode = Convert.ToInt32((hashResult["ErrorCode"] ?? -1).ToString());
            if (errorCode == 0)
            {
                // Result is used here as an already-parsed object, not as a JSON string. ToJSON
                // writes it back to JSON, and JsonToObject maps that onto PaperExamRecord.
                var result = hashResult["Result"].ToJSON().JsonToObject<PaperExamRecord>();
                return result;
            }
            return null;
        }

        /// <summary>
        /// 根据题目记录ID获取测试记录
        /// </summary>
        /// <param name="recordId"></param>
        /// <returns></returns>
        public static TopicExamRecord GetTopicExamRecord(string recordId)
        {
            var dic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            CommHelper.SafeAdd(dic, "recordId", recordId);
            CommHelper.SafeAdd(dic, "action", "GetTopicExamRecord");
            CommHelper.SafeAdd(dic, "handle", HandleType.RecordHandler.ToString());

            Hashtable hashResult = WebPost(dic);

            var errorCode = Convert.ToInt32((hashResult["ErrorCode"] ?? -1).ToString());
            if (errorCode == 0)
            {
                // The same round trip as GetExamRecord, mapped onto TopicExamRecord.
                var result = hashResult["Result"].ToJSON().JsonToObject<TopicExamRecord>();
                return result;
            }
            return null;
        }

        /// <summary>
        /// 根据试卷ID获取试卷内容
        /// </summary>
        /// <param name="paperId"></param>
        /// <param name="resPackageId"></param>
        /// <param name="serviceType"></param>
        /// <param name="errorCode"></param>
        /// <returns></returns>
        public static string GetPaperContent(string paperId, string resPackageId, out int serviceType,
                                             out int errorCode)
        {
            // serviceType stays -1 unless the call succeeds. errorCode is assigned from the reply
            // on every path, so callers can tell a network failure from a refusal by the server.
            serviceType = -1;
            var dic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            CommHelper.SafeAdd(dic, "paperId", paperId);
            CommHelper.SafeAdd(dic, "resPackageId", resPackageId);
            CommHelper.SafeAdd(dic, "action", "GetPaperContent");
            CommHelper.SafeAdd(dic, "handle", HandleType.ExamHandler.ToString());

            Hashtable hashResult = WebPost(dic);

            var error = Convert.ToInt32((hashResult["ErrorCode"] ?? -1).ToString());
            errorCode = error;
            if (error == 0)
            {
                // The content is returned as raw text; a missing Result gives -1. ServiceType is
                // read only on success, and a missing value converts to 0.
                var result = (hashResult["Result"] ?? -1).ToString();
                serviceType = Convert.ToInt32(hashResult["ServiceType"]);
                return result;
            }
            return string.Empty;
        }

        /// <summary>
        /// 根据题目ID获取单题内容
        /// </summary>
        /// <param name="topicId"></param>
        /// <param name="resPackageId"></param>
        /// <param name="topicType"></param>
        /// <param name="serviceType"></param>
        /// <param name="errorCode"></param>
        /// <returns></returns>
        public static string GetTopicContent(string topicId, string resPackageId,
                                             EnumTopicType topicType, out int serviceType, out int errorCode)
        {
            serviceType = -1;
            var dic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            CommHelper.SafeAdd(dic, "topicId", topicId);
            CommHelper.SafeAdd(dic, "resPackageId", resPackageId);
            // topicType goes out as the enum member's name, because ToString on an enum gives its
            // name.
            CommHelper.SafeAdd(dic, "topicType", topicType.ToString());
            CommHelper.SafeAdd(dic, "action", "GetTopicContent");
            CommHelper.SafeAdd(dic, "handle", HandleType.ExamHandler.ToString());

            Hashtable hashResult = WebPost(dic);

            var error = Convert.ToInt32((hashResult["ErrorCode"] ?? -1).ToString());
            errorCode = error;
            if (error == 0)
            {
                // As in GetPaperContent, the content is returned as raw text, and ServiceType is
                // set only when ErrorCode is 0.
                var result = (hashResult["Result"] ?? -1).ToString();
                serviceType = Convert.ToInt32(hashResult["ServiceType"]);
                return result;
            }

            return string.Empty;
        }


        /// <summary>
        /// 获得所有题型列表
        /// </summary>
        /// <returns></returns>
        public static List<TopicType> GetAllTopicTypeList()
        {
            var dic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            CommHelper.SafeAdd(dic, "action", "GetAllTopicTypeList");
            CommHelper.SafeAdd(dic, "handle", HandleType.ExamHandler.ToString());

            Hashtable hashResult = WebPost(dic);

            var errorCode = Convert.ToInt32((hashResult["ErrorCode"] ?? -1).ToString());
            if (errorCode == 0)
            {
                var result = hashResult["Result"].ToString().JsonToObject<List<TopicType>>();
                return result;
            }
            // Returns an empty list, never null, when ErrorCode is not 0.
            return new List<TopicType>();
        }

        /// <summary>
        /// 获取试卷内容模板
        /// </summary>
        /// <param name="templateName"></param>
        /// <returns></returns>
        public static string GetPaperTemplate(string templateName)
        {
            // The template URL comes from the templates section of the app config, keyed by
            // templateName. The GET carries no parameters and none of WebPost's product or signing
            // fields.
            string url = CommHelper.ReadAppConfig("templates", templateName);
            // A failed GET can open the network dialog; on that path an empty string comes back
            // instead of the template.
            return WebGet(url, new Dictionary<string, string>());
        }

        /// <summary>
        /// 根据试卷或者资源包获取用户练习\考试状态
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="resourceId"></param>
        /// <param name="resPackageId"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        public static List<ServicePool> GetUserExamStatus(string userName, string resourceId, string resPackageId, out string state)
        {
            var dic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            CommHelper.SafeAdd(dic, "action", "GetUserExamStatus");
            CommHelper.SafeAdd(dic, "userName", userName);
            CommHelper.SafeAdd(dic, "resourceId", resourceId);
            CommHelper.SafeAdd(dic, "resPackageId", resPackageId);
            CommHelper.SafeAdd(dic, "handle", HandleType.ExamHandler.ToString());

            Hashtable hashResult = WebPost(dic);

            var errorCode = Convert.ToInt32((hashResult["ErrorCode"] ?? -1).ToString());
            // Status is read before the error check, so state is filled even on failure, as -1
            // when the field is missing.
            state = (hashResult["Status"] ?? -1).ToString();
            if (errorCode == 0)
            {
                var result = hashResult["Result"].ToString().JsonToObject<List<ServicePool>>();
                return result;
            }
            return new List<ServicePool>();
        }

        /// <summary>
        /// 验证机器授权
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="machineCode"></param>
        /// <returns></returns>
        public static bool ValidateMachine(string userName, string machineCode)
        {
            var dic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            CommHelper.SafeAdd(dic, "action", "ValidateMachine");
            CommHelper.SafeAdd(dic, "userName", userName);
            CommHelper.SafeAdd(dic, "machineCode", machineCode);
            CommHelper.SafeAdd(dic, "handle", HandleType.UserHandler.ToString());

            Hashtable hashResult = WebPost(dic);

            var errorCode = Convert.ToInt32((hashResult["ErrorCode"] ?? -1).ToString());
            if (errorCode == 0)
            {
                var result = (hashResult["Result"] ?? -1).ToString();
                // bool.Parse accepts True or False in any letter case; any other text throws
                // FormatException to the caller.
                return bool.Parse(result);
            }
            return false;
        }

        /// <summary>
        /// 注册界面点击确定 添加用户信息 获得授权信息
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public static string AddUserInfoAndMachineInfo(User user)
        {
            try
            {
                var strUser = user.ToJSON();
                var dic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

                CommHelper.SafeAdd(dic, "user", strUser);
                CommHelper.SafeAdd(dic, "action", "AddUserInfoAndMachineInfo");
                CommHelper.SafeAdd(dic, "handle", HandleType.UserHandler.ToString());

                Hashtable hashResult = WebPost(dic);

                // Unlike AddMachineCode, the outcome codes here are read from Result, and
                // ErrorCode only has to be NoError to reach them.
                var errorCode = Convert.ToInt32(hashResult["ErrorCode"]);
                if (errorCode == ((int)ErrorCodeType.NoError))
                {
                    var result = hashResult["Result"].ToString().Replace("\"", "");
                    switch (result.Trim())
                    {
                        // 0 and 1013 both count as success and store the reply's ClientKey for
                        // signing later requests. A missing ClientKey throws and ends in the catch
                        // below with the generic failure text.
                        case "0":
                            GlobalVar.ClientKey = hashResult["ClientKey"].ToString();
                            return "";
                        case "-1":
                            return "用户名不合法";
                        case "-2":
                            return "包含不允许注册的词语";
                        case "-3":
                            return "用户名已经存在";
                        case "-4":
                            return "Email 格式有误";
                        case "-5":
                            return "Email 不允许注册";
                        case "-6":
                            return "该 Email 已经被注册";
                        case "1011":
                            return "机器码、激活码已存在";
                        case "1012":
                            return "添加机器码、激活码失败";
                        case "1013":
                            GlobalVar.ClientKey = hashResult["ClientKey"].ToString();
                            return "";
                        case "1014":
                            return "该序列号的授权数目已经达到允许的最大值";
                        case "1016":
                            return "序列号激活失败";
                        case "1022":
                        // 1015 and 1022 share the message asking the user to check the serial
                        // number and enter it again.
                        case "1015":
                            return "序列号输入有误，请检查后重新输入。";
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("AddUserInfoAndMachineInfo error:", ex);
            }
            // Reached for a non-zero ErrorCode, for a code not listed in the switch, or after any
            // exception.
            return "注册失败";
        }

        /// <summary>
        /// 更新注册个人信息
        /// </summary>
        /// <param name="username"></param>
        /// <param name="realname"></param>
        /// <param name="mobile"></param>
        /// <param name="telephone"></param>
        /// <returns></returns>
        public static bool UpdateRegisterInfo(string username, string realname, string mobile, string telephone)
        {
            var dic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            CommHelper.SafeAdd(dic, "action", "UpdateRegisterInfo");
            CommHelper.SafeAdd(dic, "username", username);
            CommHelper.SafeAdd(dic, "realname", realname);
            CommHelper.SafeAdd(dic, "mobile", mobile);
            CommHelper.SafeAdd(dic, "telephone", telephone);
            CommHelper.SafeAdd(dic, "handle", HandleType.UserHandler.ToString());

            Hashtable hashResult = WebPost(dic);

            var errorCode = Convert.ToInt32((hashResult["ErrorCode"] ?? -1).ToString());
            if (errorCode == 0)
            {
                var result = (hashResult["Result"] ?? -1).ToString();
                // Boolean.Parse needs Result to read True or False; a missing Result becomes -1,
                // which it rejects.
                return Boolean.Parse(result);
            }
            return false;
        }


        /// <summary>
        /// 激活码授权
        /// </summary>
        /// <param name="userMachine"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static bool AddMachineCode(UserMachine userMachine, out string msg)
        {
            try
            {
                // msg is set first so that the out parameter is assigned on every path, including
                // the catch.
                msg = string.Empty;
                var strUserMachine = userMachine.ToJSON();
                var dic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

                CommHelper.SafeAdd(dic, "userMachine", strUserMachine);
                CommHelper.SafeAdd(dic, "action", "AddMachineCode");
                CommHelper.SafeAdd(dic, "handle", HandleType.UserHandler.ToString());

                Hashtable hashResult = WebPost(dic);

                var errorCode = Convert.ToInt32(hashResult["ErrorCode"]);

                // Result is read before ErrorCode is checked, so a reply without Result throws
                // here and ends as the activation-failed message.
                var result = hashResult["Result"].ToString().Replace("\"", "");
                if (errorCode == 0 && !string.IsNullOrEmpty(result))
                {
                    msg = "激活成功！";
                    // The returned activation code is written into the caller's UserMachine, so
                    // the caller sees it after a true return.
                    userMachine.ActiveCode = result;
                    return true;
                }

                // On failure the message comes from ErrorCode, not from Result. 1013 and any
                // unlisted code leave msg empty.
                switch (errorCode)
                {
                    case 1011:
                        msg = "机器码、激活码已存在";
                        break;
                    case 1012:
                        msg = "添加机器码、激活码失败";
                        break;
                    case 1014:
                        msg = "该序列号的授权数目已经达到允许的最大值";
                        break;
                    case 1015:
                    case 1022:
                        msg = "序列号输入错误，请检查后重新输入";
                        break;
                    case 1016:
                        msg = "序列号激活失败，请重新启动客户端";
                        break;
                    case 1013:
                        break;
                }
                return false;
            }
            catch (Exception ex)
            {
                Log.Error("AddUserInfoAndMachineInfo error:", ex);
                msg = "激活失败";
                return false;
            }
        }

        public static EvaluateLib.Interface.OnEvalResultEventArgs Evaluate(ElpSimWan.Model.Engine.EvalOptions evalOptions, string distFile)
        {
            // Only the file name goes into the distName field; the full path is used to read the
            // file for upload.
            string strDistName = Path.GetFileName(distFile);
            // The result is pre-filled with empty objects, so callers get a non-null EvalResult.
            // If an exception is thrown, this pre-filled result is returned with ErrorCode 1019.
            var retEvalInfo = new EvaluateLib.Interface.OnEvalResultEventArgs();
            retEvalInfo.EvalResult = new EvaluateLib.EvalResult.ClientEvalResult();
            retEvalInfo.EvalResult.EvalJsonModel = new EvaluateLib.EvalResult.EvaluatingResult();
            try
            {
                var dic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

                // evalOptions is sent through its own ToString, not serialized to JSON like the
                // models in other requests.
                CommHelper.SafeAdd(dic, "evaloptions", evalOptions.ToString());
                CommHelper.SafeAdd(dic, "distName", strDistName);
                CommHelper.SafeAdd(dic, "action", "Evaluate");
                CommHelper.SafeAdd(dic, "handle", HandleType.EvaluateHandler.ToString());

                var fileItems = new Dictionary<string, FileItem>(StringComparer.OrdinalIgnoreCase);
                fileItems.Add("distFile", new FileItem(distFile));

                // WebPostEval is used instead of WebPost, so a network failure comes back as
                // NetError without the retry dialog and without closing the client.
                Hashtable hashResult = WebPostEval(dic, fileItems);

                var errorCode = Convert.ToInt32(hashResult["ErrorCode"]);
                EvaluateLib.EvalResult.ClientEvalResult evalResult = null;
                if (errorCode == (int)ErrorCodeType.NoError)
                {
                    evalResult =
                        hashResult["Result"].ToString().JsonToObject<EvaluateLib.EvalResult.ClientEvalResult>();
                }

                // On a non-zero code the result becomes a fresh ClientEvalResult, without the
                // EvaluatingResult set at the start. ErrorCode is copied in both cases.
                retEvalInfo.EvalResult = evalResult ?? new EvaluateLib.EvalResult.ClientEvalResult();
                retEvalInfo.ErrorCode = errorCode;
            }
            catch (Exception ex)
            {
                retEvalInfo.ErrorCode = 1019;
                Log.Error("EngineHelper::evalOnline_DoWork", ex);
            }

            return retEvalInfo;
        }

        /// <summary>
        /// 保存作业评测数据
        /// </summary>
        /// <param name="topicExamRecord"></param>
        /// <param name="datzPath"></param>
        /// <param name="partBppr"></param>
        /// <param name="studyTaskId"></param>
        /// <param name="evalLogDetail"></param>
        /// <returns></returns>
        public static Hashtable SaveStudyTaskRecord(ElpSimWan.Model.TopicExamRecord topicExamRecord, string datzPath, string partBppr, int studyTaskId, string evalLogDetail)
        {
            // Starts as an empty table, so if anything in the try throws, the caller receives a
            // table without ErrorCode.
            Hashtable hashResult = new Hashtable();
            string distName = String.Empty;
            Dictionary<string, FileItem> fileItems = null;
            // An empty datzPath means no upload: distName stays empty and fileItems stays null, so
            // WebPostEval posts the form fields only.
            if (datzPath != "")
            {
                distName = Path.GetFileName(datzPath);
                fileItems = new Dictionary<string, FileItem>(StringComparer.OrdinalIgnoreCase);
                fileItems.Add("distFile", new FileItem(datzPath));
            }
            try
            {
                var strTopicExamRecord = topicExamRecord.ToJSON();
                Dictionary<string, string> dic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                CommHelper.SafeAdd(dic, "topicExamRecord", strTopicExamRecord);
                CommHelper.SafeAdd(dic, "studyTaskId", studyTaskId.ToString());
                CommHelper.SafeAdd(dic, "distName", distName);
                CommHelper.SafeAdd(dic, "partBppr", partBppr);
                CommHelper.SafeAdd(dic, "evalLogDetail", evalLogDetail);
                CommHelper.SafeAdd(dic, "action", "SaveStudyTaskRecordGd");
                CommHelper.SafeAdd(dic, "handle", HandleType.RecordHandler.ToString());

                // The reply table is returned as it is; callers read ErrorCode and Result
                // themselves.
                hashResult = WebPostEval(dic, fileItems);
            }
            catch (Exception ex)
            {
                Log.Error("EngineHelper::Evaluate", ex);
            }
            return hashResult;
        }

        /// <summary>
        /// 保存题目评测数据
        /// </summary>
        /// <param name="topicExamRecord"></param>
        /// <param name="datzPath"></param>
        /// <param name="partBppr"></param>
        /// <returns></returns>
        public static Hashtable SaveTopicRecord(ElpSimWan.Model.TopicExamRecord topicExamRecord, string datzPath, string partBppr, string evalLogDetail)
        {
            Hashtable hashResult = new Hashtable();
            string distName = String.Empty;
            Dictionary<string, FileItem> fileItems = null;
            // The same file handling as SaveStudyTaskRecord; this request sends no studyTaskId.
            if (datzPath != "")
            {
                distName = Path.GetFileName(datzPath);
                fileItems = new Dictionary<string, FileItem>(StringComparer.OrdinalIgnoreCase);
                fileItems.Add("distFile", new FileItem(datzPath));
            }
            try
            {
                var strTopicExamRecord = topicExamRecord.ToJSON();
                Dictionary<string, string> dic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                CommHelper.SafeAdd(dic, "topicExamRecord", strTopicExamRecord);
                CommHelper.SafeAdd(dic, "distName", distName);
                CommHelper.SafeAdd(dic, "partBppr", partBppr);
                CommHelper.SafeAdd(dic, "evalLogDetail", evalLogDetail);
                CommHelper.SafeAdd(dic, "action", "SaveTopicRecordGd");
                CommHelper.SafeAdd(dic, "handle", HandleType.RecordHandler.ToString());

                hashResult = WebPostEval(dic, fileItems);
            }
            catch (Exception ex)
            {
                Log.Error("EngineHelper::Evaluate", ex);
            }
            return hashResult;
        }

        /// <summary>
        /// 保存试卷评测数据
        /// </summary>
        /// <param name="paperExamRecored"></param>
        /// <param name="distFile"></param>
        /// <param name="partBppr"></param>
        /// <param name="partBTopicId"></param>
        /// <returns></returns>
        public static Hashtable SaveExamRecord(ElpSimWan.Model.PaperExamRecord paperExamRecored, string distFile, string partBppr, string partBTopicId, string evalLogDetail)
        {
            Hashtable hashResult = new Hashtable();
            string distName = String.Empty;
            Dictionary<string, FileItem> fileItems = null;
            // The same upload rule as the other save methods: an empty distFile sends no file and
            // an empty distName.
            if (distFile != "")
            {
                distName = Path.GetFileName(distFile);
                fileItems = new Dictionary<string, FileItem>(StringComparer.OrdinalIgnoreCase);
                fileItems.Add("distFile", new FileItem(distFile));
            }
            try
            {
                Dictionary<string, string> dic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                // The paper record goes under the key record, not topicExamRecord as in the topic
                // saves, and partBTopicId is an extra field.
                CommHelper.SafeAdd(dic, "record", paperExamRecored.ToJSON());
                CommHelper.SafeAdd(dic, "distName", distName);
                CommHelper.SafeAdd(dic, "partBppr", partBppr);
                CommHelper.SafeAdd(dic, "partBTopicId", partBTopicId);
                CommHelper.SafeAdd(dic, "evalLogDetail", evalLogDetail);
                CommHelper.SafeAdd(dic, "action", "SaveExamRecordGd");
                CommHelper.SafeAdd(dic, "handle", HandleType.RecordHandler.ToString());

                hashResult = WebPostEval(dic, fileItems);
            }
            catch (Exception ex)
            {
                Log.Error("EngineHelper::Evaluate", ex);
            }
            return hashResult;
        }

        #region 学习跟踪

        /// <summary>
        /// Stores a submitted result; the class fields (exam, session, time, score) stay empty for
        /// an experience record.
        /// </summary>
        public static bool InstExamResult(string paperId, string paperName, string userCode, int examType,
            string examId = "", string sessionCode = "", DateTime? examTime = null, double score = 0)
        {
            // A null examTime is sent as an empty string. score goes through Convert.ToString, so
            // its decimal separator follows the current culture. The call returns true only when
            // ErrorCode is 0 and Result is present.
            return PostFor<string>(HandleType.RecordHandler, "InstExamResult", "paperId", paperId, "paperName", paperName,
                "userCode", userCode, "examType", examType, "examId", examId, "sessionCode", sessionCode,
                "examTime", examTime == null ? "" : examTime.Value.ToString("yyyy-MM-dd HH:mm:ss"), "score", score) != null;
        }

        /// <summary>
        /// Stores each answered item of a SpeakReadRecord, SpeakResponseRecord or SpeakTopicRecord
        /// and returns their new ids in order.
        /// </summary>
        public static List<int> InstStuSpeakDetail(object speakRecord)
        {
            // recordType carries the runtime class name, for example SpeakReadRecord, next to the
            // record's JSON. A failure gives an empty list.
            return PostFor<List<int>>(HandleType.RecordHandler, "InstStuSpeakDetail", "recordType", speakRecord.GetType().Name,
                "record", speakRecord.ToJSON()) ?? new List<int>();
        }

        public static bool InstEvalDetail(List<int> speakDetailIds, List<double> scores)
        {
            // The ids from InstStuSpeakDetail and the scores are sent as two JSON arrays in
            // separate fields.
            return PostFor<string>(HandleType.RecordHandler, "InstEvalDetail", "ids", speakDetailIds.ToJSON(), "scores", scores.ToJSON()) != null;
        }

        /// <summary>
        /// isClass 1 locks the results of the whole class, not only the user's.
        /// </summary>
        public static bool LockResultClass(string userCode, string examId, string sessionCode, int isFirst, int isLock, int isClass)
        {
            // The int flags pass through Convert.ToString, so they are sent as decimal text such
            // as 1 or 0.
            return PostFor<string>(HandleType.RecordHandler, "LockResultClass", "userCode", userCode, "examId", examId,
                "sessionCode", sessionCode, "isFirst", isFirst, "isLock", isLock, "isClass", isClass) != null;
        }

        /// <summary>
        /// Null when the class has no schedule for the exam.
        /// </summary>
        public static SchedulePaper GetSchedulePaper(string examId, int serviceType, string classId)
        {
            // Unlike most of its neighbours, this method gives no fallback object, so a failed
            // call returns null just as a missing schedule does.
            return PostFor<SchedulePaper>(HandleType.StudyPlanHandler, "GetSchedulePaper", "examId", examId, "serviceType", serviceType, "classId", classId);
        }

        public static List<string> GetSchedule(int serviceType, string examId, string sessionCode)
        {
            // serviceType is an int here, so it is sent as a number.
            return PostFor<List<string>>(HandleType.StudyPlanHandler, "GetSchedule", "serviceType", serviceType, "examId", examId,
                "sessionCode", sessionCode) ?? new List<string>();
        }

        public static List<string> GetTeacherGuidance(ServiceType serviceType, string id, string sessionCode, string classId)
        {
            // serviceType is a ServiceType enum here, so Convert.ToString sends the member name
            // rather than its number, unlike GetSchedule.
            return PostFor<List<string>>(HandleType.StudyPlanHandler, "GetTeacherGuidance", "serviceType", serviceType, "id", id,
                "sessionCode", sessionCode, "classId", classId) ?? new List<string>();
        }

        public static TeacherGuidance GetTeacherGuidanceById(ServiceType serviceType, string id, string sessionCode, string teacherId)
        {
            // A failure gives an empty TeacherGuidance instead of null.
            return PostFor<TeacherGuidance>(HandleType.StudyPlanHandler, "GetTeacherGuidanceById", "serviceType", serviceType, "id", id,
                "sessionCode", sessionCode, "teacherId", teacherId) ?? new TeacherGuidance();
        }

        /// <summary>
        /// Tells the class's teacher that the user's result of the exam session changed.
        /// </summary>
        public static bool RefreshTeacherMes(string examId, int examType, string userCode, int sessionCode)
        {
            // sessionCode is an int here, while the other methods take it as a string; both reach
            // the form as text.
            return PostFor<string>(HandleType.StudyPlanHandler, "RefreshTeacherMes", "examId", examId, "examType", examType,
                "userCode", userCode, "sessionCode", sessionCode) != null;
        }

        /// <summary>
        /// The courses recommended for a paper, each as "id_name".
        /// </summary>
        public static List<string> GetVideoClass(string paperId)
        {
            return PostFor<List<string>>(HandleType.StudyPlanHandler, "GetVideoClass", "paperId", paperId) ?? new List<string>();
        }

        public static List<Teacher> GetTeacherList()
        {
            // Only the action, the handler and WebPost's own fields are sent; a failure gives an
            // empty list.
            return PostFor<List<Teacher>>(HandleType.StudyPlanHandler, "GetTeacherList") ?? new List<Teacher>();
        }

        /// <summary>
        /// Leaves a message for a teacher about an exam session; report is the score report or empty.
        /// </summary>
        public static bool CallTeacher(string teacherId, string classId, string message, string examId, string sessionCode, string report)
        {
            // true means ErrorCode 0 with a Result present; the content of Result is not checked.
            return PostFor<string>(HandleType.StudyPlanHandler, "CallTeacher", "teacherId", teacherId, "classId", classId,
                "message", message, "examId", examId, "sessionCode", sessionCode, "report", report) != null;
        }

        /// <summary>
        /// kind is "online", "exam" or a custom paper kind such as "EX". Empty when unknown.
        /// </summary>
        public static string GetExamName(string orgId, string examId, string kind)
        {
            // A failed call or a missing Result gives default(string), which the ?? turns into an
            // empty string.
            return PostFor<string>(HandleType.ExamHandler, "GetExamName", "orgId", orgId, "examId", examId, "kind", kind) ?? string.Empty;
        }

        /// <summary>
        /// Posts an action with its fields given as name, value, name, value... and returns the
        /// reply's "Result": as sent for a string, otherwise read from JSON. A non-zero ErrorCode or
        /// a missing Result gives default(T).
        /// </summary>
        private static T PostFor<T>(HandleType handle, string action, params object[] fields)
        {
            // The same case-insensitive dictionary the hand-written methods use, so WebPost's
            // added fields behave the same way.
            var dic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Walks the fields two at a time, so a trailing value without a partner is dropped.
            // For example ("paperId", "P1", "score", 0.5) adds paperId=P1 and score=0.5.
            for (int i = 0; i + 1 < fields.Length; i += 2)
            {
                // A name that is not a string throws InvalidCastException. A null value becomes an
                // empty string through Convert.ToString.
                CommHelper.SafeAdd(dic, (string)fields[i], Convert.ToString(fields[i + 1]));
            }
            // action and handle are added after the caller's pairs, so a pair using either name is
            // added first.
            CommHelper.SafeAdd(dic, "action", action);
            CommHelper.SafeAdd(dic, "handle", handle.ToString());

            Hashtable hashResult = WebPost(dic);

            // The ?? -1 default sends a reply without ErrorCode to the default(T) branch.
            var errorCode = Convert.ToInt32((hashResult["ErrorCode"] ?? -1).ToString());
            // Both checks give default(T), which is null for string and reference types, so the
            // bool wrappers above return false.
            if (errorCode != 0 || hashResult["Result"] == null)
            {
                return default(T);
            }
            string result = hashResult["Result"].ToString();
            // A string is returned as it arrived, so a JSON-looking Result reaches the caller
            // unparsed; any other type goes through JsonToObject.
            return typeof(T) == typeof(string) ? (T)(object)result : result.JsonToObject<T>();
        }
        #endregion

        #region private method

        /// <summary>
        /// The config is read lazily on the first request. Every WebPost and WebPostEval overload
        /// without a URL, and CheckEmail, get their URL here.
        /// </summary>
        private static string GetClientHandlerUrl()
        {
            if (string.IsNullOrEmpty(_clientHandleUrl))
            {
                _clientHandleUrl = CommHelper.ReadAppConfig("handlers", "ClientHandler");
            }
            return _clientHandleUrl;
        }

        /// <summary>
        /// 获取系统消息
        /// </summary>
        /// <returns></returns>
        public static Hashtable GetPushNotice()
        {
            Dictionary<string, string> dic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            CommHelper.SafeAdd(dic, "action", "GetPushNotice");
            CommHelper.SafeAdd(dic, "handle", HandleType.CommHandler.ToString());
            Hashtable hashResult = WebPost(dic);

            // The whole reply table is returned on success, so callers can read any field and not
            // only Result; failure gives null.
            var errorCode = Convert.ToInt32(hashResult["ErrorCode"].ToString());
            if (errorCode == (int)ErrorCodeType.NoError)
            {
                return hashResult;
            }

            return null;
        }

        /// <summary>
        /// 添加反馈信息
        /// </summary>
        /// <returns></returns>
        public static void AddFeedBack(string username, string content)
        {
            // Only the content and the user name are filled on the model before it is serialized.
            Feedback model = new Feedback();
            model.ContentText = content;
            model.UserName = username;

            Dictionary<string, string> dic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            CommHelper.SafeAdd(dic, "action", "AddFeedback");
            CommHelper.SafeAdd(dic, "handle", HandleType.FeedbackHandler.ToString());
            // The Feedback model is sent as JSON under fbModel. The reply, including any error
            // code, is dropped.
            CommHelper.SafeAdd(dic, "fbModel", SerializeHelper.ToJSON(model));
            WebPost(dic);
        }

        public static ScoresRanking GetScoresRanking(string userName)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            CommHelper.SafeAdd(dic, "action", "GetScoresRanking");
            CommHelper.SafeAdd(dic, "handle", HandleType.CommHandler.ToString());
            CommHelper.SafeAdd(dic, "userName", userName);
            Hashtable hashResult = WebPost(dic);

            var errorCode = Convert.ToInt32((hashResult["ErrorCode"] ?? -1).ToString());
            if (errorCode == 0)
            {
                // The ranking comes from a ScoresRanking field of the reply, not from Result.
                var result = hashResult["ScoresRanking"].ToString().JsonToObject<ScoresRanking>();
                return result;
            }
            return null;
        }


        public static ExamPaper GetFastExamPaper()
        {
            Dictionary<string, string> dic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            CommHelper.SafeAdd(dic, "action", "GetFastExamPaper");
            CommHelper.SafeAdd(dic, "handle", HandleType.ExamHandler.ToString());

            Hashtable hashResult = WebPost(dic);

            var errorCode = Convert.ToInt32((hashResult["ErrorCode"] ?? -1).ToString());
            if (errorCode == 0)
            {
                // The paper is parsed from Result; failure gives null.
                var result = hashResult["Result"].ToString().JsonToObject<ExamPaper>();
                return result;
            }
            return null;
        }

        public static UserDynamic GetUserDynamic()
        {
            Dictionary<string, string> dic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // The action name differs from the method name, and the data comes from the
            // AWeekGotTalent field of the reply.
            CommHelper.SafeAdd(dic, "action", "GetAWeekGotTalent");
            CommHelper.SafeAdd(dic, "handle", HandleType.CommHandler.ToString());

            Hashtable hashResult = WebPost(dic);

            var errorCode = Convert.ToInt32((hashResult["ErrorCode"] ?? -1).ToString());
            if (errorCode == 0)
            {
                var result = hashResult["AWeekGotTalent"].ToString().JsonToObject<UserDynamic>();
                return result;
            }
            return null;
        }

        public static List<UserDynamic> GetExamOthers(string paperId, string userName)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            CommHelper.SafeAdd(dic, "action", "GetExamOthers");
            CommHelper.SafeAdd(dic, "paperId", paperId);
            CommHelper.SafeAdd(dic, "userName", userName);
            CommHelper.SafeAdd(dic, "handle", HandleType.CommHandler.ToString());

            Hashtable hashResult = WebPost(dic);

            var errorCode = Convert.ToInt32((hashResult["ErrorCode"] ?? -1).ToString());
            if (errorCode == 0)
            {
                // Read from the ExamOthers field; failure gives null rather than an empty list.
                var result = hashResult["ExamOthers"].ToString().JsonToObject<List<UserDynamic>>();
                return result;
            }
            return null;
        }


        public static List<StudyPlan> GetStudyTaskList(StudyTaskQueryOption option)
        {
            var strOption = option.ToJSON();
            var dic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            CommHelper.SafeAdd(dic, "action", "GetStudyTaskList");
            CommHelper.SafeAdd(dic, "option", strOption);
            CommHelper.SafeAdd(dic, "handle", HandleType.StudyPlanHandler.ToString());

            Hashtable hashResult = WebPost(dic);

            var errorCode = Convert.ToInt32((hashResult["ErrorCode"] ?? -1).ToString());
            if (errorCode == 0)
            {
                var result = hashResult["Result"].ToString().JsonToObject<List<StudyPlan>>();
                return result;
            }
            // Returns null on failure, unlike the exam and record lists above, which return empty
            // lists.
            return null;
        }

        public static StudyTask GetStudyDetail(int taskID)
        {
            var dic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            CommHelper.SafeAdd(dic, "action", "GetStudyDetail");
            // taskID is sent as decimal text; the task is parsed from Result.
            CommHelper.SafeAdd(dic, "taskID", taskID.ToString());
            CommHelper.SafeAdd(dic, "handle", HandleType.StudyPlanHandler.ToString());

            Hashtable hashResult = WebPost(dic);

            var errorCode = Convert.ToInt32((hashResult["ErrorCode"] ?? -1).ToString());
            if (errorCode == 0)
            {
                var result = hashResult["Result"].ToString().JsonToObject<StudyTask>();
                return result;
            }
            return null;
        }

        /// <summary>
        /// 拓题库打分
        /// </summary>
        /// <param name="topicId"></param>
        /// <param name="fileName"></param>
        /// <param name="pInScore"></param>
        /// <returns></returns>
        public static float[] UpdateScore(string topicId, string fileName, float[] pInScore)
        {
            // The incoming scores travel as a JSON array under pInScore.
            var strPInScore = pInScore.ToJSON();

            var dic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            CommHelper.SafeAdd(dic, "action", "UpdateScore");
            CommHelper.SafeAdd(dic, "topicId", topicId);
            CommHelper.SafeAdd(dic, "fileName", fileName);
            CommHelper.SafeAdd(dic, "pInScore", strPInScore);
            CommHelper.SafeAdd(dic, "handle", HandleType.EvaluateHandler.ToString());

            // WebPostEval is called without files: there is no retry dialog, and a network failure
            // arrives as NetError.
            Hashtable hashResult = WebPostEval(dic, null);

            var errorCode = Convert.ToInt32((hashResult["ErrorCode"] ?? -1).ToString());
            // There are three outcomes: null for NetError, the parsed array on success, and for
            // any other code an array of eight zeros.
            if (errorCode == (int)ErrorCodeType.NetError)
            {
                return null;
            }
            if (errorCode == 0)
            {
                var result = hashResult["Result"].ToString().JsonToObject<float[]>();
                return result;
            }
            return new float[8];
        }

        /// <summary>
        /// 获得服务器动态配置文件
        /// </summary>
        /// <param name="configUrl"></param>
        /// <returns></returns>
        public static string GetServerAppConfig(string configUrl)
        {
            try
            {
                // WebGet handles network failures itself and returns an empty string; this catch
                // covers anything it still throws, with the same empty result.
                return WebGet(configUrl, new Dictionary<string, string>());
            }
            catch (Exception ex)
            {
                Log.Error("DoRequest::GetServerAppConfig : ", ex);
            }
            return string.Empty;
        }

        public static string UpOnline(string resPackageId, int examType, int methodType)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // method carries methodType. The method returns an empty string for every reply, so
            // callers get no outcome from it.
            CommHelper.SafeAdd(dic, "action", "UpOnline");
            CommHelper.SafeAdd(dic, "resPackageId", resPackageId);
            CommHelper.SafeAdd(dic, "examType", examType.ToString());
            CommHelper.SafeAdd(dic, "method", methodType.ToString());
            CommHelper.SafeAdd(dic, "handle", HandleType.ExamHandler.ToString());

            Hashtable hashResult = WebPost(dic);
            var errorCode = Convert.ToInt32((hashResult["ErrorCode"] ?? -1).ToString());

            //整个请求过程中出现异常都不返回异常提示
            return string.Empty;
        }

        /// <summary>
        /// Runs on every parsed reply inside the try blocks of WebPost and WebPostEval. ErrorCode
        /// 1051 shows a login-timeout message and 1052 a logged-in-elsewhere message, each followed
        /// by closing the client; any other code returns at once. A reply without ErrorCode makes
        /// ToString throw, and the caller's catch turns that into 9999.
        /// </summary>
        private static void Validate(Hashtable hashResult)
        {
            String errorInfo = string.Empty;
            if (1051.ToString().Equals(hashResult["ErrorCode"].ToString()))
                errorInfo = "对不起，登录超时，请重新登录！\r\n点击【确定】关闭客户端";

            else if (1052.ToString().Equals(hashResult["ErrorCode"].ToString()))
                errorInfo = "您的账号已在其他位置登录，点击【确定】将关闭客户端。\r\n再次登录后软件可恢复正常使用。";

            else
                return;

            MyMessageBox myMessageBox = null;
            // Invoke runs the dialog on the UI thread and blocks until it closes, so KillSelf runs
            // only after the user presses OK.
            System.Windows.Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                myMessageBox = new MyMessageBox(errorInfo, "网络提示", MyMessageBoxButtons.Ok);
                myMessageBox.Owner = NoticeProxy.GetInstance().Shell;
                myMessageBox.ShowDialog();
            }));
            App.KillSelf();
        }

        /// <summary>
        /// GET used for templates and server config. It returns the body on success. On failure it
        /// shows the same retry dialog as WebPost, and Retry makes a nested call. A dialog closed
        /// by AutoClose returns an empty string. Cancel, or a failure while another dialog is
        /// already open, calls App.KillSelf and returns an empty string.
        /// </summary>
        private static string WebGet(string url, Dictionary<string, string> parms)
        {
            try
            {
                // Success clears the retry counter that WebGet shares with WebPost and
                // WebPostEval.
                var reply = WebUtil.DoGet(url, parms);
                _webRetryCount = 0;
                return reply;
            }
            catch (Exception ex)
            {
                // The message asks the user to check the cable or wireless connection, to press
                // Retry once it works, and says that Cancel closes the client.
                String errorInfo = "您好，您的网络连接出现了问题。" + "\r\n\r\n" +
                                    "请让家长或老师检查一下网线是否插好或者无线网络是否正常连接。" + "\r\n" +
                                    "网络恢复连接后，请再点击【重试】，点击【取消】关闭客户端。";
                if (_webRetryCount < 0)
                {
                    _webRetryCount++;

                    Log.ErrorFormat("UserRequest::WebGet : get failed retry again:{0} time. url is: {1}, exception is:{2}", _webRetryCount, url, ex.Message);
                    return WebGet(url, parms);
                }

                //清空进度框的等待进程
                App.KillWaitProcess();
                if (!_isShowMessageBox)
                {
                    MyMessageBox myMessageBox = null;
                    _isShowMessageBox = true; //防止连续弹出
                    // Invoke blocks this thread until the dialog closes, so myMessageBox and its
                    // Result are set when they are read below.
                    Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        myMessageBox = new MyMessageBox(errorInfo, "网络提示", MyMessageBoxButtons.RetryCancel);
                        myMessageBox.Owner = NoticeProxy.GetInstance().Shell;
                        myMessageBox.ShowDialog();
                    }));
                    // Cancel leaves the flag set, and the client is closed below.
                    if (myMessageBox.Result == MessageBoxResults.Yes)
                    {
                        _isShowMessageBox = false;//防止连续弹出
                        Log.Error("UserRequest::WebPost : Retry Submit...");
                        // A retry is a nested call, so each Retry press adds a stack frame until a
                        // GET succeeds or the user cancels.
                        return WebGet(url, parms);
                    }
                    else if (myMessageBox.Result == MessageBoxResults.AutoClose)//自动登录成功后,弹出窗口自动关闭
                    {
                        // As in WebPost, the request failed and the client keeps running.
                        _isShowMessageBox = false;//防止连续弹出
                        return String.Empty;
                    }
                }

                _webRetryCount = 0;
                App.KillSelf();

                // Logged after KillSelf, together with the message text and the exception.
                Log.ErrorFormat("UserRequest::WebPost : {0},{1}", errorInfo, ex);
                return String.Empty;
            }
        }

        /// <summary>
        /// These overloads only resolve the handler URL and pass the call on. They all end in the
        /// three-argument WebPost or WebPostEval, which add the shared fields and sign the request.
        /// </summary>
        private static Hashtable WebPost(Dictionary<string, string> parms)
        {
            var url = GetClientHandlerUrl();
            return WebPost(url, parms);
        }

        private static Hashtable WebPost(Dictionary<string, string> parms, IDictionary<string, FileItem> fileItems)
        {
            var url = GetClientHandlerUrl();

            return WebPost(url, parms, fileItems);
        }

        private static Hashtable WebPostEval(Dictionary<string, string> parms, IDictionary<string, FileItem> fileItems)
        {
            var url = GetClientHandlerUrl();

            return WebPostEval(url, parms, fileItems);
        }

        private static Hashtable WebPost(string url, Dictionary<string, string> parms)
        {
            // Null file items make the final WebPost send a plain form without an upload.
            return WebPost(url, parms, null);
        }

        /// <summary>
        /// Sends one request and returns a table with ErrorCode set on every path: the server's
        /// reply once it passes Validate, NetError with the network message after a WebException,
        /// or 9999 with an empty Result after any other exception. A WebException can open the
        /// retry dialog, and Cancel closes the client.
        /// </summary>
        private static Hashtable WebPost(string url, IDictionary<string, string> parms, IDictionary<string, FileItem> fileItems)
        {
            var hashResult = new Hashtable();

            try
            {
                var userName = string.Empty;

                // These product and machine fields go into the caller's dictionary on every
                // request, signed in or not.
                CommHelper.SafeAdd(parms, "productId", ProductInfo.ProductId.ToString());
                CommHelper.SafeAdd(parms, "productUid", ProductInfo.ProductUid);
                CommHelper.SafeAdd(parms, "machineCode", CommHelper.GetMachineCode());
                CommHelper.SafeAdd(parms, "clientUnique", GlobalVar.ClientUnique);

                // Signing starts only once a user with a non-empty name is stored; before that,
                // requests carry just the product and machine fields.
                if( GlobalVar.UserInfo != null
                    && !string.IsNullOrEmpty(GlobalVar.UserInfo.UserName) )
                {
                    userName = GlobalVar.UserInfo == null ? "" : GlobalVar.UserInfo.UserName;
                    CommHelper.SafeAdd(parms, "userId", userName);
                    CommHelper.SafeAdd(parms, "userName", userName);

                    // datetime is the current time as a UTC Windows file time, the count of
                    // 100-nanosecond ticks since 1601, written as a decimal number.
                    string datetime = DateTime.Now.ToFileTimeUtc().ToString();
                    // A fresh GUID with each hyphen replaced by e, so uid is 36 letters and digits
                    // and differs on every request.
                    string uid = Guid.NewGuid().ToString().Replace("-", "e");
                    CommHelper.SafeAdd(parms, "uid", uid);
                    CommHelper.SafeAdd(parms, "datetime", datetime);
                    CommHelper.SafeAdd(parms, "clientKey", GlobalVar.ClientKey);

                    // The hash key is built from the same user name, uid, client key and datetime
                    // that are sent next to it, so those four must not change between here and the
                    // post.
                    CommHelper.SafeAdd(parms, "hashKey", CommHelper.CreateHashKey(userName, uid, GlobalVar.ClientKey, datetime));
                }

                var reply = string.Empty;
                // With file items, the upload overload of DoPost is used; otherwise the plain form
                // overload.
                if (fileItems != null)
                    reply = WebUtil.DoPost(url, parms, fileItems);
                else
                    reply = WebUtil.DoPost(url, parms);

                // A null parse result is turned into an exception, so it ends in the 9999 branch
                // below.
                hashResult = reply.JsonToObject<Hashtable>();
                if (hashResult == null)
                {
                    throw new Exception("hashResult is null");
                }
                // Validate can close the client on a session code before anything is returned.
                Validate(hashResult);

                _webRetryCount = 0;
                return hashResult;
            }
            catch (Exception ex)
            {
                // Only a WebException reaches the dialog logic. Any other failure, including bad
                // JSON or a reply without ErrorCode, gets 9999.
                if (ex is System.Net.WebException)
                {
                    String errorInfo = "您好，您的网络连接出现了问题。" + "\r\n\r\n" +
                                        "请让家长或老师检查一下网线是否插好或者无线网络是否正常连接。" + "\r\n" +
                                        "网络恢复连接后，请再点击【重试】，点击【取消】关闭客户端。";
                    if (_webRetryCount < 0)
                    {
                        _webRetryCount++;

                        Log.ErrorFormat("UserRequest::WebPost : get failed retry again:{0} time. url is: {1}, exception is:{2}", _webRetryCount, url, ex.Message);
                        return WebPost(url, parms, fileItems);
                    }

                    // With no dialog open, this request opens one; otherwise the else branch below
                    // returns NetError at once without prompting.
                    if (!_isShowMessageBox)
                    {
                        MyMessageBox myMessageBox = null;
                        _isShowMessageBox = true; //防止连续弹出
                        // Dispatcher.Invoke blocks until the dialog closes, so its Result is ready
                        // on the next line.
                        Application.Current.Dispatcher.Invoke((Action)(() =>
                        {
                            myMessageBox = new MyMessageBox(errorInfo, "网络提示", MyMessageBoxButtons.RetryCancel);
                            myMessageBox.Owner = NoticeProxy.GetInstance().Shell;
                            myMessageBox.ShowDialog();
                        }));
                        if (myMessageBox.Result == MessageBoxResults.Yes)
                        {
                            _isShowMessageBox = false;//防止连续弹出
                            Log.Error("UserRequest::WebPost : Retry Submit...");
                            // Retry resends the same parms and file items in a nested call, and
                            // the shared and signing fields are passed to SafeAdd again.
                            return WebPost(url, parms, fileItems);
                        }
                        else if (myMessageBox.Result == MessageBoxResults.AutoClose)//自动登录成功后,弹出窗口自动关闭
                        {
                            // The request was not resent, so AutoClose reports NetError with the
                            // message text, as when another request's dialog is open.
                            _isShowMessageBox = false;//防止连续弹出
                            hashResult = hashResult ?? new Hashtable();
                            hashResult["ErrorCode"] = (int)ErrorCodeType.NetError;
                            hashResult["Result"] = errorInfo;
                            return hashResult;
                        }
                    }
                    //答案提交异常判断,需要返回错误代码、错误结果,提交数据库失败返回特定信息
                    else
                    {
                        hashResult = hashResult ?? new Hashtable();
                        hashResult["ErrorCode"] = (int)ErrorCodeType.NetError;
                        hashResult["Result"] = errorInfo;
                        return hashResult;
                    }

                    // Reached when the dialog returned neither Retry nor AutoClose. The counter is
                    // cleared and the client is told to close, and a NetError table is still built
                    // and returned.
                    _webRetryCount = 0;
                    hashResult = hashResult ?? new Hashtable();
                    App.KillSelf();

                    hashResult["ErrorCode"] = (int)ErrorCodeType.NetError;
                    hashResult["Result"] = errorInfo;

                    // Logged after KillSelf has been called, with the code, the message and the
                    // exception.
                    Log.ErrorFormat("UserRequest.WebPost: {0},{1},{2}", (int)ErrorCodeType.NetError, errorInfo, ex);
                    return hashResult;
                }

                _webRetryCount = 0;
                // hashResult may already hold the parsed reply if the exception came from
                // Validate, so only ErrorCode and Result are overwritten and any other reply
                // fields stay.
                hashResult = hashResult ?? new Hashtable();
                // 9999 marks a failure that was not a WebException, and Result is emptied so
                // callers do not parse stale content.
                hashResult["ErrorCode"] = 9999;
                hashResult["Result"] = string.Empty;

                Log.ErrorFormat("UserRequest.WebPost: {0},{1},{2}", 9999, 9999, ex);
                return hashResult;
            }
        }

        /// <summary>
        /// Builds the request and checks the reply like WebPost, but it sends no productUid, logs
        /// whether a client key is present, and answers a WebException with NetError directly,
        /// without a dialog and without closing the client.
        /// </summary>
        private static Hashtable WebPostEval(string url, IDictionary<string, string> parms, IDictionary<string, FileItem> fileItems)
        {
            var hashResult = new Hashtable();

            try
            {
                var userName = string.Empty;

                CommHelper.SafeAdd(parms, "productId", ProductInfo.ProductId.ToString());
                CommHelper.SafeAdd(parms, "machineCode", CommHelper.GetMachineCode());
                CommHelper.SafeAdd(parms, "clientUnique", GlobalVar.ClientUnique);

                if( GlobalVar.UserInfo != null
                    && !string.IsNullOrEmpty(GlobalVar.UserInfo.UserName) )
                {
                    userName = GlobalVar.UserInfo == null ? "" : GlobalVar.UserInfo.UserName;
                    CommHelper.SafeAdd(parms, "userId", userName);
                    CommHelper.SafeAdd(parms, "userName", userName);
                    string datetime = DateTime.Now.ToFileTimeUtc().ToString();
                    string uid = Guid.NewGuid().ToString().Replace("-", "e");
                    CommHelper.SafeAdd(parms, "uid", uid);
                    CommHelper.SafeAdd(parms, "datetime", datetime);
                    CommHelper.SafeAdd(parms, "clientKey", GlobalVar.ClientKey);
                    // Only *** or an empty string is written to the log, never the key itself.
                    Log.Debug("GlobalVar.ClientKey=" + (string.IsNullOrEmpty(GlobalVar.ClientKey) ? "" : "***"));
                    CommHelper.SafeAdd(parms, "hashKey", CommHelper.CreateHashKey(userName, uid, GlobalVar.ClientKey, datetime));
                }

                var reply = string.Empty;
                if (fileItems != null)
                    reply = WebUtil.DoPost(url, parms, fileItems);
                else
                    reply = WebUtil.DoPost(url, parms);

                // As in WebPost, a reply that parses to null is turned into an exception and ends
                // as 9999.
                hashResult = reply.JsonToObject<Hashtable>();
                if (hashResult == null)
                {
                    throw new Exception("hashResult is null");
                }
                Validate(hashResult);

                _webRetryCount = 0;
                return hashResult;
            }
            catch (Exception ex)
            {
                if (ex is System.Net.WebException)
                {
                    String errorInfo = "您好，您的网络连接出现了问题。" + "\r\n\r\n" +
                                        "请让家长或老师检查一下网线是否插好或者无线网络是否正常连接。" + "\r\n" +
                                        "网络恢复连接后，请再点击【重试】，点击【取消】关闭客户端。";
                    if (_webRetryCount < 0)
                    {
                        _webRetryCount++;

                        Log.ErrorFormat("UserRequest::WebPost : get failed retry again:{0} time. url is: {1}, exception is:{2}", _webRetryCount, url, ex.Message);
                        return WebPostEval(url, parms, fileItems);
                    }


                    _webRetryCount = 0;
                    hashResult = hashResult ?? new Hashtable();
                    // The caller gets NetError with the network message and decides what to do;
                    // the client keeps running.
                    hashResult["ErrorCode"] = (int)ErrorCodeType.NetError;
                    hashResult["Result"] = errorInfo;

                    Log.ErrorFormat("UserRequest.WebPost: {0},{1},{2}", (int)ErrorCodeType.NetError, errorInfo, ex);
                    return hashResult;
                }

                _webRetryCount = 0;
                hashResult = hashResult ?? new Hashtable();
                // As in WebPost, any failure other than a WebException becomes 9999 with an empty
                // Result, keeping any other fields of a reply that was already parsed.
                hashResult["ErrorCode"] = 9999;
                hashResult["Result"] = string.Empty;

                Log.ErrorFormat("UserRequest.WebPost: {0},{1},{2}", 9999, 9999, ex);
                return hashResult;
            }
        }
        #endregion
    }
}
