/*
 * Runs the listen-and-retell scene. InitPlays builds three ActorPartC actors from the first
 * TopicInfo of the current paper's Retelling topic. The first plays an intro audio. The second
 * counts down, plays the passage twice with countdowns between, and then gives preparation time.
 * The third plays a prompt and a beep, then counts down 120 seconds of recording. Each actor is
 * driven by a list of Hashtable steps. When the third actor raises EventRecord, the scene
 * subscribes to EvalMgr's events, saves a zero-score answer and starts the engine. OnRecordEnd
 * then calls the actor's waitSet callback. Unloaded detaches the handlers and resets the plays.
 */
using SimFramework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using SimWanClient.mileFen.Dalrelio.Actors;
using System.Collections;
using ElpSimWan.Model.PaperInfos;
using SimWanClient.mileFen.Dalrelio.Common;
using SimWanClient.mileFen.Dalrelio.WinDialogs;
using System.IO;
using ElpSimWan.Model;
using System.Windows;
using EvaluateLib;
using SimUtils;
using SimWanClient.mileFen.Dalrelio.Notice;
using Fasterflect;
namespace SimWanClient.mileFen.Dalrelio.Scenes
{
    /// <summary>
    /// ScenePartC.xaml 的交互逻辑
    /// </summary>
    public partial class ScenePartC : BaseScene
    {
        private ActorPartC _actorPartC = null;
        /// <summary>
        /// Each Get*Flow call assigns a new Hashtable here before filling it, so every returned
        /// step is a separate table. The field only keeps the last one built.
        /// </summary>
        private Hashtable _flow = null;
        private TopicInfo _retelling = null;
        private CommInfo _commInfo = null;
        private INoticeCenter _noticeHelper = NoticeProxy.GetInstance();
        /// <summary>
        /// The callback handed over by the recording actor. EvalMgr_OnRecordEnd invokes it, and it
        /// is never cleared afterwards.
        /// </summary>
        private Action _waitSet;
        private SpeakRecordDetail _speakRecordDetail = null;
        /// <summary>
        /// Used both as the engine's record name and, with ".wav" added, as the saved answer's
        /// UserRecordPath, so the two stay matched.
        /// </summary>
        private string _fileName = "Retelling";
        /// <summary>
        /// Read once when the scene is constructed. GlobalVar.CurrentRecord and its CurrentPaper
        /// must already be set, and a later change of record is not seen here.
        /// </summary>
        private Topic _speakTopic = GlobalVar.CurrentRecord.CurrentPaper.Retelling;

        /// <summary>
        /// 听后复述
        /// </summary>
        public ScenePartC()
        {
            InitializeComponent();
            EventInit();
        }

        public void EventInit()
        {
            Loaded += ScenePartC_Loaded;
            Unloaded += ScenePartC_Unloaded;
        }

        public override void InitPlays()
        {
            // Throws if the topic has no TopicInfos. _retelling must be assigned before the actor
            // builders run, because all three read it.
            _retelling = _speakTopic.TopicInfos[0];
            // Each key is Plays.Count at the moment of the call, so the three actors get
            // consecutive keys in this order.
            Plays.Add(Plays.Count, FristActor());//第一个Play
            Plays.Add(Plays.Count, SecondActor());//第二个Play
            Plays.Add(Plays.Count, ThirdActor());//第三个Play
        }

        public override void PlayShow()
        {
            var actor = CurrentActor;
            if (actor != null)
                actor.DoWork();
            // ContinueWork runs whether or not there is a current actor.
            ContinueWork();
        }

        private void ScenePartC_Loaded(object sender, RoutedEventArgs e)
        {
            // In SpeakTopic mode only, a hint button is added and the panel is pushed down by 45
            // to make room for it.
            if (GlobalVar.CurrentRecord.CurrentExamType == ExamType.SpeakTopic)
            {
                spHint.Visibility = System.Windows.Visibility.Visible;
                spHint.Children.Add(new Controls.UcBtnHint());
                palPartC.Margin = new Thickness(0, 45, 0, 0);
            }
        }

        private void ScenePartC_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removes the same three handlers that KernelEvent attaches. Dispatcher.Invoke hides
            // the wait popup synchronously before the flag and plays are reset.
            _noticeHelper.ResetTimerTick();

            if (GlobalVar.EvalMgr != null)
            {
                GlobalVar.EvalMgr.OnMeterChanged -= EvalMgr_OnMeterChanged;
                GlobalVar.EvalMgr.OnRecordEnd -= EvalMgr_OnRecordEnd;
                GlobalVar.EvalMgr.OnRecordBegin -= EvalMgr_OnRecordBegin;
                Dispatcher.Invoke(new Action(() =>
                {
                    _noticeHelper.ShowWaiteEvalPop(false);
                }));
            }
            // Clears the flag in case the scene is left while recording, since OnRecordEnd may
            // never arrive.
            GlobalVar.IsStartRecord = false;
            ResetPlays();
        }

