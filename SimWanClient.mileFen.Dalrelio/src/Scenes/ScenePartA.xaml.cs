/*
 * Runs the passage-reading part as an ordered series of actors. Each actor is an ActorPartA added
 * collapsed to testPanel, holding a list of Hashtable steps that name an action and its settings.
 * InitPlays keys actors by insertion index and adds the welcome actor first only in exam,
 * web-experience and experience modes. The last actor plays the passage video with recording on;
 * its EventRecord handler subscribes to GlobalVar.EvalMgr, stores an empty answer and starts
 * recording. The record-end event then calls back so the actor can go on. Unloading detaches the
 * handlers, stops recording and resets the plays.
 */
using ElpSimWan.Model;
using ElpSimWan.Model.PaperInfos;
using EvaluateLib.Interface;
using SimFramework;
using SimWanClient.mileFen.Dalrelio.Actors;
using SimWanClient.mileFen.Dalrelio.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;

namespace SimWanClient.mileFen.Dalrelio.Scenes
{
    /// <summary>
    /// ScenePartA.xaml 的交互逻辑
    /// </summary>
    public partial class ScenePartA : BaseScene
    {
        private Notice.INoticeCenter _noticeHelper = Notice.NoticeProxy.GetInstance();
        private SpeakRecordDetail _speakRecordDetail = null;
        ActorPartA _actorPartA = null;

        /// <summary>
        /// Shared scratch slot. Each flow builder replaces it with a new table and returns that
        /// table, so tables already handed to an actor are not touched by later builds.
        /// </summary>
        private Hashtable _flow = null;

        /// <summary>
        /// Used as the recording name passed to the engine and, with .wav added, as the answer's
        /// record file path.
        /// </summary>
        private string _fileName = "ReadPassage";

        /// <summary>
        /// Callback received with EventRecord. It is invoked when recording ends so the recording
        /// actor can continue.
        /// </summary>
        private Action _waitSet;

        /// <summary>
        /// Field initializers run before the constructor, so the current paper must already be
        /// loaded when this scene is created. The constructor then takes the passage's first
        /// TopicInfo, which must exist.
        /// </summary>
        Topic _readTopic = GlobalVar.CurrentRecord.CurrentPaper.ReadPassage;
        TopicInfo _readPassage;
        public ScenePartA()
        {
            _readPassage = _readTopic.TopicInfos[0];
            this.InitializeComponent();

            this.EventInit();
        }

        public override void InitPlays()
        {
            //欢迎语
            if (GlobalVar.CurrentRecord.CurrentExamType == ExamType.ExamMode
                || GlobalVar.CurrentRecord.CurrentExamType == ExamType.WebExperience
                || GlobalVar.CurrentRecord.CurrentExamType == ExamType.ExperienceMode)
            {
                // Plays.Count is the next free key, so keys run 0, 1, 2 in the order added. The
                // eighth actor is key 8 with the welcome actor and key 7 without it.
                this.Plays.Add(this.Plays.Count, WelcomeActor());
            }
            this.Plays.Add(this.Plays.Count, FirstActor());
            this.Plays.Add(this.Plays.Count, SecondActor());
            this.Plays.Add(this.Plays.Count, ThirdActor());
            this.Plays.Add(this.Plays.Count, FourthActor());
            this.Plays.Add(this.Plays.Count, FifthActor());
            this.Plays.Add(this.Plays.Count, SixthActor());
            this.Plays.Add(this.Plays.Count, SeventhActor());
            this.Plays.Add(this.Plays.Count, EightthActor());
        }

        public override void PlayShow()
        {
            this.CurrentActor?.DoWork();
            this.ContinueWork();
        }
        private void EventInit()
        {
            this.Loaded += ScenePartA_Loaded;
            this.Unloaded += ScenePartA_Unloaded;
        }

        //欢迎语
        private ActorPartA WelcomeActor()
        {
            CommInfo commInfo = GlobalVar.CurrentRecord.CurrentPaper.Intro;
            // PlayAudio parameters are positional: media path, play/pause button, progress bar,
            // left caption, right caption.
            string[] methodPrams = new string[] { commInfo.Media, "false", "true", "题目说明", "剩余" };
            return SelActor("PlayAudio", commInfo.Content, methodPrams);
        }

        //题目说明
        private ActorPartA FirstActor()
        {
            CommInfo commInfo = _readPassage.CommInfo[CommResType.SampleInfo];
            // Comm takes nine parameters: the five PlayAudio ones, then a countdown with spendTime
            // 5, its progress-bar flag and its two captions.
            string[] methodPrams = new string[] { commInfo.Media, "false", "true", "题目说明", "剩余", "5", "true", "请准备", "剩余" };
            return SelActor("Comm", commInfo.Content, methodPrams);
        }

