namespace SimWanClient.mileFen.Dalrelio.Common
{
    /// <summary>
    /// The kind of run; its name is sent to and read back from the server (EnumString).
    /// </summary>
    public enum ExamType
    {
        None,
        ExamMode,
        PracticeMode,
        ExperienceMode,
        WebExperience,
        SpeakRead,
        SpeakResponse,
        SpeakTopic
    }

    public enum RecordEvalType
    {
        PassageReading,
        RolePlaying,
        PaperTopic,
        Auditition
    }

    public enum EnumCommPages
    {
        IsNull,
        PageHome,
        PageNavigation,
        PageExamList,
        PagePracticeList,
        PageStudyHistory,
        PageStudyPlanList,
        PageStudyPlanDetail,
        PageEmpty,
        PageReport,
        PageRelationTeacherList,
        PageExamResult,
        PageReview,
        PageStudentInfo,
        PageReviewAnalyse,
        PageHistory,
        PageDegreeOfTraining
    }

    /// <summary>
    /// How a run was left: by the sidebar's leave prompt, in an exam or in special practice.
    /// </summary>
    public enum ExamReslutType
    {
        None,
        ErrorFormDialogBack,
        ErrorFormDialogBackSpecialTrain
    }

    /// <summary>
    /// The result page of an experience record uploads it; the common one submits it to the class.
    /// </summary>
    public enum EnumExamResultPageType
    {
        CommonResultPage,
        ExperienceResultPage
    }

    /// <summary>
    /// Share sites; the name is the key of the site's URL format in the share config.
    /// </summary>
    public enum EnumShare
    {
        KaiXin,
        QQZone,
        RenRen,
        Tenxun,
        Sina
    }
}
