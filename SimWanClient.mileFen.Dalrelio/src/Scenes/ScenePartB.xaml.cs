/*
 * Runs a role-play speaking section as a fixed sequence of ActorPartB panels, each carrying a list
 * of Hashtable steps (play audio or video, countdown, beep) built from the current paper's
 * TopicInfos. InitPlays registers the panels in order and gives the eight question and answer
 * panels recording indexes 0 to 7, which map back to TopicInfos 1 to 8. When such a panel raises
 * EventRecord, the scene hooks the evaluation manager's events, saves a zero-score placeholder
 * answer and starts a recording named after that index; the record-end event then calls the
 * panel's callback. On unload the handlers are detached, the plays reset, and any collected
 * details are scored through a blocking server update with a retry prompt.
 */
using ElpSimWan.Model;
using ElpSimWan.Model.PaperInfos;
using EvaluateLib.Interface;
using SimWanClient.mileFen.Dalrelio.Actors;
using SimWanClient.mileFen.Dalrelio.Common;
using SimWanClient.mileFen.Dalrelio.Notice;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.IO;
using MessageBox = System.Windows.Forms.MessageBox;
using DialogResult = System.Windows.Forms.DialogResult;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;

namespace SimWanClient.mileFen.Dalrelio.Scenes
{
    /// <summary>
    /// ScenePartB.xaml 的交互逻辑
    /// </summary>
    public partial class ScenePartB : SimFramework.BaseScene
    {
        /// <summary>
        /// InitializeComponent must run first so that testPanel and spHint exist before the Loaded
        /// handler and the actor factories use them.
        /// </summary>
        public ScenePartB()
        {
            InitializeComponent();
            EventInit();
        }

        /// <summary>
        /// Scratch reference reused by every factory method; after InitPlays it only points at the
        /// last panel built, so nothing should rely on it afterwards.
        /// </summary>
        private ActorPartB _actorPartB = null;
        /// <summary>
        /// Scratch Hashtable reused by the flow builders; each builder assigns a new instance
        /// before filling it, so earlier step tables are not overwritten.
        /// </summary>
        private Hashtable _flow = null;
        /// <summary>
        /// Serves two roles: during InitPlays it counts recording panels from 0 to 7, and from the
        /// first EventRecord on it holds the index of the panel now recording.
        /// </summary>
        private int _index = 0;

        /// <summary>
        /// 通知
        /// </summary>
        private INoticeCenter _noticeHelper = NoticeProxy.GetInstance();

        private List<TopicInfo> _partInfo = null;

        /// <summary>
        /// 保存用户录音信息和评测结果
        /// </summary>
        private SpeakRecordDetail _speakRecordDetail = null;

        /// <summary>
        /// Prefix for recording names, combined with the panel index, e.g. index 3 gives
        /// "RolePlay3" for the engine and "RolePlay3.wav" for the saved path.
        /// </summary>
        private string _fileName = "RolePlay";

        /// <summary>
        /// Read once when the scene is constructed, so the scene keeps using the paper that was
        /// current at that moment.
        /// </summary>
        private Topic _rolePlays = GlobalVar.CurrentRecord.CurrentPaper.RolePlays;

        /// <summary>
        /// Callback handed in by the recording panel; EvalMgr_OnRecordEnd invokes it to return
        /// control to that panel.
        /// </summary>
        System.Action _waitSet;

        /// <summary>
        /// Static, so a single event is shared by all instances; SaveAnswerList resets it, the
        /// worker thread sets it, and the caller waits on it.
        /// </summary>
        private static readonly ManualResetEvent BackEvent = new ManualResetEvent(false);

        /// <summary>
        /// One slot per recording index 0 to 7; the whole array is sent with UpdateScore.
        /// </summary>
        private float[] _scores = new float[8];

        /// <summary>
        /// Kept parallel to _detailList: entry i gives the slot in the returned score array for
        /// detail i.
        /// </summary>
        private List<int> _indexList = new List<int>();

