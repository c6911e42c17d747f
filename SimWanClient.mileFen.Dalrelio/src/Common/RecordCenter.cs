/*
 * Holds the state of one exam attempt: the open paper and resource package, the answer record used
 * for the report, folders for temporary and recorded audio, and the question numbering shown in
 * the interface. CreateNew builds a fresh instance with new time-stamped folders and makes it the
 * shared current one, which GetCurrent and SetCurrent read and replace under a lock. GetPaperInfo
 * loads the paper and seeds ClientRecordDetail with each section's questions, and SaveAnswer then
 * overwrites or merges the user's answers into that same record. FromExamRecord goes the other
 * way, turning a server exam record back into an instance for the history and result pages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ElpSimWan.Model;
using ElpSimWan.Model.PaperInfos;
using ElpSimWan.Model.Engine;
using SimUtils;
using SimWanClient.mileFen.Dalrelio.CommPage.report;

namespace SimWanClient.mileFen.Dalrelio.Common
{
    /// <summary>
    /// 记录中心,包含用户历史记录或者模考数据的信息，创建解析报告或者保存历史记录
    /// </summary>
    public class RecordCenter
    {
        #region 静态构造函数
        /// <summary>
        /// Shared instance; CreateNew assigns it directly, while GetCurrent and SetCurrent go
        /// through Locker.
        /// </summary>
        private static RecordCenter _currentInstance;

        /// <summary>
        /// Guards the reads and writes of the shared instance in GetCurrent and SetCurrent.
        /// </summary>
        private static readonly object Locker = new Object();

        /// <summary>
        /// 表示用户是否在点评模式，true是，false否，用于判断题目是否要加入红叉
        /// </summary>
        public bool IsComment { get; set; }

        /// <summary>
        /// 用户是否模拟检查了之前做的题目
        /// </summary>
        public bool IsSimCheckAns { get; set; }

        /// <summary>
        /// 表示用户是否在模考试听模式，true是，false否
        /// </summary>
        public bool IsInAudition { get; set; }

        /// <summary>
        /// 操作题目列表，保存界面题目显示的序号
        /// </summary>
        public List<QuestionNumber> QuestionList { get; set; }

        /// <summary>
        /// Answer record for the three sections; CreateNew gives it an empty record and
        /// FromExamRecord one parsed from the server, and GetPaperInfo and SaveAnswer write into
        /// its section records.
        /// </summary>
        private ClientRecordDetail _clientRecordDetail;

        /// <summary>
        /// 正在做答的试卷的Id
        /// </summary>
        public string _currentPaperId;

        /// <summary>
        /// Backs the PaperId alias further down; GetPaperInfo and ResetPaperInfo use it to locate
        /// the paper.
        /// </summary>
        public string CurrentPaperId
        {
            get
            {
                return this._currentPaperId;
            }
            set
            {
                this._currentPaperId = value;
            }
        }

        /// <summary>
        /// 当前试卷所在的资源包的Id
        /// </summary>
        public string CurrentResPackageId { get; set; }

        /// <summary>
        /// 当前试卷所在的资源包的名字
        /// </summary>
        public string CurrentResPackageName { get; set; }

        /// <summary>
        /// 生成录音 临时文件夹
        /// </summary>
        public string TempFilePath { get; set; }

        /// <summary>
        /// 录音文件临时保存的位置
        /// </summary>
        public string UserRecordPath { get; set; }

        /// <summary>
        /// 录音文件临时保存的位置(相对路径)
        /// </summary>
        public string RelativePath { get; set; }
        
        /// <summary>
        /// 当前所在考试界面的类型，用户最后按暂停返回然后不做而退出界面的时候，
        /// 用于判断退出程序时是要重置数据中的录音文件地址还是使其恢复使用默认路径
        /// </summary>
        public ExamType CurrentExamType { get; set; }

        /// <summary>
        /// 考试类型
        /// </summary>
        public ExamKindType ExamKind { get; set; }

        /// <summary>
        /// 学习任务的Id
        /// </summary>
        public string StudyTaskId { get; set; }

        /// <summary>
        /// 生成报告成功后的记录ID
        /// </summary>
        public string HistoryId { get; set; }

        /// <summary>
        /// 标记考试是否因为时间结束
        /// </summary>
        public bool IsTimeOver { get; set; }

        /// <summary>
        /// 试卷信息
        /// </summary>
        public PaperInfoDalrelio CurrentPaper { get; set; }

        /// <summary>
        /// TTS配置信息
        /// </summary>
        public TTSSentenses TtsJson { get; set; }

        /// <summary>
        /// 是否需要生成报告，否则做题中的报告是永久存在的
        /// </summary>
        public bool? IsCurrentReport { get; set; }

        /// <summary>
        /// 播放界面会计算这个变量
        /// </summary>
        public int QuestionIndex { get; set; }

        public ClientRecordDetail ClientRecordDetail
        {
            get
            {
                return _clientRecordDetail;
            }
            set
            {
                _clientRecordDetail = value;
            }
        }

        /// <summary>
        /// 试卷名称
        /// </summary>
        public string ShowPaperName { get; set; }

        public string RecordCenterId { get; set; }

        public string ExamRecordId { get; set; }

        public string ExamRecordUrl { get; set; }

        /// <summary>
        /// 个人记录的名称，包含时间
        /// </summary>
        public string RecordName { get; set; }

        /// <summary>
        /// 试卷名称
        /// </summary>
        public string PaperName { get; set; }

        /// <summary>
        /// 保存做题记录
        /// </summary>
        /// <param name="recordType">记录类型</param>
        /// <param name="detail">题目记录</param>
        public void SaveAnswer(RecordDetailType recordType, SpeakRecordDetail detail)
        {
            switch (recordType)
            {
                // Read-aloud and retelling hold a single detail, so each save overwrites the
                // previous one. The scenes save as Speak, RolePlayingScore and SpeakAnswer.
                case RecordDetailType.Speak:
                case RecordDetailType.SpeakReadPassage:
                    ClientRecordDetail.SpeakReadRecord.Detail = detail;
                    break;
                case RecordDetailType.RolePlayingScore:
                case RecordDetailType.SpeakSimulateConversation:
                    //检查列表中是否已经有这个序号的题，如果有，则将这条记录进行更新，否则将记录添加进去
                    List<SpeakRecordDetail> answerDetailsList = ClientRecordDetail.SpeakResponseRecord.Detail;
                    // Matching is by Index only, so a second answer to the same role-play question
                    // replaces the first in place and keeps its position in the list, while a new
                    // Index is appended at the end.
                    if (answerDetailsList.Any((p) => p.Index == detail.Index))
                    {
                        SpeakRecordDetail questionDetail = answerDetailsList.First((p) => p.Index == detail.Index);
                        if (questionDetail != null)
                        {
                            //更新
                            answerDetailsList[answerDetailsList.IndexOf(questionDetail)] = detail;
                        }
                    }
                    else
                    {
                        answerDetailsList.Add(detail);
                    }
                    break;
                case RecordDetailType.SpeakAnswer:
                case RecordDetailType.SpeakLookAndOralTest:
                    ClientRecordDetail.SpeakTopicRecord.Detail = detail;
                    break;
            }
        }

        /// <summary>
        /// 向记录局部变量中添加题号列表
        /// </summary>
        public void AddQuestionNum(int questionNum, string sceneName, int actorIndex)
        {
            // A question number already in the list is ignored, so repeated calls while revisiting
            // a scene add nothing; the title is the number plus a dot, e.g. 3 gives "3.".
            if (!QuestionList.Any((p) => p.QuestionNum == questionNum))
            {
                QuestionNumber item = new QuestionNumber
                {
                    QuestionNum = questionNum,
                    Title = questionNum + ".",
                    SceneName = sceneName,
                    ActorIndex = actorIndex
                };
                QuestionList.Add(item);
            }
        }

        /// <summary>
        /// 向记录局部变量中添加标题号列表
        /// </summary>
        /// <param name="partIndex">标题号索引(上半、下半)</param>
        public void AddPartNum(int partIndex, string sceneName)
        {
            string result = string.Empty;
            // The first header for a part index gets the Chinese numeral for partIndex + 1 (index
            // 0 gives the numeral for one); later headers for the same part get an underline
            // placeholder instead of repeating the numeral.
            if (QuestionList.Any((p) => p.PartIndex == partIndex))
            {
                result = "______";
            }
            else
            {
                result = CommHelper.NumToStrCn(partIndex + 1);
            }
            // One header per scene: a scene that already has any entry, header or question, gets
            // no new header. QuestionNum -1 marks the entry as a header rather than a question.
            if (!QuestionList.Any((p) => p.SceneName == sceneName))
            {
                QuestionNumber item = new QuestionNumber
                {
                    QuestionNum = -1,
                    Title = result,
                    SceneName = sceneName,
                    PartIndex = partIndex,
                    ActorIndex = 0
                };
                QuestionList.Add(item);
            }
        }

        /// <summary>
        /// 获取记录的试卷
        /// </summary>
        public PaperInfoDalrelio GetPaperInfo()
        {
            // ServiceType is copied from the loader's out value before the null check, so it is
            // updated even when no paper is returned.
            int serviceType = -1;
            //如果是正常考试，则每次取的时候，就会从磁盘上加载一份新的出来
            var result = ResourceUtil.GetPaperInfo(this.CurrentPaperId, this.CurrentResPackageId, CurrentExamType, out serviceType);
            ServiceType = serviceType;
            if (result == null)
                return null;
            var clientRecord = this.ClientRecordDetail;
            // Each section present in the paper sets its section record's topic id and seeds the
            // detail from the paper; sections absent from the paper leave the record as it was.
            // Topic ids must parse as integers, or int.Parse throws.
            if (result.ReadPassage != null)
            {
                clientRecord.SpeakReadRecord.TopicId = result.ReadPassage.TopicId;
                clientRecord.SpeakReadRecord.Detail = new SpeakRecordDetail
                {
                    Index = int.Parse(result.ReadPassage.TopicInfos[0].Id),
                    Question = result.ReadPassage.TopicInfos[0].LengthyWriting,
                    AnswerAudio = result.ReadPassage.TopicInfos[0].Video
                };
            }
            if (result.RolePlays != null)
            {
                clientRecord.SpeakResponseRecord.TopicId = result.RolePlays.TopicId;
                // The first role-play entry supplies only the shared video; the questions follow
                // at entries 1 to 8, so TopicInfos needs at least nine entries.
                clientRecord.SpeakResponseRecord.VideoPath = result.RolePlays.TopicInfos[0].Video;
                List<SpeakRecordDetail> answerDetailsList = clientRecord.SpeakResponseRecord.Detail;
                // Appends eight details to the existing list rather than replacing it; SaveAnswer
                // later replaces these by matching Index.
                for (int i = 1; i < 9; i++)
                {
                    SpeakRecordDetail questionDetail = new SpeakRecordDetail
                    {
                        Index = int.Parse(result.RolePlays.TopicInfos[i].Id),
                        Question = result.RolePlays.TopicInfos[i].Answer.Question,
                        LengthyWriting = result.RolePlays.TopicInfos[i].LengthyWriting,
                        AnswerAudio = result.RolePlays.TopicInfos[i].Answer.AnswerMedia,
                        Answer = result.RolePlays.TopicInfos[i].Answer.AnswerChoices
                    };
                    answerDetailsList.Add(questionDetail);
                }
            }
            if (result.Retelling != null)
            {
                clientRecord.SpeakTopicRecord.TopicId = result.Retelling.TopicId;
                // For retelling, the question text is the original passage and the expected answer
                // comes from the answer choices.
                clientRecord.SpeakTopicRecord.Detail = new SpeakRecordDetail
                {
                    Index = int.Parse(result.Retelling.TopicInfos[0].Id),
                    Question = result.Retelling.TopicInfos[0].OrignalPassage,
                    AnswerAudio = result.Retelling.TopicInfos[0].Audio,
                    Answer = result.Retelling.TopicInfos[0].Answer.AnswerChoices
                };
            }
            return result;
        }

        public PaperInfoDalrelio ResetPaperInfo()
        {
            // Delegates to the resource loader with the paper id only and leaves
            // ClientRecordDetail untouched.
            return ResourceUtil.ResetPaperInfo(this.CurrentPaperId);
        }

        /// <summary>
        /// 根据模块返回模块对应的信息
        /// </summary>
        public List<TopicInfo> GetPartInfo(EnumTopicType topicType)
        {
            // Reads the paper from the global current record, not from this instance, so the
            // result follows whichever instance GlobalVar holds.
            PaperInfoDalrelio paper = GlobalVar.CurrentRecord.CurrentPaper;
            if (paper != null)
            {
                switch (topicType)
                {
                    case EnumTopicType.SpeakReadPassage:
                        return paper.ReadPassage.TopicInfos;
                    case EnumTopicType.SpeakSimulateConversation:
                        return paper.RolePlays.TopicInfos;
                    case EnumTopicType.SpeakLookAndOralTest:
                        return paper.Retelling.TopicInfos;
                }
            }

            // Returns null when there is no paper or the topic type is none of the three sections;
            // when a paper is present, it must contain the matching section.
            return null;
        }

        /// <summary>
        /// 创建个人记录临时存储文件夹
        /// </summary>
        private void CreateTempPath()
        {
            // The folder is named from the current time to the millisecond; an existing folder of
            // that name is removed first so the attempt starts empty, and a failed delete is only
            // logged.
            this.HistoryId = DateTime.Now.ToString("{yyyy-MM-dd-HH-mm-ss-fff}");
            this.TempFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Resources\Temp\tempUserData\" + this.HistoryId);
            if (Directory.Exists(TempFilePath))
            {
                try
                {
                    Directory.Delete(TempFilePath, true);
                }
                catch (Exception ex)
                {
                    ClientLog.Log.Error("CreateFile Exists path" + TempFilePath + "\r\nand delete folder error",ex);
                }
            }
            // This first creation is outside any try, so its failure propagates; the retry below
            // runs only if it returned without the folder existing, and logs instead of throwing.
            Directory.CreateDirectory(TempFilePath);
            if (!Directory.Exists(TempFilePath))
            {
                try
                {
                    Directory.CreateDirectory(TempFilePath);
                }
                catch (Exception ex)
                {
                    ClientLog.Log.Error("CreateFile path" + TempFilePath + "\r\nand create folder error", ex);
                }
            }
        }

        /// <summary>
        /// 初始化个人记录录音的存储文件夹
        /// </summary>
        private void CreateRecordPath()
        {
            this.HistoryId = DateTime.Now.ToString("{yyyy-MM-dd-HH-mm-ss-fff}");
            // RelativePath and UserRecordPath name the same folder, once relative and once under
            // the application base directory.
            this.RelativePath = @"Resources\UserData\Record\" + this.HistoryId;
            this.UserRecordPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Resources\UserData\Record\" + this.HistoryId);
            if (Directory.Exists(UserRecordPath))
            {
                try
                {
                    Directory.Delete(UserRecordPath, true);
                }
                catch (Exception ex)
                {
                    ClientLog.Log.Error("CreateFile Exists path" + UserRecordPath + "\r\nand delete folder error", ex);
                }
            }
            Directory.CreateDirectory(UserRecordPath);
            if (!Directory.Exists(UserRecordPath))
            {
                try
                {
                    Directory.CreateDirectory(UserRecordPath);
                }
                catch (Exception ex)
                {
                    ClientLog.Log.Error("CreateFile path" + UserRecordPath + "\r\nand create folder error", ex);
                }
            }
        }

        /// <summary>
        /// 创建记录的实例
        /// </summary>
        public static RecordCenter CreateNew()
        {
            // Assigns the shared instance first and then fills it in, so every later step acts on
            // that same object.
            _currentInstance = new RecordCenter();
            _currentInstance._clientRecordDetail = new ClientRecordDetail();
            _currentInstance.CurrentPaperId = string.Empty;
            _currentInstance.HistoryId = string.Empty;
            //记录时间
            _currentInstance.TempFilePath = string.Empty;
            //临时文件的存储
            _currentInstance.QuestionIndex = 0;
            //返回操作时使用的中间变量
            _currentInstance.QuestionList = new List<QuestionNumber>();
            //根据当前的时间重新申请目录
            _currentInstance.CreateTempPath();
            // Follows CreateTempPath, so the record folder names HistoryId.
            _currentInstance.CreateRecordPath();

            // A GUID with its hyphens removed, 32 hex characters, identifies this attempt.
            _currentInstance.RecordCenterId = Guid.NewGuid().ToString().Replace("-", "");
            _currentInstance.ExamKind = ExamKindType.Normal;
            _currentInstance.StudyTaskId = string.Empty;
            _currentInstance.CurrentExamType = ExamType.None;
            _currentInstance._clientRecordDetail.ProductUid = "ElpSimWan_mileFen_Dalrelio";
            return _currentInstance;
        }

        /// <summary>
        /// 获取实例
        /// </summary>
        public static RecordCenter GetCurrent()
        {
            lock (Locker)
            {
                return _currentInstance;
            }
        }

        public static void SetCurrent(RecordCenter record)
        {
            lock (Locker)
            {
                _currentInstance = record;
            }
        }
        #endregion

        #region 学习跟踪
        /// <summary>
        /// The exam is the resource package the paper belongs to.
        /// </summary>
        public string ExamId
        {
            // Alias for tracking: reading or writing ExamId reads or writes CurrentResPackageId.
            get { return CurrentResPackageId; }
            set { CurrentResPackageId = value; }
        }

        public string PaperId
        {
            // Same alias pattern for the paper id.
            get { return CurrentPaperId; }
            set { CurrentPaperId = value; }
        }

        public int ItemNO { get; set; }

        /// <summary>
        /// "type,score" pairs joined by '-': 01 role play, 04 read passage, 05 topic.
        /// </summary>
        public string ExamCode { get; set; }
        public string ExamIds { get; set; }
        public string CustomIds { get; set; }
        public string UserCode { get; set; }
        public RecordResult Result { get; set; }
        public DateTime StartTime { get; set; }
        public string SessionCode { get; set; }
        public string LessonRuleID { get; set; }
        public ExamReslutType ExamResult { get; set; }

        /// <summary>
        /// This user's records of the same paper, newest first, from the server.
        /// </summary>
        public List<RecordCenter> GetListRecord()
        {
            int count;
            // Asks for a single page of size int.MaxValue so all of the user's records come back
            // in one call; the count output is not used.
            PaperExamRecordQueryOption option = new PaperExamRecordQueryOption { UserName = GlobalVar.UserName, PageIndex = 1, PageSize = int.MaxValue };
            // Records are kept only when their paper id, as a string, equals this instance's
            // PaperId, and each one is converted with FromExamRecord.
            return UserRequest.GetExamRecordList(option, out count).Where(p => p.PaperID.ToString() == PaperId).Select(FromExamRecord).ToList();
        }

        /// <summary>
        /// A record as the result page shows it, built from a server exam record.
        /// </summary>
        public static RecordCenter FromExamRecord(PaperExamRecord record)
        {
            // A missing detail, or JSON that parses to null, falls back to an empty
            // ClientRecordDetail, and the sections below are read from that.
            ClientRecordDetail detail = (record.RecordDetail == null ? null : record.RecordDetail.Detail.JsonToObject<ClientRecordDetail>()) ?? new ClientRecordDetail();
            List<string> codes = new List<string>();
            List<SpeakRecordDetail> items = new List<SpeakRecordDetail>();
            // Sections are added in the order role play, read passage, topic, both to the code
            // string and to the item list. Example: a role-play total of 72.6 and a read-passage
            // total of 85 with no topic detail give "01,72-04,85", since the cast to int drops the
            // fraction.
            if (detail.SpeakResponseRecord.Detail.Count > 0)
            {
                codes.Add("01," + (int)detail.SpeakResponseRecord.TotalScore);
                items.AddRange(detail.SpeakResponseRecord.Detail);
            }
            if (detail.SpeakReadRecord.Detail != null)
            {
                codes.Add("04," + (int)detail.SpeakReadRecord.TotalScore);
                items.Add(detail.SpeakReadRecord.Detail);
            }
            if (detail.SpeakTopicRecord.Detail != null)
            {
                codes.Add("05," + (int)detail.SpeakTopicRecord.TotalScore);
                items.Add(detail.SpeakTopicRecord.Detail);
            }
            // StartTime is worked back from the end time: an end at 10:30:00 with a duration of
            // 600 seconds gives 10:20:00. DetailPath is the read-passage recording path, or null
            // when that section has no detail.
            return new RecordCenter
            {
                _clientRecordDetail = detail,
                CurrentPaperId = record.PaperID.ToString(),
                CurrentResPackageId = record.ResPackageId.ToString(),
                CurrentExamType = CommHelper.StrToEnum<ExamType>(record.ExamRecordType.EnumString),
                ExamRecordId = record.RecordID.ToString(),
                ShowPaperName = record.PaperName,
                PaperName = record.PaperName,
                RecordName = record.RecordName,
                UserCode = record.UserName,
                StartTime = record.ExamEndTime.AddSeconds(-record.ExamDuration),
                ExamCode = string.Join("-", codes),
                Result = new RecordResult { DetailPath = detail.SpeakReadRecord.Detail == null ? null : detail.SpeakReadRecord.Detail.UserRecordPath, ItemResult = items }
            };
        }
        #endregion

        #region 新的人机对话数据结算
        /// <summary>
        /// 服务类型:0 初始化/ 1互动表达  2成绩报告
        /// </summary>
        public int ServiceType { get; set; }
        #endregion
    }
}
