/*
 * Implements a WPF message dialog that shows a title, a text and an icon with one or two buttons,
 * and records how the user dismissed it. The three-argument constructor wires dragging and Enter
 * handling, fills the content through SetInfo, and stores itself in the static _currentMengsageBox
 * so other code can reach the latest dialog, for example to call AutoClose. Each button handler
 * sets Result or IsClickCloseButton before closing, so callers read those properties once the
 * window has closed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace SimWanClient.mileFen.Dalrelio.WinDialogs
{
    /// <summary>
    /// MyMessageBox.xaml 的交互逻辑
    /// </summary>
    public partial class MyMessageBox : Window
    {
        /// <summary>
        /// This constructor only loads the XAML: it wires no drag or key handlers and never calls
        /// SetInfo, so Result stays None.
        /// </summary>
        public MyMessageBox()
        {
            InitializeComponent();
        }
        #region 全局
        /// <summary>
        /// Each three-argument construction overwrites this and nothing clears it on close, so it
        /// points at the most recently built dialog, which may already be closed.
        /// </summary>
        public static MyMessageBox _currentMengsageBox;
        #endregion

        #region 私有成员
        private MessageBoxResults _result = MessageBoxResults.None;

        #endregion
        
        #region 构造函数
        public MyMessageBox(string text, string titleText, MyMessageBoxButtons style = MyMessageBoxButtons.Ok)
        {
            InitializeComponent();
            this.DragGrid.MouseLeftButtonDown += new MouseButtonEventHandler(DragGrid_MouseLeftButtonDown);
            this.KeyDown += new KeyEventHandler(MyMessageBox_KeyDown);
            SetInfo(text, titleText, style);
            // This runs after SetInfo so that, for this exact title, the failure icon replaces
            // whatever icon the button style chose.
            if (titleText == "激活提示")
                this.icon.Source = new BitmapImage(new Uri(@"../Images/failure.png", UriKind.RelativeOrAbsolute));
            _currentMengsageBox = this;
        }
        #endregion


        #region 事件
        private void MyMessageBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter counts as Yes whatever buttons are shown, including the Ok-only style.
            if (e.Key == Key.Enter)
            {
                this.Result = MessageBoxResults.Yes;
                this.Close();
            }
        }
        #endregion

        #region 公有属性
        public MessageBoxResults Result
        {
            get { return _result; }
            set { _result = value; }
        }

        private bool _isClickCloseButton = false;
        /// <summary>
        /// Only the title-bar close button sets this, and Result then stays None, so callers can
        /// tell a plain dismissal apart from Cancel.
        /// </summary>
        public bool IsClickCloseButton
        {
            get { return _isClickCloseButton; }
            set { _isClickCloseButton = value; }
        }
        #endregion

        #region 私有方法
        public void SetInfo(string text, string titleText, MyMessageBoxButtons style)
        {
            this.Result = MessageBoxResults.None;
            // A style value that matches no case leaves the icon and buttons as the XAML defines
            // them, and only the texts are set.
            switch (style)
            {
                case MyMessageBoxButtons.RetryCancel:
                    this.icon.Source = new BitmapImage(new Uri(@"../Images/break.png", UriKind.RelativeOrAbsolute));
                    this.BtnCancel.Content = "取消";
                    this.BtnCancel.Visibility = Visibility.Visible;
                    this.BtnOk.Content = "重试";
                    this.BtnOk.Visibility = Visibility.Visible;
                    break;
                case MyMessageBoxButtons.YesNo:
                    this.icon.Source = new BitmapImage(new Uri(@"../Images/Dexplore.png", UriKind.RelativeOrAbsolute));
                    this.BtnCancel.Content = "取消";
                    this.BtnCancel.Visibility = Visibility.Visible;
                    this.BtnOk.Content = "确定";
                    this.BtnOk.Visibility = Visibility.Visible;
                    break;
                case MyMessageBoxButtons.Ok:
                    this.icon.Source = new BitmapImage(new Uri(@"../Images/Info.png", UriKind.RelativeOrAbsolute));
                    this.BtnOk.Content = "确定";
                    this.BtnOk.Visibility = Visibility.Visible;
                    this.BtnCancel.Visibility = Visibility.Hidden;
                    break;
            }
            this.TxtPropInfo.Text = text;
            this.TxtTitleInfo.Text = titleText;
        }

        public new void Close()
        {
            base.Close();
        }

        /// <summary>
        /// 自动关闭
        /// </summary>
        public void AutoClose()
        {
            // This writes the field directly so that callers see AutoClose rather than None after
            // the window closes.
            this._result = MessageBoxResults.AutoClose;
            this.Close();
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            this.Result = MessageBoxResults.Yes;
            this.Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Result = MessageBoxResults.Cancel;
            this.Close();
        }

        private void BtnColse_Click(object sender, RoutedEventArgs e)
        {
            this.IsClickCloseButton = true;
            this.Close();
        }

        private void DragGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();//窗体移动功能
        }
        #endregion
    }
}
