/*
 * A user control that opens a link from the application config in the browser when its text
 * element is left-clicked; it also declares an empty EventArgs subclass.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using SimWanClient.mileFen.Dalrelio.Common;
using SimWanClient.mileFen.Dalrelio.WinDialogs;


namespace SimWanClient.mileFen.Dalrelio.Controls
{
    public partial class UcRegisteSuccess : UserControl
    {
        public UcRegisteSuccess()
        {            
            InitializeComponent();
            txtPerfectInfo.MouseLeftButtonUp += txtPerfectInfo_MouseLeftButtonUp;           
        }

        void txtPerfectInfo_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The URL is read from the "linkers"/"DiscuzProfil" config entry on each click rather
            // than cached in the control.
            string url = CommHelper.ReadAppConfig("linkers", "DiscuzProfil");
            CommHelper.OpenUrlInBrowser(url, true, "");
        }
    }

    public class EventRegCloseArgs : EventArgs
    {}

}
