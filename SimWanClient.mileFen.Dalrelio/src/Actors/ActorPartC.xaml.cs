/*
 * Runs one step of a scripted flow as a WPF actor. DoWork hands each FlowControl entry in turn to
 * ReflectionHelp.Process together with this actor. The public play and countdown methods block the
 * calling thread on PlayWaitEvent until the notice center's completion callback sets it. OnFocus
 * shows the actor and FinishWork hides it, and UI changes from those paths go through
 * Dispatcher.Invoke. When recording is active, FinishWork waits until another party sets
 * PlayWaitEvent, such as the action RecordCountDown passes to EventRecord subscribers.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace SimWanClient.mileFen.Dalrelio.Actors
{
    using System.Collections;

    using SimFramework;
    using SimWanClient.mileFen.Dalrelio.Common;
    using SimWanClient.mileFen.Dalrelio.Notice;

    public partial class ActorPartC : BaseActor
    {
        /// <summary>
        /// A handler gets an action that releases the actor's current wait; RecordCountDown is
        /// where it is raised.
        /// </summary>
        public delegate void EventStartRecord(Action waitSet);

        public event EventStartRecord EventRecord;

        /// <summary>
        /// Each Hashtable is one flow step, and its "action" entry is logged before the step is
        /// processed. It must be assigned before DoWork runs, because DoWork reads Count without a
        /// null check.
        /// </summary>
        private List<Hashtable> _flowControl;

        /// <summary>
        /// Gets or sets FlowControl.
        /// </summary>
        public List<Hashtable> FlowControl
        {
            get
            {
                return _flowControl;
            }

            set
            {
                _flowControl = value;
            }
        }
        /// <summary>
        /// Every notice-center call in this class goes through this one instance, which is taken
        /// when the actor is constructed.
        /// </summary>
        private INoticeCenter _noticeHelper = NoticeProxy.GetInstance();

        public ActorPartC()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// 显示文本框
        /// </summary>
        /// <param name="text">文本内容</param>
        public void ShowTextBox(string text)
        {
            this.txtMessage.Text = text;
            this.txtMessage.Visibility = Visibility.Visible;
            this.layOutRoot.Visibility = Visibility.Hidden;
        }

        public void ShowTooltip(string txtOutline,string txtKeyword)
        {
            this.txtOutline.Text = txtOutline;
            this.txtKeyword.Text = txtKeyword;
            this.txtMessage.Visibility = Visibility.Hidden;
            this.layOutRoot.Visibility = Visibility.Visible;

        }

        /// <summary>
        /// The on focus.
        /// </summary>
        public override void OnFocus()
        {
           // Stays false in exam, web-experience and experience modes, so those modes always
           // report that the next play is not allowed. Any other mode asks the notice center.
           bool isCanNextPlay=false;
           if (GlobalVar.CurrentRecord.CurrentExamType != ExamType.ExamMode
               && GlobalVar.CurrentRecord.CurrentExamType != ExamType.WebExperience

               && GlobalVar.CurrentRecord.CurrentExamType != ExamType.ExperienceMode)
            {
               isCanNextPlay = this._noticeHelper.NoticeCanNextPlay();
            }

            this._noticeHelper.IsCanNextPlay(isCanNextPlay);
            this.Dispatcher.Invoke(
                new Action(
                    () =>
                        {
                            this.Visibility = Visibility.Visible;
                            this._noticeHelper.IsJumpEnabled(true);
                        }));
        }

        public override void DoWork()
        {
            // Steps run one after another in list order, on the thread that called DoWork.
            if (FlowControl.Count > 0)
            {
                foreach (Hashtable flow in FlowControl)
                {
                    ClientLog.Log.InfoFormat("ActorPartC::DoWork :FlowName:{0}", flow["action"]);
                    ReflectionHelp.Process(this, flow);
                }
            }
        }

        /// <summary>
        /// The finish work.
        /// </summary>
        public override void FinishWork()
        {
            // The timer tick is reset before either branch, so it also happens when the actor
            // finishes while recording.
            this._noticeHelper.ResetTimerTick();
            if (!GlobalVar.IsStartRecord)
            {
                base.FinishWork();
            }
            else
            {
                // The event is reset before StopRecord is requested so that an earlier Set cannot
                // end this wait. WaitOne then blocks until something else sets PlayWaitEvent. If
                // EvalMgr is null, nothing here sets it.
                this.PlayWaitEvent.Reset();
                if (GlobalVar.EvalMgr != null)
                {
                    this.Dispatcher.Invoke(
                        new Action(
                            () =>
                                {
                                    GlobalVar.EvalMgr.StopRecord();
                                }));
                }

                this.PlayWaitEvent.WaitOne();
            }

            // The actor is hidden only after the branch above returns, so during recording it
            // stays visible until the wait is released.
            this.Dispatcher.Invoke(
                new Action(
                    () =>
                        {
                            this.Visibility = Visibility.Hidden;
                            ClientLog.Log.Info("ActorPartC::FinishWork :ActorPartC Collapsed");
                        }));
        }

        public void PlayAudio(string videoPath,bool isShowPlayOrStopBtn,bool isShowProcessBar,string proTitleInfo,string backTitleInfo)
        {
            // Reset, start, wait: the completion callback sets the event, so this call returns
            // only when the notice center reports that playback has ended.
            this.PlayWaitEvent.Reset();
            this._noticeHelper.PlayAudio(videoPath,isShowPlayOrStopBtn,isShowProcessBar,proTitleInfo,backTitleInfo, ()=> this.PlayWaitEvent.Set());
            this.PlayWaitEvent.WaitOne();

        }

        public void OnlyCountDown(int spendTime,bool isShowProcessBar,string proTitleInfo,string backTitleInfo)
        {
            this.PlayWaitEvent.Reset();
            // Same reset-start-wait pattern as PlayAudio, applied to a plain countdown of
            // spendTime.
            this._noticeHelper.OnlyCountDown(spendTime, isShowProcessBar,proTitleInfo,backTitleInfo, () => this.PlayWaitEvent.Set());
            this.PlayWaitEvent.WaitOne();
        }

        public void RecordCountDown(int spendTime, bool isShowProcessBar, string proTitleInfo, string backTitleInfo)
        {
            // The countdown's callback only stops the recording and does not set PlayWaitEvent.
            // The wait here ends when an EventRecord subscriber invokes the action it was given.
            // Without a subscriber nothing records, so the countdown's callback releases the wait.
            this.PlayWaitEvent.Reset();
            // The decision is captured before the countdown starts, so the callback acts on the
            // subscriber state from this moment even if handlers change later.
            bool isRecordHandled = this.EventRecord != null;
            if (isRecordHandled)
            {
                this.EventRecord(() => PlayWaitEvent.Set());
            }
            this._noticeHelper.RecordCountDown(spendTime, isShowProcessBar, proTitleInfo, backTitleInfo, () =>
                {
                    if (!isRecordHandled)
                    {
                        PlayWaitEvent.Set();
                    }
                    else if (GlobalVar.EvalMgr != null)
                    {
                        // With a subscriber, StopRecord runs on the actor's dispatcher thread, and
                        // the callback blocks until it returns.
                        this.Dispatcher.Invoke(
                            new Action(
                                () =>
                                    {
                                        GlobalVar.EvalMgr.StopRecord();
                                    }));
                    }

                });
            this.PlayWaitEvent.WaitOne();
        }

        public void PlayDiAudio()
        {
            // Blocks until the notice center signals that the short sound has finished.
            this.PlayWaitEvent.Reset();
            this._noticeHelper.PlayDiAudio(() => this.PlayWaitEvent.Set());
            this.PlayWaitEvent.WaitOne();
        }

        public void EmptyVideo()
        {
        }
    }
}
