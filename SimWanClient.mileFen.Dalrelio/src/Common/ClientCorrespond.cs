/*
 * Lets the client exchange short text commands with other windows. SendMessage wraps a string in a
 * CopyDataStruct and sends it as WM_COPYDATA. AnalysisAction reads the Action value from the first
 * entry of GlobalVar.StartArg to choose a startup page or flow, and MessageDispose reads the
 * Action value from a received CopyDataStruct.
 */
#region

using System;
using System.Text;
using System.Windows;
using SimUtils;
using ElpSimWan.Model;

#endregion

namespace SimWanClient.mileFen.Dalrelio.Common
{
    public class ClientCorrespond
    {
        /// <summary>
        /// 通过WM_COPYDATA的方式发送消息
        /// </summary>
        public const int WM_COPYDATA = 0x4A;

        public static void SendMessage(IntPtr hwnd, string strMsg)
        {
            var cds = new CopyDataStruct();
            cds.dwData = IntPtr.Zero;
            cds.lpData = strMsg;
            // The byte count uses Encoding.Default plus one byte for the terminating null, so for
            // "Action=A" in a single-byte code page cbData is 9, not 8.
            cds.cbData = Encoding.Default.GetBytes(strMsg).Length + 1;
            DllImporter.SendMessage(hwnd, WM_COPYDATA, 0, ref cds);
        }

        public static void AnalysisAction()
        {
            // A null or empty argument array takes the else branch and shows the home page.
            if (GlobalVar.StartArg != null && GlobalVar.StartArg.Length > 0)
            {
                string action = UrlAnalysis.GetURlValue(GlobalVar.StartArg[0].ToString(), "Action");
                switch (action)
                {
                    // This is the only case that does not switch to the home page: it kills the
                    // wait process and applies GlobalVar.MediaVolume before starting the exam.
                    case "ExperienceExam":
                        App.KillWaitProcess();
                        Notice.NoticeProxy.GetInstance().SliderVoiceChange(GlobalVar.MediaVolume);
                        Notice.NoticeProxy.GetInstance().ExperienceExam();
                        break;
                    case "StartStudy":
                        // Any earlier saved user info is replaced by a fresh model that has only
                        // UserName set.
                        GlobalVar.SavedUserInfo = new SaveUserInfoModel();
                        GlobalVar.SavedUserInfo.UserName = UrlAnalysis.GetURlValue(GlobalVar.StartArg[0].ToString(), "UserName");
                        CommonPageSwitching.SwitchCommPage(EnumCommPages.PageHome);
                        break;
                    default:
                        CommonPageSwitching.SwitchCommPage(EnumCommPages.PageHome);
                        break;
                }
            }
            else
                CommonPageSwitching.SwitchCommPage(EnumCommPages.PageHome);
        }

        public static void MessageDispose(CopyDataStruct cds)
        {
            string action = UrlAnalysis.GetURlValue(cds.lpData, "Action");

            // Only StartStudy is acted on, and any other Action value is ignored.
            switch (action)
            {
                case "StartStudy":
                    Notice.NoticeProxy.GetInstance().CommonFrameRefresh();
                    break;
            }
        }
    }
}