        private List<SpeakRecordDetail> _detailList = new List<SpeakRecordDetail>();


        /// <summary>
        /// 初始化角色列表
        /// </summary>
        public override void InitPlays()
        {
            // _partInfo must hold at least nine entries: index 0 supplies the explanation and
            // video material, indexes 1 to 8 the question and answer items.
            _partInfo = _rolePlays.TopicInfos;
            // Keys are Plays.Count, so the panels are numbered 0, 1, 2... in the order they are
            // added here; the resulting order is explanation, video, explanation, three questions,
            // explanation, five answers.
            Plays.Add(Plays.Count, FristActor());
            Plays.Add(Plays.Count, SecondActor());
            Plays.Add(Plays.Count, ThirdActor());
            // These three calls give panels Index 0, 1 and 2 through _index++ in GetAskActor.
            for (int i = 1; i < 4; i++)
            {
                Plays.Add(Plays.Count, AskActor(i));
            }
            Plays.Add(Plays.Count, SeventhActor());
            // These five calls continue the counter and get Index 3 to 7, so the recording index
            // plus one always equals the TopicInfo position used to build the panel.
            for (int i = 4; i < 9; i++)
            {
                Plays.Add(Plays.Count, AnswerActor(i));
            }
        }

        /// <summary>
        /// 继续执行答题列表
        /// </summary>
        public override void PlayShow()
        {
            // Lets the current panel run its own work before the base scene continues through the
            // remaining plays.
            if (CurrentActor != null)
                CurrentActor.DoWork();
            ContinueWork();
        }

        public void EventInit()
        {
            this.Loaded += ScenePartB_Loaded;
            this.Unloaded += ScenePartB_Unloaded;
        }

        private void ScenePartB_Loaded(object sender, RoutedEventArgs e)
        {
            // In SpeakResponse mode a hint control is added above the panel area, which is pushed
            // down 45 units to make room for it.
            if (GlobalVar.CurrentRecord.CurrentExamType == ExamType.SpeakResponse)
            {
                spHint.Visibility = Visibility.Visible;
                spHint.Children.Add(new Controls.UcBtnHint());
                testPanel.Margin = new Thickness(0, 45, 0, 0);
            }
            // Fresh collections on each load, so scores and details from an earlier showing of the
            // scene are not carried into the next save.
            _scores = new float[8];
            _indexList = new List<int>();
            _detailList = new List<SpeakRecordDetail>();
        }

        private void ScenePartB_Unloaded(object sender, RoutedEventArgs e)
        {
            _noticeHelper.ResetTimerTick();
            if (GlobalVar.EvalMgr != null)
            {
                // Detaches the handlers KernelEvent attached, so recording callbacks stop reaching
                // this scene before the answers are saved below.
                GlobalVar.EvalMgr.OnMeterChanged -= EvalMgr_OnMeterChanged;
                GlobalVar.EvalMgr.OnRecordEnd -= EvalMgr_OnRecordEnd;
                GlobalVar.EvalMgr.OnRecordBegin -= EvalMgr_OnRecordBegin;
                // Dispatcher.Invoke runs the popup change synchronously on the scene's dispatcher
                // thread.
                Dispatcher.Invoke(() =>
                {
                    _noticeHelper.ShowWaiteEvalPop(false);
                });
            }

            GlobalVar.IsStartRecord = false;
            // Plays are reset first; SaveAnswerList then blocks until the server score update
            // returns or the user cancels the retry prompt.
            ResetPlays();
            SaveAnswerList();
        }


        #region 创建Actor

        /// <summary>
        /// 第1次图片
        /// </summary>
        /// <returns></returns>
        private ActorPartB FristActor()
        {
            // Both text and media come from the ExplanationAudioStart entry of the first
            // TopicInfo; a missing key in CommInfo fails here while InitPlays is building the
            // list.
            string text = _partInfo[0].CommInfo[CommResType.ExplanationAudioStart].Content;
            string videoPath = _partInfo[0].CommInfo[CommResType.ExplanationAudioStart].Media;
            return GetAudioActor(text, videoPath, false, true, "题目说明", "剩余");
        }

