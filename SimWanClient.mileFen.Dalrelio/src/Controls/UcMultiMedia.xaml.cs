/*
 * A WPF user control that runs a one-second countdown for timed steps: audio playback, plain
 * countdowns, recording periods and video playback. Video is driven through NoticeProxy, and short
 * cue sounds play on a second media element. Each step's entry method stores a completion callback
 * in _playBack and calls RunProcess, which sets up the progress bar, labels and timer. TimerTick
 * decrements _secondsLeft and, once it drops below zero, calls ResetTimerTick and then the
 * captured callback. Callers may come from non-UI threads, so most UI work goes through
 * Dispatcher.Invoke. ResetTimerTick discards pending callbacks without running them, so any code
 * that must still run one has to capture it first.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using MediaPlayer.Base;
using MediaPlayer.Controls;
using SimWanClient.mileFen.Dalrelio.Common;
using SimWanClient.mileFen.Dalrelio.Notice;
using SimWanClient.mileFen.Dalrelio.WinDialogs;

namespace SimWanClient.mileFen.Dalrelio.Controls
{
    /// <summary>
    /// UcMultiMedia.xaml 的交互逻辑
    /// </summary>
    public partial class UcMultiMedia
    {
        /// <summary>
        /// Ticks once per second once RunProcess has attached TimerTick; it is stopped on pause and
        /// reset.
        /// </summary>
        private readonly DispatcherTimer _timerClock = new DispatcherTimer();
        /// <summary>
        /// Static, so it is shared by every instance. Only GoOnProcess takes it.
        /// </summary>
        private static readonly object PauseLocker = new object();
        /// <summary>
        /// Completion callback of the current step. TimerTick and CommonMediaElement_MediaFailed
        /// take it and clear it before running it. ResetTimerTick drops it without running it.
        /// </summary>
        private Action _playBack;
        private string _audioPath = string.Empty;
        /// <summary>
        /// Whole seconds left in the countdown. RunProcess sets it and TimerTick decrements it. In
        /// Audio and Video modes it is resynced from the real playback position.
        /// </summary>
        private int _secondsLeft = 0;
        /// <summary>
        /// Set by GoOnProcess(false) and by pausing through the play/stop button. RunProcess and
        /// CommonMediaElementMediaOpened check it so they don't start the timer or playback while
        /// paused.
        /// </summary>
        private bool _isPause = false;
        private bool _isShowProcessBar;
        private string _backTitleInfo;
        /// <summary>
        /// Set when a step uses the record panel, so that ResetTimerTick knows to swap back to the
        /// volume panel.
        /// </summary>
        private bool _isRecord;
        /// <summary>
        /// When true, CommonMediaElementMediaOpened skips starting the countdown. ResetTimerTick
        /// sets it back to false.
        /// </summary>
        private bool _isPlayForWeb = false;
        /// <summary>
        /// Total seconds of the step. RunProcess treats a call with spendTime equal to this value
        /// as the first run and rebuilds the bar's range.
        /// </summary>
        private int _totleTime;
        private bool _isShowPlayOrStopBtn;
        private string _proTitleInfo = string.Empty;
        /// <summary>
        /// Extra callback run when CommonMediaElement ends or fails; it is separate from _playBack.
        /// </summary>
        private Action _webPlayBack;
        private System.Uri _diAudioPath = null;
        /// <summary>
        /// Set by mediaElementDi_MediaEnded and waited on by the cue-sound workers. It is shared by
        /// PlayDiAudio and PlayStartRecordAudio, so starting one resets the other's wait.
        /// </summary>
        private System.Threading.ManualResetEvent _playDiEvent = new System.Threading.ManualResetEvent(false);
        /// <summary>
        /// Callback of the current cue sound. Whichever comes first, the worker after its wait or
        /// mediaElementDi_MediaFailed, takes it and clears it, so it runs at most once.
        /// </summary>
        private Action _playDiBack;
        private double _videoPosition = 0;
        /// <summary>
        /// Tri-state for Video mode: true means playing, false means paused, and null means stopped
        /// or finished. btnPlayVideo_Click picks its branch from this value.
        /// </summary>
        private bool? isPlayOrPause = null;

        // 按钮资源
        BitmapImage imagePlay = new BitmapImage(new Uri("../Images/16_icon_play.png", UriKind.RelativeOrAbsolute));
        /// <summary>
        /// The button shows imageStop while the countdown runs and imagePlay while paused or
        /// stopped.
        /// </summary>
        BitmapImage imageStop = new BitmapImage(new Uri("../Images/16_icon_suspended.png", UriKind.RelativeOrAbsolute));


        /// <summary>
        /// One of "Audio", "CountDown", "Record" or "Video", or empty after ResetTimerTick.
        /// TimerTick, the buttons and the volume slider branch on it.
        /// </summary>
        private string _playModel = string.Empty;

        /// <summary>
        /// 媒体播放控制类
        /// </summary>
        public UcMultiMedia()
        {
            InitializeComponent();
            // Handlers are wired before the slider value is set below. That assignment can
            // therefore raise sliderVoice_ValueChanged, which only writes the same volume back,
            // because _playModel is still empty.
            Event();
            this.gridRecord.Visibility = Visibility.Collapsed;
            btnPlayOrStop.Visibility = Visibility.Collapsed;
            sliderVoice.Value = GlobalVar.MediaVolume;
            txtToolTip.Visibility = Visibility.Hidden;//初始隐藏计时提示
        }

        /// <summary>
        /// 停止媒体播放并复位计时器
        /// </summary>
        public void ResetTimerTick()
        {
            // The callbacks are cleared without being run. Callers such as TimerTick and
            // CommonMediaElementMediaEnded take their callback beforehand.
            _audioPath = string.Empty;
            _isPlayForWeb = false;
            _playBack = null;
            _webPlayBack = null;
            _timerClock.Stop();
            // Detaching keeps RunProcess from stacking a second handler, which would decrement
            // twice per second.
            _timerClock.Tick -= TimerTick;

            isPlayOrPause = null;
            _isShowPlayOrStopBtn = false;
            NoticeProxy.GetInstance().EmptyVideo();

            Dispatcher.Invoke(new Action(() =>
            {
                timerBar.Value = 0;
                btnImage.Source = imagePlay;
                lblProTitle.Text = "";
                lblBackTitle.Text = "";
                timerBar.Visibility = Visibility.Hidden;
                // Dispatcher.Invoke runs synchronously, so _isRecord still holds the step's value
                // here. It is cleared only after the Invoke returns.
                if (_isRecord)
                {
                    gridRecord.IsEnabled = false;
                    gridRecord.Visibility = Visibility.Collapsed;

                    gridMediaVoice.Visibility = Visibility.Visible;
                }
                // Stopping, closing and nulling Source releases the file, so the next PlayAudio
                // opens it fresh.
                CommonMediaElement.Stop();
                CommonMediaElement.Close();
                CommonMediaElement.Source = null;
                btnPlayOrStop.Visibility = Visibility.Collapsed;

                isShowtTimeToolTip(false);//隐藏播放时间
            }));

            // These flags are reset after the UI work. A paused step therefore leaves _isPause
            // false, and the next step starts its timer.
            _isRecord = false;
            _isPause = false;
            _playModel = string.Empty;
        }

        /// <summary>
        /// 播放di放大音声
        /// </summary>
        /// <param name="playBack"></param>
        public void PlayDiAudio(Action playBack)
        {
            _playDiBack = playBack;
            // Clears any earlier signal so the wait below lasts until this sound ends.
            _playDiEvent.Reset();
            CommHelper.ThreadStart(() =>
            {
                // BeginInvoke queues playback on the UI thread, and the worker goes on to wait
                // without blocking on it.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    
                    _diAudioPath = new Uri(ResourceUtil.GetDiAudio(), UriKind.RelativeOrAbsolute);

                    mediaElementDi.Source = _diAudioPath;
                    mediaElementDi.Play();
                    ClientLog.Log.Info("MultiMedia::PlayDiAudio : play di started");
                    ClientLog.Log.DebugFormat("MultiMedia::PlayDiAudio :audio file is:{0},playBack is null:{1}", _diAudioPath, playBack==null);
                }));

                // Waits up to 200 * 10 = 2000 ms for mediaElementDi_MediaEnded. A 0.8 s cue
                // releases the wait after about 0.8 s. A longer cue is cut off at 2 s by the Stop
                // below.
                _playDiEvent.WaitOne(200 * 10);
                if (_playDiBack != null)
                {
                    // The callback runs on the worker thread, not through the Dispatcher. If
                    // mediaElementDi_MediaFailed already ran it, the field is null here and this
                    // is skipped.
                    Action playDiBack = _playDiBack;
                    _playDiBack = null;
                    playDiBack();
                }

                // Invoke is synchronous, so the cue is stopped before the log line and before the
                // worker ends.
                Dispatcher.Invoke(new Action(() => this.mediaElementDi.Stop()));
                ClientLog.Log.Info("MultiMedia::PlayDiAudio : play di stopped");
            });
        }

        /// <summary>
        /// 播放开始音频
        /// </summary>
        /// <param name="playBack"></param>
        public void PlayStartRecordAudio(Action playBack)
        {
            // Same flow as PlayDiAudio, with a different sound file. Both share _playDiBack and
            // _playDiEvent.
            _playDiBack = playBack;
            _playDiEvent.Reset();
            CommHelper.ThreadStart(() =>
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    
                    _diAudioPath = new Uri(ResourceUtil.GetStartRecordAudio(), UriKind.RelativeOrAbsolute);

                    mediaElementDi.Source = _diAudioPath;
                    mediaElementDi.Play();
                    ClientLog.Log.Info("MultiMedia::PlayStartRecordAudio : play di started");
                    ClientLog.Log.DebugFormat("MultiMedia::PlayStartRecordAudio :audio file is:{0},playBack is null:{1}", _diAudioPath, playBack == null);
                }));

                // Same 2000 ms upper bound as the di cue.
                _playDiEvent.WaitOne(200 * 10);
                if (_playDiBack != null)
                {
                    Action playDiBack = _playDiBack;
                    _playDiBack = null;
                    playDiBack();
                }

                Dispatcher.Invoke(new Action(() => this.mediaElementDi.Stop()));
                ClientLog.Log.Info("MultiMedia::PlayStartRecordAudio : play StartRecord stopped");
            });
        }

        public void PlayDiDaAudio()
        {
        }

        /// <summary>
        /// 播放媒体
        /// </summary>
        /// <param name="videoPath">媒体文件全路径</param>
        /// <param name="isShowPlayOrStopBtn">是否显示播放/停止播放按钮</param>
        /// <param name="isShowProcessBar">是否显示进度条</param>
        /// <param name="proTitleInfo">进度条标题提示</param>
        /// <param name="backTitleInfo">进度条背景标题提示</param>
        /// <param name="playBack">播放完成委托</param>
        public void PlayAudio(string videoPath, bool isShowPlayOrStopBtn, bool isShowProcessBar, string proTitleInfo, string backTitleInfo, Action playBack)
        {
            if (File.Exists(videoPath))
            {
                // A reset here drops the previous step's callbacks without running them and sets
                // _isPause to false.
                ResetTimerTick();
                _playModel = "Audio";
                _backTitleInfo = backTitleInfo;
                _playBack = playBack;
                _isShowProcessBar = isShowProcessBar;
                _isShowPlayOrStopBtn = isShowPlayOrStopBtn;

                Dispatcher.Invoke(new Action(() =>
                {
                    lblProTitle.Text = proTitleInfo;
                    // Nulling Source first forces a reload even when the same path is played twice
                    // in a row.
                    CommonMediaElement.Source = null;
                    // The countdown does not start here. CommonMediaElementMediaOpened starts it
                    // once the media's duration is known.
                    CommonMediaElement.Source = new Uri(videoPath, UriKind.RelativeOrAbsolute);
                    CommonMediaElement.IsEnabled = true;
                    if (!_isPause) CommonMediaElement.Play();
                }));
            }
            else
            {
                // Invoke blocks until the dialog is closed, so the callback below runs only after
                // the user dismisses it.
                Dispatcher.Invoke(new Action(() =>
                {
                    MyMessageBox messageBox = new MyMessageBox("对不起！没有找到您所要播放的音频文件！", "错误提示", MyMessageBoxButtons.Ok);
                    messageBox.ShowDialog();
                }));
                ClientLog.Log.Error("MultiMedia::PlayAudio : Can not find" + videoPath);
                // The step ends here, so the actor waiting for it goes on.
                if (playBack != null)
                    playBack();
            }
        }

        /// <summary>
        /// 继续进度条运行
        /// </summary>
        /// <param name="goOnProcess">是否继续进度条运行</param>
        public void GoOnProcess(bool goOnProcess)
        {
            lock (PauseLocker)
            {
                if (goOnProcess)
                {
                    _isPause = false;
                    _timerClock.Start();

                    // When playback has passed at least one whole second, the countdown is rebuilt
                    // from the real position. For example, with _totleTime 30 and position 12.6 s,
                    // RunProcess(18) runs and the bar is set to 12. Under one second, the old
                    // _secondsLeft is kept.
                    if ((int)CommonMediaElement.Position.TotalSeconds != 0)
                    {
                        RunProcess(_totleTime - (int)CommonMediaElement.Position.TotalSeconds);
                    }
                    CommonMediaElement.Play();
                }
                else
                {
                    // Only the flag, timer and media change here. The button image is left as it
                    // is.
                    _isPause = true;
                    _timerClock.Stop();
                    if (CommonMediaElement.CanPause)
                    {
                        CommonMediaElement.Pause();
                    }
                }
            }
        }

        /// <summary>
        /// 暂停播放
        /// </summary>
        public void PauseAudioForWeb()
        {
            // Unlike GoOnProcess(false), this leaves _isPause unchanged.
            _timerClock.Stop();
            CommonMediaElement.Pause();
        }

        /// <summary>
        /// 显示录音音量
        /// </summary>
        /// <param name="voiceValue">音量大小（0-100）</param>
        public void ShowRecordVoice(double voiceValue)
        {
            // This touches the control directly with no Dispatcher call, so it must be called on
            // the UI thread.
            progressBarVoice.Value = voiceValue;
        }

        /// <summary>
        /// 进度条倒计时
        /// </summary>
        /// <param name="spendTime"> Spend Time </param>
        /// <param name="isShowProcessBar">是否显示进度条</param>
        /// <param name="proTitleInfo">进度条标题提示</param>
        /// <param name="backTitleInfo">进度条背景标题提示</param>
        /// <param name="playBack">播放完成委托</param>
        public void OnlyCountDown(int spendTime, bool isShowProcessBar, string proTitleInfo, string backTitleInfo, Action playBack)
        {
            Dispatcher.Invoke(new Action(() => { lblProTitle.Text = proTitleInfo; }));

            // No reset happens here: _isShowPlayOrStopBtn and _isRecord keep the values left by
            // the previous step.
            _playModel = "CountDown";
            _backTitleInfo = backTitleInfo;
            _playBack = playBack;

            _isShowProcessBar = isShowProcessBar;
            // Setting _totleTime equal to spendTime makes RunProcess take its first-run branch and
            // set the bar's range from 0 to spendTime.
            _totleTime = spendTime;
            RunProcess(spendTime);
        }

        /// <summary>
        /// 用时计数
        /// </summary>
        /// <param name="spendTime">用时</param>
        /// <param name="isShowProcessBar">是否显示进度条</param>
        /// <param name="proTitleInfo">播放标题</param>
        /// <param name="backTitleInfo">背景标题提示</param>
        /// <param name="playBack">播放完成委托</param>
        public void RecordCountDown(int spendTime, bool isShowProcessBar, string proTitleInfo, string backTitleInfo, Action playBack)
        {
            _playModel = "Record";

            Dispatcher.Invoke(new Action(() =>
            {
                lblProTitle.Text = proTitleInfo;
                lblBackTitle.Text = backTitleInfo;

                // Swaps the volume panel for the record panel. ResetTimerTick swaps them back
                // because _isRecord is set below.
                gridMediaVoice.Visibility = Visibility.Collapsed;

                gridRecord.IsEnabled = true;
                gridRecord.Visibility = Visibility.Visible;
            }));

            _isShowProcessBar = isShowProcessBar;
            _playBack = playBack;
            _isRecord = true;
            _backTitleInfo = backTitleInfo;

            _totleTime = spendTime;
            RunProcess(spendTime);
        }

        /// <summary>
        /// 重置是否暂停
        /// </summary>
        public void ResetIsPause()
        {
            // Only the flag is cleared. The timer is not restarted.
            if (_isPause)
                _isPause = false;
        }

        /// <summary>
        /// 播放和录制视频
        /// </summary>
        /// <param name="videoSeconds">录制或者播放的时间，单位是秒</param>
        /// <param name="isRecord">是否录制视频</param>
        /// <param name="isShowPlayOrStopBtn">是否显示播放/停止播放按钮</param>
        /// <param name="isShowProcessBar">是否显示进度条</param>
        /// <param name="proTitleInfo">进度条标题提示</param>
        /// <param name="backTitleInfo">进度条背景标题提示</param>
        /// <param name="playBack">播放完成委托</param>
        public void PlayVideo(int videoSeconds, bool isRecord, bool isShowPlayOrStopBtn, bool isShowProcessBar, string proTitleInfo, string backTitleInfo, Action playBack)
        {
            _playModel = "Video";
            // Nothing here starts the video. This method only labels the step and runs the
            // countdown; play, pause and position go through NoticeProxy.
            this.isPlayOrPause = true;

            _playBack = playBack;
            _isRecord = isRecord;
            _isShowPlayOrStopBtn = isShowPlayOrStopBtn;
            _isShowProcessBar = isShowProcessBar;
            _backTitleInfo = backTitleInfo;
            _totleTime = videoSeconds;
            _proTitleInfo = proTitleInfo;

            if (isRecord)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    gridMediaVoice.Visibility = Visibility.Collapsed;
                    lblProTitle.Text = proTitleInfo;
                    lblBackTitle.Text = backTitleInfo;

                    gridRecord.IsEnabled = true;
                    gridRecord.Visibility = Visibility.Visible;
                }));
            }
            else
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    lblProTitle.Text = proTitleInfo;
                    lblBackTitle.Text = backTitleInfo;
                }));
            }

            // _totleTime equals videoSeconds, so the bar starts empty with its maximum at
            // videoSeconds.
            RunProcess(videoSeconds);
        }

        /// <summary>
        /// 是否显示下一步按钮
        /// </summary>
        /// <param name="isCanJump">显示状态</param>
        public void IsCanNextPlay(bool isCanJump)
        {

            // Visibility goes through the Dispatcher, but IsJumpEnabled below sets IsEnabled
            // directly and needs the UI thread.
            Dispatcher.Invoke(new Action(() =>
                                        {
                                            if (isCanJump)
                                            {
                                                this.btnJump.Visibility = Visibility.Visible;
                                            }
                                            else
                                            {
                                                this.btnJump.Visibility = Visibility.Collapsed;
                                            }
                                        })
                             );
        }

        /// <summary>
        /// 声音改变
        /// </summary>
        /// <param name="voiceValue">声音大小</param>
        public void SliderVoiceChange(double voiceValue)
        {
            // Setting the slider raises sliderVoice_ValueChanged, which also stores the volume
            // and, in Video mode, forwards it to NoticeProxy.
            sliderVoice.Value = voiceValue;
            GlobalVar.MediaVolume = voiceValue;
        }

        /// <summary>
        /// 设置是否可以下一步按钮状态
        /// </summary>
        /// <param name="enabled">可用状态</param>
        public void IsJumpEnabled(bool enabled)
        {
            if (enabled)
            {
                btnJump.IsEnabled = true;
            }
            else
            {
                btnJump.IsEnabled = false;
            }
        }

        private void Event()
        {
            // Only these three events of CommonMediaElement are handled. Neither MediaEnded
            // handler here calls _playBack.
            this.CommonMediaElement.MediaOpened += CommonMediaElementMediaOpened;
            this.CommonMediaElement.MediaEnded += CommonMediaElementMediaEnded;
            this.CommonMediaElement.MediaFailed += CommonMediaElement_MediaFailed;

            this.mediaElementDi.MediaEnded += mediaElementDi_MediaEnded;
            this.mediaElementDi.MediaFailed += mediaElementDi_MediaFailed; 

            sliderVoice.ValueChanged += sliderVoice_ValueChanged;
            this.btnPlayVideo.Click += btnPlayVideo_Click;
            this.btnStopVideo.Click += btnStopVideo_Click;
            this.btnJump.Click += btnJump_Click;
        }

        private readonly object _jumpLocker = new object();

        private void RunProcess(int spendTime)
        {
            // Detach before attach, so repeated calls leave exactly one TimerTick handler.
            _timerClock.Tick -= TimerTick;

            _secondsLeft = spendTime;

            Dispatcher.Invoke(new Action(() =>
            {
                // The label reads the back title, then the seconds left, then " 秒". For example,
                // 10 s shows "<title>10 秒".
                lblBackTitle.Text = _backTitleInfo + spendTime + " 秒";

                #region 增加正计时

                if(!_isShowProcessBar)  // 不显示进度条
                {
                    timerBar.IsEnabled = false;
                    timerBar.Visibility = Visibility.Hidden;
                }
                else  // 显示进度条
                {
                    timerBar.IsEnabled = true;
                    timerBar.Visibility = Visibility.Visible;

                    // Equal values mean a fresh step: the range becomes 0..spendTime. Otherwise
                    // this is a resume, and the bar shows the seconds already used: with total 30
                    // and spendTime 18, the value is 12.
                    if (spendTime == _totleTime)// 第一次
                    {
                        timerBar.Maximum = spendTime;
                        timerBar.Minimum = 0;
                        timerBar.Value = 0;
                    }
                    else  // 不是第一次
                    {
                        timerBar.Value = _totleTime - spendTime;
                    }
                }
                #endregion

                if (_isShowPlayOrStopBtn)
                {
                    // While running, the button shows the stop image. The separate stop button is
                    // hidden for audio.
                    btnImage.Source = imageStop;
                    btnPlayOrStop.Visibility = Visibility.Visible;
                    if (_playModel == "Audio")
                        btnStopVideo.Visibility = Visibility.Collapsed;
                    else
                        btnStopVideo.Visibility = Visibility.Visible;
                }
                else
                {
                    btnPlayOrStop.Visibility = Visibility.Collapsed;
                }
            }));



            // One tick per second, so _secondsLeft and _totleTime are whole seconds.
            _timerClock.Interval = new TimeSpan(0, 0, 1);
            // The timer starts only when not paused. A paused step waits for GoOnProcess(true) or
            // the play button.
            _timerClock.Tick += TimerTick;
            if (!_isPause)
                _timerClock.Start();
        }

        private void TimerTick(object sender, EventArgs e)
        {
            // With a countdown of 10, ticks 1 to 10 show 9 down to 0, and tick 11 makes it -1 and
            // ends the step. The callback therefore fires about 11 seconds after RunProcess.
            _secondsLeft--;

            if (_secondsLeft < 0)
            {
                // The callback is captured before ResetTimerTick, which clears _playBack. It runs
                // after the reset, so it may start the next step right away.
                Action playBack = _playBack;

                ResetTimerTick();
                if (playBack != null)
                    playBack();
            }
            else
            {
                // Audio with a play/stop button follows the real media position, so pauses and
                // seeks stay in sync. For example, total 30 and position 12.4 s give a bar value
                // of 12.4 and 17 seconds left. Audio without the button falls through to the plain
                // per-tick count below.
                if (_playModel == "Audio" && _isShowPlayOrStopBtn)
                {
                    if (CommonMediaElement.NaturalDuration.HasTimeSpan)
                    {
                        timerBar.Value = CommonMediaElement.Position.TotalSeconds;
                        _secondsLeft = (int)(_totleTime - CommonMediaElement.Position.TotalSeconds);
                        lblBackTitle.Text = _backTitleInfo + _secondsLeft + " 秒";
                        if (_secondsLeft == 0)
                        {
                            timerBar.Value = timerBar.Maximum;
                        }
                    }
                }
                else if (_playModel == "Video")
                {

                    // A position above 0 from NoticeProxy resyncs the bar. At 0, as while
                    // recording, the bar simply advances one step per tick.
                    _videoPosition = NoticeProxy.GetInstance().GetVideoPosition();
                    if (_videoPosition > 0)
                    {
                        timerBar.Value = _videoPosition;
                        _secondsLeft = (int)(_totleTime - _videoPosition);
                        lblBackTitle.Text = _backTitleInfo + _secondsLeft + " 秒";
                        if (_secondsLeft == 0)
                        {
                            timerBar.Value = timerBar.Maximum;
                        }
                    }
                    else
                    {
                        lblBackTitle.Text = _backTitleInfo + _secondsLeft + " 秒";
                        timerBar.Value = timerBar.Value + 1;//录制视频  
                    }
                }
                else
                {
                    // CountDown and Record modes, and Audio without the button, just count: the
                    // bar gains 1 per tick toward its maximum.
                    lblBackTitle.Text = _backTitleInfo + _secondsLeft + " 秒";
                    timerBar.Value = timerBar.Value + 1;
                }
            }
        }

        private void btnPlayVideo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_playModel == "Video")
                {
                    // Playing, so pause: pass true to NoticeProxy, show the play image and stop
                    // the timer.
                    if (isPlayOrPause == true)
                    {
                        NoticeProxy.GetInstance().ClickPlayVideo(true);

                        btnImage.Source = imagePlay;
                        isPlayOrPause = false;
                        _timerClock.Stop();

                        // When ServiceType is 1, the timing tip is shown while paused or stopped.
                        if (GlobalVar.CurrentRecord.ServiceType == 1)
                        {
                            isShowtTimeToolTip(true);//销售媒体 播放时间提示
                        }
                    }
                    else if (isPlayOrPause == false)
                    {
                        // Resuming resyncs the countdown from the proxy's position before the
                        // timer restarts. ClickPlayVideo(false) is sent only when that position is
                        // above 0.
                        _videoPosition = NoticeProxy.GetInstance().GetVideoPosition();
                        if (_videoPosition > 0)
                        {
                            timerBar.Value = _videoPosition;
                            _secondsLeft = (int)(_totleTime - _videoPosition);
                            lblBackTitle.Text = _backTitleInfo + _secondsLeft + " 秒";
                            if (_secondsLeft == 0)
                            {
                                timerBar.Value = timerBar.Maximum;
                            }
                            NoticeProxy.GetInstance().ClickPlayVideo(false);
                        }
                        else
                        {
                            lblBackTitle.Text = _backTitleInfo + _secondsLeft + " 秒";
                            timerBar.Value = timerBar.Value + 1;
                        }

                        _timerClock.Start();
                        btnImage.Source = imageStop;
                        isPlayOrPause = true;

                        isShowtTimeToolTip(false);//隐藏播放时间
                    }
                    else if (isPlayOrPause == null)//视频播放完毕
                    {
                        // After a stop or the end of playback, this restarts the proxy and runs
                        // the countdown again from the full _totleTime.
                        NoticeProxy.GetInstance().ClickPlayVideo(false);
                        lblProTitle.Text = _proTitleInfo;
                        _secondsLeft = _totleTime;
                        _timerClock.Start();
                        btnImage.Source = imageStop;
                        isPlayOrPause = true;
                        isShowtTimeToolTip(false);//隐藏播放时间
                    }
                }
                else
                {
                    if (_playModel == "Audio" && _isShowPlayOrStopBtn)
                    {
                        // In Audio mode, _isPause serves as the play/pause state in place of
                        // isPlayOrPause.
                        if (_isPause)
                        {
                            _videoPosition = CommonMediaElement.Position.TotalSeconds;

                            if (_videoPosition > 0)
                            {
                                timerBar.Value = _videoPosition;
                                _secondsLeft = (int)(_totleTime - _videoPosition);
                                lblBackTitle.Text = _backTitleInfo + _secondsLeft + " 秒";
                                if (_secondsLeft == 0)
                                {
                                    timerBar.Value = timerBar.Maximum;
                                }
                                CommonMediaElement.Play();
                            }
                            else
                            {
                                ClientLog.Log.InfoFormat("MultiMedia::btnPlayVideo_Click ::_videoPosition:{0}", _videoPosition);
                                // With no position to resync from, zero seconds are left, so the
                                // next tick drops below zero and ends the step.
                                _secondsLeft = 0;
                                lblBackTitle.Text = _backTitleInfo + _secondsLeft + " 秒";
                                timerBar.Value = timerBar.Value + 1;
                            }

                            _timerClock.Start();
                            btnImage.Source = imageStop;
                            _isPause = false;

                            isShowtTimeToolTip(false);//隐藏播放时间
                        }
                        else
                        {
                            // Same effect as GoOnProcess(false), plus the button image and the
                            // tip, but without taking PauseLocker.
                            btnImage.Source = imagePlay;
                            _isPause = true;
                            _timerClock.Stop();
                            if (CommonMediaElement.CanPause)
                            {
                                CommonMediaElement.Pause();
                            }

                            if (GlobalVar.CurrentRecord.ServiceType == 1)
                            {
                                isShowtTimeToolTip(true);//销售媒体 播放时间提示
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception is logged with the current tri-state and swallowed, so a click
                // never throws out of the handler.
                ClientLog.Log.ErrorFormat("MultiMedia::btnPlayVideo_Click : {0}", isPlayOrPause);
            }
        }

        private void btnStopVideo_Click(object sender, RoutedEventArgs e)
        {
            _timerClock.Stop();
            // Null makes the next play click take the replay branch, starting again from the full
            // _totleTime.
            isPlayOrPause = null;
            NoticeProxy.GetInstance().ClickStopVideo();
            if (GlobalVar.CurrentRecord.ServiceType == 1)
            {
                isShowtTimeToolTip(true);//销售媒体 播放时间提示
            }
            Dispatcher.Invoke(new Action(() =>
            {
                timerBar.Value = 0;
                btnImage.Source = imagePlay;
                lblProTitle.Text = "";
                lblBackTitle.Text = "";
            }));
        }

        private void btnJump_Click(object sender, RoutedEventArgs e)
        {
            // The jump button stays disabled until IsJumpEnabled(true) is called, which blocks
            // repeated clicks.
            IsJumpEnabled(false);
            Dispatcher.Invoke(new Action(() =>
            {
                if (_isShowPlayOrStopBtn)
                {
                    btnPlayOrStop.Visibility = Visibility.Collapsed;
                }
            }));
            // The reset drops _playBack without running it. The next step is announced through
            // NoticeProxy instead.
            ResetTimerTick();
            NoticeProxy.GetInstance().NoticeNextPlay(true);
        }

        /// <summary>
        /// 计时提示
        /// </summary>
        /// <param name="isShow"></param>
        private void isShowtTimeToolTip(bool isShow)
        {
            // Only Hidden and Visible are switched between. A Collapsed tip is left as it is.
            if (isShow)
            {
                if (this.txtToolTip.Visibility == Visibility.Hidden)
                {
                    this.txtToolTip.Visibility = Visibility.Visible;
                }
            }
            else
            {
                if (this.txtToolTip.Visibility == Visibility.Visible)
                {
                    this.txtToolTip.Visibility = Visibility.Hidden;
                }
            }
        } 

        void CommonMediaElement_MediaFailed(object sender, MediaPlayer.Base.ExceptionRoutedEventArgs e)
        {
            _audioPath = string.Empty;
            // An unplayable file ends its step at once, so the actor waiting for it goes on.
            Action playBack = _playBack;
            _playBack = null;
            if (playBack != null)
                playBack();

            // The web callback runs before its field is cleared.
            if (_webPlayBack != null)
            {
                _webPlayBack();
                _webPlayBack = null;
            }
        }

        void mediaElementDi_MediaFailed(object sender, MediaPlayer.Base.ExceptionRoutedEventArgs e)
        {
            // This runs the cue callback at once on the UI thread. The event is not set, so the
            // worker still waits out its 2000 ms, then finds the field null and only stops the
            // cue.
            if (_playDiBack != null)
            {
                Action playDiBack = _playDiBack;
                _playDiBack = null;
                playDiBack();
            }
        }

        void mediaElementDi_MediaEnded(object sender, RoutedEventArgs e)
        {
            // Releases the worker's WaitOne so the cue callback runs right after the sound ends.
            _playDiEvent.Set();
        }

        void sliderVoice_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {

            GlobalVar.MediaVolume = sliderVoice.Value;
            // Only in Video mode is the volume forwarded to NoticeProxy. Any error there is
            // ignored so the slider keeps working.
            if (_playModel == "Video")
            {
                try

                {
                    NoticeProxy.GetInstance().MediaVolumeChange(sliderVoice.Value);
                }
                catch (Exception)
                {

                }
            }

        }

        void CommonMediaElementMediaOpened(object sender, RoutedEventArgs e)
        {
            int totleTime;
            // The duration is truncated to whole seconds, so 12.7 s gives 12. Making _totleTime
            // equal to the countdown puts RunProcess in its first-run branch. Media without a
            // known duration starts no countdown here.
            if (CommonMediaElement.NaturalDuration.HasTimeSpan)
            {
                totleTime = (int)CommonMediaElement.NaturalDuration.TimeSpan.TotalSeconds;
                if (!_isPlayForWeb)
                {
                    _totleTime = totleTime;
                    RunProcess(totleTime);
                }
            }
            // If a pause arrived before the media opened, it is applied now that the media is
            // loaded.
            if (_isPause)
            {
                if (CommonMediaElement.CanPause)
                {
                    CommonMediaElement.Pause();
                }
            }
        }

        void CommonMediaElementMediaEnded(object sender, RoutedEventArgs e)
        {
            // Only _webPlayBack runs here. An audio step's _playBack fires from TimerTick once its
            // countdown drops below zero.
            _audioPath = string.Empty;

            if (_webPlayBack != null)
            {
                // Take the callback before ResetTimerTick, which clears _webPlayBack.
                Action webPlayBack = _webPlayBack;
                ResetTimerTick();
                webPlayBack();
            }
        }

        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // A preview handler runs before the focused child control does. Marking these keys
            // handled keeps Alt combinations, F12, Space, Return and Tab from reaching the
            // buttons, so, for example, Space can't press a focused button.
            if (e.Key == Key.System
            || e.Key == Key.F12
            || e.Key == Key.Space
            || e.Key == Key.Return
            || e.Key == Key.Tab)
            {
                e.Handled = true;
            }
        }
    }
}