        //样题朗读
        private ActorPartA SecondActor()
        {
            // This value fills the play/pause-button slot, so the button shows only outside exam,
            // web-experience and experience modes. The sample video never records, since the
            // record flag at index 1 is "false".
            string isShowPlayOrStopBtn = (GlobalVar.CurrentRecord.CurrentExamType == ExamType.ExamMode
                || GlobalVar.CurrentRecord.CurrentExamType == ExamType.WebExperience
                || GlobalVar.CurrentRecord.CurrentExamType == ExamType.ExperienceMode)
                ? "false" : "true";
            string[] methodPrams = new string[] { _readPassage.Video, "false", isShowPlayOrStopBtn, "true", "播放视频", "剩余" };
            return SelActor("PlayVideo", null, methodPrams);
        }

        //题目说明
        private ActorPartA ThirdActor()
        {
            CommInfo commInfo = _readPassage.CommInfo[CommResType.TestInfo];
            string[] methodPrams = new string[] { commInfo.Media, "false", "true", "题目说明", "剩余", "5", "true", "请准备", "剩余" };
            return SelActor("Comm", commInfo.Content, methodPrams);
        }

        //阅读朗读题目阅读
        private ActorPartA FourthActor()
        {
            // OnlyCountDown parameters are spendTime, progress bar and the two captions; here the
            // passage text is shown under a countdown of 60.
            string[] methodPrams = new string[] { "60", "true", "请阅读文本", "剩余" };
            return SelActor("OnlyCountDown", _readPassage.LengthyWriting, methodPrams);
        }


        //题目说明
        private ActorPartA FifthActor()
        {
            CommInfo commInfo = _readPassage.CommInfo[CommResType.ReadyInfo];
            string[] methodPrams = new string[] { commInfo.Media, "false", "true", "题目说明", "剩余", "5", "true", "请准备", "剩余" };
            return SelActor("Comm", commInfo.Content, methodPrams);
        }

        //阅读朗读题目朗读
        private ActorPartA SixthActor()
        {
            string[] methodPrams = new string[] { _readPassage.Audio, "false", "true", "播放音频", "剩余" };
            return SelActor("PlayAudio", _readPassage.LengthyWriting, methodPrams);
        }

        //题目说明
        private ActorPartA SeventhActor()
        {
            CommInfo commInfo = _readPassage.CommInfo[CommResType.ReadingInfo];
            string[] methodPrams = new string[] { commInfo.Media, "false", "true", "题目说明", "剩余", "5", "true", "请准备", "剩余" };
            return SelActor("Comm", commInfo.Content, methodPrams);
        }

        private ActorPartA EightthActor()
        {
            // Setting index 1 to true makes SelActor hook EventRecord, so this is the actor that
            // records; the play/pause button is hidden.
            string[] methodPrams = new string[] { _readPassage.Video, "true", "false", "true", "正在录音", "剩余" };
            return SelActor("PlayVideo", null, methodPrams);
        }

        /// <summary>
        /// 获取Actor
        /// </summary>
        /// <param name="type">Actor类型</param>
        /// <param name="text">Actor中的文本</param>
        /// <param name="methodParams">执行Actor方法传入的参数</param>
        /// <returns></returns>
        private ActorPartA SelActor(string type, string text, string[] methodParams)
        {
            _actorPartA = new ActorPartA();
            // A null or empty text selects the video box; otherwise the text box shows the text.
            // The video actors pass null.
            if (string.IsNullOrEmpty(text))
            {
                _actorPartA.ShowVideoBox();
            }
            else
            {
                _actorPartA.ShowTextBox(text);
            }
            _actorPartA.FlowControl = new List<Hashtable>();
            _actorPartA.Visibility = Visibility.Collapsed;
            switch (type)
            {
                case "PlayAudio":
                    _actorPartA.FlowControl.Add(GetPlayAudioFlow(methodParams[0], Convert.ToBoolean(methodParams[1]), Convert.ToBoolean(methodParams[2]), methodParams[3], methodParams[4]));
                    break;
                case "OnlyCountDown":
                    _actorPartA.FlowControl.Add(GetCountDownFlow("OnlyCountDown", Convert.ToInt32(methodParams[0]), Convert.ToBoolean(methodParams[1]), methodParams[2], methodParams[3]));
                    break;
                case "PlayVideo":
                    // Only video actors with isRecord true subscribe to EventRecord; the same flag
                    // is also stored in the flow table.
                    if (Convert.ToBoolean(methodParams[1]))
                    {
                        _actorPartA.EventRecord += _actorPartA_EventRecord;
                    }
                    _actorPartA.FlowControl.Add(GetPlayVideoFlow(methodParams[0], Convert.ToBoolean(methodParams[1]), Convert.ToBoolean(methodParams[2]), Convert.ToBoolean(methodParams[3]), methodParams[4], methodParams[5]));
                    break;
                case "Comm":
                    _actorPartA.FlowControl.Add(GetPlayAudioFlow(methodParams[0], Convert.ToBoolean(methodParams[1]), Convert.ToBoolean(methodParams[2]), methodParams[3], methodParams[4]));
                    // Comm puts two steps on one actor, audio then countdown, in list order.
                    _actorPartA.FlowControl.Add(GetCountDownFlow("OnlyCountDown", Convert.ToInt32(methodParams[5]), Convert.ToBoolean(methodParams[6]), methodParams[7], methodParams[8]));
                    break;
            }
            // Each actor is placed on testPanel when it is built, so InitPlays fills the panel
            // with every actor of the part.
            testPanel.Children.Add(_actorPartA);
            return _actorPartA;
        }

