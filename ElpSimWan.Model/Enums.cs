namespace ElpSimWan.Model
{
    // Server handler names, sent as the "handle" form field.
    public enum HandleType
    {
        UserHandler,
        ExamHandler,
        RecordHandler,
        CommHandler,
        EvaluateHandler,
        FeedbackHandler,
        StudyPlanHandler
    }

    // Codes the server (or the client on a network failure) returns in "ErrorCode".
    public enum ErrorCodeType
    {
        NoError = 0,
        NetError = 1017
    }

    public enum RecordDetailType
    {
        Speak,
        RolePlayingScore,
        SpeakAnswer,
        SpeakReadPassage,
        SpeakSimulateConversation,
        SpeakLookAndOralTest
    }

    // Names are sent to the server as the topic type.
    public enum EnumTopicType
    {
        paper,
        EvalPaper,
        ST,
        SpeakRead,
        SpeakReadPassage,
        SpeakSimulateConversation,
        SpeakLookAndOralTest
    }

    public enum ExamKindType
    {
        Normal
    }
}
