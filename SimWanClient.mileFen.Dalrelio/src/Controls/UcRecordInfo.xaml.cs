/*
 * Lists RecordCenter records and, when its play button is shown, plays the selected record's
 * recording through the notice center held by NoticeProxy, or shows a message dialog when that
 * file is absent. InitRecord supplies the items and selects the first one, so it should run before
 * the play button is used.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using SimWanClient.mileFen.Dalrelio.Common;
using SimWanClient.mileFen.Dalrelio.Notice;
using SimWanClient.mileFen.Dalrelio.WinDialogs;

namespace SimWanClient.mileFen.Dalrelio.Controls
{
    /// <summary>
    /// The recordings of a paper's records; its menu plays the selected one.
    /// </summary>
    public partial class UcRecordInfo : UserControl
    {
        public UcRecordInfo()
        {
            InitializeComponent();
        }

        public void InitRecord(List<RecordCenter> records, bool showMenu)
        {
            lstRecord.ItemsSource = records;
            // Selecting the first record lets play work at once, without a click on the list.
            lstRecord.SelectedIndex = 0;
            InitMenu(showMenu);
        }

        public void InitMenu(bool showMenu)
        {
            btnPlay.Visibility = showMenu ? Visibility.Visible : Visibility.Collapsed;
        }

        private void BtnPlay_Click(object sender, RoutedEventArgs e)
        {
            RecordCenter record = lstRecord.SelectedItem as RecordCenter;
            if (record == null)
                return;
            // Checking the path first means a missing recording gives the user a message instead
            // of reaching the player.
            if (File.Exists(record.Result.DetailPath))
            {
                // Needs NoticeProxy to hold a center already. Only the file path carries data
                // here; the flags are false, the titles are empty and the callback does nothing.
                NoticeProxy.GetInstance().PlayAudio(record.Result.DetailPath, false, false, "", "", () => { });
            }
            else
            {
                new MyMessageBox("对不起，没有找到对应录音文件！", "提示", MyMessageBoxButtons.Ok) { Owner = Window.GetWindow(this) }.ShowDialog();
            }
        }
    }
}
