/*
 * The button sets MyMessageBox can show and the results its dialog can report.
 */
namespace SimWanClient.mileFen.Dalrelio.WinDialogs
{
    public enum MyMessageBoxButtons
    {
        Ok,
        YesNo,
        RetryCancel
    }

    public enum MessageBoxResults
    {
        None,
        Yes,
        Cancel,
        AutoClose
    }
}