        /// <summary>
        /// 第1次音频
        /// </summary>
        /// <returns></returns>
        private ActorPartB SecondActor()
        {
            string videoPath = _partInfo[0].Video;
            // True only for exam types other than ExamMode, WebExperience and ExperienceMode; it
            // is passed as isShowPlayOrStopBtn, so only those three modes hide the play/stop
            // button for the video.
            bool isShow = GlobalVar.CurrentRecord.CurrentExamType != ExamType.ExamMode &&
                          GlobalVar.CurrentRecord.CurrentExamType != ExamType.WebExperience
                          && GlobalVar.CurrentRecord.CurrentExamType != ExamType.ExperienceMode;
            // Unlike the other factories this panel shows a video box instead of text, and carries
            // a single PlayVideo step.
            _actorPartB = new ActorPartB();
            _actorPartB.ShowVideoBox();
            _actorPartB.Visibility = Visibility.Hidden;
            _actorPartB.FlowControl = new List<Hashtable>();
            _actorPartB.FlowControl.Add(GetPlayVideoFlow(videoPath, isShow, true, "播放视频", "剩余"));
            testPanel.Children.Add(_actorPartB);
            return _actorPartB;
        }

        /// <summary>
        /// 第2次图片
        /// </summary>
        /// <returns></returns>
        private ActorPartB ThirdActor()
        {
            string text = _partInfo[0].CommInfo[CommResType.ExplanationAudioEnd].Content;
            string videoPath = _partInfo[0].CommInfo[CommResType.ExplanationAudioEnd].Media;
            return GetAudioActor(text, videoPath, false, true, "题目说明", "剩余");
        }

        /// <summary>
        /// 第一个问题
        /// </summary>
        /// <returns></returns>
        private ActorPartB AskActor(int i)
        {
            // The same TopicInfo supplies both the displayed LengthyWriting and the audio played
            // twice in the ask flow.
            string text = _partInfo[i].LengthyWriting;
            string videoPath = _partInfo[i].Audio;
            return GetAskActor(text, videoPath);
        }

        /// <summary>
        /// 第2次图片
        /// </summary>
        /// <returns></returns>
        private ActorPartB SeventhActor()
        {
            string text = _partInfo[0].CommInfo[CommResType.ExplanationAudioSeven].Content;
            string videoPath = _partInfo[0].CommInfo[CommResType.ExplanationAudioSeven].Media;
            return GetAudioActor(text, videoPath, false, true, "题目说明", "剩余");
        }

        /// <summary>
        /// 回答
        /// </summary>
        /// <returns></returns>
        private ActorPartB AnswerActor(int i)
        {
            // Items 4 to 8 become answer panels whose audio is played before the user speaks, the
            // reverse of the ask panels.
            string text = _partInfo[i].LengthyWriting;
            string videoPath = _partInfo[i].Audio;
            return GetAnswerActor(text, videoPath);
        }

        #endregion



        /// <summary>
        /// 追加音频
        /// </summary>
        /// <param name="text"></param>
        /// <param name="videoPath"></param>
        /// <param name="isShowPlayOrStopBtn"></param>
        /// <param name="isShowProcessBar"></param>
        /// <param name="proTitleInfo"></param>
        /// <param name="backTitleInfo"></param>
        /// <returns></returns>
        private ActorPartB GetAudioActor(string text, string videoPath, bool isShowPlayOrStopBtn, bool isShowProcessBar, string proTitleInfo, string backTitleInfo)
        {
            // Builds a panel with one PlayAudio step; the two bool flags go straight into that
            // step, and the panel is added hidden to testPanel before being returned.
            _actorPartB = new ActorPartB();
            _actorPartB.ShowTextBox(text);
            _actorPartB.Visibility = Visibility.Hidden;
            _actorPartB.FlowControl = new List<Hashtable>();
            //播放音频
            _actorPartB.FlowControl.Add(GetPlayAudioFlow(videoPath, isShowPlayOrStopBtn, isShowProcessBar, proTitleInfo, backTitleInfo));
            testPanel.Children.Add(_actorPartB);
            return _actorPartB;
        }

