/*
 * Declares what the client's pages and controls ask of the shell, such as audio and video
 * playback, countdowns, exam start and submission, wait popups, header details and page switching.
 * NoticeProxy is the static point through which callers reach the one implementation.
 * CreateInstance must be called first to register it. Callers then fetch it with GetInstance, as
 * UcRecordInfo does to play a recording.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using SimFramework;
using SimWanClient.mileFen.Dalrelio.Common;

namespace SimWanClient.mileFen.Dalrelio.Notice
{
    /// <summary>
    /// The client's notice center: what pages, scenes and actors ask of the shell.
    /// </summary>
    public interface INoticeCenter : IBaseNoticeCenter
    {
        void ShowBottom(bool UCMediaShow);
        void ShowRegistPanel(bool show);
        void ShowRegistResInfo(bool isSuccess, string errorInfo);
        void PlayDiAudio(Action playBack);
        void PlayAudio(string videoPath, bool isShowPlayOrStopBtn, bool isShowProcessBar, string proTitleInfo, string backTitleInfo, Action playBack);
        void OnlyCountDown(int spendTime, bool isShowProcessBar, string proTitleInfo, string backTitleInfo, Action playBack);
        void ShowRecordVoice(double voiceValue);
        void ResetTimerTick();
        void RecordCountDown(int spendTime, bool isShowProcessBar, string proTitleInfo, string backTitleInfo, Action playBack);
        bool StartExam(string paperId, string resPackageId, string strExamType, string showPaperName, bool isFromTaskToExam);
        void ExamMoreOnce(string paperId, string resPackageId, string strExamType, string showPaperName);
        void SwitchCommPage(Page commPage);
        void ShowCommonOrExamMainFram(bool isShowCommonFram);
        void ShowBackBtn(bool show);
        void ChangeBackTag(bool isBack);
        void ShowWaiteEvalPop(bool isShow);
        void ShowCountDownStartExam(Action startBack);
        void HideAllPopWin();
        void SubmitExamOrNextPlay(bool isSubmitOrNext, bool nextOrPrevious);
        void ShowWaitPop(bool isShow, string text);
        void ShowContenFrameWaitPop(bool isShow);
        void ClickStopVideo();
        void ClickPlayVideo(bool isPlayOrPause);
        void PlayVideo(int videoSeconds, bool isRecord, bool isShowPlayOrStopBtn, bool isShowProcessBar, string proTitleInfo, string backTitleInfo, Action playBack);
        double GetVideoPosition();
        void EmptyVideo();
        void IsCanNextPlay(bool isCanJump);
        void MediaVolumeChange(double Volume);
        void ShowSubmitOrExam(bool IsShow, bool SubmitOrExam);
        void ShowBackSelPaper(bool IsShow);
        void InitReportBtn(bool IsExam);
        void CommonPlayVideo(bool isPlayUserAudio);
        void ShowRolePlayDetail();
        void ShowRetellingContent(bool isUserVoice);
        void ChangeHeaderImg(ImageSource img, string userName, bool isBoy);
        void HideHeaderPanel(bool show);
        void ShowHeaderBlackLabel(bool show);
        void SetHeaderImage(string imgUrl);
        void SetUserInfo(string name);
        void SwitchToReport(Page page);
        void SetLeftMark(ExamType type);
        void SliderVoiceChange(double voiceValue);
        void IsJumpEnabled(bool enabled);
        void CloseReportGrid();
        void ExperienceExam();
        void CommonFrameRefresh();
    }

    /// <summary>
    /// Holds the one notice center the shell creates.
    /// </summary>
    public static class NoticeProxy
    {
        /// <summary>
        /// Stays null until CreateInstance runs, so GetInstance returns null to anyone who calls it
        /// earlier.
        /// </summary>
        private static INoticeCenter _instance;

        /// <summary>
        /// A later call replaces the stored center. The argument is stored as given, null included,
        /// and returned so the caller can use it directly.
        /// </summary>
        public static INoticeCenter CreateInstance(INoticeCenter noticeCenter)
        {
            _instance = noticeCenter;
            return _instance;
        }

        public static INoticeCenter GetInstance()
        {
            return _instance;
        }
    }
}
