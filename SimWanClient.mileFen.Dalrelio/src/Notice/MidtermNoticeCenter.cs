/*
 * Routes calls made through the notice-center interface to one of three places: the SimShell
 * window, the shell's CommonMedia player, or the current scene or actor through reflective method
 * calls. The shell given to the constructor is stored in the inherited Shell property and, cast to
 * SimShell, in _shell, which every forwarding method uses. Reflective calls go through
 * Fasterflect's CallMethod by method name. Most of them sit inside try/catch, so a missing method
 * or a failing call is logged through ClientLog instead of propagating. Exam-start methods first
 * turn the exam-type text into ExamType with CommHelper.StrToEnum.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using SimFramework;
using SimWanClient.mileFen.Dalrelio.CommPage;
using SimWanClient.mileFen.Dalrelio.Common;
using SimWanClient.mileFen.Dalrelio.Controls;
using System.Windows;
using Fasterflect;

namespace SimWanClient.mileFen.Dalrelio.Notice
{
    public class MidtermNoticeCenter : BaseNoticeCenter, INoticeCenter
    {
        /// <summary>
        /// Typed view of the shell, set once in the constructor. It is null if the shell passed in
        /// is not a SimShell, and then every method that goes through _shell throws
        /// NullReferenceException.
        /// </summary>
        SimShell _shell = null;
        public void ShowPushDialog()
        {
        }

        public void ShowBottom(bool UCMediaShow)
        {
            _shell.ShowBottom(UCMediaShow);
        }

        /// <summary>
        /// The cast reads back the inherited Shell property just assigned, so these two lines must
        /// keep their order.
        /// </summary>
        public MidtermNoticeCenter(BaseShell shell)
        {
            Shell = shell;
            _shell = Shell as SimShell;
        }
        public void ShowRegistPanel(bool show)
        {
            _shell.ShowRegistPanel(show);
        }

        public void ShowRegistResInfo(bool isSuccess, string errorInfo)
        {

        }

        /// <summary>
        /// The playBack callback is handed to CommonMedia unchanged, so the media component decides
        /// when it runs.
        /// </summary>
        public void PlayDiAudio(Action playBack)
        {
            _shell.CommonMedia.PlayDiAudio(playBack);
        }
        /// <summary>
        /// Overload with no completion callback: it passes null as playBack.
        /// </summary>
        public void PlayDiAudio()
        {
            PlayDiAudio(null);
        }
        public void PlayStartRecordAudio(Action playBack)
        {
        }
        public void PlayDiDaAudio()
        {
            _shell.CommonMedia.PlayDiDaAudio();
        }

        /// <summary>
        /// All six arguments pass unchanged to CommonMedia.PlayAudio; nothing here checks videoPath
        /// or the titles.
        /// </summary>
        public void PlayAudio(string videoPath, bool isShowPlayOrStopBtn, bool isShowProcessBar, string proTitleInfo, string backTitleInfo, Action playBack)
        {
            _shell.CommonMedia.PlayAudio(videoPath, isShowPlayOrStopBtn, isShowProcessBar, proTitleInfo, backTitleInfo, playBack);
        }
        public void ResetIsPause()
        {
            _shell.CommonMedia.ResetIsPause();
        }
        public void GoOnProcess(bool goOnProcess)
        {
            _shell.CommonMedia.GoOnProcess(goOnProcess);
        }

        public void OnlyCountDown(int spendTime, bool isShowProcessBar, string proTitleInfo, string backTitleInfo, Action playBack)
        {
            _shell.CommonMedia.OnlyCountDown(spendTime, isShowProcessBar, proTitleInfo, backTitleInfo, playBack);
        }
        public void ShowRecordVoice(double voiceValue)
        {
            _shell.CommonMedia.ShowRecordVoice(voiceValue);
        }
        public void ResetTimerTick()
        {
            _shell.CommonMedia.ResetTimerTick();
        }

        public void RecordCountDown(int spendTime, bool isShowProcessBar, string proTitleInfo, string backTitleInfo, Action playBack)
        {
            _shell.CommonMedia.RecordCountDown(spendTime, isShowProcessBar, proTitleInfo, backTitleInfo, playBack);
        }


        /// <summary>
        /// The boolean result is whatever SimShell.StartExam returns for the converted ExamType.
        /// </summary>
        public bool StartExam(string paperId, string resPackageId, string strExamType, string showPaperName, bool isFromTaskToExam)
        {
            ExamType examType = CommHelper.StrToEnum<ExamType>(strExamType);
            return _shell.StartExam(paperId, resPackageId, examType, showPaperName, isFromTaskToExam);
        }
        /// <summary>
        /// Same ExamType conversion as StartExam, but nothing is returned to the caller.
        /// </summary>
        public void ExamMoreOnce(string paperId, string resPackageId, string strExamType, string showPaperName)
        {
            ExamType examType = CommHelper.StrToEnum<ExamType>(strExamType);
            _shell.ExamMoreOnce(paperId, resPackageId, examType, showPaperName);
        }

        public void ShowChildHandle(int actorIndex, int selNumber)
        {
            try
            {
                // The actor is looked up by index on the inherited CurrentScene; a null
                // CurrentScene throws here, and the catch below logs it.
                BaseActor actor = CurrentScene.GetActor(actorIndex);
                if (actor != null)
                {
                    // Fasterflect invokes ShowChildSelectionHandle by name via reflection, passing
                    // selNumber; if the actor's type has no such method, the exception reaches the
                    // catch and is logged, not rethrown.
                    actor.CallMethod("ShowChildSelectionHandle", selNumber);
                }
                else
                {
                    ClientLog.Log.DebugFormat("MidtermNoticeCenter::ShowChildHandle : CurrentActor is null.selNumber={0}", selNumber.ToString());
                }
            }
            catch (Exception ex)
            {
                ClientLog.Log.ErrorFormat("MidtermNoticeCenter::ShowChildHandle:{0}", ex);
            }
        }

        public void SwitchCommPage(Page commPage)
        {
            _shell.SwitchCommPage(commPage);
        }
        public void ShowCommonOrExamMainFram(bool isShowCommonFram)
        {
            _shell.ShowCommonOrExamMainFram(isShowCommonFram);
        }
        public void ShowBackBtn(bool show)
        {
            _shell.ShowBackBtn(show);
        }
        public void ChangeBackTag(bool isBack)
        {
            _shell.ChangeBackTag(isBack);
        }
        public void CommentStartExam(string paperId, string strExamType)
        {
            // A null or empty paperId is logged at Info level and the method returns before any
            // conversion.
            if (string.IsNullOrEmpty(paperId))
            {
                ClientLog.Log.Info("MidtermNoticeCenter::CommentStartExam : param paperId is null and exit!");
                return;
            }
            ExamType examType = CommHelper.StrToEnum<ExamType>(strExamType);
        }
        public void StudyTaskStartExam(string studyTaskId, string topicId, string strExamType)
        {
            // Returns silently when either id is null or empty, leaving GlobalVar untouched.
            if (string.IsNullOrEmpty(topicId) || string.IsNullOrEmpty(studyTaskId))
            {
                return;
            }
            // The flag is set before the record check, so it becomes true even when no current
            // record exists.
            GlobalVar.IsFromTaskToExam = true;
            // StudyTaskId is written only when both a current record and a last record center
            // exist; otherwise the id is not stored anywhere.
            if (GlobalVar.CurrentRecord != null && GlobalVar.LastRecordCenter != null)
                GlobalVar.LastRecordCenter.StudyTaskId = studyTaskId;
            ExamType examType = CommHelper.StrToEnum<ExamType>(strExamType);

        }
        public void ShowListenContent(string content, string title)
        {
        }
        public void ShowWaiteEvalPop(bool isShow)
        {
            _shell.ShowWaiteEvalPop(isShow);
        }
        public void ShowCountDownStartExam(Action startBack)
        {
            _shell.ShowCountDownStartExam(startBack);
        }

        public void HideAllPopWin()
        {
        }

        public void PlayStandardVideo()
        {
            try
            {
                var scene = this.CurrentScene;
                if (scene != null)
                {
                    // The scene's GetAnswer method is called by name; any exception it raises is
                    // logged by the catch below.
                    var obj = scene.CallMethod("GetAnswer");
                    if (obj != null)
                    {
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                ClientLog.Log.ErrorFormat("MidtermNoticeCenter::PlayStandardVideo:{0}", ex);
            }
        }

        public void SetVolume()
        {
            var scene = this.CurrentScene;
            // Here the null check sits outside the try, so only the reflective SetVolume call is
            // guarded.
            if (scene != null)
            {
                try
                {
                    scene.CallMethod("SetVolume");
                }
                catch (Exception ex)
                {
                    ClientLog.Log.ErrorFormat("MidtermNoticeCenter::SetVolume : {0}", ex);
                }
            }
        }

        public void SubmitExamOrNextPlay(bool isSubmitOrNext, bool nextOrPrevious)
        {
            try
            {
                // Only a true isSubmitOrNext acts: it switches to the scene named SceneReport
                // through the inherited NoticeSwitchScene, with false as its second argument. A
                // false value does nothing.
                if (isSubmitOrNext)
                    NoticeSwitchScene("SceneReport", false);
            }
            catch (Exception ex)
            {
                ClientLog.Log.ErrorFormat("MidtermNoticeCenter::SubmitExamOrNextPlay:{0}", ex);
            }
        }

        public void HideLeftForReport(bool show)
        {
        }
        public void ShowWaitPop(bool isShow, string text)
        {
            _shell.ShowWaitPop(isShow, text);
        }
        public void ShowContenFrameWaitPop(bool isShow)
        {
            _shell.ShowContenFrameWaitPop(isShow);
        }

        public void ClickStopVideo()
        {
            try
            {
                // When the inherited CurrentActor is null, the call is skipped without any log
                // entry.
                var actor = CurrentActor;
                if (actor != null)
                {
                    actor.CallMethod("ClickStopVideo");
                }
            }
            catch (Exception ex)
            {
                ClientLog.Log.ErrorFormat("MidtermNoticeCenter::ClickStopVideo:{0}", ex);
            }
        }

        public void ClickPlayVideo(bool isPlayOrPause)
        {
            try
            {
                var actor = CurrentActor;
                if (actor != null)
                {
                    // isPlayOrPause is passed straight to the actor's ClickPlayVideo, so its
                    // meaning is set by the actor.
                    actor.CallMethod("ClickPlayVideo", isPlayOrPause);
                }
            }
            catch (Exception ex)
            {
                ClientLog.Log.ErrorFormat("MidtermNoticeCenter::ClickPlayVideo:{0}", ex);
            }
        }

        public void PlayVideo(int videoSeconds, bool isRecord, bool isShowPlayOrStopBtn, bool isShowProcessBar, string proTitleInfo, string backTitleInfo, Action playBack)
        {
            _shell.CommonMedia.PlayVideo(videoSeconds, isRecord, isShowPlayOrStopBtn, isShowProcessBar, proTitleInfo, backTitleInfo, playBack);
        }
        public double GetVideoPosition()
        {
            try
            {
                var actor = CurrentActor;
                if (actor != null)
                {
                    return Convert.ToDouble(actor.CallMethod("GetVideoPosition"));
                }

                // With no current actor the position is reported as 0, the same value returned
                // after a logged failure.
                return 0;
            }
            catch (Exception ex)
            {
                ClientLog.Log.ErrorFormat("MidtermNoticeCenter::GetVideoPosition:{0}", ex);
                return 0;
            }
        }
        public void EmptyVideo()
        {
            try
            {
                var actor = CurrentActor;
                if (actor != null)
                {
                    actor.CallMethod("EmptyVideo");
                }
            }
            catch (Exception ex)
            {
                ClientLog.Log.ErrorFormat("MidtermNoticeCenter::EmptyVideo:{0}", ex);
            }
        }


        public void IsCanNextPlay(bool isCanJump)
        {
            _shell.CommonMedia.IsCanNextPlay(isCanJump);
        }


        public void MediaVolumeChange(double Volume)
        {
            try
            {
                var actor = CurrentActor;
                if (actor != null)
                {
                    // The reflective result goes through Convert.ToBoolean, so a return value that
                    // cannot be converted throws and is logged by the catch.
                    Convert.ToBoolean(actor.CallMethod("MediaVolumeChange", Volume));
                }
            }
            catch (Exception ex)
            {
                ClientLog.Log.ErrorFormat("MidtermNoticeCenter::MediaVolumeChange:{0}", ex);
            }
        }

        public void ShowSubmitOrExam(bool IsShow, bool SubmitOrExam)
        {
            _shell.ShowSubmitOrExam(IsShow, SubmitOrExam);
        }

        public void ShowBackSelPaper(bool IsShow)
        {
            _shell.ShowBackSelPaper(IsShow);
        }

        public void InitReportBtn(bool IsExam)
        {
            _shell.InitReportBtn(IsExam);
        }

        public void CommonPlayVideo(bool isPlayUserAudio)
        {
            _shell.CommonPlayVideo(isPlayUserAudio);
        }

        public void ShowRolePlayDetail()
        {
            _shell.ShowRolePlayDetail();
        }
        public void ShowRetellingContent(bool isUserVoice)
        {
            _shell.ShowRetellingContent(isUserVoice);
        }

        public void ChangeHeaderImg(ImageSource img, string userName, bool isBoy)
        {
            _shell.ChangeHeaderImg(img, userName, isBoy);
        }

        public void HideHeaderPanel(bool show)
        {
            _shell.HideHeaderPanel(show);
        }

        public void ShowHeaderBlackLabel(bool show)
        {
            _shell.ShowHeaderBlackLabel(show);
        }
        public void SetHeaderImage(string imgUrl)
        {
            _shell.SetHeaderImage(imgUrl);
        }

        public void SetUserInfo(string name)
        {
            _shell.SetUserInfo(name);
        }
        public void SwitchToReport(System.Windows.Controls.Page page)
        {
            _shell.SwitchToReport(page);
        }
        public void SetLeftMark(ExamType type)
        {
            _shell.SetLeftMark(type);
        }
        /// <summary>
        /// 手动调节音量音量变幻
        /// </summary>
        /// <param name="voiceValue"></param>
        public void SliderVoiceChange(double voiceValue)
        {
            // The value is forwarded unchanged; no range check is made on voiceValue in this
            // class.
            _shell.CommonMedia.SliderVoiceChange(voiceValue);
        }

        /// <summary>
        /// 是否禁用拖动进度条
        /// </summary>
        /// <param name="enabled"></param>
        public void IsJumpEnabled(bool enabled)
        {
            _shell.CommonMedia.IsJumpEnabled(enabled);
        }

        public Rect GetSellLocation()
        {
            // Returns default(Rect), whose X, Y, Width and Height are all zero.
            return new Rect();
        }
        public void CloseReportGrid()
        {
            _shell.CloseReportGrid();
        }
        public void ExperienceExam()
        {
            _shell.ExperienceExam();
        }

        public void CommonFrameRefresh()
        {
            // The center frame is refreshed first, then the resource list is reset. Neither call
            // is wrapped in try/catch, so an exception reaches the caller, and a failed Refresh
            // skips the reset.
            _shell.CenterCommonFrame.Refresh();
            PageSpecialList.ResetResList();
        }
    }
}