        /// <summary>
        /// 追加提问
        /// </summary>
        /// <param name="text"></param>
        /// <param name="videoPath"></param>
        /// <returns></returns>
        private ActorPartB GetAskActor(string text, string videoPath)
        {
            _actorPartB = new ActorPartB();
            _actorPartB.ShowTextBox(text);
            // Post-increment: the first ask panel gets 0 and the shared counter moves on to the
            // next panel.
            _actorPartB.Index = _index++;
            _actorPartB.Visibility = Visibility.Hidden;
            // Only ask and answer panels subscribe to EventRecord, so only these eight panels can
            // start a recording.
            _actorPartB.EventRecord += _actorPartB_EventRecord;
            _actorPartB.FlowControl = new List<Hashtable>();
            //倒计时控制
            _actorPartB.FlowControl.Add(GetCountDownFlow("OnlyCountDown", 20, true, "请准备", "剩余"));
            //嘀声
            _actorPartB.FlowControl.Add(GetPlayDiAudioFlow());
            //嘀声后提示回答时间
            _actorPartB.FlowControl.Add(GetCountDownFlow("RecordCountDown", 10, true, "正在录音", "剩余"));
            //第一遍回答
            _actorPartB.FlowControl.Add(GetPlayAudioFlow(videoPath, false, true, "第一遍回答", "剩余"));
            //倒计时控制
            _actorPartB.FlowControl.Add(GetCountDownFlow("OnlyCountDown", 5, true, "准备放音", "剩余"));
            //第二遍回答
            _actorPartB.FlowControl.Add(GetPlayAudioFlow(videoPath, false, true, "第二遍回答", "剩余"));
            testPanel.Children.Add(_actorPartB);
            return _actorPartB;
        }

        /// <summary>
        /// 追加回答
        /// </summary>
        /// <param name="text"></param>
        /// <param name="videoPath"></param>
        /// <returns></returns>
        private ActorPartB GetAnswerActor(string text, string videoPath)
        {
            // Same construction as GetAskActor, but the step order puts listening first: audio, 5
            // s pause, audio again, 10 s preparation, beep, then the 10 s recording countdown.
            _actorPartB = new ActorPartB();
            _actorPartB.ShowTextBox(text);
            _actorPartB.Index = _index++;
            _actorPartB.Visibility = Visibility.Hidden;
            _actorPartB.EventRecord += _actorPartB_EventRecord;
            _actorPartB.FlowControl = new List<Hashtable>();
            //播放音频
            _actorPartB.FlowControl.Add(GetPlayAudioFlow(videoPath, false, true, "第一遍提问", "剩余"));
            //倒计时控制
            _actorPartB.FlowControl.Add(GetCountDownFlow("OnlyCountDown", 5, true, "准备放音", "剩余"));
            //播放音频
            _actorPartB.FlowControl.Add(GetPlayAudioFlow(videoPath, false, true, "第二遍提问", "剩余"));
            //倒计时控制 
            _actorPartB.FlowControl.Add(GetCountDownFlow("OnlyCountDown", 10, true, "请准备", "剩余"));
            //嘀声
            _actorPartB.FlowControl.Add(GetPlayDiAudioFlow());
            //录音倒计时
            _actorPartB.FlowControl.Add(GetCountDownFlow("RecordCountDown", 10, true, "正在录音", "剩余"));
            testPanel.Children.Add(_actorPartB);
            return _actorPartB;
        }

        #region 初始化控制流程