        /// <summary>
        /// 第一个Actor
        /// </summary>
        private ActorPartC FristActor()
        {
            // Indexed by PartC_01, and the third actor uses PartC_02. The content is shown as text
            // while its single audio step plays.
            _commInfo = _retelling.CommInfo[CommResType.PartC_01];
            string content = _commInfo.Content;

            _actorPartC = new ActorPartC();//聆听具体细节补充信息
            _actorPartC.ShowTextBox(content);
            // All three actors are added to palPartC hidden. Visibility is left to later steps.
            _actorPartC.Visibility = System.Windows.Visibility.Hidden;
            _actorPartC.FlowControl = new List<Hashtable>();
            _actorPartC.FlowControl.Add(GetPlayAudioFlow("PlayAudio", _commInfo.Media, false, true, "题目说明", "剩余"));
            palPartC.Children.Add(_actorPartC);
            return _actorPartC;
        }

        /// <summary>
        /// 第二个Actor
        /// </summary>
        private ActorPartC SecondActor()
        {
            string content = _retelling.LengthyWriting;
            string outline = string.Empty, keyword = string.Empty;
            try
            {
                // LengthyWriting holds '|'-separated fields, and fields 2 and 4 become the two
                // tooltip lines. For "a|b|c|d|e", outline is "c" and keyword is "e". With fewer
                // than five fields the exception is logged and the missing parts stay empty;
                // outline is still kept if at least three fields exist.
                var fields = content.Split('|');
                outline = fields[2];
                keyword = fields[4];
            }
            catch (Exception er)
            {
                Common.ClientLog.Log.ErrorFormat("ScenePartC::SecondActor : {0}", er);
            }

            // The play/stop button is hidden in ExamMode, WebExperience and ExperienceMode, and
            // shown for every other exam type.
            bool isShowPlayOrStopBtn = !(GlobalVar.CurrentRecord.CurrentExamType == ExamType.ExamMode || GlobalVar.CurrentRecord.CurrentExamType == ExamType.WebExperience || GlobalVar.CurrentRecord.CurrentExamType == ExamType.ExperienceMode);
            {
                _actorPartC = new ActorPartC();//聆听具体细节补充信息
                _actorPartC.ShowTooltip(outline, keyword);
                _actorPartC.Visibility = System.Windows.Visibility.Hidden;
                _actorPartC.FlowControl = new List<Hashtable>();
                // The steps run 20 s of reading, the first play, 5 s, the second play, then 60 s
                // of preparation, for 85 s of countdown plus the audio twice.
                _actorPartC.FlowControl.Add(GetCountDownFlow("OnlyCountDown", 20, true, "请阅读题目", "剩余"));
                _actorPartC.FlowControl.Add(GetPlayAudioFlow("PlayAudio", _retelling.Audio, isShowPlayOrStopBtn, true, "第一遍播放", "剩余"));
                _actorPartC.FlowControl.Add(GetCountDownFlow("OnlyCountDown", 5, true, "准备放音", "剩余"));
                _actorPartC.FlowControl.Add(GetPlayAudioFlow("PlayAudio", _retelling.Audio, isShowPlayOrStopBtn, true, "第二遍播放", "剩余"));
                _actorPartC.FlowControl.Add(GetCountDownFlow("OnlyCountDown", 60, true, "请准备", "剩余"));
                palPartC.Children.Add(_actorPartC);
                return _actorPartC;
            }



        }

        /// <summary>
        /// 第三个Actor
        /// </summary>
        private ActorPartC ThirdActor()
        {
            _commInfo = _retelling.CommInfo[CommResType.PartC_02];
            string content = _commInfo.Content;

            _actorPartC = new ActorPartC();//聆听具体细节补充信息
            _actorPartC.ShowTextBox(content);
            _actorPartC.Visibility = System.Windows.Visibility.Hidden;
            // Only this actor subscribes to EventRecord, so recording can start only from the last
            // play.
            _actorPartC.EventRecord += ActorPartC_OnEventRecord;
            _actorPartC.FlowControl = new List<Hashtable>();
            _actorPartC.FlowControl.Add(GetPlayAudioFlow("PlayAudio", _commInfo.Media, false, true, "题目说明", "剩余"));
            // A beep-only step sits between the prompt audio and the recording countdown.
            _actorPartC.FlowControl.Add(GetPlayDiAudioFlow());
            _actorPartC.FlowControl.Add(GetCountDownFlow("RecordCountDown", 120, true, "正在录音", "剩余"));
            palPartC.Children.Add(_actorPartC);
            return _actorPartC;
        }



        /// <summary>
        /// 播放流程
        /// </summary>
        /// <returns></returns>
        private Hashtable GetPlayAudioFlow(string action, string urlAudio, bool isShowPlayOrStopBtn, bool isShowProcessBar, string proTitleInfo, string backTitleInfo)
        {
            _flow = new Hashtable();
            _flow["action"] = action;
            _flow["videoPath"] = urlAudio;
            _flow["isShowPlayOrStopBtn"] = isShowPlayOrStopBtn;
            _flow["isShowProcessBar"] = isShowProcessBar;
            _flow["proTitleInfo"] = proTitleInfo;
            _flow["backTitleInfo"] = backTitleInfo;
            return _flow;
        }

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

