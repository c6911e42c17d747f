/*
 * Gives the client one static entry point for server-side work. Each method passes its arguments
 * to a DoRequest call and hands back that call's return value and out values as they come. Only a
 * few add anything on the way. The exam paper and exam topic list queries stamp
 * ProductInfo.ProductId onto the query option before sending it. Two resource list methods share
 * one DoRequest call and differ only by a boolean, and three online methods share another and
 * differ only by a trailing code of 0, 1 or 2. The class has no fields, so nothing is kept between
 * calls.
 */
#region using

using System.Collections;
using System.Collections.Generic;
using ElpSimWan.Model;
using ElpSimWan.Model.Engine;
using ElpSimWan.Model.Enum;
using EvaluateLib.Interface;

#endregion

namespace SimWanClient.mileFen.Dalrelio.Common
{
    public static class UserRequest
    {
        #region Login
        /// <summary>
        /// errorInfo is an out parameter, so DoRequest.Login must assign it on every return path,
        /// and it reaches the caller unchanged. This wrapper does not check the returned User.
        /// </summary>
        public static User Login(string userName, string password, out string errorInfo)
        {
            return DoRequest.Login(userName, password,out errorInfo);
        }
        #endregion  

        #region AddUser
        public static string AddUser(User user)
        {
            return DoRequest.AddUser(user);
        }
        #endregion  

        #region CheckUserName
        public static string CheckUserName(string username)
        {
            return DoRequest.CheckUserName(username);
        }
        #endregion

        #region CheckEmail
        public static string CheckEmail(string email)
        {
            return DoRequest.CheckEmail(email);
        }
        #endregion

        #region GetExamPaperList
        /// <summary>
        /// option is written to before the request is made, so a null option throws
        /// NullReferenceException here instead of reaching DoRequest.
        /// </summary>
        public static List<ExamPaper> GetExamPaperList(ExamPaperQueryOption option,out int recordCount)
        {
            // Any ProductID the caller set is replaced, so every paper list query goes out for
            // ProductInfo.ProductId.
            option.ProductID = ProductInfo.ProductId;
            return DoRequest.GetUserExamPaperList(option, out recordCount);
        }
        #endregion

        /// <summary>
        /// Passes true as the second DoRequest argument. GetUserAllResourceListStatus below makes
        /// the same call with false, and that flag is the only difference between the two.
        /// </summary>
        public static List<ResourcePackage> GetUserAllResourceList(ResourceQueryOption option)
        {
            return DoRequest.GetUserAllResourceList(option,true);
        }

        public static List<ResourcePackage> GetUserAllResourceListStatus(ResourceQueryOption option)
        {
            return DoRequest.GetUserAllResourceList(option,false);
        }

        public static ResourcePackage GetResPackage(ResourceQueryOption option)
        {
            return DoRequest.GetResPackage(option);
        }


        #region GetUserTopicList

        /// <summary>
        /// This does the same product stamping as GetExamPaperList, through the topic option's
        /// Productid property, and has the same need for a non-null option.
        /// </summary>
        public static List<ExamTopic> GetUserExamTopicList(ExamTopicQueryOption option, out int recordCount)
        {
            option.Productid = ProductInfo.ProductId;
            return DoRequest.GetUserExamTopicList(option, out recordCount);
        }

        #endregion
        #region GetExamRecordList
        /// <summary>
        /// recordCount is filled by DoRequest alongside the returned list, and it is not computed
        /// from that list here.
        /// </summary>
        public static List<PaperExamRecord> GetExamRecordList(PaperExamRecordQueryOption option,out int recordCount)
        {
            return DoRequest.GetExamRecordList(option, out recordCount);
        }
        #endregion

        #region GetTopicRecordList
        public static List<TopicExamRecord> GetTopicRecordList(TopicExamRecordQueryOption option, out int recordCount)
        {
            return DoRequest.GetTopicRecordList(option, out recordCount);
        }
        #endregion

