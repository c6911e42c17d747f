/*
 * Drives one exam step on screen by showing either a text message or a video player, then running
 * its configured flow steps in order. Each timed step (audio, plain or recording countdown, beep,
 * video) resets PlayWaitEvent. It then passes a completion callback to the notice center or to the
 * EventRecord handler, and blocks the calling thread until that callback sets the event. Video
 * steps keep their display options in fields, because their countdown is started only from the
 * MediaOpened handler, once the clip's length is known. FinishWork stops any recording still
 * running and waits for its callback before hiding the actor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using MediaPlayer;
using MediaPlayer.Controls;
using SimWanClient.mileFen.Dalrelio.Common;
using SimWanClient.mileFen.Dalrelio.Notice;
using System.Collections;
using SimFramework;
using System.Windows;
using System.Windows.Controls;


namespace SimWanClient.mileFen.Dalrelio.Actors
{
    public partial class ActorPartA : BaseActor
    {
        //A的开始和结束语，需要控制显示文本框还是显示视频
        private bool _isShowProcessBar;
        /// <summary>
        /// Copied from PlayVideo's arguments, like the two title fields below, so
        /// mediaVideo_MediaOpened can pass them on when the clip opens.
        /// </summary>
        private bool _isShowPlayOrStopBtn;
        private bool _isRecord;

        /// <summary>
        /// A handler receives the step's length, in whole seconds when it comes from a video, and
        /// must call waitSet when recording is done, because that call is what releases the blocked
        /// step.
        /// </summary>
        public delegate void EventStartRecord(int recordTime, Action waitSet);
        public event EventStartRecord EventRecord;

        /// <summary>
        /// Must be set before DoWork runs, since DoWork reads Count without a null check; each
        /// table is one step, run in list order.
        /// </summary>
        private List<Hashtable> _flowControl;

        private INoticeCenter _noticeHelper = NoticeProxy.GetInstance();
        public List<Hashtable> FlowControl
        {
            get { return _flowControl; }
            set { _flowControl = value; }
        }
        private string _proTitleInfo = string.Empty;
        private string _backTitleInfo = string.Empty;
        private  MediaPlayer.Controls.DirectXMediaPlayer mediaVideo = null;
        public ActorPartA()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Must run before PlayVideo and the other video members, which use mediaVideo without a
        /// null check. Each call adds a new player to GridVideo and wires its events again. Manual
        /// LoadedBehavior lets PlayVideo start playback itself.
        /// </summary>
        public void ShowVideoBox() 
        {
            txtMessage.Visibility = Visibility.Collapsed;
            layOutRoot.Visibility = Visibility.Visible; 
            mediaVideo = new DirectXMediaPlayer();
            mediaVideo.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            mediaVideo.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            mediaVideo.LoadedBehavior = MediaState.Manual;
            GridVideo.Children.Add(mediaVideo);
            EventInit();
        }

        /// <summary>
        /// Hides the video area only; an existing player is left as it is.
        /// </summary>
        public void ShowTextBox(string text)
        {
            txtMessage.Text = text;
            txtMessage.Visibility = Visibility.Visible;
            layOutRoot.Visibility = Visibility.Collapsed; 
        }
        
        /// <summary>
        /// 开始或者继续
        /// </summary>
        public override void OnFocus()
        {
            // Starts false, so in exam, web-experience and experience modes the notice center is
            // told that moving on is not allowed; only the other modes ask it.
            bool isCanNextPlay = false;
            if (GlobalVar.CurrentRecord.CurrentExamType != ExamType.ExamMode &&
                GlobalVar.CurrentRecord.CurrentExamType != ExamType.WebExperience &&
                GlobalVar.CurrentRecord.CurrentExamType != ExamType.ExperienceMode)
            {
                //开发模式和体验模式，isCanNextPlay强制为false
                isCanNextPlay = _noticeHelper.NoticeCanNextPlay();
            }

            _noticeHelper.IsCanNextPlay(isCanNextPlay);

            // Showing the actor and enabling the jump control touch UI elements, so both run on
            // the dispatcher.
            Dispatcher.Invoke(new Action(() =>
            {
                this.Visibility = Visibility.Visible;
                _noticeHelper.IsJumpEnabled(true);
            }));
        }

        public override void DoWork()
        {
            if (FlowControl.Count > 0)
            {
                // When a step calls one of the blocking methods below, the loop does not go on
                // until that step's callback fires.
                foreach (Hashtable flow in FlowControl)
                {
                    ClientLog.Log.InfoFormat("ActorPartA::DoWork :FlowName:{0}", flow["action"]);
                    ReflectionHelp.Process(this, flow);
                }
            }
        }

        public override void FinishWork()
        {
            _noticeHelper.ResetTimerTick();
            // With no recording in progress, the base class ends the step directly.
            if (!GlobalVar.IsStartRecord)
            {
                base.FinishWork();
            }
            else
            {
                // Reset first so that only a later set, such as the recording handler's waitSet
                // callback, releases the WaitOne below.
                PlayWaitEvent.Reset();
                
                if (GlobalVar.EvalMgr!=null)
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        GlobalVar.EvalMgr.StopRecord();
                    }));
                }

                PlayWaitEvent.WaitOne();
            }
            // Runs on both paths, so the actor is hidden only after the base class has finished or
            // the recording wait has been released.
            Dispatcher.Invoke(new Action(() =>
            {
                this.Visibility = Visibility.Collapsed;
                ClientLog.Log.Info("ActorPartA::FinishWork :ActorPartA Collapsed");
            })); 
        }


        #region 窗口显示切换相关方法
        public void PlayAudio(string videoPath, bool isShowPlayOrStopBtn, bool isShowProcessBar, string proTitleInfo, string backTitleInfo)
        {
            // Resetting before the call means a callback that fires early still leaves the event
            // set, so WaitOne cannot miss it; every blocking method here keeps this order.
            PlayWaitEvent.Reset();
            this._noticeHelper.PlayAudio(videoPath, isShowPlayOrStopBtn, isShowProcessBar, proTitleInfo, backTitleInfo, () => PlayWaitEvent.Set());
            PlayWaitEvent.WaitOne();
        }

        public void OnlyCountDown(int spendTime, bool isShowProcessBar, string proTitleInfo, string backTitleInfo)
        {
            PlayWaitEvent.Reset();
            this._noticeHelper.OnlyCountDown(spendTime, isShowProcessBar, proTitleInfo, backTitleInfo, () => PlayWaitEvent.Set());
            PlayWaitEvent.WaitOne();
        }


        public void RecordCountDown(int spendTime, bool isShowProcessBar, string proTitleInfo, string backTitleInfo)
        {
            PlayWaitEvent.Reset();

            // Here the recording handler's callback releases the wait; the end of the countdown
            // only stops recording, on the UI thread. Without a handler nothing records, so the
            // end of the countdown releases the wait itself.
            bool isRecordHandled = this.EventRecord != null;
            if (isRecordHandled)
            {
                this.EventRecord(spendTime, () => PlayWaitEvent.Set());
            }

            this._noticeHelper.RecordCountDown(spendTime, isShowProcessBar, proTitleInfo, backTitleInfo, () =>
            {
                if (!isRecordHandled)
                {
                    PlayWaitEvent.Set();
                }
                else if (GlobalVar.EvalMgr != null)
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        GlobalVar.EvalMgr.StopRecord();
                    }));
                }
            });

            PlayWaitEvent.WaitOne();
        }

        public void PlayDiAudio()
        {
            PlayWaitEvent.Reset();

            this._noticeHelper.PlayDiAudio(() => PlayWaitEvent.Set());

            PlayWaitEvent.WaitOne();
        }
        #endregion

        public void PlayVideo(string videoPath, bool isRecord, bool isShowPlayOrStopBtn, bool isShowProcessBar, string proTitleInfo, string backTitleInfo)
        {
            // Clears the notice timer before the new clip, as FinishWork does.
            NoticeProxy.GetInstance().ResetTimerTick();
            PlayWaitEvent.Reset();
            this._isShowProcessBar = isShowProcessBar;
            this._isShowPlayOrStopBtn = isShowPlayOrStopBtn;
            this._proTitleInfo = proTitleInfo;
            this._backTitleInfo = backTitleInfo;
            this._isRecord = isRecord;
            Dispatcher.Invoke(new Action(() =>
            {
                if (isRecord)
                {
                    mediaVideo.IsMuted = true;
                }
                else
                {
                    mediaVideo.IsMuted = false;
                    this.mediaVideo.Volume = GlobalVar.MediaVolume;
                }
                this.mediaVideo.Source = new Uri(videoPath, UriKind.RelativeOrAbsolute);
                this.mediaVideo.Play();
            }));
            // Released later from mediaVideo_MediaOpened's callbacks, or at once by MediaFailed.
            PlayWaitEvent.WaitOne();
        }

        public void ClickStopVideo()
        {
            mediaVideo.Stop();
        }

        /// <summary>
        /// true pauses and false plays.
        /// </summary>
        public void ClickPlayVideo(bool isPlayOrPause)
        {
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
        /// Does nothing until ShowVideoBox has created a player. Otherwise it stops and closes the
        /// player and clears its source on the UI thread.
        /// </summary>
        public void EmptyVideo()
        {
            Dispatcher.Invoke(new Action(() =>
            {
                if (this.mediaVideo != null)
                {
                    this.mediaVideo.Stop();
                    this.mediaVideo.Close();
                    this.mediaVideo.Source = null;
                }
            }));
        }

        /// <summary>
        /// Returns 0 until the clip's duration is known, for example before MediaOpened.
        /// </summary>
        public double GetVideoPosition()
        {
            if (this.mediaVideo.NaturalDuration.HasTimeSpan)
            {
                return this.mediaVideo.Position.TotalSeconds;
            }
            return 0;
        }

        public void MediaVolumeChange(double Volume)
        {
            this.mediaVideo.Volume = Volume;            
        }

        /// <summary>
        /// 开始的事件回调
        /// </summary>
        private void EventInit()
        {
            mediaVideo.MediaOpened += new RoutedEventHandler(mediaVideo_MediaOpened);
            mediaVideo.MediaEnded += new RoutedEventHandler(mediaVideo_MediaEnded);            
            // An unplayable video ends its step at once, so PlayVideo's wait goes on.
            mediaVideo.MediaFailed += (s, e) => PlayWaitEvent.Set();
        }

     
        /// <summary>
        /// Starts the countdown only once the duration is known, and videoTime truncates, so a
        /// 12.8-second clip gives 12. Without recording, the notice center's end callback releases
        /// PlayVideo. With recording and a handler, that callback only stops recording on the UI
        /// thread, and the handler's waitSet releases the wait instead, as in RecordCountDown.
        /// </summary>
        void mediaVideo_MediaOpened(object sender, RoutedEventArgs e)
        {
            if (this.mediaVideo.NaturalDuration.HasTimeSpan)
            {
                int videoTime = (int)this.mediaVideo.NaturalDuration.TimeSpan.TotalSeconds;
                Action waitAction=new Action(()=>PlayWaitEvent.Set());
                if (this._isRecord && this.EventRecord != null)
                {
                    waitAction = new Action(() => { if (GlobalVar.EvalMgr != null)
                    {
                        Dispatcher.Invoke(new Action(() =>
                        {
                            GlobalVar.EvalMgr.StopRecord();
                        }));
                    } });
                    this.EventRecord(videoTime, () => PlayWaitEvent.Set());
                }

                this._noticeHelper.PlayVideo(videoTime, _isRecord, this._isShowPlayOrStopBtn, this._isShowProcessBar, this._proTitleInfo, this._backTitleInfo, waitAction);
            }
        } 

        /// <summary>
        /// 结束的事件回调
        /// </summary>
        void mediaVideo_MediaEnded(object sender, RoutedEventArgs e)
        {
            
        }    
    }
}
