/*
 * Button bar for the simulated exam control. It wires its click handlers once in the constructor
 * and forwards the submit, retry and back clicks to the host as events. Methods let the host
 * choose which buttons are shown, and keyboard input is swallowed for the whole control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SimWanClient.mileFen.Dalrelio.Common;
using SimWanClient.mileFen.Dalrelio.WinDialogs;
using SimWanClient.mileFen.Dalrelio.Notice;

namespace SimWanClient.mileFen.Dalrelio.Controls
{
    /// <summary>
    /// UcSimulationModel.xaml 的交互逻辑
    /// </summary>
    public partial class UcSimulationModel : UserControl
    {
        /// <summary>
        /// The three events are raised by the click handlers without a null check, so a host must
        /// subscribe before the matching button can be clicked.
        /// </summary>
        public event EventHandler SubmitExam;
        public event EventHandler ExamAgain;
        public event EventHandler BackSelPaper;

        public UcSimulationModel()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because the buttons it subscribes to are created
            // there.
            InitEvent();
        }

        /// <summary>
        /// IsShow false hides both buttons; otherwise exactly one is shown: SubmitOrExam true shows
        /// submit and hides retry, false does the reverse. Each check skips writing a value that is
        /// already set.
        /// </summary>
        public void ShowSubmitOrExam(bool IsShow, bool SubmitOrExam)
        {
            if (!IsShow)
            {
                this.BtnSubmitExam.Visibility = Visibility.Collapsed;
                this.BtnExamAgain.Visibility = Visibility.Collapsed;
            }
            else if (SubmitOrExam)
            {
                if (this.BtnSubmitExam.Visibility != Visibility.Visible)
                {
                    this.BtnSubmitExam.Visibility = Visibility.Visible;
                }
                if (this.BtnExamAgain.Visibility != Visibility.Collapsed)
                {
                    this.BtnExamAgain.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                if (this.BtnExamAgain.Visibility != Visibility.Visible)
                {
                    this.BtnExamAgain.Visibility = Visibility.Visible;
                }
                if (this.BtnSubmitExam.Visibility != Visibility.Collapsed)
                {
                    this.BtnSubmitExam.Visibility = Visibility.Collapsed;
                }
            }
        }

        public void ShowBackSelPaper(bool IsShow)
        {
            if (IsShow)
            {
                if (this.BtnBackSel.Visibility != Visibility.Visible)
                {
                    this.BtnBackSel.Visibility = Visibility.Visible;
                }
            }
            else
            {
                if (this.BtnBackSel.Visibility != Visibility.Collapsed)
                {
                    this.BtnBackSel.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void InitEvent()
        {
            this.BtnBackSel.Click += new RoutedEventHandler(BtnBackSel_Click);
            this.BtnExamAgain.Click += new RoutedEventHandler(BtnExamAgain_Click);
            this.BtnSubmitExam.Click += new RoutedEventHandler(BtnSubmitExam_Click);
            this.BtnStuInfo.Click += new RoutedEventHandler(BtnStuInfo_Click);
            this.imgHeader.MouseLeftButtonDown += new MouseButtonEventHandler(imgHeader_MouseLeftButtonDown);
            // The handler marks every key as handled in the tunnelling phase, so no child,
            // including the buttons, receives keyboard input.
            this.PreviewKeyDown += new KeyEventHandler(SimulationModel_PreviewKeyDown);
        }

        private void imgHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void BtnStuInfo_Click(object sender, RoutedEventArgs e)
        {
            // Passes true to the notice proxy's HideHeaderPanel.
            NoticeProxy.GetInstance().HideHeaderPanel(true);
        }

        private void BtnSubmitExam_Click(object sender, RoutedEventArgs e)
        {
            SubmitExam(sender, e);
        }

        private void BtnExamAgain_Click(object sender, RoutedEventArgs e)
        {
            ExamAgain(sender, e);
        }

        private void BtnBackSel_Click(object sender, RoutedEventArgs e)
        {
            BackSelPaper(sender, e);
        }

        private void SimulationModel_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }
    }
}