        #region GetPaperContent
        /// <summary>
        /// serviceType and errorCode are out values that DoRequest.GetPaperContent assigns. They
        /// are passed back with no interpretation in this wrapper.
        /// </summary>
        public static string GetPaperContent(string paperId, string resPackageId, out int serviceType, out int errorCode)
        {
            return DoRequest.GetPaperContent(paperId, resPackageId,out serviceType,out errorCode);
        }
        #endregion

        #region GetTopicContent

        /// <summary>
        /// This has the same shape as GetPaperContent with topicType added. The enum value goes
        /// through to DoRequest as given.
        /// </summary>
        public static string GetTopicContent(string topicId, string resPackageId, EnumTopicType topicType, out int serviceType, out int errorCode)
        {
            return DoRequest.GetTopicContent(topicId, resPackageId,topicType,out serviceType,out errorCode);
        }

        #endregion

        public static string GetPaperTemplate(string templateName)
        {
            return DoRequest.GetPaperTemplate(templateName);
        }

        /// <summary>
        /// state is an out value that DoRequest assigns next to the returned ServicePool list.
        /// </summary>
        public static List<ServicePool> GetUserExamStatus(string userName, string resourceId, string resPackageId, out string state)
        {
            return DoRequest.GetUserExamStatus(userName, resourceId, resPackageId, out state);
        }

        #region CMCCPaper
        public static string SynLogin(string username, string password)
        {
            return DoRequest.SynLogin(username, password);
        }

        /// <summary>
        /// SynLogout takes no arguments, so whatever it acts on comes from inside DoRequest. This
        /// class has no fields to hold it.
        /// </summary>
        public static string SynLogout()
        {
            return DoRequest.SynLogout();
        }
        #endregion

        #region ValidateMachine

        public static bool ValidateMachine(string userName, string machineCode)
        {
            return DoRequest.ValidateMachine(userName, machineCode);
        }
        #endregion
        #region SaveUserInfoAndMachineInfo
        public static string AddUserInfoAndMachineInfo(User user)
        {
            return DoRequest.AddUserInfoAndMachineInfo(user);
        }

        /// <summary>
        /// All four parameters are strings and go in this exact order. Swapping two of them at a
        /// call site still compiles.
        /// </summary>
        public static bool UpdateRegisterInfo(string username, string realname, string mobile, string telephone)
        {
            return DoRequest.UpdateRegisterInfo(username, realname, mobile, telephone);
        }
        #endregion

        #region AddMachineCode
        /// <summary>
        /// msg is set by DoRequest.AddMachineCode and reaches the caller alongside the bool result.
        /// </summary>
        public static bool AddMachineCode(UserMachine userMachine,out string msg)
        {
            return DoRequest.AddMachineCode(userMachine, out msg);

        }
        #endregion
        #region GetExamRecord
        public static PaperExamRecord GetExamRecord(string recordId)
        {
            return DoRequest.GetExamRecord(recordId);
        }
        #endregion

        #region GetTopicExamRecord
        public static TopicExamRecord GetTopicExamRecord(string recordId)
        {
            return DoRequest.GetTopicExamRecord(recordId);
        }
        #endregion
        #region GetPushNotice

        public static Hashtable GetPushNotice()
        {
            return DoRequest.GetPushNotice();
        }

        #endregion
        #region SaveExamRecord

        /// <summary>
        /// The record and four strings go to DoRequest.SaveExamRecord in the same order. Since the
        /// four are all strings, a swapped argument still compiles. The Hashtable reply is returned
        /// without reading any key.
        /// </summary>
        public static Hashtable SaveExamRecord(PaperExamRecord paperExamRecored, string distFile, string partBppr, string partBTopicId, string evalLogDetail)
        {
            return DoRequest.SaveExamRecord(paperExamRecored, distFile, partBppr, partBTopicId, evalLogDetail);
        }
        #endregion
        #region SaveTopicRecord