        /// <summary>
        /// GetPlayAudioFlow
        /// </summary>
        /// <param name="videoPath">视频地址</param>
        /// <param name="isShowPlayOrStopBtn">播放/暂停按钮</param>
        /// <param name="isShowProcessBar">进度条</param>
        /// <param name="proTitleInfo">进度条左侧汉字</param>
        /// <param name="backTitleInfo">进度条右侧汉字</param>
        /// <returns>返回构建的动作链表</returns>
        private Hashtable GetPlayAudioFlow(string videoPath, bool isShowPlayOrStopBtn, bool isShowProcessBar, string proTitleInfo, string backTitleInfo)
        {
            _flow = new Hashtable();
            _flow["action"] = "PlayAudio";
            _flow["videoPath"] = videoPath;
            _flow["isShowPlayOrStopBtn"] = isShowPlayOrStopBtn;
            _flow["isShowProcessBar"] = isShowProcessBar;
            _flow["proTitleInfo"] = proTitleInfo;
            _flow["backTitleInfo"] = backTitleInfo;
            return _flow;
        }

        /// <summary>
        /// GetPlayVideoFlow
        /// </summary>
        /// <param name="videoPath">视频地址</param>
        /// <param name="isRecord">是否录音</param>
        /// <param name="isShowPlayOrStopBtn">播放/暂停按钮</param>
        /// <param name="isShowProcessBar">进度条</param>
        /// <param name="proTitleInfo">进度条左侧汉字</param>
        /// <param name="backTitleInfo">进度条右侧汉字</param>
        /// <returns>返回构建的动作链表</returns>
        private Hashtable GetPlayVideoFlow(string videoPath, bool isRecord, bool isShowPlayOrStopBtn, bool isShowProcessBar, string proTitleInfo, string backTitleInfo)
        {
            _flow = new Hashtable();
            _flow["action"] = "PlayVideo";
            _flow["videoPath"] = videoPath;
            _flow["isRecord"] = isRecord;
            _flow["isShowPlayOrStopBtn"] = isShowPlayOrStopBtn;
            _flow["isShowProcessBar"] = isShowProcessBar;
            _flow["proTitleInfo"] = proTitleInfo;
            _flow["backTitleInfo"] = backTitleInfo;
            return _flow;
        }

        /// <summary>
        /// GetCountDownFlow
        /// </summary>
        /// <param name="action">动作类型</param>
        /// <param name="spendTime">持续时间</param>
        /// <param name="isShowProcessBar">进度条</param>
        /// <param name="proTitleInfo">进度条左侧汉字</param>
        /// <param name="backTitleInfo">进度条右侧汉字</param>
        /// <returns>返回构建的动作链表</returns>
        private Hashtable GetCountDownFlow(string action, int spendTime, bool isShowProcessBar, string proTitleInfo, string backTitleInfo)
        {
            _flow = new Hashtable();
            _flow["action"] = action;
            _flow["spendTime"] = spendTime;
            _flow["isShowProcessBar"] = isShowProcessBar;
            _flow["proTitleInfo"] = proTitleInfo;
            _flow["backTitleInfo"] = backTitleInfo;
            return _flow;
        }

        /// <summary>
        /// GetPlayDiAudioFlow
        /// </summary>
        /// <returns>返回构建的动作链表</returns>
        private Hashtable GetPlayDiAudioFlow()
        {
            // Builds a step that carries only the action name and no settings.
            _flow = new Hashtable();
            _flow["action"] = "PlayDiAudio";
            return _flow;
        }