        private Hashtable GetPlayDiAudioFlow()
        {
            _flow = new Hashtable();
            _flow["action"] = "PlayDiAudio";
            return _flow;
        }

        /// <summary>
        /// The order matters. Handlers are attached before the engine starts so no meter or end
        /// event is missed, and the empty answer is stored before recording begins.
        /// </summary>
        private void ActorPartC_OnEventRecord(Action waitSet)
        {
            KernelEvent();
            _waitSet = waitSet;
            GlobalVar.IsStartRecord = true;
            //在进行录音之前先保存一个空的记录，避免在录音过程中奔溃
            SaveEmptyAnswer();
            StartRecord();
        }

        void StartRecord()
        {
            // The topic resource is loaded even when IsBackSelPaper is set, but the engine is only
            // started otherwise. In that case no OnRecordEnd follows from this call.
            var paperBuffer = ResourceUtil.GetFileBytes(_speakTopic.TopicId, EnumTopicType.ST, _retelling.PY);

            if (!GlobalVar.IsBackSelPaper)
                Dispatcher.Invoke(new Action(() =>
                {
                    // Runs synchronously on the UI thread, passing the buffer, 1300 and the file
                    // name to the engine.
                    EngineHelper.StartRecord(RecordEvalType.PaperTopic, paperBuffer,
                        1300, _fileName);
                }));
        }

        private void SaveEmptyAnswer()
        {
            try
            {
                // Every score and timing is zero. The question, answer and audio come from
                // _retelling, and the path points at the file the recording will write. Failures
                // are logged but not rethrown.
                _speakRecordDetail = new SpeakRecordDetail();
                _speakRecordDetail.Accurancy = 0;
                _speakRecordDetail.Fluency = 0;
                _speakRecordDetail.Index = 0;
                _speakRecordDetail.Integrity = 0;
                _speakRecordDetail.PauseTimes = 0;
                _speakRecordDetail.PauseTotleTime = 0;
                _speakRecordDetail.Question = _retelling.OrignalPassage;
                _speakRecordDetail.Answer = _retelling.Answer.AnswerChoices;
                _speakRecordDetail.AnswerAudio = _retelling.Audio;
                _speakRecordDetail.UserScore = 0;
                _speakRecordDetail.SpeakSpeed = 0;
                _speakRecordDetail.UserRecordPath = Path.Combine(GlobalVar.CurrentRecord.UserRecordPath, _fileName + ".wav");
                GlobalVar.CurrentRecord.SaveAnswer(RecordDetailType.SpeakAnswer, _speakRecordDetail);
                Common.ClientLog.Log.Info("ScenePartC::SaveEmptyAnswer : 保存空信息");
            }
            catch (Exception ex)
            {
                Common.ClientLog.Log.Info("ScenePartC::SaveEmptyAnswer :{0}", ex);
            }

        }

        /// <summary>
        /// 界面层 事件
        /// </summary>
        private void KernelEvent()
        {
            // Removing before adding keeps exactly one subscription of each handler when recording
            // starts again. Removing a handler that isn't attached does nothing.
            GlobalVar.EvalMgr.OnMeterChanged -= EvalMgr_OnMeterChanged;
            GlobalVar.EvalMgr.OnRecordEnd -= EvalMgr_OnRecordEnd;
            GlobalVar.EvalMgr.OnRecordBegin -= EvalMgr_OnRecordBegin;
            GlobalVar.EvalMgr.OnMeterChanged += EvalMgr_OnMeterChanged;
            GlobalVar.EvalMgr.OnRecordEnd += EvalMgr_OnRecordEnd;
            GlobalVar.EvalMgr.OnRecordBegin += EvalMgr_OnRecordBegin;
        }

        private void EvalMgr_OnRecordBegin(object sender, EvaluateLib.Interface.OnRecordBeginEventArgs e)
        {

        }

        private void EvalMgr_OnMeterChanged(object sender, EvaluateLib.Interface.OnMeterChangedEventArgs e)
        {
            // The handler may be called off the UI thread, so BeginInvoke queues the UI update. It
            // shows the level and appends the WAV bytes to EvaluateManger.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                _noticeHelper.ShowRecordVoice(e.Value);
                EvaluateManger.AddRecByte(e.WavBuffer);
            }));
        }
        private void EvalMgr_OnRecordEnd(object sender, EvaluateLib.Interface.OnRecordEndEventArgs e)
        {
            // Cleared before the callback so the flag is already false when the actor moves on.
            GlobalVar.IsStartRecord = false;
            //waitSet如果为null(当退回到上个题，此时的waitSet为上个题目的)
            if (_waitSet != null && !GlobalVar.IsBackSelPaper)
            {
                _waitSet();
            }
        }
    }
}