        /// <summary>
        /// 获取播放音频控制流程
        /// </summary>
        /// <param name="videoPath">素材路径</param>
        /// <param name="isShowPlayOrStopBtn">是否显示播放终止按钮</param>
        /// <param name="isShowProcessBar">是否显示进度条</param>
        /// <param name="proTitleInfo">进度条标题</param>
        /// <param name="backTitleInfo">剩余时间标题</param>
        /// <returns></returns>
        private Hashtable GetPlayAudioFlow(string videoPath, bool isShowPlayOrStopBtn, bool isShowProcessBar, string proTitleInfo, string backTitleInfo)
        {
            // Keys are looked up by string, so their spelling here must match wherever FlowControl
            // entries are read.
            _flow = new Hashtable();
            //声明指令
            _flow["action"] = "PlayAudio";
            //素材路径
            _flow["videoPath"] = videoPath;
            //是否显示播放和试听按钮
            _flow["isShowPlayOrStopBtn"] = isShowPlayOrStopBtn;
            //是否显示进度条
            _flow["isShowProcessBar"] = isShowProcessBar;
            //进度条标题
            _flow["proTitleInfo"] = proTitleInfo;
            //剩余时间标题
            _flow["backTitleInfo"] = backTitleInfo;
            return _flow;
        }

        /// <summary>
        /// 获取倒计时
        /// </summary>
        /// <param name="action">动作（OnlyCountDown|RecordCountDown）只倒计时显示不停止|倒计时完成停止录音</param>
        /// <param name="spendTime">消耗时间（秒）</param>
        /// <param name="isShowProcessBar">是否显示进度条</param>
        /// <param name="proTitleInfo">进度条标题</param>
        /// <param name="backTitleInfo">剩余时间标题</param>
        /// <returns></returns>
        private Hashtable GetCountDownFlow(string action, int spendTime, bool isShowProcessBar, string proTitleInfo, string backTitleInfo)
        {
            _flow = new Hashtable();
            //声明指令
            _flow["action"] = action;
            // Duration in seconds; the action value decides the kind of countdown, as the
            // parameter description above states.
            _flow["spendTime"] = spendTime;
            //是否显示进度条
            _flow["isShowProcessBar"] = isShowProcessBar;
            //进度条标题
            _flow["proTitleInfo"] = proTitleInfo;
            //剩余时间标题
            _flow["backTitleInfo"] = backTitleInfo;
            return _flow;
        }

        /// <summary>
        /// 获取播放视频控制流程
        /// </summary>
        /// <param name="videoPath">素材路径</param>
        /// <param name="isShowPlayOrStopBtn">是否显示播放终止按钮</param>
        /// <param name="isShowProcessBar">是否显示进度条</param>
        /// <param name="proTitleInfo">进度条标题</param>
        /// <param name="backTitleInfo">剩余时间标题</param>
        /// <returns></returns>
        private Hashtable GetPlayVideoFlow(string videoPath, bool isShowPlayOrStopBtn, bool isShowProcessBar, string proTitleInfo, string backTitleInfo)
        {
            _flow = new Hashtable();
            //声明指令
            _flow["action"] = "PlayVideo";
            //素材路径
            _flow["videoPath"] = videoPath;
            //是否是录音
            _flow["isRecord"] = false;
            //是否显示播放和试听按钮
            _flow["isShowPlayOrStopBtn"] = isShowPlayOrStopBtn;
            //是否显示进度条
            _flow["isShowProcessBar"] = isShowProcessBar;
            //进度条标题
            _flow["proTitleInfo"] = proTitleInfo;
            //剩余时间标题
            _flow["backTitleInfo"] = backTitleInfo;
            return _flow;
        }

        private Hashtable GetPlayDiAudioFlow()
        {
            // The beep step carries only its action name, with no timing, titles or progress-bar
            // settings.
            _flow = new Hashtable();
            //声明指令
            _flow["action"] = "PlayDiAudio";
            return _flow;
        }

        #endregion

        #region 事件