        public static Hashtable SaveTopicRecord(TopicExamRecord topicExamRecored, string datzPath, string partBppr
            , string evalLogDetail)
        {
            return DoRequest.SaveTopicRecord(topicExamRecored, datzPath, partBppr, evalLogDetail);
        }
        #endregion

        #region SaveStudyTaskRecord

        /// <summary>
        /// This matches SaveTopicRecord except that studyTaskId sits between partBppr and
        /// evalLogDetail.
        /// </summary>
        public static Hashtable SaveStudyTaskRecord(TopicExamRecord topicExamRecored, string datzPath, string partBppr
            , int studyTaskId, string evalLogDetail)
        {
            return DoRequest.SaveStudyTaskRecord(topicExamRecored, datzPath, partBppr, studyTaskId, evalLogDetail);
        }
        #endregion
        #region Evaluate
        /// <summary>
        /// Returns DoRequest's OnEvalResultEventArgs object directly, so evaluation results come
        /// back from the call itself.
        /// </summary>
        public static OnEvalResultEventArgs Evaluate(EvalOptions evalOptions,string distFile)
        {
            return DoRequest.Evaluate(evalOptions, distFile);
        }
        #endregion

        #region AddFeedBack
        /// <summary>
        /// Returns void, so no result from DoRequest.AddFeedBack reaches the caller.
        /// </summary>
        public static void AddFeedBack(string username,string content)
        {
            DoRequest.AddFeedBack(username, content);
        }
        #endregion

        #region GetServerAppConfig
        public static string GetServerAppConfig(string configUrl)
        {
            return DoRequest.GetServerAppConfig(configUrl);
        }
        #endregion

        #region GetScoresRanking
        public static ScoresRanking GetScoresRanking(string userName)
        {
            return DoRequest.GetScoresRanking(userName);
        }
        #endregion
        #region GetUserDynamic
        public static UserDynamic GetUserDynamic()
        {
            return DoRequest.GetUserDynamic();
        }
        #endregion

        #region GetExamOthers
        public static List<UserDynamic> GetExamOthers(string paperId, string userName)
        {
            return DoRequest.GetExamOthers(paperId, userName);
        }
        #endregion

        #region GetStudyTaskList
        public static List<StudyPlan> GetStudyTaskList(StudyTaskQueryOption option)
        {
            return DoRequest.GetStudyTaskList(option);
        }
        #endregion
        #region UpdateScore
        /// <summary>
        /// An array is a reference type, so DoRequest receives the caller's pInScore object itself.
        /// The returned float array is whatever DoRequest.UpOnline... DoRequest.UpdateScore gives
        /// back.
        /// </summary>
        public static float[] UpdateScore(string topicId, string fileName, float[] pInScore)
        {
            return DoRequest.UpdateScore(topicId, fileName, pInScore);
        }

        #endregion

        #region GetFastExamPaper
        public static ExamPaper GetFastExamPaper()
        {
            return DoRequest.GetFastExamPaper();
        }
        #endregion

        #region GetStudyDetail
        public static StudyTask GetStudyDetail(int taskID)
        {
            return DoRequest.GetStudyDetail(taskID);
        }
        #endregion

        /// <summary>
        /// Callers choose among the three UpOnline behaviours by which wrapper they call: 0 here, 1
        /// in UpOnlinePause and 2 in UpOnlineReset. They never pass the code themselves.
        /// </summary>
        public static string UpOnline(string resPackageId,int examType)
        {
            return DoRequest.UpOnline(resPackageId, examType, 0);
        }

        public static string UpOnlinePause(string resPackageId, int examType)
        {
            return DoRequest.UpOnline(resPackageId, examType,1);
        }

        public static string UpOnlineReset(string resPackageId, int examType)
        {
            return DoRequest.UpOnline(resPackageId, examType,2);
        }

        public static List<TopicType> GetAllTopicTypeList()
        {
            return DoRequest.GetAllTopicTypeList();
        }

