/*
 * Lets the user set a display name, sex and avatar picture, then writes them into the shared
 * GlobalVar state and a saved user-info XML record. The isDefaultHeaderImg flag ties the methods
 * together: while it is set, the radio buttons and the restore control show the bundled boy or
 * girl picture. Setting TempHeaderImgPath shows the picture at that path and clears the flag,
 * which makes the OK handler copy that file. Picking a file opens ScreenshotWindow to crop it.
 * Window_Loaded fills in the name; OK checks the name, saves, notifies NoticeProxy and hides the
 * panel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using SimWanClient.mileFen.Dalrelio.Notice;
using System.Windows.Input;
using System.Windows.Media;
using SimWanClient.mileFen.Dalrelio.Common;
using System.IO;
using System.Threading;
using Microsoft.Win32;

namespace SimWanClient.mileFen.Dalrelio.WinDialogs
{
    /// <summary>
    /// Avatareditor.xaml 的交互逻辑
    /// </summary>
    public partial class Avatareditor : Window
    {
        /// <summary>
        /// Bundled default pictures, shown only while the default-avatar flag is set.
        /// </summary>
        private ImageSource boyImg = new BitmapImage(new Uri("../Images/boy.jpg", UriKind.RelativeOrAbsolute));
        private ImageSource girlImg = new BitmapImage(new Uri("../Images/girl.jpg", UriKind.RelativeOrAbsolute));
        /// <summary>
        /// Path of the cropped picture waiting to be saved; empty means no custom picture is
        /// pending.
        /// </summary>
        private string tempHeaderImgPath = string.Empty;

        public string TempHeaderImgPath
        {
            get { return tempHeaderImgPath; }
            // Loads the picture into the preview, marks the avatar as custom and shows the
            // restore-default control, so OK will copy this file.
            set
            {
                tempHeaderImgPath = value;
                ImgHeader.Source = CommHelper.GetImage(tempHeaderImgPath);
                isDefaultHeaderImg = false;
                SetDefaultImgEnable(true);
            }
        }
        /// <summary>
        /// 是否使用默认头像图标
        /// </summary>
        private bool isDefaultHeaderImg = false;

        public Avatareditor()
        {
            InitializeComponent();
            this.ShowInTaskbar = false;
            // Starts from the saved global flag, so the sex radio buttons swap pictures only when
            // the saved avatar is a default one.
            isDefaultHeaderImg = GlobalVar.IsDefaultHeaderImg;
        }

        /// <summary>
        /// 保存头像信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnHeaderOK_Click(object sender, RoutedEventArgs e)
        {
            bool isBoy;
            string filePath;
            // Sex is stored as "1" for male and "2" for female. The default picture path is chosen
            // before the try block, so changing sex also changes which default file is used.
            if (radioSexBoy.IsChecked ?? false)
            {
                isBoy = true;
                GlobalVar.userXMLModelInfo.UserSex = "1";
                if (isDefaultHeaderImg)
                    GlobalVar.HeaderImage = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UserInfo\\Image\\") + "boy.jpg";  
            }
            else
            {
                isBoy = false;
                GlobalVar.userXMLModelInfo.UserSex = "2";
                if (isDefaultHeaderImg) 
                    GlobalVar.HeaderImage = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UserInfo\\Image\\") + "girl.jpg";     
            }

            try
            {
                GlobalVar.IsDefaultHeaderImg = isDefaultHeaderImg;//是否使用默认头像
                //自定义头像
                if (!string.IsNullOrEmpty(tempHeaderImgPath))
                {
                    if (isDefaultHeaderImg)
                    {
                        filePath = GlobalVar.HeaderImage;
                    }
                    else
                    {
                        // The file name joins RealName with the current tick count, so each save
                        // writes a new file instead of replacing the previous avatar.
                        filePath = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "UserInfo\\Image\\")
                             + GlobalVar.RealName + DateTime.Now.Ticks + ".jpg";
                        GlobalVar.HeaderImage = filePath;
                        System.IO.File.Copy(tempHeaderImgPath, filePath, true);
                        GlobalVar.IsDefaultHeaderImg = false;
                        Thread.Sleep(100);
                    }
                }
                //判断用户名非空
                if (string.IsNullOrEmpty(txtUserName.Text))
                {
                    MessageBox.Show("姓名不能为空！", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                GlobalVar.HeadUserName = txtUserName.Text;
                if (GlobalVar.UserInfo != null)
                    GlobalVar.UserInfo.Nickname = txtUserName.Text; // the exam-start overlay reads it
                // Sends the preview picture, the typed name and the sex choice to NoticeProxy,
                // then hides this panel.
                NoticeProxy.GetInstance().ChangeHeaderImg(ImgHeader.Source, txtUserName.Text, isBoy);
                NoticeProxy.GetInstance().HideHeaderPanel(false);
                // The saved record takes its name and sex from GlobalVar.RealName and
                // GlobalVar.UserSex, not from the text box or the radio buttons.
                GlobalVar.userXMLModelInfo.UserImage = GlobalVar.HeaderImage;
                GlobalVar.userXMLModelInfo.UserName = GlobalVar.RealName;
                GlobalVar.userXMLModelInfo.UserSex = GlobalVar.UserSex;
                SaveUserInfoXML.SaveUserInfo(GlobalVar.userXMLModelInfo);
            }
            catch (Exception ex)
            {
                // Any exception, such as a failed copy, is only logged; if it comes before
                // HideHeaderPanel, the panel stays visible.
                ClientLog.Log.Error("childwindow.okclick error:", ex);
            }
        }

        /// <summary>
        /// 取消修改头像
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnHeaderCancle_Click(object sender, RoutedEventArgs e)
        {
            // Only hides the panel; the pending path and the default flag stay as they are in this
            // instance.
            NoticeProxy.GetInstance().HideHeaderPanel(false);
        }

        private void radioSexBoy_Checked(object sender, RoutedEventArgs e)
        {
            // A custom picture does not change when the sex changes; only the default pictures
            // follow it.
            if (isDefaultHeaderImg)
            {
                ImgHeader.Source = boyImg;
            }
        }

        private void radioSexGirl_Checked(object sender, RoutedEventArgs e)
        {
            if (isDefaultHeaderImg)
            {
                ImgHeader.Source = girlImg;
            }
        }

        /// <summary>
        /// 设置头像(切换账号先端时设置图片和用户名)
        /// </summary>
        public void SetInfo(ImageSource img)
        {
            // GlobalVar.UserInfo must not be null here. Checking a radio button fires its Checked
            // handler, which replaces img with a default picture when the default flag is set.
            ImgHeader.Source = img;
            txtUserName.Text = GlobalVar.UserInfo.Nickname;
            if (GlobalVar.UserSex == "1")
                radioSexBoy.IsChecked = true;
            else
                radioSexGirl.IsChecked = true;
        }

        //点击修改头像
        private void ChangeHeaderImg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OpenFileDialog openFileDlg = new OpenFileDialog();
            openFileDlg.Filter = "图片|*.jpg;*.png;*.bmp;";
            // ShowDialog returns a nullable bool, so Cancel and null are both treated as no
            // selection.
            if (true == openFileDlg.ShowDialog())
            {
                // Darkens this window while the crop window is open. The crop output is 130 wide
                // by 160 high and named TempHead. Show is not modal, so this method returns at
                // once.
                ShowBlackLabel(true);
                ScreenshotWindow screenshotWin = new ScreenshotWindow();
                screenshotWin.ScreenImage = openFileDlg.FileName;
                screenshotWin.SaveImgHeight = 160;//图片高度
                screenshotWin.SaveImgWidth = 130;//图片宽度
                screenshotWin.SaveImgName = "TempHead";
                screenshotWin.Show();
            }
        }

        //窗体拖动
        private void labelHeaderPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        //恢复为默认头像
        private void SetDefaultImg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (radioSexBoy.IsChecked ?? false)
            {
                ImgHeader.Source = boyImg;
            }
            else
                ImgHeader.Source = girlImg;
            // Clearing the pending path makes OK skip the copy and keep the boy or girl default
            // path.
            isDefaultHeaderImg = true;
            SetDefaultImgEnable(false);
            tempHeaderImgPath = string.Empty;
        }

        //窗体加载时初始化
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string userName = "";
            //初始化一次
            if (string.IsNullOrEmpty(SimWanClient.mileFen.Dalrelio.Common.GlobalVar.HeadUserName))
            {
                if (!string.IsNullOrEmpty(SimWanClient.mileFen.Dalrelio.Common.GlobalVar.UserInfo.Nickname))
                {
                    userName = SimWanClient.mileFen.Dalrelio.Common.GlobalVar.UserInfo.Nickname;
                }
                else if (!string.IsNullOrEmpty(SimWanClient.mileFen.Dalrelio.Common.GlobalVar.userRegFullName))
                {
                    userName = SimWanClient.mileFen.Dalrelio.Common.GlobalVar.userRegFullName;
                }
                else
                {
                    userName = SimWanClient.mileFen.Dalrelio.Common.GlobalVar.UserInfo.UserName;
                }
            }
            else
            {
                userName = SimWanClient.mileFen.Dalrelio.Common.GlobalVar.HeadUserName;
            }
            txtUserName.Text = userName;
            txtUserName.ToolTip = userName;
            // When the default avatar is already in use, only the disabled copy of the restore
            // control is shown.
            if (GlobalVar.IsDefaultHeaderImg)
            {
                SetDefaultImgEnable(false);
            }
        }

        /// <summary>
        /// 设置是否为默认头像图标
        /// </summary>
        /// <param name="enadle">true:为默认</param>
        private void SetDefaultImgEnable(bool enadle)
        {
            // true shows the clickable restore control and hides its disabled copy; false does the
            // reverse.
            if (enadle)
            {
                SetDefaultImg.Visibility = Visibility.Visible;
                SetDefaultImgDis.Visibility = Visibility.Collapsed;
            }
            else
            {
                SetDefaultImg.Visibility = Visibility.Collapsed;
                SetDefaultImgDis.Visibility = Visibility.Visible;
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// 显示黑色边框
        /// </summary>
        public void ShowBlackLabel(bool show)
        {
            if (show)
                lbBlack.Visibility = Visibility.Visible;
            else
                lbBlack.Visibility = Visibility.Collapsed;
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Stops Enter, Space, Tab, F4 and Alt (WPF reports Alt combinations as Key.System)
            // from reaching controls, so keys cannot press buttons, move focus or close the window
            // with Alt+F4.
            if (e.Key == Key.Return || e.Key == Key.LeftAlt || e.Key == Key.F4 || e.Key == Key.Space || e.Key == Key.Tab || e.Key == Key.RightAlt || e.Key == Key.System)
            {
                e.Handled = true;
                return;
            }
        }
    }
}
