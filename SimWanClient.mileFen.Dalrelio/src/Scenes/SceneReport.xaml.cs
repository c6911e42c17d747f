/*
 * Runs when the exam ends. It closes any open message box, may show a score dialog, marks the exam
 * as finished and, when ServiceType is 1, stops the current stream. It then saves the finished
 * record on a BackgroundWorker. The worker waits for the evaluation queue to empty. A bool
 * argument picked from the exam type makes it save either a whole-paper record or a single-topic
 * record, fetch it back by the new id and cache it. The completion handler uses the same bool to
 * open ExamReport or SpecReport, or offers a restart if anything threw. Both save paths zip the
 * user's .dat files and share GlobalVar.CurrentRecord.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using SimWanClient.mileFen.Dalrelio;
using SimWanClient.mileFen.Dalrelio.Common;
using ElpSimWan.Model;
using SimFramework;
using SimWanClient.mileFen.Dalrelio.WinDialogs;
using SimWanClient.mileFen.Dalrelio.Notice;
using SimUtils;
using System.ComponentModel;
using System.Threading;
using System.Configuration;
using System.IO;

namespace SimWanClient.mileFen.Dalrelio.Scenes
{
    /// <summary>
    /// SceneReport.xaml 的交互逻辑
    /// </summary>
    public partial class SceneReport : BaseScene
    {
        INoticeCenter _noticeHelper = NoticeProxy.GetInstance();
        /// <summary>
        /// This field is read when the scene is built. The save methods use it, while other lines
        /// read GlobalVar.CurrentRecord directly.
        /// </summary>
        RecordCenter _currentRecord = GlobalVar.CurrentRecord;
        private BackgroundWorker _workerSave = new BackgroundWorker();

        public SceneReport()
        {
            InitializeComponent();            
            // ReportProgress throws InvalidOperationException unless progress reporting is turned
            // on. Progress is used only to show the wait popup on the UI thread.
            _workerSave.WorkerReportsProgress = true;
            _workerSave.ProgressChanged += _workerSave_ProgressChanged;
            _workerSave.DoWork += _workerSave_DoWork;
            _workerSave.RunWorkerCompleted += _workerSave_RunWorkerCompleted;
        }

        public override void InitPlays()
        {            
            if (MyMessageBox._currentMengsageBox != null)
            {
                MyMessageBox._currentMengsageBox.AutoClose();
            }
            //弹应该得到的分数界面
            string isShowPaperMarks = ConfigurationManager.AppSettings["ShowWinMarkScore"];
            // Only the exact value "true" shows the dialog; a missing key or "True" does not.
            // ShowDialog blocks, so saving starts only after the dialog is closed.
            if (!string.IsNullOrEmpty(isShowPaperMarks) && isShowPaperMarks == "true")
            {
                WinMarkScore markScore = new WinMarkScore();
                markScore.ShowDialog();
            }

            GlobalVar.IsInExam = false;
            ExamType currentExamType = GlobalVar.CurrentRecord.CurrentExamType;

            //停止直播流
            if (GlobalVar.CurrentRecord.ServiceType == 1)
            {
                UpOnlineListener.GetInstance().StopCurrent();
            }

            // The worker argument picks the save path. It is true for the four whole-paper modes
            // and false for the three speaking topic modes. Any other type starts no save and no
            // report page. The IsBusy check makes a repeated call while saving do nothing, because
            // RunWorkerAsync would throw on a busy worker.
            switch (currentExamType)
            {
                case ExamType.ExamMode:
                case ExamType.PracticeMode:
                case ExamType.WebExperience:
                case ExamType.ExperienceMode:
                    if (!_workerSave.IsBusy) _workerSave.RunWorkerAsync(true);
                    break;
                case ExamType.SpeakRead:
                case ExamType.SpeakResponse:
                case ExamType.SpeakTopic:
                    if (!_workerSave.IsBusy) _workerSave.RunWorkerAsync(false);
                    break;
            }
        }

        public override void PlayShow()
        {
            // The current actor, if there is one, runs before the base scene continues.
            BaseActor actor = CurrentActor;
            if (actor != null)
                actor.DoWork();
            ContinueWork();
        }

        /// <summary>
        /// 保存考试记录
        /// </summary>  
        /// <returns>试卷记录ID</returns>
        private string SaveExamRecord()
        {
            _noticeHelper.HideAllPopWin();

            string recordId = string.Empty;
            // Only the file name of the answer audio is kept, so a value like "...\rec\a.wav"
            // becomes "a.wav". This has to happen before ToJSON below so the saved detail uses the
            // short name.
            if (!string.IsNullOrEmpty(_currentRecord.ClientRecordDetail.SpeakReadRecord.Detail.AnswerAudio))
            {
                _currentRecord.ClientRecordDetail.SpeakReadRecord.Detail.AnswerAudio = System.IO.Path.GetFileName(_currentRecord.ClientRecordDetail.SpeakReadRecord.Detail.AnswerAudio);
            }
            string detailStr = _currentRecord.ClientRecordDetail.ToJSON();

            // CurrentPaperId must be a valid Guid string, or the constructor throws and the save
            // fails through e.Error. An empty resource package id is stored as Guid.Empty.
            PaperExamRecord model = new PaperExamRecord()
            {
                ProductID = ProductInfo.ProductId,
                UserName = CommHelper.GetUserName(false),
                PaperID = new Guid(_currentRecord.CurrentPaperId),
                ResPackageId = string.IsNullOrEmpty(_currentRecord.CurrentResPackageId) ? new Guid() : new Guid(_currentRecord.CurrentResPackageId),
                RecordDetail = new RecordDetail
                {
                    Detail = detailStr
                },
                ExamRecordType = new ExamRecordType
                {
                    EnumString = _currentRecord.CurrentExamType.ToString()
                },
                Score = (decimal)_currentRecord.ClientRecordDetail.TotalScore,
                ExamDuration = 0,
                ExamEndTime = System.DateTime.Now,
                RecordName = _currentRecord.ShowPaperName
            };

            // Both experience types are saved under the ExperienceMode name, with the experience
            // flag set.
            if (_currentRecord.CurrentExamType == ExamType.WebExperience
                || _currentRecord.CurrentExamType == ExamType.ExperienceMode)
            {
                model.ExamRecordType.EnumString = ExamType.ExperienceMode.ToString();
                model.IsExperience = true;
            }

            // This reads the second role-play topic info, so the current paper needs at least two
            // of them even when the paper is not a role-play paper.
            string rolePlayPY = GlobalVar.CurrentRecord.CurrentPaper.RolePlays.TopicInfos[1].PY;
            string rolePlayTopicId = GlobalVar.CurrentRecord.CurrentPaper.RolePlays.TopicId;

            // The archive path passed here may be empty. The returned id is stored on the record
            // before the cache is cleared, and DoWork then uses it to fetch the record back.
            recordId = EngineHelper.SaveExamRecord(model, GetAllDatzPath(), rolePlayPY, rolePlayTopicId, GlobalVar.EvalLogDetail.ToJSON()).ToString();
            _currentRecord.ExamRecordId = recordId;
            CommHelper.ClearAllCache();
            return recordId;
        }

        /// <summary>
        /// 保存专项模式和学习任务记录
        /// </summary>
        /// <returns>试卷记录ID</returns>
        private string SaveTopicRecord()
        {
            _noticeHelper.HideAllPopWin();

            string recordId = string.Empty;
            string rolePlayPY = null;
            string detailStr = _currentRecord.ClientRecordDetail.ToJSON();
            // The record type is always PracticeMode, and TopicType carries the actual speaking
            // mode. Unlike the paper save, an empty resource package id is not handled here and
            // makes the Guid constructor throw.
            TopicExamRecord model = new TopicExamRecord()
            {
                ProductID = ProductInfo.ProductId,
                UserName = CommHelper.GetUserName(false),
                ResPackageId = new Guid(_currentRecord.CurrentResPackageId),
                TopicType = new TopicType
                {
                    EnumString = _currentRecord.CurrentExamType.ToString()
                },
                ExamRecordType = new ExamRecordType
                {
                    EnumString = ExamType.PracticeMode.ToString()
                },
                RecordDetail = new RecordDetail
                {
                    Detail = detailStr
                },
                ExamDuration = 0,
                ExamEndTime = System.DateTime.Now,
                RecordName = _currentRecord.ShowPaperName
            };

            // The topic id and score come from the sub-record that matches the mode. Only
            // SpeakResponse sends the role-play PY; the others send null. InitPlays routes only
            // these three modes here.
            switch (_currentRecord.CurrentExamType)
            {
                case ExamType.SpeakRead:
                    model.TopicID = new Guid(_currentRecord.ClientRecordDetail.SpeakReadRecord.TopicId);
                    model.Score = (decimal)_currentRecord.ClientRecordDetail.SpeakReadRecord.TotalScore;
                    break;
                case ExamType.SpeakResponse:
                    model.TopicID = new Guid(_currentRecord.ClientRecordDetail.SpeakResponseRecord.TopicId);
                    model.Score = (decimal)_currentRecord.ClientRecordDetail.SpeakResponseRecord.TotalScore;
                    rolePlayPY = _currentRecord.CurrentPaper.RolePlays.TopicInfos[1].PY;
                    break;
                case ExamType.SpeakTopic:
                    model.TopicID = new Guid(_currentRecord.ClientRecordDetail.SpeakTopicRecord.TopicId);
                    model.Score = (decimal)_currentRecord.ClientRecordDetail.SpeakTopicRecord.TotalScore;
                    break;
            }
            // Records started from a study task are saved with GlobalVar.TaskID. All other topic
            // records go through the plain topic save.
            if(GlobalVar.IsFromTaskToExam==true)
            {
                recordId = EngineHelper.SaveStudyTaskRecord(model, GetAllDatzPath(), rolePlayPY, GlobalVar.TaskID, GlobalVar.EvalLogDetail.ToJSON()).ToString();
            }
            else
            {
                recordId = EngineHelper.SaveTopicRecord(model, GetAllDatzPath(), rolePlayPY, GlobalVar.EvalLogDetail.ToJSON()).ToString();
            }
            
            _currentRecord.ExamRecordId = recordId;
            CommHelper.ClearAllCache();
            return recordId;
        }

        /// <summary>
        /// Returns the path of Alldat.datz in the user's record directory after zipping every .dat
        /// file there into it. It returns an empty string when the directory is missing or has no
        /// .dat files, and an empty string from the catch block when listing or zipping throws.
        /// </summary>
        private string GetAllDatzPath()
        {
            string datzPath = string.Empty;
            string datDir = GlobalVar.CurrentRecord.UserRecordPath;
            DirectoryInfo info = new DirectoryInfo(datDir);
            try
            {
                if (info.Exists)
                {
                    // The archive is written into the same directory that is searched for .dat
                    // files.
                    datzPath = System.IO.Path.Combine(GlobalVar.CurrentRecord.UserRecordPath, "Alldat.datz");
                    // The pattern also matches longer extensions such as the archive's own .datz,
                    // so only files whose extension is exactly .dat are kept.
                    FileInfo[] files = Array.FindAll(info.GetFiles("*.dat"), f => f.Extension.Equals(".dat", StringComparison.OrdinalIgnoreCase));
                    // For example, a.dat, b.dat and an older Alldat.datz give two paths, and only
                    // a.dat and b.dat go into the archive.
                    if (files.Length > 0)
                    {
                        string[] paths = new string[files.Length];
                        for (int i = 0; i < files.Length; i++)
                        {
                            paths[i] = files[i].FullName;
                        }
                        //compress
                        Zipper.MakeZipFile(paths, datzPath);
                    }
                    else
                        datzPath = "";
                }
            }
            catch (Exception ex)
            {
                // The error is logged and not rethrown, so the record is still saved, just without
                // an archive path.
                ClientLog.Log.Error("SceneReport::GetAllDatzPath:compress dat wrong,msg:", ex);
                datzPath = "";
            }
            return datzPath;
        }

        /// <summary>
        /// This runs after DoWork has finished. e.Result carries the bool that DoWork copied from
        /// its argument.
        /// </summary>
        private void _workerSave_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Page nextPage = null;
            // A failed save or fetch opens no report. The wait popup is closed and the user is
            // offered to close the client, as the report pages do when their record is missing.
            if (e.Error != null)
            {
                // The wait popup was opened through ProgressChanged, so it has to be closed here
                // as well, or it would stay on screen.
                ClientLog.Log.Error("SceneReport::_workerSave_RunWorkerCompleted:", e.Error);
                _noticeHelper.ShowContenFrameWaitPop(false);
                var pop = new MyMessageBox("保存考试数据失败，建议您重启客户端！\r\n单击【确定】，关闭客户端。\r\n单击【取消】，停留在本页面。", "提示", MyMessageBoxButtons.YesNo);
                pop.ShowDialog();
                if (pop.Result == MessageBoxResults.Yes)
                    App.KillSelf();
                return;
            }
            // True opens the whole-paper report, false the topic report.
            if ((bool)e.Result)
                nextPage = new ExamReport();
            else
                nextPage = new SpecReport();

            //导航至试卷报告页面          
            _noticeHelper.SwitchToReport(nextPage);
            // The wait popup is hidden only after the switch to the report page.
            _noticeHelper.ShowContenFrameWaitPop(false);
        }

        private void _workerSave_DoWork(object sender, DoWorkEventArgs e)
        {
            // This raises ProgressChanged, which shows the wait popup before the long wait below.
            _workerSave.ReportProgress(0);
            string recordId = string.Empty;
            //阻塞线程,直到队列中打分结果全部处理完毕
            Thread.Sleep(2000);
            while (EvalQueueManager.GetInstance().Count != 0)
            {
                Thread.Sleep(500);
            }

            // The record is saved, fetched back by its new id and cached under that id. An
            // exception anywhere here reaches the completion handler as e.Error.
            if ((bool)e.Argument)
            {
                //保存考试记录
                recordId = SaveExamRecord();
                PaperExamRecord examRecord = UserRequest.GetExamRecord(recordId);
                CacheManager.SetCacheExamReport(recordId, examRecord);
            }
            else
            {
                //保存专项模式记录
                recordId = SaveTopicRecord();
                TopicExamRecord specRecord = UserRequest.GetTopicExamRecord(recordId);
                CacheManager.SetCacheSpecReport(recordId, specRecord);
            }
            // The argument is passed on so the completion handler knows which report page to open.
            e.Result = e.Argument;
        }

        private void _workerSave_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Progress is reported only once, at zero, so this just shows the wait popup.
            _noticeHelper.ShowContenFrameWaitPop(true);
        }
    }
}