        /// <summary>
        /// 开启录音
        /// </summary>
        /// <param name="index"></param>
        private void _actorPartB_EventRecord(int index, System.Action waitSet)
        {
            // Handlers are attached on each recording rather than at load, so they are in place
            // before the engine starts below.
            KernelEvent();
            // The panel's Index replaces the construction-time counter; StartRecord and
            // SaveEmptyAnswer both read _partInfo[_index + 1], e.g. Index 3 reads TopicInfo 4.
            _index = index;
            _waitSet = waitSet;
            GlobalVar.IsStartRecord = true;

            // The zero-score entry is saved before the engine starts; it is written even if
            // StartRecord skips the recording.
            SaveEmptyAnswer();
            StartRecord();

        }

        private void StartRecord()
        {
            // The evaluation paper bytes are loaded synchronously on the calling thread using the
            // item's PY value.
            byte[] paperBuffer = ResourceUtil.GetFileBytes(_rolePlays.TopicId, EnumTopicType.EvalPaper, _partInfo[_index + 1].PY);
            // When GlobalVar.IsBackSelPaper is set no recording starts, and EvalMgr_OnRecordEnd
            // also skips the callback.
            if (!GlobalVar.IsBackSelPaper)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                     {
                         // The engine call is queued on the dispatcher; _fileName + _index is
                         // evaluated when the queued action runs, not when it is queued.
                         EngineHelper.StartRecord(RecordEvalType.RolePlaying, paperBuffer, 110, _fileName + _index);
                     }), null);
            }
        }

        #endregion

        /// <summary>
        /// 保存信息
        /// </summary>
        private void SaveAnswerList()
        {
            // Nothing is sent to the server when no details were collected.
            int count = _detailList.Count;
            if (count > 0)
            {
                // Reset before the worker starts so WaitOne below waits for this run's Set and not
                // an earlier one.
                BackEvent.Reset();
                float[] scoreArray = new float[8];
                CommHelper.ThreadStart(() =>
                {
                    // All slots are scored in a single request keyed by TopicInfo 1's PY and the
                    // whole _scores array.
                    scoreArray = UserRequest.UpdateScore(_rolePlays.TopicId, _partInfo[1].PY, _scores);
                    if (scoreArray == null)
                    {
                        // A null result means the request failed; the retry path keeps prompting
                        // until it gets an array or the user cancels.
                        scoreArray = RetryUpdateScore(_rolePlays.TopicId, _partInfo[1].PY);
                    }
                    BackEvent.Set();
                });
                // Blocks the calling thread until the worker has a score array, so the loop below
                // always reads a filled result.
                BackEvent.WaitOne();
                for (int i = 0; i < count; i++)
                {
                    // Example: if _indexList[0] is 5, the first detail takes scoreArray[5]; the
                    // returned array must be at least as long as the largest stored index plus
                    // one.
                    _detailList[i].UserScore = scoreArray[_indexList[i]];
                    GlobalVar.CurrentRecord.SaveAnswer(RecordDetailType.RolePlayingScore, _detailList[i]);
                    ClientLog.Log.Info("ScenePartB::SaveAnswerList : 保存用户录音信息和评测结果成功");
                }
            }
        }

        private float[] RetryUpdateScore(string topicId, string py)
        {
            // Zero-filled array of eight, returned as is when the user cancels.
            float[] scoreArray = new float[8];
            string Cont =
                       "您好，网络连接中断了…\r\n\r\n请让家长或老师检查一下网线是否插好或者无线网络是否正常连接。\r\n网络恢复连接后，请再点击【重试】\r\n点击【取消】关闭客户端。";
            // The prompt offers only Retry and Cancel; this call runs on the worker thread started
            // in SaveAnswerList.
            DialogResult dialogResult = MessageBox.Show(Cont, "网络提示", MessageBoxButtons.RetryCancel);
            if (dialogResult == DialogResult.Retry)
            {
                scoreArray = UserRequest.UpdateScore(topicId, py, _scores);
                if (scoreArray == null)
                {
                    // Each failed retry recurses and shows the prompt again, so this returns only
                    // with a non-null array or after Cancel.
                    return RetryUpdateScore(topicId, py);
                }
                else
                {
                    return scoreArray;
                }
            }
            else
            {
                // App.KillSelf is called first, then the zero array is returned so the caller
                // still receives a value.
                App.KillSelf();
                return scoreArray;
            }
        }

        /// <summary>
        /// 保存空内容
        /// </summary>
        private void SaveEmptyAnswer()
        {
            try
            {
                _speakRecordDetail = new SpeakRecordDetail();
                _speakRecordDetail.Accurancy = 0;
                _speakRecordDetail.Fluency = 0;
                // Convert.ToInt32 requires the TopicInfo Id to be numeric; a failure here, or a
                // null Answer below, is caught and logged, and recording still starts afterwards.
                _speakRecordDetail.Index = Convert.ToInt32(_partInfo[_index + 1].Id);
                _speakRecordDetail.Integrity = 0;
                _speakRecordDetail.PauseTimes = 0;
                _speakRecordDetail.PauseTotleTime = 0;
                _speakRecordDetail.Question = _partInfo[_index + 1].Answer.Question;
                _speakRecordDetail.LengthyWriting = _partInfo[_index + 1].LengthyWriting;
                _speakRecordDetail.Answer = _partInfo[_index + 1].Answer.AnswerChoices;
                _speakRecordDetail.AnswerAudio = _partInfo[_index + 1].Answer.AnswerMedia;
                _speakRecordDetail.UserScore = 0;
                _speakRecordDetail.SpeakSpeed = 0;
                // Stored path matches the name passed to the engine, e.g.
                // <UserRecordPath>\RolePlay3.wav for index 3.
                _speakRecordDetail.UserRecordPath = System.IO.Path.Combine(GlobalVar.CurrentRecord.UserRecordPath, _fileName + _index + ".wav");
                GlobalVar.CurrentRecord.SaveAnswer(RecordDetailType.RolePlayingScore, _speakRecordDetail);
                ClientLog.Log.Info("ScenePartB::SaveEmptyAnswer : 保存空信息");
            }
            catch (Exception ex)
            {
                // The exception is only logged; no placeholder is saved for this item in that
                // case.
                ClientLog.Log.ErrorFormat("ScenePartB::SaveEmptyAnswer :{0}", ex);
            }
        }

        private void KernelEvent()
        {
            // This runs on every recording. Removing each handler before adding it keeps
            // OnMeterChanged, OnRecordEnd and OnRecordBegin attached once, so the meter and the
            // record-end step do not fire repeatedly.
            GlobalVar.EvalMgr.OnMeterChanged -= EvalMgr_OnMeterChanged;
            GlobalVar.EvalMgr.OnRecordEnd -= EvalMgr_OnRecordEnd;
            GlobalVar.EvalMgr.OnRecordBegin -= EvalMgr_OnRecordBegin;
            GlobalVar.EvalMgr.OnMeterChanged += EvalMgr_OnMeterChanged;
            GlobalVar.EvalMgr.OnRecordEnd += EvalMgr_OnRecordEnd;
            GlobalVar.EvalMgr.OnRecordBegin += EvalMgr_OnRecordBegin;
        }

        private void EvalMgr_OnRecordBegin(object sender, OnRecordBeginEventArgs e)
        {
        }

        private void EvalMgr_OnMeterChanged(object sender, OnMeterChangedEventArgs e)
        {
            // BeginInvoke queues both the level display and the buffer append on the scene's
            // dispatcher without blocking the event source.
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                _noticeHelper.ShowRecordVoice(e.Value);
                EvaluateManger.AddRecByte(e.WavBuffer);
            }), null);
        }

        private void EvalMgr_OnRecordEnd(object sender, OnRecordEndEventArgs e)
        {
            // Cleared before the callback, so the flag is already false when the panel resumes.
            GlobalVar.IsStartRecord = false;
            // The stored callback is not cleared, so a later record end calls the same callback
            // until the next EventRecord replaces it.
            if (_waitSet != null && !GlobalVar.IsBackSelPaper)
            {
                _waitSet();
            }
        }
    }
}
