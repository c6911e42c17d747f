/*
 * Runs a microphone check scene: the user can play a sample clip, then record for 10 seconds while
 * the level meter is shown, and the evaluator's result is compared with the VolumeLevel setting.
 * Evaluator events are subscribed in the constructor and removed on Unloaded. On a pass in exam or
 * experience modes, a countdown leads straight into ContinueWork; otherwise a success or failure
 * image is shown and the buttons come back, so the user can retry or start.
 */
using SimFramework;
using SimWanClient.mileFen.Dalrelio.Common;
using SimWanClient.mileFen.Dalrelio.Notice;
using System;
using System.Configuration;
using System.Windows;
using System.Windows.Controls;

namespace SimWanClient.mileFen.Dalrelio.Scenes
{
    public partial class SceneAudition : BaseScene
    {
        private INoticeCenter _noticeHelper = NoticeProxy.GetInstance();

        public SceneAudition()
        {
            InitializeComponent();
            Initialize();
        }

        public override void InitPlays()
        {
            
        }

        public override void PlayShow()
        {
            
        }

        /// <summary>
        /// Enables or disables all three buttons and the back-to-paper control together, and
        /// relabels the record button as a retry.
        /// </summary>
        private void ResetBtnState(bool enable)
        {
            BtnEar.IsEnabled = enable;
            BtnMouse.Content = "重新试音";
            BtnMouse.IsEnabled = enable;
            BtnStartExam.IsEnabled = enable;
            _noticeHelper.ShowBackSelPaper(enable);
        }

        private void Initialize()
        {
            _noticeHelper.ResetTimerTick();
            _noticeHelper.IsCanNextPlay(false);
            _noticeHelper.ShowBottom(true);
            InitEvent();
        }

        private void InitEvent()
        {
            Loaded += SceneAudition_Loaded;
            Unloaded += SceneAudition_Unloaded;

            BtnEar.Click += BtnEar_Click;
            BtnMouse.Click += BtnMouse_Click;
            BtnStartExam.Click += BtnStartExam_Click;

            GlobalVar.EvalMgr.OnRegumvOver += EvalMgr_OnRegumvOver;
            GlobalVar.EvalMgr.OnMeterChanged += EvalMgr_OnMeterChanged;
        }

        private void SceneAudition_Unloaded(object sender, RoutedEventArgs e)
        {
            GlobalVar.EvalMgr.OnRegumvOver -= EvalMgr_OnRegumvOver;
            GlobalVar.EvalMgr.OnMeterChanged -= EvalMgr_OnMeterChanged;
            // Leaving the check mid-recording must not leave the microphone running into the exam.
            GlobalVar.EvalMgr.StopRecord();
        }

        private void EvalMgr_OnMeterChanged(object sender, EvaluateLib.Interface.OnMeterChangedEventArgs e)
        {
            // Meter updates are posted to the UI thread without waiting, so the evaluator is not
            // held up by drawing.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                _noticeHelper.ShowRecordVoice(e.Value);
            }));
        }

        private void EvalMgr_OnRegumvOver(object sender, EvaluateLib.Interface.OnRegumvOverEventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                // A missing VolumeLevel key converts to 0, and the result must be strictly
                // greater: with 30, a result of 31 passes and 30 fails.
                int minVolum = Convert.ToInt32(ConfigurationManager.AppSettings["VolumeLevel"]);
                if (e.Result > minVolum)
                {
                    // Only these three exam types skip the success image and go to the countdown
                    // before ContinueWork.
                    if (GlobalVar.CurrentRecord.CurrentExamType == ExamType.ExamMode ||
                        GlobalVar.CurrentRecord.CurrentExamType == ExamType.WebExperience ||
                            GlobalVar.CurrentRecord.CurrentExamType == ExamType.ExperienceMode)
                    {
                        _noticeHelper.ShowCountDownStartExam(ContinueWork);
                    }
                    else
                    {
                        ImgSuc.Visibility = Visibility.Visible;
                        ResetBtnState(true);
                    }
                }
                else
                {
                    ImgFail.Visibility = Visibility.Visible;
                    ResetBtnState(true);
                }
            }));
        }

        private void BtnStartExam_Click(object sender, RoutedEventArgs e)
        {
            // Clears the audition flag before the current actor's work and ContinueWork run.
            GlobalVar.CurrentRecord.IsInAudition = false;
            var actor = CurrentActor;
            if (actor != null)
                actor.DoWork();
            ContinueWork();
        }

        private void BtnMouse_Click(object sender, RoutedEventArgs e)
        {
            ImgFail.Visibility = Visibility.Hidden;
            ImgSuc.Visibility = Visibility.Hidden;
            // The buttons stay disabled while recording and come back through ResetBtnState once
            // the result handler runs.
            ResetBtnState(false);
            _noticeHelper.ResetTimerTick();
            EngineHelper.StartRecord(RecordEvalType.Auditition,null,0,"Auditition");

            // After 10 seconds the countdown callback stops the recording, and it checks first
            // that an evaluator exists.
            _noticeHelper.RecordCountDown(10, true, "正在录音", "倒计时", () =>
            {
                if (GlobalVar.EvalMgr != null)
                    GlobalVar.EvalMgr.StopRecord();
            });
        }

        private void BtnEar_Click(object sender, RoutedEventArgs e)
        {
            ImgFail.Visibility = Visibility.Hidden;
            ImgSuc.Visibility = Visibility.Hidden;
            string path = ResourceUtil.GetAuditionAudio();
            // Plays the sample clip with an empty completion callback; the result images are
            // hidden first, so an old verdict is not shown.
            _noticeHelper.PlayAudio(path, false, true, "播放音频", "播放", () =>
            {
                
            });
        }

        private void SceneAudition_Loaded(object sender, RoutedEventArgs e)
        {
            NoticeProxy.GetInstance().ShowBackBtn(false);
        }
    }
}