        /// <summary>
        /// Forwards to DoRequest.DeleteUserResPackage with the same three arguments in the same
        /// order.
        /// </summary>
        public static bool DeleteUserExamStatus(string userName,string resPackageId,int examType)
        {
            return DoRequest.DeleteUserResPackage(userName, resPackageId, examType);
        }

        /// <summary>
        /// retryCount and error are both out values assigned by DoRequest and returned next to the
        /// StudyCard.
        /// </summary>
        public static StudyCard SubscribeByStudyCode(string userName, string studyCode, string validateCode,out int retryCount,out int error)
        {

             return DoRequest.SubscribeByStudyCode(userName, studyCode, validateCode, out retryCount, out error);
        }

        public static ValidateCodeModel GetValidateCode(string userName)
        {
            return DoRequest.GetValidateCode(userName);
        }

        #region 学习跟踪
        public static bool InstExamResult(string paperId, string paperName, string userCode, int examType)
        {
            return DoRequest.InstExamResult(paperId, paperName, userCode, examType);
        }

        /// <summary>
        /// speakRecord is typed object, so any value compiles here. The List&lt;int&gt; returned
        /// has the same type that InstEvalDetail takes as speakDetailIds.
        /// </summary>
        public static List<int> InstStuSpeakDetail(object speakRecord)
        {
            return DoRequest.InstStuSpeakDetail(speakRecord);
        }

        /// <summary>
        /// The id list and score list go through as two separate arguments. No pairing between them
        /// happens in this wrapper.
        /// </summary>
        public static bool InstEvalDetail(List<int> speakDetailIds, List<double> scores)
        {
            return DoRequest.InstEvalDetail(speakDetailIds, scores);
        }

        /// <summary>
        /// isFirst, isLock and isClass are all ints passed in this order, so a swapped flag still
        /// compiles.
        /// </summary>
        public static bool LockResultClass(string userCode, string examId, string sessionCode, int isFirst, int isLock, int isClass)
        {
            return DoRequest.LockResultClass(userCode, examId, sessionCode, isFirst, isLock, isClass);
        }

        public static SchedulePaper GetSchedulePaper(string examId, int serviceType, string classId)
        {
            return DoRequest.GetSchedulePaper(examId, serviceType, classId);
        }

        /// <summary>
        /// serviceType is a plain int here, while GetTeacherGuidance and GetTeacherGuidanceById
        /// take the ServiceType enum.
        /// </summary>
        public static List<string> GetSchedule(int serviceType, string examId, string sessionCode)
        {
            return DoRequest.GetSchedule(serviceType, examId, sessionCode);
        }

        public static List<string> GetTeacherGuidance(ServiceType serviceType, string id, string sessionCode, string classId)
        {
            return DoRequest.GetTeacherGuidance(serviceType, id, sessionCode, classId);
        }

        public static TeacherGuidance GetTeacherGuidanceById(ServiceType serviceType, string id, string sessionCode, string teacherId)
        {
            return DoRequest.GetTeacherGuidanceById(serviceType, id, sessionCode, teacherId);
        }

        /// <summary>
        /// sessionCode is an int in this method, whereas the other sessionCode parameters in this
        /// region are strings.
        /// </summary>
        public static bool RefreshTeacherMes(string examId, int examType, string userCode, int sessionCode)
        {
            return DoRequest.RefreshTeacherMes(examId, examType, userCode, sessionCode);
        }

        public static List<string> GetVideoClass(string paperId)
        {
            return DoRequest.GetVideoClass(paperId);
        }

        public static List<Teacher> GetTeacherList()
        {
            return DoRequest.GetTeacherList();
        }

        /// <summary>
        /// All six parameters are strings forwarded in the same order, so their positions at the
        /// call site must match this signature.
        /// </summary>
        public static bool CallTeacher(string teacherId, string classId, string message, string examId, string sessionCode, string report)
        {
            return DoRequest.CallTeacher(teacherId, classId, message, examId, sessionCode, report);
        }
        #endregion
    }
}
