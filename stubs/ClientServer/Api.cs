// The client's JSON handler of the replacement web server: one method per "handle" + "action".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using ElpSimWan.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ClientServer
{
    public partial class Server
    {
        // The salt the client signs with (CommHelper.CreateHashKey).
        private const string HashSalt = "YOUR_HASH_SALT";

        private static readonly HashSet<string> PublicActions = new HashSet<string>
        {
            "UserHandler.Login", "UserHandler.SynLogin", "UserHandler.SynLogout", "UserHandler.AddUser",
            "UserHandler.CheckUserName", "UserHandler.CheckEmail", "UserHandler.ValidateMachine",
            "UserHandler.AddUserInfoAndMachineInfo", "UserHandler.AddMachineCode", "ExamHandler.GetAllTopicTypeList",
            "CommHandler.GetPushNotice"
        };

        // Allowed to a web experience: signed with an empty clientKey, without login and without packages.
        private static readonly HashSet<string> ExperienceActions = new HashSet<string>
        {
            "ExamHandler.GetPaperContent", "ExamHandler.UpOnline", "EvaluateHandler.Evaluate", "EvaluateHandler.UpdateScore",
            "RecordHandler.SaveExamRecordGd", "RecordHandler.GetExamRecord", "CommHandler.GetExamOthers"
        };

        private class Call
        {
            public Form F;
            public string Name, Base, User;
            public Account Account;
            public string this[string key] => F[key];
        }

        private JObject HandleApi(Form form, string baseUrl)
        {
            var c = new Call { F = form, Base = baseUrl, Name = form["handle"] + "." + form["action"] };
            if (!PublicActions.Contains(c.Name))
            {
                int refused = Authorize(c);
                if (refused != 0) return Err(refused);
            }
            try
            {
                return Dispatch(c);
            }
            catch (Exception ex)
            {
                Console.WriteLine("{0}: {1}", c.Name, ex);
                // A number, so that a failed save still gives the client a record id to parse.
                return new JObject { ["ErrorCode"] = 9999, ["Result"] = 0 };
            }
            finally
            {
                SaveState();
            }
        }

        // 0 when the hashKey checks out against the session's ClientKey (or, for a web experience,
        // an empty one); 1052 when another client holds the session, 1051 otherwise.
        private int Authorize(Call c)
        {
            c.User = c["userName"];
            string hash = c["hashKey"];
            if (c.User == "" || hash == "") return 1051;
            var account = FindAccount(c.User);
            if (account?.ClientKey != null && Signed(c, account.ClientKey, hash))
            {
                c.Account = account;
                return 0;
            }
            if (ExperienceActions.Contains(c.Name) && c["clientKey"] == "" && Signed(c, "", hash)) return 0;
            return account?.ClientKey != null && account.ClientUnique != c["clientUnique"] ? 1052 : 1051;
        }

        private static bool Signed(Call c, string clientKey, string hash)
        {
            using (var sha = SHA1.Create())
            {
                byte[] sum = sha.ComputeHash(Encoding.UTF8.GetBytes(c.User.ToLowerInvariant() + c["uid"] + clientKey + c["datetime"] + HashSalt));
                return string.Equals(BitConverter.ToString(sum).Replace("-", ""), hash, StringComparison.OrdinalIgnoreCase);
            }
        }

        private JObject Dispatch(Call c)
        {
            var a = c.Account;
            switch (c.Name)
            {
                case "UserHandler.Login": return Login(c);
                case "UserHandler.SynLogin":
                case "UserHandler.SynLogout": return Ok("");
                case "UserHandler.AddUser": return AddUser(c, false);
                case "UserHandler.AddUserInfoAndMachineInfo": return AddUser(c, true);
                case "UserHandler.CheckUserName": return Ok(CheckName(c["username"]).ToString());
                case "UserHandler.CheckEmail": return Ok(CheckEmail(c["email"]).ToString());
                case "UserHandler.ValidateMachine": return Ok(false);
                case "UserHandler.AddMachineCode": return Err(1016);
                case "UserHandler.UpdateRegisterInfo":
                    a.User.Nickname = c["realname"];
                    a.User.MobilePhone = c["mobile"];
                    a.User.PhoneNumber = c["telephone"];
                    return Ok(true);

                case "ExamHandler.GetUserExamPaperList":
                    return Counted(Owned(a, "0", "").SelectMany(p => p.ListExamPaper).ToList(), "RecordCount");
                case "ExamHandler.GetUserAllResourceList":
                    var option = JsonConvert.DeserializeObject<ResourceQueryOption>(c["option"]);
                    return Ok(Owned(a, option.ResourceType, option.TopicType));
                case "ExamHandler.GetResPackage":
                    var query = JsonConvert.DeserializeObject<ResourceQueryOption>(c["option"]);
                    var first = Owned(a, query.ResourceType, query.TopicType).FirstOrDefault();
                    return first == null ? Err(1036) : Ok(first);
                case "ExamHandler.GetUserExamTopicList":
                    return Counted(Owned(a, "1", "").SelectMany(p => p.ListExamTopic).ToList(), "TopicCount");
                case "ExamHandler.DeleteUserResPackage": return DeletePackage(a, c["resPackageId"]);
                case "ExamHandler.SubscribeByStudyCode":
                    string expected = a.ValidateCode;
                    a.ValidateCode = null;
                    // No study card is ever paid for, so redeeming one never gives a package.
                    return Err(string.Equals(expected, c["validateCode"], StringComparison.OrdinalIgnoreCase) ? 1027 : 1050);
                case "ExamHandler.GetPaperContent": return Content(c, LoadPaper(c["paperId"]), c["paperId"]);
                case "ExamHandler.GetTopicContent": return Content(c, LoadTopic(c["topicId"]), c["topicId"]);
                case "ExamHandler.GetAllTopicTypeList": return Ok(_topicTypes);
                case "ExamHandler.GetUserExamStatus":
                    var own = Own(a, c["resPackageId"]);
                    var status = own == null ? Err(1029) : Ok(Pools(own));
                    status["Status"] = a.InProgress.Contains(Id(c["resourceId"])) ? "1" : "0";
                    return status;
                case "ExamHandler.GetFastExamPaper":
                    return Ok(Owned(a, "0", "").SelectMany(p => p.ListExamPaper).FirstOrDefault()
                        ?? new ExamPaper { PaperID = new Guid(_freePaper), PaperName = (string)LoadPaper(_freePaper)["PaperName"] });
                case "ExamHandler.UpOnline": return UpOnline(a, c["resPackageId"], c["method"]);
                case "ExamHandler.GetExamName": return Ok(FindPackage(c["examId"])?.ResPackageName ?? "");

                case "RecordHandler.GetExamRecordList":
                    return Counted(_exams.Where(r => Same(r.UserName, c.User)).OrderByDescending(r => r.RecordID).ToList(), "RecordCount", c["option"]);
                case "RecordHandler.GetTopicRecordList":
                    return Counted(_topicRecords.Where(r => Same(r.UserName, c.User)).OrderByDescending(r => r.RecordID).ToList(), "RecordCount", c["option"]);
                case "RecordHandler.GetExamRecord":
                    var exam = _exams.Find(r => r.RecordID.ToString() == c["recordId"] && Same(r.UserName, c.User));
                    return exam == null ? Err(1026) : Ok(exam);
                case "RecordHandler.GetTopicExamRecord":
                    var topic = _topicRecords.Find(r => r.RecordID.ToString() == c["recordId"] && Same(r.UserName, c.User));
                    return topic == null ? Err(1026) : Ok(topic);
                case "RecordHandler.SaveExamRecordGd": return SaveExamRecord(c);
                case "RecordHandler.SaveTopicRecordGd": return SaveTopicRecord(c, false);
                case "RecordHandler.SaveStudyTaskRecordGd": return SaveTopicRecord(c, true);
                case "RecordHandler.InstExamResult":
                    double.TryParse(c["score"], NumberStyles.Float, CultureInfo.InvariantCulture, out double score);
                    _results.Add(new ClassResult
                    {
                        UserName = c.User, UserCode = c["userCode"], PaperId = Id(c["paperId"]), PaperName = c["paperName"], ExamType = Int(c["examType"]),
                        ExamId = Id(c["examId"]), SessionCode = c["sessionCode"], ExamTime = c["examTime"], Score = score
                    });
                    return Ok("");
                case "RecordHandler.InstStuSpeakDetail": return SaveSpeakItems(c);
                case "RecordHandler.InstEvalDetail":
                    // Ids and scores pair from their ends: the last id takes the last score.
                    var ids = JsonConvert.DeserializeObject<int[]>(c["ids"]);
                    var itemScores = JsonConvert.DeserializeObject<double[]>(c["scores"]);
                    for (int i = 1; i <= Math.Min(ids.Length, itemScores.Length); i++)
                    {
                        var item = _speakItems.Find(s => s.Id == ids[ids.Length - i] && Same(s.UserName, c.User));
                        if (item != null) item.Score = itemScores[itemScores.Length - i];
                    }
                    return Ok("");
                case "RecordHandler.LockResultClass": return LockResults(c);

                case "CommHandler.GetValidateCode":
                    a.ValidateCode = new Random().Next(10000).ToString("D4");
                    return Ok(new { ImageBuffer = Scoring.CodeImage(a.ValidateCode) });
                case "CommHandler.GetPushNotice": return Ok(new object[0]);
                case "CommHandler.GetScoresRanking":
                    var best = _exams.GroupBy(r => r.UserName.ToLowerInvariant()).Select(g => g.Max(r => r.Score)).OrderByDescending(s => s).ToList();
                    var mine = _exams.Where(r => Same(r.UserName, c.User)).Select(r => r.Score).DefaultIfEmpty(-1).Max();
                    var ranking = Ok("");
                    ranking["ScoresRanking"] = JObject.FromObject(new { UserName = c.User, Score = Math.Max(mine, 0), Rank = best.IndexOf(mine) + 1, Total = best.Count });
                    return ranking;
                case "CommHandler.GetAWeekGotTalent":
                    var top = _exams.Where(r => r.ExamEndTime > DateTime.Now.AddDays(-7)).OrderByDescending(r => r.Score).FirstOrDefault();
                    if (top == null) return Err(1026);
                    var talent = Ok("");
                    talent["AWeekGotTalent"] = JObject.FromObject(Dynamic(top, c.Base));
                    return talent;
                case "CommHandler.GetExamOthers":
                    var others = Ok("");
                    others["ExamOthers"] = JArray.FromObject(_exams.Where(r => r.PaperID.ToString() == Id(c["paperId"]) && !Same(r.UserName, c.User))
                        .GroupBy(r => r.UserName.ToLowerInvariant()).Select(g => g.OrderByDescending(r => r.Score).First())
                        .OrderByDescending(r => r.Score).Take(3).Select(r => Dynamic(r, c.Base)));
                    return others;

                case "EvaluateHandler.Evaluate":
                    byte[] dat = c.F.File("distFile");
                    return dat == null ? Err(1019) : Ok(new { EvalJsonModel = Scoring.ParseDat(Encoding.UTF8.GetString(dat)) });
                case "EvaluateHandler.UpdateScore":
                    // Nothing is recorded on the server before the save, so the client's scores come back as they are.
                    var scores = JsonConvert.DeserializeObject<float[]>(c["pInScore"]) ?? new float[0];
                    Array.Resize(ref scores, Math.Max(8, scores.Length));
                    return Ok(scores);

                case "FeedbackHandler.AddFeedback":
                    var feedback = JsonConvert.DeserializeObject<Feedback>(c["fbModel"]);
                    feedback.UserName = c.User;
                    _feedback.Add(feedback);
                    return Ok(true);

                case "StudyPlanHandler.GetStudyTaskList":
                    return Ok(_plans.Where(p => Own(a, p.ResPackageId) != null).Select(p => new StudyPlan { TaskID = p.TaskID }).ToList());
                case "StudyPlanHandler.GetStudyDetail": return StudyDetail(c);
                case "StudyPlanHandler.GetSchedulePaper":
                    var plan = _schedules.Find(s => s.ClassId == c["classId"] && s.ExamId == Id(c["examId"]) && s.ServiceType == Int(c["serviceType"]));
                    if (plan == null) return Err(1036);
                    return Ok(new SchedulePaper
                    {
                        PaperId = plan.PaperId, ExamType = plan.ExamType, SessionCode = plan.SessionCode,
                        LockResultItem = FindLock(c.User, plan.ExamId, plan.SessionCode)?.LockCount ?? 0
                    });
                case "StudyPlanHandler.GetSchedule":
                    return Ok(_schedules.Where(s => s.ServiceType == Int(c["serviceType"]) && s.ExamId == Id(c["examId"])
                        && (c["sessionCode"] == "" || s.SessionCode == c["sessionCode"])).Select(s => s.ClassId).Distinct().ToList());
                case "StudyPlanHandler.GetTeacherGuidance":
                    return Ok(FindGuidance(c).Where(g => g.ClassId == c["classId"]).Select(g => g.Memo).ToList());
                case "StudyPlanHandler.GetTeacherGuidanceById":
                    return Ok(new TeacherGuidance { Memo = FindGuidance(c).FirstOrDefault(g => Same(g.TeacherID, c["teacherId"]))?.Memo ?? "" });
                case "StudyPlanHandler.RefreshTeacherMes":
                    foreach (var t in ClassesOf(c["userCode"]))
                        _messages.Add(new TeacherMessage
                        {
                            UserName = c["userCode"], TeacherID = t.TeacherID, ClassId = t.ClassId, Message = "成绩已更新",
                            ExamId = Id(c["examId"]), ExamType = Int(c["examType"]), SessionCode = c["sessionCode"], Time = DateTime.Now
                        });
                    return Ok("");
                case "StudyPlanHandler.GetVideoClass":
                    return Ok(_courses.Where(v => v.PaperIds.Contains(Id(c["paperId"]))).Select(v => v.Id + "_" + v.Name).ToList());
                case "StudyPlanHandler.GetTeacherList":
                    return Ok(ClassesOf(c.User).Select(t => new Teacher { TeacherID = t.TeacherID, TeacherName = t.TeacherName, ClassId = t.ClassId, ClassName = t.ClassName }).ToList());
                case "StudyPlanHandler.CallTeacher":
                    _messages.Add(new TeacherMessage
                    {
                        UserName = c.User, TeacherID = c["teacherId"], ClassId = c["classId"], Message = c["message"],
                        ExamId = Id(c["examId"]), SessionCode = c["sessionCode"], Report = c["report"], Time = DateTime.Now
                    });
                    return Ok("");
            }
            return Err(9999);
        }

        private JObject Login(Call c)
        {
            var account = FindAccount(c["username"]);
            if (account == null) return Err(-1);
            if (account.User.Password != c["password"]) return Err(-2);
            account.ClientKey = Guid.NewGuid().ToString("N");
            account.ClientUnique = c["clientUnique"];
            var user = JObject.FromObject(account.User);
            user.Remove("Password");
            var reply = Ok(user);
            reply["ClientKey"] = account.ClientKey;
            return reply;
        }

        // Result 0 registers; AddUserInfoAndMachineInfo also activates a serial number, which always
        // fails (1016), so it registers nobody.
        private JObject AddUser(Call c, bool withSerial)
        {
            var user = JsonConvert.DeserializeObject<User>(c["user"]);
            int code = CheckName(user.UserName);
            if (code == 1) code = CheckEmail(user.Email);
            if (code != 1) return Ok(code.ToString());
            if (withSerial) return Ok("1016");
            // Activation is never the client's to post: the licence check always refuses.
            user.UserMachine = null;
            _accounts.Add(new Account { User = user });
            return Ok("0");
        }

        private int CheckName(string name)
        {
            int length = (name ?? "").Sum(ch => ch > 127 ? 2 : 1);
            if (length < 4 || length > 12 || !Regex.IsMatch(name, @"^(?!_)[\u4e00-\u9fa5_a-zA-Z0-9]+$")) return -1;
            return FindAccount(name) != null ? -3 : 1;
        }

        private int CheckEmail(string email)
        {
            if (!Regex.IsMatch(email ?? "", @"^[\w.+-]+@[\w-]+(\.[\w-]+)+$")) return -4;
            return _accounts.Any(a => Same(a.User.Email, email)) ? -6 : 1;
        }

        // Paper or topic content: the free paper for anyone, else only from an owned package with service left.
        private JObject Content(Call c, JObject content, string id)
        {
            if (content == null) return Err(1036);
            int serviceType = 0;
            if (!Same(Id(id), _freePaper))
            {
                int refused = Entitle(c.Account, c["resPackageId"], Id(id), out serviceType);
                if (refused != 0) return Err(refused);
            }
            var reply = Ok(content);
            reply["ServiceType"] = serviceType;
            return reply;
        }

        // Checks every service pool; the first start of a paper or topic spends one exam count and
        // marks it in progress until its record is saved.
        private int Entitle(Account account, string resPackageId, string id, out int serviceType)
        {
            serviceType = 0;
            var own = Own(account, resPackageId);
            var package = own == null ? null : FindPackage(own.ResPackageId);
            if (package == null || !package.ListExamPaper.Any(p => p.PaperID.ToString() == id) && !package.ListExamTopic.Any(t => t.TopicID.ToString() == id))
                return 1029;
            bool started = account.InProgress.Contains(id);
            ServicePool count = null;
            foreach (var pool in own.ServicePoolList)
            {
                if (pool.ServiceType == 0)
                {
                    if (!started && Int(pool.Value) <= 0) return 1039;
                    count = pool;
                }
                else if (pool.ServiceType == 1)
                {
                    if (Int(pool.Value) <= 0) return 1040;
                    serviceType = 1;
                }
                else if ((pool.ServiceType == 2 || pool.ServiceType == 3) && Date(pool.Value) < DateTime.Now) return 1041;
            }
            if (started) return 0;
            if (count != null) count.Value = (Int(count.Value) - 1).ToString();
            account.InProgress.Add(id);
            return 0;
        }

        // Time metering: method 2 starts, 0 is the heartbeat, 1 stops; used-up time ends the session (1051).
        private JObject UpOnline(Account account, string resPackageId, string method)
        {
            var pool = Own(account, resPackageId)?.ServicePoolList.Find(s => s.ServiceType == 1);
            if (pool == null) return Ok("");
            if (method != "2" && account.OnlineSince != null)
                pool.Value = (Int(pool.Value) - (int)(DateTime.Now - account.OnlineSince.Value).TotalSeconds).ToString();
            account.OnlineSince = method == "1" ? (DateTime?)null : DateTime.Now;
            return method != "1" && Int(pool.Value) <= 0 ? Err(1051) : Ok("");
        }

        // A package can go only when its service is used up and none of its papers or topics is in progress.
        private JObject DeletePackage(Account account, string resPackageId)
        {
            var own = Own(account, resPackageId);
            var package = own == null ? null : FindPackage(own.ResPackageId);
            bool done = package != null
                && own.ServicePoolList.All(s => s.ServiceType == 2 || s.ServiceType == 3 ? Date(s.Value) < DateTime.Now : Int(s.Value) <= 0)
                && !package.ListExamPaper.Any(p => account.InProgress.Contains(p.PaperID.ToString()))
                && !package.ListExamTopic.Any(t => account.InProgress.Contains(t.TopicID.ToString()));
            if (done) account.Packages.Remove(own);
            return Ok(done);
        }

        private JObject SaveExamRecord(Call c)
        {
            var record = JsonConvert.DeserializeObject<PaperExamRecord>(c["record"]);
            byte[] datz = c.F.File("distFile");
            var detail = Scoring.Score(record.RecordDetail?.Detail, datz);
            detail.Defeat = Scoring.Defeat(detail.TotalScore, _exams.Where(r => r.PaperID == record.PaperID).Select(r => r.Score));
            record.RecordID = NextRecordId(datz);
            record.UserName = c.User;
            record.PaperName = (string)LoadPaper(record.PaperID.ToString())?["PaperName"] ?? record.RecordName;
            record.Score = (decimal)detail.TotalScore;
            // The study plan the report recommends: one over a package the user owns.
            record.StudyTaskID = _plans.FirstOrDefault(p => Own(c.Account, p.ResPackageId) != null)?.TaskID;
            record.RecordDetail = new RecordDetail { Detail = JsonConvert.SerializeObject(detail) };
            c.Account?.InProgress.Remove(record.PaperID.ToString());
            _exams.Add(record);
            return Ok(record.RecordID);
        }

        private JObject SaveTopicRecord(Call c, bool fromTask)
        {
            var record = JsonConvert.DeserializeObject<TopicRecord>(c["topicExamRecord"]);
            byte[] datz = c.F.File("distFile");
            var detail = Scoring.Score(record.RecordDetail?.Detail, datz);
            detail.Defeat = Scoring.Defeat(detail.TotalScore, _topicRecords.Where(r => r.TopicID == record.TopicID).Select(r => r.Score));
            record.RecordID = NextRecordId(datz);
            record.UserName = c.User;
            record.StudyTaskID = fromTask ? Int(c["studyTaskId"]) : (int?)null;
            record.Examtopic = _packages.SelectMany(p => p.ListExamTopic).FirstOrDefault(t => t.TopicID == record.TopicID)
                ?? new ExamTopic { TopicID = record.TopicID, Title = record.RecordName };
            record.TopicType = _topicTypes.Find(t => t.EnumString == record.TopicType?.EnumString) ?? record.TopicType;
            record.Score = (decimal)detail.TotalScore;
            record.RecordDetail = new RecordDetail { Detail = JsonConvert.SerializeObject(detail) };
            c.Account.InProgress.Remove(record.TopicID.ToString());
            _topicRecords.Add(record);
            return Ok(record.RecordID);
        }

        // The next record id; the uploaded Alldat.datz is kept under it.
        private int NextRecordId(byte[] datz)
        {
            int id = _exams.Select(r => r.RecordID).Concat(_topicRecords.Select(r => r.RecordID)).DefaultIfEmpty(0).Max() + 1;
            if (datz != null)
            {
                Directory.CreateDirectory(Path.Combine(_state, "datz"));
                File.WriteAllBytes(Path.Combine(_state, "datz", id + ".datz"), datz);
            }
            return id;
        }

        private JObject StudyDetail(Call c)
        {
            var plan = _plans.Find(p => p.TaskID.ToString() == c["taskID"]);
            if (plan == null || Own(c.Account, plan.ResPackageId) == null) return Err(1029);
            foreach (var topic in plan.Tasks.SelectMany(t => t.TaskTopicList))
            {
                topic.Examcout = _topicRecords.Count(r => r.StudyTaskID == plan.TaskID && r.TopicID == topic.TopicId && Same(r.UserName, c.User));
                topic.Performance = topic.Examcout > 0 ? "true" : "false";
            }
            var task = new StudyTask { ResPackageId = new Guid(plan.ResPackageId), StudyTaskDetail = new StudyTaskDetail { TaskDetail = JsonConvert.SerializeObject(plan.Tasks) } };
            return Ok(task);
        }

        // Each answered item of a read/topic record (its Detail) or a response record (its Detail list) under a new id.
        private JObject SaveSpeakItems(Call c)
        {
            var detail = JObject.Parse(c["record"])["Detail"];
            var items = detail is JArray list ? list.ToObject<List<SpeakRecordDetail>>() : new List<SpeakRecordDetail> { detail?.ToObject<SpeakRecordDetail>() };
            int id = _speakItems.Select(s => s.Id).DefaultIfEmpty(0).Max();
            var ids = new List<int>();
            foreach (var item in items.Where(d => d != null))
            {
                _speakItems.Add(new SpeakItem { Id = ++id, UserName = c.User, RecordType = c["recordType"], Detail = item });
                ids.Add(id);
            }
            return Ok(ids);
        }

        // Locks (isLock 1) or unlocks the result of the exam session of userCode or, with isClass 1, of
        // every student of userCode's classes; each lock counts towards the schedule's LockResultItem.
        private JObject LockResults(Call c)
        {
            string examId = Id(c["examId"]), session = c["sessionCode"];
            var users = c["isClass"] == "1"
                ? ClassesOf(c["userCode"]).SelectMany(t => _classes.Where(x => x.ClassId == t.ClassId)).SelectMany(Students)
                : new[] { c["userCode"] };
            foreach (string user in users.Distinct(StringComparer.OrdinalIgnoreCase))
            {
                var lk = FindLock(user, examId, session);
                if (lk == null) _locks.Add(lk = new ResultLock { UserName = user, ExamId = examId, SessionCode = session });
                lk.Locked = c["isLock"] == "1";
                if (lk.Locked) lk.LockCount++;
            }
            return Ok("");
        }

        private ResultLock FindLock(string user, string examId, string session)
        {
            return _locks.Find(l => Same(l.UserName, user) && l.ExamId == examId && l.SessionCode == session);
        }

        // The guidance for serviceType + id (+ sessionCode when given), newest first.
        private IEnumerable<Guidance> FindGuidance(Call c)
        {
            return _guidance.Where(g => g.ServiceType == c["serviceType"] && g.Id == Id(c["id"]) && (c["sessionCode"] == "" || g.SessionCode == c["sessionCode"]))
                .OrderByDescending(g => g.Time);
        }

        private IEnumerable<ClassTeacher> ClassesOf(string user)
        {
            return _classes.Where(t => Students(t).Any(s => Same(s, user)));
        }

        private IEnumerable<string> Students(ClassTeacher t)
        {
            return t.Students ?? _accounts.Select(a => a.User.UserName);
        }

        // The user's packages of one resource type ("0" exam papers, "1" special-practice topics).
        private List<ResourcePackage> Owned(Account account, string resourceType, string topicType)
        {
            return account.Packages.Select(own => new { own, package = FindPackage(own.ResPackageId) })
                .Where(x => x.package != null && x.package.ResourceType == resourceType)
                .Select(x => new ResourcePackage
                {
                    ResPackageId = x.package.ResPackageId,
                    ResPackageName = x.package.ResPackageName,
                    ListExamPaper = x.package.ListExamPaper.Select(p => new ExamPaper
                    {
                        PaperID = p.PaperID,
                        PaperName = p.PaperName,
                        ExamStatus = account.InProgress.Contains(p.PaperID.ToString()) ? 1 : 0
                    }).ToList(),
                    ListExamTopic = x.package.ListExamTopic.Where(t => string.IsNullOrEmpty(topicType) || t.TopicType.EnumString == topicType).ToList(),
                    ServicePoolList = Pools(x.own)
                }).ToList();
        }

        private static List<ServicePool> Pools(ResourcePackage own)
        {
            string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            return own.ServicePoolList.Select(s => new ServicePool { ServiceType = s.ServiceType, Value = s.Value, ServiceTime = now }).ToList();
        }

        private static ResourcePackage Own(Account account, string resPackageId)
        {
            return account?.Packages.Find(p => p.ResPackageId == Id(resPackageId));
        }

        private Package FindPackage(string resPackageId)
        {
            return _packages.Find(p => p.ResPackageId == Id(resPackageId));
        }

        private Account FindAccount(string userName)
        {
            return _accounts.Find(a => Same(a.User.UserName, userName));
        }

        // A paper with its three parts' topics filled in from content/topics.
        private JObject LoadPaper(string paperId)
        {
            var paper = LoadContent("papers", paperId);
            foreach (var part in new[] { "ReadPassage", "RolePlays", "Retelling" })
                if (paper?[part] is JValue topicId)
                    paper[part] = LoadTopic((string)topicId);
            return paper;
        }

        private JObject LoadTopic(string topicId)
        {
            return LoadContent("topics", topicId);
        }

        private JObject LoadContent(string folder, string id)
        {
            string file = Path.Combine(_data, "content", folder, Id(id) + ".json");
            return Guid.TryParse(id, out _) && File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : null;
        }

        private static UserDynamic Dynamic(PaperExamRecord record, string baseUrl)
        {
            return new UserDynamic
            {
                UserName = record.UserName,
                UserScore = record.Score.ToString("0.0", CultureInfo.InvariantCulture),
                UserExamTime = record.ExamEndTime.ToString("yyyy-MM-dd HH:mm"),
                UserImg = baseUrl + "uploads/avatar/default.png",
                DiscuzLink = baseUrl + "pages/index.html#profile"
            };
        }

        // The count is of the whole list; an option with PageIndex (from 1) and PageSize gives that page.
        private static JObject Counted<T>(List<T> list, string countKey, string option = "")
        {
            var page = option == "" ? null : JsonConvert.DeserializeObject<PaperExamRecordQueryOption>(option);
            var reply = page != null && page.PageIndex > 0 && page.PageSize > 0
                ? Ok(list.Skip((int)Math.Min(int.MaxValue, (page.PageIndex - 1L) * page.PageSize)).Take(page.PageSize).ToList())
                : Ok(list);
            reply[countKey] = list.Count;
            return reply;
        }

        private static JObject Ok(object result)
        {
            return new JObject { ["ErrorCode"] = 0, ["Result"] = JToken.FromObject(result) };
        }

        private static JObject Err(int code)
        {
            return new JObject { ["ErrorCode"] = code, ["Result"] = "" };
        }

        private static string Id(string id)
        {
            return Guid.TryParse(id, out var guid) ? guid.ToString() : id ?? "";
        }

        private static bool Same(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        private static int Int(string value)
        {
            int.TryParse(value, out int n);
            return n;
        }

        private static DateTime Date(string value)
        {
            return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date : DateTime.MinValue;
        }
    }
}