        void _actorPartA_EventRecord(int recordTime, Action waitSet)
        {
            // Handlers are removed before they are added, so repeated record events do not attach
            // them twice.
            this.KernelEvent();
            // An empty answer with zero scores and this passage's record path is saved before
            // recording starts, so an answer entry exists before any result arrives.
            this.SaveEmptyAnswer();
            GlobalVar.IsStartRecord = true;
            this._waitSet = waitSet;
            var paperBuffer = ResourceUtil.GetFileBytes(_readTopic.TopicId, EnumTopicType.paper, _readPassage.PY);
            if (!GlobalVar.IsBackSelPaper)
            {
                // The recording length passed is (recordTime + 10) * 10; for example, a recordTime
                // of 60 gives 700. No recording starts while IsBackSelPaper is set, and
                // OnRecordEnd also skips waitSet in that case.
                this.Dispatcher.Invoke(new Action(() => { EngineHelper.StartRecord(RecordEvalType.PassageReading, paperBuffer, (recordTime + 10) * 10, _fileName); }));
            }
        }

        private void SaveEmptyAnswer()
        {
            try
            {
                _speakRecordDetail = new SpeakRecordDetail();
                _speakRecordDetail.Accurancy = 0;
                _speakRecordDetail.Fluency = 0;
                _speakRecordDetail.Integrity = 0;
                _speakRecordDetail.PauseTimes = 0;
                _speakRecordDetail.PauseTotleTime = 0;
                _speakRecordDetail.Question = _readPassage.LengthyWriting;
                _speakRecordDetail.AnswerAudio = _readPassage.Video;
                _speakRecordDetail.Answer = null;
                _speakRecordDetail.UserScore = 0;
                _speakRecordDetail.SpeakSpeed = 0;
                _speakRecordDetail.UserRecordPath = System.IO.Path.Combine(GlobalVar.CurrentRecord.UserRecordPath, _fileName + ".wav");
                GlobalVar.CurrentRecord.SaveAnswer(RecordDetailType.Speak, _speakRecordDetail);
                ClientLog.Log.Info("ScenePartA::SaveEmptyAnswer : 保存空信息");
            }
            catch (Exception ex)
            {
                ClientLog.Log.Error("ScenePartA::SaveEmptyAnswer :{0}", ex);
            }
        }

        private void KernelEvent()
        {
            GlobalVar.EvalMgr.OnMeterChanged -= EvalMgr_OnMeterChanged;
            GlobalVar.EvalMgr.OnRecordEnd -= EvalMgr_OnRecordEnd;
            GlobalVar.EvalMgr.OnMeterChanged += EvalMgr_OnMeterChanged;
            GlobalVar.EvalMgr.OnRecordEnd += EvalMgr_OnRecordEnd;
        }

        void EvalMgr_OnMeterChanged(object sender, OnMeterChangedEventArgs e)
        {
            // Meter events are posted to the UI thread with BeginInvoke, which does not block the
            // sender.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                _noticeHelper.ShowRecordVoice(e.Value);
            }));
        }

        void EvalMgr_OnRecordEnd(object sender, OnRecordEndEventArgs e)
        {
            GlobalVar.IsStartRecord = false;
            // IsStartRecord is cleared first, then the stored callback lets the recording actor
            // finish its step. The call is skipped when no record event stored one or
            // IsBackSelPaper is true.
            if (this._waitSet != null && GlobalVar.IsBackSelPaper != true)
            {
                this._waitSet();
            }
        }

        private void ScenePartA_Unloaded(object sender, RoutedEventArgs e)
        {
            _noticeHelper.ResetTimerTick();
            if (GlobalVar.EvalMgr != null)
            {
                // Handlers are removed before StopRecord, so any record-end event raised by
                // stopping does not reach this scene.
                GlobalVar.EvalMgr.OnMeterChanged -= EvalMgr_OnMeterChanged;
                GlobalVar.EvalMgr.OnRecordEnd -= EvalMgr_OnRecordEnd;
                this.Dispatcher.Invoke(new Action(() =>
                {
                    GlobalVar.EvalMgr.StopRecord();
                }));
            }
            GlobalVar.IsStartRecord = false;
            base.ResetPlays();
        }

        private void ScenePartA_Loaded(object sender, RoutedEventArgs e)
        {
            // In SpeakRead mode a hint toggle button is added, and the test panel moves down by 45
            // to make room.
            if (GlobalVar.CurrentRecord.CurrentExamType == ExamType.SpeakRead)
            {
                spHint.Visibility = Visibility.Visible;
                spHint.Children.Add(new Controls.UcBtnHint());
                testPanel.Margin = new Thickness(0, 45, 0, 0);
            }
        }
    }
}
