/*
 * Hosts a UcScreenshot control in a dialog for capturing a header image. Callers set the image,
 * size and continuous flag before showing the window, because Window_Loaded copies them into the
 * control only once. OK waits half a second, then passes the control's SaveImgName to
 * NoticeProxy.SetHeaderImage and closes. Cancel just closes. Every close hides the header black
 * label and forces a garbage collection.
 */
using SimWanClient.mileFen.Dalrelio.Controls;
using SimWanClient.mileFen.Dalrelio.Notice;
using System;
using System.Windows;
using SimWanClient.mileFen.Dalrelio.Common;
using static SimWanClient.mileFen.Dalrelio.Common.ClientLog;

namespace SimWanClient.mileFen.Dalrelio.WinDialogs
{
    /// <summary>
    /// ScreenshotWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ScreenshotWindow : Window
    {
        //屏幕按图片
        private string screenImage = string.Empty;
        //图片保存时高度
        private int saveImgHeight = 154;
        //图片保存时宽度
        private int saveImgWidth = 123;
        //保存图片名称
        private string saveImgName = "HeadImg";
        //保存是否持续截屏
        private bool needContinuous = false;
        /// <summary>
        /// Stays null until Window_Loaded runs. The button handlers depend on it being set there.
        /// </summary>
        private UcScreenshot ucScreenshot;

        /// <summary>
        /// Only read in Window_Loaded, so changes after the window has loaded do not reach the
        /// control.
        /// </summary>
        public bool NeedContinuous
        {
            get
            {
                return needContinuous;
            }

            set
            {
                needContinuous = value;
            }
        }

        public string SaveImgName
        {
            get
            {
                return saveImgName;
            }

            set
            {
                saveImgName = value;
            }
        }

        public string ScreenImage
        {
            get
            {
                return screenImage;
            }

            set
            {
                screenImage = value;
            }
        }

        /// <summary>
        /// 保存图片高度
        /// </summary>
        public int SaveImgHeight
        {
            get { return saveImgHeight; }
            set { saveImgHeight = value; }
        }

        /// <summary>
        /// 保存图片的宽度
        /// </summary>
        public int SaveImgWidth
        {
            get { return saveImgWidth; }
            set { saveImgWidth = value; }
        }
        public ScreenshotWindow()
        {
            InitializeComponent();
            // Keeps the dialog off the taskbar.
            ShowInTaskbar = false;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                ucScreenshot = new UcScreenshot();
                ucScreenshot.ScreenImage = ScreenImage;
                ucScreenshot.SaveImgHeight = saveImgHeight;
                ucScreenshot.SaveImgWidth = saveImgWidth;
                // The control is 30 units shorter than the window. For example, a 600-high window
                // gives 570.
                ucScreenshot.Height = this.Height - 30;
                ucScreenshot.Width = this.Width;
                ucScreenshot.NeedContinuous = needContinuous;
                // The window subscribes to the control's own buttons, so closing is decided here
                // rather than in the control.
                ucScreenshot.btnOK.Click += BtnOk_Click;
                ucScreenshot.btnCalcle.Click += BtnCalcle_Click;
                MyGrid.Children.Add(ucScreenshot);
            }
            catch (Exception er)
            {
                // If building the control fails, the error is logged and the window stays open
                // without it.
                Log.Error("ScreenshotWindow.loaded error:", er);
            }
        }

        private void BtnOk_Click(object send, RoutedEventArgs e)
        {
            // Blocks the UI thread for 500 ms before the image name is read.
            System.Threading.Thread.Sleep(500);
            // Uses the control's SaveImgName. This window's SaveImgName property is never copied
            // to the control.
            NoticeProxy.GetInstance().SetHeaderImage(ucScreenshot.SaveImgName);
            this.Close();
        }

        private void BtnCalcle_Click(object send, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Closed fires after OK, after Cancel and after any other close, so the label is
            // hidden in every case.
            NoticeProxy.GetInstance().ShowHeaderBlackLabel(false);
            GC.Collect();
        }
    }
}
