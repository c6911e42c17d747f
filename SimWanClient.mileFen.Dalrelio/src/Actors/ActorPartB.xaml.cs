/*
 * Runs one step of an exam flow that shows either a message or a video, then carries out a list of
 * scripted steps in order on a worker thread. DoWork hands each Hashtable in FlowControl to
 * ReflectionHelp.Process. The step methods, such as PlayAudio, PlayVideo and the countdowns, block
 * on PlayWaitEvent until a callback sets it. That callback comes from the notice center, the media
 * player or an EventRecord subscriber. Control and player work goes through Dispatcher.Invoke, and
 * ShowVideoBox must run before any video method because it creates the player.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Documents;
using System.Windows.Markup;
using SimWanClient.mileFen.Dalrelio.Common;
using System.Diagnostics;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows;
using SimWanClient.mileFen.Dalrelio.Notice;
using SimFramework;



namespace SimWanClient.mileFen.Dalrelio.Actors
{
    /// <summary>
    /// ActorPartB.xaml 的交互逻辑
    /// </summary>
    public partial class ActorPartB : BaseActor
    {
        #region 成员变量
#pragma warning disable 414
        /// <summary>
        /// Passed to every EventRecord subscriber as the first argument when RecordCountDown raises
        /// the event.
        /// </summary>
        private int _index = 0;

        /// <summary>
        /// These four fields hold PlayVideo's arguments until the player raises MediaOpened, where
        /// mediaVideo_MediaOpened hands them on to the notice center.
        /// </summary>
        private bool _isShowProcessBar = true;
        private bool _isShowPlayOrStopBtn = false;
        private bool _isRecord = false;
        /// <summary>
        /// A subscriber receives the index and a callback, and calling that callback releases the
        /// wait in RecordCountDown.
        /// </summary>
        public delegate void EventStartRecord(int index, Action waitSet);
        private event EventStartRecord _eventRecord;

        public int Index
        {
            set { _index = value; }
            get { return _index; }
        }

        /// <summary>
        /// The explicit accessors forward to the private event, so only this class can test it for
        /// null and raise it.
        /// </summary>
        public event EventStartRecord EventRecord
        {
            add { _eventRecord += value; }
            remove { _eventRecord -= value; }
        }

        #endregion

        /// <summary>
        /// 流程控制指令集
        /// </summary>
        private List<Hashtable> _flowControl;

        /// <summary>
        /// Each Hashtable is one step for DoWork, and its "action" entry is logged before the step
        /// is processed.
        /// </summary>
        public List<Hashtable> FlowControl
        {
            get { return _flowControl; }
            set { _flowControl = value; }
        }

        SimWanClient.mileFen.Dalrelio.Notice.INoticeCenter _noticeHelper = NoticeProxy.GetInstance();

        /// <summary>
        /// 播放器是否继续播放
        /// </summary>
        private bool isActorPlay = true;

        /// <summary>
        /// 进度条前半段文字信息
        /// </summary>
        private string _proTitleInfo = string.Empty;

        /// <summary>
        /// 进度条后半段文字信息
        /// </summary>
        private string _backTitleInfo = string.Empty;
        /// <summary>
        /// 播放器
        /// </summary>
        MediaPlayer.Controls.DirectXMediaPlayer mediaVideo = null;


        public ActorPartB()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 显示视频播放框
        /// </summary>
        public void ShowVideoBox()
        {
            txtMessage.Visibility = Visibility.Collapsed;
            layOutRoot.Visibility = Visibility.Visible;
            // Each call builds a fresh player, adds it to GridVideo and hooks its events; with
            // manual LoadedBehavior, playback starts only when PlayVideo calls Play().
            mediaVideo = new MediaPlayer.Controls.DirectXMediaPlayer();
            mediaVideo.HorizontalAlignment = HorizontalAlignment.Stretch;
            mediaVideo.VerticalAlignment = VerticalAlignment.Stretch;
            mediaVideo.LoadedBehavior = System.Windows.Controls.MediaState.Manual;
           
            GridVideo.Children.Add(mediaVideo);
            EventInit();
        }

        /// <summary>
        /// 显示文本框
        /// </summary>
        public void ShowTextBox(string text)
        {
            txtMessage.Text = text;
            txtMessage.Visibility = Visibility.Visible;
            layOutRoot.Visibility = Visibility.Collapsed;

        }

        /// <summary>
        /// 获取得焦点时
        /// </summary>
        public override void OnFocus()
        {
            // Re-arms the flag that FinishWork clears, so a reused actor runs its steps again in
            // DoWork.
            isActorPlay = true;
            bool isCanNextPlay = false;
            // The next button is only asked for outside exam and experience modes; in those modes
            // it is always hidden.
            if (GlobalVar.CurrentRecord.CurrentExamType != ExamType.ExamMode && GlobalVar.CurrentRecord.CurrentExamType != ExamType.WebExperience && GlobalVar.CurrentRecord.CurrentExamType != ExamType.ExperienceMode)
            {
                isCanNextPlay = _noticeHelper.NoticeCanNextPlay();
            }
           
            _noticeHelper.IsCanNextPlay(isCanNextPlay);

            // Visibility and the jump button are control state, so they are set on the dispatcher
            // thread.
            Dispatcher.Invoke(new Action(() =>
            {
                Visibility = Visibility.Visible;
                _noticeHelper.IsJumpEnabled(true);
            }));
        }

        public override void DoWork()
        {
            //状态机控制流程
            if (FlowControl.Count > 0)
            {
                // The flag is checked before each step, so FinishWork stops the loop only between
                // steps; a step already blocked on PlayWaitEvent keeps waiting until something
                // sets it.
                foreach (Hashtable flow in this.FlowControl)
                {
                    if (!isActorPlay)
                    {
                        break;
                    }
                    ClientLog .Log.InfoFormat("ActorPartB::DoWork :FlowName:{0}",flow["action"]);
                    ReflectionHelp.Process(this, flow);
                }
            }
        }

        /// <summary>
        /// 结束工作
        /// </summary>
        public override void FinishWork()
        {
            isActorPlay = false;
            
            // Without an active recording the base class finishes. Otherwise the recorder is
            // stopped on the UI thread, and this thread waits for PlayWaitEvent to be set
            // elsewhere before it hides the actor.
            _noticeHelper.ResetTimerTick();
            if (!GlobalVar.IsStartRecord)
            {
                base.FinishWork();
            }
            else
            {
                //播放完成后，控制倒计时等待；
                PlayWaitEvent.Reset();
                // The Reset runs before StopRecord, so a Set raised while the recording stops is
                // not lost before WaitOne.
                if (GlobalVar.EvalMgr != null)
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        GlobalVar.EvalMgr.StopRecord();
                    }));
                }
                PlayWaitEvent.WaitOne();
            }

            Dispatcher.Invoke(new Action(() =>
            {
                Visibility = Visibility.Collapsed;
                ClientLog.Log.Info("ActorPartB::FinishWork :ActorPartB Collapsed");
            }));
        }

        /// <summary>
        /// 只有倒计时
        /// </summary>
        public void OnlyCountDown(int spendTime, bool isShowProcessBar, string proTitleInfo, string backTitleInfo)
        {
            // Follows the same pattern as every other step method: reset the event, give the
            // notice center a callback that sets it, then block until it fires.
            PlayWaitEvent.Reset();
            _noticeHelper.OnlyCountDown(spendTime, isShowProcessBar, proTitleInfo, backTitleInfo, () => PlayWaitEvent.Set());
            PlayWaitEvent.WaitOne();
        }

        /// <summary>
        /// 只有倒计时--语音教程使用
        /// </summary>
        public void RecordCountDown(int spendTime, bool isShowProcessBar, string proTitleInfo, string backTitleInfo)
        {
            PlayWaitEvent.Reset();
            // The EventRecord subscriber's callback releases this wait; the countdown's own
            // callback just stops recording. Without a subscriber nothing records, so the
            // countdown's callback releases the wait itself.
            bool isRecordHandled = _eventRecord != null;
            if (isRecordHandled)
            {
                _eventRecord(_index, () => PlayWaitEvent.Set());
            }
            _noticeHelper.RecordCountDown(spendTime, isShowProcessBar, proTitleInfo, backTitleInfo, () => { if (!isRecordHandled) { PlayWaitEvent.Set(); } else if (GlobalVar.EvalMgr != null) { Dispatcher.Invoke(new Action(() => { GlobalVar.EvalMgr.StopRecord(); })); } });
            PlayWaitEvent.WaitOne();
        }

        /// <summary>
        /// 播放di音
        /// </summary>
        public void PlayDiAudio()
        {
            PlayWaitEvent.Reset();
            _noticeHelper.PlayDiAudio(() => PlayWaitEvent.Set());
            PlayWaitEvent.WaitOne();
        }

        /// <summary>
        /// 播放语音
        /// </summary>
        public void PlayAudio(string videoPath, bool isShowPlayOrStopBtn, bool isShowProcessBar, string proTitleInfo, string backTitleInfo)
        {
            PlayWaitEvent.Reset();
            _noticeHelper.PlayAudio(videoPath, isShowPlayOrStopBtn, isShowProcessBar, proTitleInfo, backTitleInfo, () => PlayWaitEvent.Set());

            PlayWaitEvent.WaitOne();
        }

        /// <summary>
        /// 播放视频
        /// </summary>
        public void PlayVideo(string videoPath, bool isRecord, bool isShowPlayOrStopBtn, bool isShowProcessBar, string proTitleInfo, string backTitleInfo)
        {
            // The notice timer is reset before the new video so earlier timing does not carry
            // over.
            NoticeProxy.GetInstance().ResetTimerTick();
            PlayWaitEvent.Reset();
            _isShowProcessBar = isShowProcessBar;
            _isShowPlayOrStopBtn = isShowPlayOrStopBtn;
            _proTitleInfo = proTitleInfo;
            _backTitleInfo = backTitleInfo;
            _isRecord = isRecord;
            // The source and Play calls run on the UI thread. The wait ends through the notice
            // center's callback, armed in mediaVideo_MediaOpened, or through MediaFailed.
            Dispatcher.Invoke(new Action(() =>
            {
                mediaVideo.Source = new Uri( videoPath, UriKind.RelativeOrAbsolute);
                mediaVideo.Play();
                mediaVideo.Volume = GlobalVar.MediaVolume;
            }));
            PlayWaitEvent.WaitOne();
        }

        /// <summary>
        /// 停止视频
        /// </summary>
        public void ClickStopVideo()
        {
            // ClickStopVideo, ClickPlayVideo, GetVideoPosition and MediaVolumeChange use
            // mediaVideo directly, so ShowVideoBox must have run first.
            mediaVideo.Stop();
        }
        /// <summary>
        /// 停止/暂停
        /// </summary>
        public void ClickPlayVideo(bool isPlayOrPause)
        {
            // A true value pauses the video and a false value resumes it.
            if (isPlayOrPause)
            {
                mediaVideo.Pause();
            }
            else
            {
                mediaVideo.Play();
            }
        }

        /// <summary>
        /// 清空视频
        /// </summary>
        public void EmptyVideo()
        {
            Dispatcher.Invoke(new Action(() =>
            {
                // The null check lets this run before any video box has been shown.
                if (mediaVideo != null)
                {
                    mediaVideo.Stop();
                    mediaVideo.Close();
                    mediaVideo.Source = null;
                }
            }));
        }
         /// <summary>
        /// 获取Video当前的位置
        /// </summary>
        public double GetVideoPosition()
        {
            // Returns 0 while the duration is still unknown, for example before the media has
            // opened.
            return mediaVideo.NaturalDuration.HasTimeSpan ? mediaVideo.Position.TotalSeconds : 0;
        }

         public void MediaVolumeChange(double Volume)
         {
            mediaVideo.Volume = Volume;
         }
        /// <summary>
        /// 对象初始化
        /// </summary>
        private void EventInit()
        {
            //视频开始时
            mediaVideo.MediaOpened += new RoutedEventHandler(mediaVideo_MediaOpened);
            //视频结束后
            mediaVideo.MediaEnded += new RoutedEventHandler(mediaVideo_MediaEnded);
            // An unplayable video ends its step at once, so PlayVideo's wait goes on.
            mediaVideo.MediaFailed += (s, e) => PlayWaitEvent.Set();
        }
        /// <summary>
        /// 视频打开后
        /// </summary>
        void mediaVideo_MediaOpened(object sender, RoutedEventArgs e)
        {
            // The duration is passed as whole seconds and truncated, so 95.8 s gives 95. When no
            // duration is known, the notice center is not called here.
            if (mediaVideo.NaturalDuration.HasTimeSpan)
            {
                int spendTime = (int)(mediaVideo.NaturalDuration.TimeSpan.TotalSeconds);
                _noticeHelper.PlayVideo(spendTime, _isRecord, _isShowPlayOrStopBtn, _isShowProcessBar, _proTitleInfo, _backTitleInfo, () => PlayWaitEvent.Set());
            }
        }

        /// <summary>
        /// 视频播放结束后
        /// </summary>
        void mediaVideo_MediaEnded(object sender, RoutedEventArgs e)
        {
            
        }
    }
}
