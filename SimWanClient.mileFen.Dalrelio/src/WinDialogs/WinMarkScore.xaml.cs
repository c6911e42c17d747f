/*
 * Shows the current record's speaking scores in editable boxes, scaled from stored values into
 * display units, and writes edited values back with the inverse scaling. The constructor fills the
 * boxes once through InitData. The submit handler then reads the three detail objects from
 * GlobalVar.CurrentRecord again, so edits land on whatever that record holds at click time. Parts
 * A and C are used when their detail is not null, and part B only when it has exactly eight
 * entries; boxes for skipped parts stay untouched.
 */
using ElpSimWan.Model;
using SimWanClient.mileFen.Dalrelio.Common;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace SimWanClient.mileFen.Dalrelio.WinDialogs
{
    /// <summary>
    /// WinMarkScore.xaml 的交互逻辑
    /// </summary>
    public partial class WinMarkScore : Window
    {
        public WinMarkScore()
        {
            // InitializeComponent must run first, since InitData and the Click hookup below use
            // the named boxes it creates.
            this.InitializeComponent();
            this.InitData();
            btnSubmit.Click += new RoutedEventHandler(btnSubmit_Click);
        }

        private void InitData()
        {
            var partAInfo = GlobalVar.CurrentRecord.ClientRecordDetail.SpeakReadRecord.Detail;
            var partBInfo = GlobalVar.CurrentRecord.ClientRecordDetail.SpeakResponseRecord.Detail;
            var partCInfo = GlobalVar.CurrentRecord.ClientRecordDetail.SpeakTopicRecord.Detail;
            if (partAInfo != null)
            {
                // Each display value is the stored value times a fixed factor; for example a
                // stored part A score of 2.5 shows as 10, and a stored accuracy of 3 shows as 60.
                tboxPartAScore.Text = (partAInfo.UserScore * 4).ToString();
                tboxAccurancy.Text = (partAInfo.Accurancy * 20).ToString();
                tboxFluency.Text = (partAInfo.Fluency * 20).ToString();
                tboxIntegrity.Text = (partAInfo.Integrity * 20).ToString();
            }
            if (partBInfo != null && partBInfo.Count == 8)
            {
                // Each of the eight answers is scaled by two fifths, so a stored score of 10 shows
                // as 4.
                tboxPartBFirst.Text = (partBInfo[0].UserScore * 2 / 5).ToString();
                tboxPartBSecond.Text = (partBInfo[1].UserScore * 2 / 5).ToString();
                tboxPartBThird.Text = (partBInfo[2].UserScore * 2 / 5).ToString();
                tboxPartBFourth.Text = (partBInfo[3].UserScore * 2 / 5).ToString();
                tboxPartBFifth.Text = (partBInfo[4].UserScore * 2 / 5).ToString();
                tboxPartBSixth.Text = (partBInfo[5].UserScore * 2 / 5).ToString();
                tboxPartBSeventh.Text = (partBInfo[6].UserScore * 2 / 5).ToString();
                tboxPartBEighth.Text = (partBInfo[7].UserScore * 2 / 5).ToString();
            }
            if (partCInfo != null)
            {
                // Scaled by twenty-four fifths, so a stored 5 shows as 24; speed and pause count
                // are shown unscaled.
                tboxPartCScore.Text = (partCInfo.UserScore * 24 / 5).ToString();
                tboxSpeakSpeed.Text = partCInfo.SpeakSpeed.ToString();
                tboxPauseTimes.Text = partCInfo.PauseTimes.ToString();
            }
        }

        /// <summary>
        /// Writes fields back in order. If any box to be read is not a number, nothing is written
        /// and the dialog stays open.
        /// </summary>
        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            var partAInfo = GlobalVar.CurrentRecord.ClientRecordDetail.SpeakReadRecord.Detail;
            var partBInfo = GlobalVar.CurrentRecord.ClientRecordDetail.SpeakResponseRecord.Detail;
            var partCInfo = GlobalVar.CurrentRecord.ClientRecordDetail.SpeakTopicRecord.Detail;
            // Collects only the boxes of parts that InitData filled, using the same null and count
            // conditions, so text in boxes of skipped parts is never checked.
            var boxes = new List<TextBox>();
            if (partAInfo != null) boxes.AddRange(new[] { tboxPartAScore, tboxAccurancy, tboxFluency, tboxIntegrity });
            if (partBInfo != null && partBInfo.Count == 8) boxes.AddRange(new[] { tboxPartBFirst, tboxPartBSecond, tboxPartBThird, tboxPartBFourth, tboxPartBFifth, tboxPartBSixth, tboxPartBSeventh, tboxPartBEighth });
            if (partCInfo != null) boxes.AddRange(new[] { tboxPartCScore, tboxSpeakSpeed, tboxPauseTimes });
            if (boxes.Exists(box => !double.TryParse(box.Text, out _))) return;
            if (partAInfo != null)
            {
                // These divisions invert the factors in InitData, so 10 entered for part A stores
                // 2.5 and 60 entered for accuracy stores 3.
                partAInfo.UserScore = double.Parse(tboxPartAScore.Text) / 4;
                partAInfo.Accurancy = double.Parse(tboxAccurancy.Text) / 20;
                partAInfo.Fluency = double.Parse(tboxFluency.Text) / 20;
                partAInfo.Integrity = double.Parse(tboxIntegrity.Text) / 20;
            }
            if (partBInfo != null && partBInfo.Count == 8)
            {
                // Multiplying by five halves undoes the two-fifths display factor: entering 4
                // stores 10.
                partBInfo[0].UserScore = double.Parse(tboxPartBFirst.Text) * 5 / 2;
                partBInfo[1].UserScore = double.Parse(tboxPartBSecond.Text) * 5 / 2;
                partBInfo[2].UserScore = double.Parse(tboxPartBThird.Text) * 5 / 2;
                partBInfo[3].UserScore = double.Parse(tboxPartBFourth.Text) * 5 / 2;
                partBInfo[4].UserScore = double.Parse(tboxPartBFifth.Text) * 5 / 2;
                partBInfo[5].UserScore = double.Parse(tboxPartBSixth.Text) * 5 / 2;
                partBInfo[6].UserScore = double.Parse(tboxPartBSeventh.Text) * 5 / 2;
                partBInfo[7].UserScore = double.Parse(tboxPartBEighth.Text) * 5 / 2;
            }
            if (partCInfo != null)
            {
                // Five twenty-fourths undoes the display factor, so entering 24 stores 5; speed
                // and pause count are stored as typed.
                partCInfo.UserScore = double.Parse(tboxPartCScore.Text) * 5 / 24;
                partCInfo.SpeakSpeed = double.Parse(tboxSpeakSpeed.Text);
                partCInfo.PauseTimes = double.Parse(tboxPauseTimes.Text);
            }
            // Reached only after every checked box parsed, so the dialog closes with the record
            // updated.
            this.Close();
        }
    }
}
