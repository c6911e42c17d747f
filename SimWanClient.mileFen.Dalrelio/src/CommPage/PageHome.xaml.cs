/*
 * Drives the login page. On load it shows the login grid and fills in the name, the remember box
 * and possibly the password from saved user info. A Login click or the Return key then checks the
 * input and starts a BackgroundWorker. The worker first reports progress so the UI thread shows a
 * spinning wait mask, then reads the password back from the UI thread and calls UserRequest.Login;
 * on success it writes the user and the saved info into GlobalVar. The completion handler checks
 * GlobalVar.UserInfo and either shows the returned message or switches to the navigation page,
 * while a keyboard flag and a Caps Lock tip handler, attached only while the password box has
 * focus, control key input.
 */
using System;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Media.Animation;
using System.Windows;
using System.Windows.Input;
using SimWanClient.mileFen.Dalrelio.Common;
using SimWanClient.mileFen.Dalrelio.Notice;
namespace SimWanClient.mileFen.Dalrelio.CommPage
{
    /// <summary>
    /// 登录首页
    /// </summary>
    public partial class PageHome : Page
    {
        #region 变量
        /// <summary>
        /// 是否记住密码
        /// </summary>
        private bool _remember;
        /// <summary>
        /// 是否启用键盘
        /// </summary>
        private bool _isEnableKeyboard = true;

        //定义一个异步调用的接口类
        BackgroundWorker _workLogin = new BackgroundWorker();  //处理登陆信息
        #endregion

        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        public PageHome()
        {
            // InitializeComponent must run first so the named controls exist before Initialize and
            // InitEvents touch them.
            InitializeComponent();
            Initialize();
            InitEvents();
        }
        #endregion

        #region Public Method


        ///<summary>
        /// 显示登陆框
        ///</summary>
        public void ShowLoginGrid(bool show)
        {
            // Showing also re-enables the keyboard and puts focus in the name box; hiding turns
            // the keyboard flag off, so HomePagePreviewKeyDown marks every key handled while the
            // form is hidden.
            if (show)
            {
                App.KillWaitProcess();

                IsEnableKeyboard(true);
                if (LoginGrid.Visibility != Visibility.Visible)
                    LoginGrid.Visibility = Visibility.Visible;
                TbUserName.Focus();
            }
            else
            {
                IsEnableKeyboard(false);
                if (LoginGrid.Visibility != Visibility.Hidden)
                    LoginGrid.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// 界面是否处于不可使用状态
        /// </summary>
        /// <param name="show"> </param>
        public void IsTabIndexWork(bool show)
        {
            // Passing false takes the four inputs out of the tab order and disables the Login
            // button; the name and password boxes can still be clicked and edited.
            TbUserName.IsTabStop = show;
            TbPassWord.IsTabStop = show;
            CheckRecord.IsTabStop = show;
            BtnLogin.IsTabStop = show;
            BtnLogin.IsEnabled = show;
        }
       
        #endregion

        #region Privat Method


        /// <summary>
        /// 从本地文件里读取登陆信息，存储到GlobalVar.SavedUserInfo中
        /// </summary>
        private void FromFileLogin()
        {
            // GlobalVar.SavedUserInfo is null only until the first load here, so the stored info
            // and the volume are read once; later loads reuse the copy in memory, which Login
            // updates after each success.
            if (GlobalVar.SavedUserInfo == null)
            {
                GlobalVar.SavedUserInfo = SaveUserInfoManager.GetUserInfo();  //将信息暂时保存在globalvar中

                // Applies the global media volume to the notice proxy's slider as part of the
                // first load.
                SimWanClient.mileFen.Dalrelio.Notice.NoticeProxy.GetInstance().SliderVoiceChange(GlobalVar.MediaVolume);
                //自动登录
                TbUserName.Text = GlobalVar.SavedUserInfo.UserName;  //注意此处是SavedUserInfo
                CheckRecord.IsChecked = GlobalVar.SavedUserInfo.RememberLogin; //从GlobalVar.SavedUserInfo中读取计住密码的标志
                // With remember on, the stored password is filled in and the caret moves to the
                // end of the name; otherwise the password is blanked and, if a name was found,
                // focus moves to the password box.
                if (GlobalVar.SavedUserInfo.RememberLogin)  //如果从获取信息中发现SavedUserInfo中有记住密码标志
                {
                    TbPassWord.Password = GlobalVar.SavedUserInfo.Password;
                    TbUserName.CaretIndex = TbUserName.Text.Length;
                }
                else
                {
                    TbPassWord.Password = "";
                    if (TbUserName.Text != "") TbPassWord.Focus();
                }
            }
            else
            {
                // On later loads the password is not refilled even when RememberLogin is set; only
                // the name is restored.
                TbUserName.Text = GlobalVar.SavedUserInfo.UserName;   //注意是SavedUserInfo
                TbPassWord.Password = "";
                if (TbUserName.Text != "") TbPassWord.Focus();
            }
        }


        /// <summary>
        /// 初始化方法
        /// </summary>
        private void Initialize()
        {
            // Hides the back button owned by the notice proxy while this page is built.
            NoticeProxy.GetInstance().ShowBackBtn(false);
        }

        /// <summary>
        /// 初始化事件
        /// </summary>
        private void InitEvents()
        {
            Loaded += HomePageLoaded;
            BtnLogin.Click += BtnLoginClick;
            linkRegist.MouseLeftButtonUp += LinkRegistMouseLeftButtonUp;
            linkForgetPwd.MouseLeftButtonUp += linkForgetPwd_MouseLeftButtonUp;
            CheckRecord.Click += CheckRecordChecked;
            PreviewKeyDown += HomePagePreviewKeyDown;
            // ReportProgress throws unless WorkerReportsProgress is true, and DoWork calls it to
            // show the wait mask.
            _workLogin.WorkerReportsProgress = true;
            _workLogin.DoWork += _workLogin_DoWork;
            _workLogin.ProgressChanged += _workLogin_ProgressChanged;
            _workLogin.RunWorkerCompleted += _workLogin_RunWorkerCompleted;
            // These focus events attach and detach the Caps Lock key handler, so that handler runs
            // only while the password box has keyboard focus.
            TbPassWord.LostKeyboardFocus += TbPassWord_LostKeyboardFocus;
            TbPassWord.GotKeyboardFocus += TbPassWord_GotKeyboardFocus;
        }
        void TbPassWord_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Caps Lock may already be on when focus arrives, so its state is read through Windows
            // Forms instead of waiting for a key press.
            if (System.Windows.Forms.Control.IsKeyLocked(System.Windows.Forms.Keys.Capital))
            {
                CapsLockShow(true);
            }
            this.PreviewKeyDown += PageHome_PreviewKeyDown;
        }
        void TbPassWord_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            CapsLockShow(false);
            this.PreviewKeyDown -= PageHome_PreviewKeyDown;
        }

        /// <summary>
        /// Any key other than Caps Lock hides the tip; pressing Caps Lock shows or hides it
        /// according to the lock state that IsKeyLocked reports.
        /// </summary>
        void PageHome_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Capital)
            {
                if (System.Windows.Forms.Control.IsKeyLocked(System.Windows.Forms.Keys.Capital))
                {
                    CapsLockShow(true);
                }
                else
                {
                    CapsLockShow(false);
                }
            }
            else
            {
                CapsLockShow(false);
            }
        }

        /// <summary>
        /// The tip is shown only when the password box itself is focused, so a call with true at
        /// any other time has no effect; false always hides it.
        /// </summary>
        private void CapsLockShow(bool show)
        {
            if (show)
            {
                if (TbPassWord.IsFocused == true)
                {
                    Tip.Visibility = Visibility.Visible;
                }
            }
            else
            {
                Tip.Visibility = Visibility.Hidden;
            }
        }


        /// <summary>
        /// 主页面加载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HomePageLoaded(object sender, RoutedEventArgs e)
        {
            // Focus goes to the name box first, and FromFileLogin may then move it to the password
            // box.
            ShowLoginGrid(true);
            FromFileLogin();
            // Setting IsChecked in code does not raise Click, so _remember is synced here after
            // FromFileLogin applies the saved flag.
            _remember = Convert.ToBoolean(CheckRecord.IsChecked);
        }

        /// <summary>
        /// 登录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnLoginClick(object sender, RoutedEventArgs e)
        {
            // The button is disabled before validation to block repeat clicks; CheckAndLogin or
            // the completion handler turn it back on when login fails.
            BtnLogin.IsEnabled = false;
            ErrorInfo.Text = "";
            CheckAndLogin();
        }

        /// <summary>
        /// 忘记密码
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void linkForgetPwd_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The forgot-password address comes from the linkers section of the app config.
            string forgetPwdUrl = CommHelper.ReadAppConfig("linkers", "DiscuzGetPwd");//忘记密码论坛地址
            CommHelper.OpenUrlInBrowser(forgetPwdUrl, true, "getpw");

        }

        /// <summary>
        /// 快速注册
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LinkRegistMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Disabling the button and the tab stops leaves the login form inert while the
            // register panel shown by the notice proxy is open.
            BtnLogin.IsEnabled = false;
            IsTabIndexWork(false);
            NoticeProxy.GetInstance().ShowRegistPanel(true);
        }

        /// <summary>
        /// 记住密码事件 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckRecordChecked(object sender, RoutedEventArgs e)
        {
            _remember = Convert.ToBoolean(CheckRecord.IsChecked);
        }

        /// <summary>
        /// 显示登录错误消息
        /// </summary>
        /// <param name="text"></param>
        private void SetLoginErrorInfo(string text)
        {
            ErrorInfo.Text = text;
        }

        /// <summary>
        /// 检查是否合法登陆信息，是则开始数据处理
        /// </summary>
        private void CheckAndLogin()
        {
            var userName = TbUserName.Text.Trim();
            var userPwd = TbPassWord.Password;
            // The name is trimmed but the password is not, so a password made only of spaces
            // passes this check.
            if (string.IsNullOrEmpty(userName.Trim()) || string.IsNullOrEmpty(userPwd))
            {
                SetLoginErrorInfo("用户名或密码不能为空");
                TbPassWord.Password = string.Empty;
                BtnLogin.IsEnabled = true;
            }
            else
            {
                // If a login is already running the request is dropped and the button stays
                // disabled; the completion handler re-enables it only on failure.
                if (!_workLogin.IsBusy)
                {
                    // Only the name is passed; DoWork reads the password from the box itself.
                    _workLogin.RunWorkerAsync(userName);
                }
            }
        }

        /// <summary>
        /// 登陆处理
        /// </summary>
        /// <param name="userName">用户名</param>
        /// <param name="userPwd">密码</param>
        /// <returns>登陆消息</returns>
        string Login(string userName, string userPwd)
        {
            string text;
            //(此处的user才是真正保存登陆信息的类，SavedUserInfo与之几乎同步，globalvar实为密码的临时保存类）
            var user = UserRequest.Login(userName, userPwd, out text);
            if (user != null)
            {
                ClientLog.Log.Info("HomeLogin success userName=" + user.UserName);
                GlobalVar.UserInfo = user;
                GlobalVar.HasLogin = true;  //代表已经登录
                GlobalVar.HeadUserName = user.Nickname;  //记录当前登录用户先存在全局变量才能调用静态函数
                GlobalVar.SavedUserInfo.UserNickName = GlobalVar.HeadUserName;
                // The password is stored whatever _remember holds; FromFileLogin checks
                // RememberLogin before putting it back in the box.
                GlobalVar.SavedUserInfo.Password = userPwd;   //将通过测试合格的密码与用户信息保存到静态类中
                GlobalVar.SavedUserInfo.RememberLogin = _remember;  //将记住密码的标志保存到静态类中
                GlobalVar.SavedUserInfo.UserName = userName;//用普通方式登陆
                // The saved info is written only on success, so a failed attempt leaves the stored
                // name, password and flag as they were.
                SaveUserInfoManager.SaveUserInfo(GlobalVar.SavedUserInfo); //将信息暂时保存在globalvar中
            }
            return text;
        }

        /// <summary>
        /// 显示等待界面
        /// </summary>
        /// <param name="show"></param>
        private void ShowWaitePanel(bool show)
        {
            // FindResource throws if RotationStory is missing, so the resource must exist on the
            // page or on one of its ancestors.
            var rotationStory = (Storyboard)
                                                FindResource("RotationStory");
            // Showing starts the spin animation and shows the gray mask over the form; hiding
            // reverses both.
            if (show)
            {
                rotationStory.Begin();
                MaskGrayItem.Visibility = Visibility.Visible;
            }
            else
            {
                MaskGrayItem.Visibility = Visibility.Hidden;
                rotationStory.Stop();
            }
        }

        /// <summary>
        /// 是否启用键盘事件
        /// </summary>
        private void IsEnableKeyboard(bool isEnable)
        {
            _isEnableKeyboard = isEnable;
        }

        /// <summary>
        /// 禁用键盘事件无效
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HomePagePreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Keys are checked in order: everything is swallowed while the keyboard is disabled,
            // Escape is swallowed at all times, and Return starts a login while no one is logged
            // in.
            if (!_isEnableKeyboard)
            {
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                e.Handled = true;
            }
            else if (GlobalVar.HasLogin == false)
            {
                if (e.Key == Key.Return)
                {
                    // Return starts a login only from the other controls; when the button itself
                    // has focus this handler leaves the key alone, and a disabled button blocks a
                    // second start.
                    if (!BtnLogin.IsFocused)
                    {
                        if (BtnLogin.IsEnabled)
                        {
                            BtnLogin.Focus();
                            // Focus moves to the button before it is disabled, so a repeated
                            // Return falls into the focused-button case and does nothing here.
                            BtnLogin.IsEnabled = false;
                            CheckAndLogin();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 登陆完成，获取返回信息
        /// BackgroundWorker 类的 RunWorkerCompleted 事件处理程序：异步操作已完成、取消或引发异常时发生。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">异步操作结束的时候返回的消息</param>
        private void _workLogin_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

            // Success is judged from GlobalVar.UserInfo, which Login sets only when
            // UserRequest.Login returns a user; e.Result holds that call's message.
            if (GlobalVar.UserInfo == null) //用户名正确但OBJID未获取到，即密码错误
            {
                SetLoginErrorInfo(e.Result.ToString());  //e是登陆完成的时候返回的消息
                BtnLogin.IsEnabled = true;
                TbPassWord.Password = string.Empty;  //清空密码框
                TbPassWord.Focus();
            }
            else
            {
                SetLoginErrorInfo("");
                // RealName takes the trimmed text of the box, the same name the worker sent to
                // UserRequest.Login.
                GlobalVar.RealName = TbUserName.Text.Trim();
                NoticeProxy.GetInstance().SetUserInfo(CommHelper.GetUserName(true));
                CommonPageSwitching.SwitchCommPage(EnumCommPages.PageNavigation);
            }
            // The wait mask is hidden on both paths; on success this happens after the page
            // switch.
            ShowWaitePanel(false);
        }

        /// <summary>
        /// 报告后台操作的更新
        /// BackgroundWorker 类的 ProgressChanged 事件处理程序：进度更改的时刻。
        /// </summary>
        /// <param name="sender"> </param>
        /// <param name="e"> 事件数据。它标识从哪里调用，而且包含异步操作的出错信息和一个指出异步操作是否已经取消的值。</param>
        private void _workLogin_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // BackgroundWorker raises this on the UI thread, so the wait mask can be shown here
            // even though DoWork runs on a pool thread.
            ShowWaitePanel(true);  //显示等待界面
        }

        /// <summary>
        /// 开始异步操作
        /// BackgroundWorker 类的 DoWork 事件处理程序：执行后台操作的时刻。
        /// </summary>
        /// <param name="sender"> </param>
        /// <param name="e"> 事件数据。它标识从哪里调用，而且包含异步操作的出错信息和一个指出异步操作是否已经取消的值。</param>
        private void _workLogin_DoWork(object sender, DoWorkEventArgs e)
        {
            _workLogin.ReportProgress(0);  //即刻向_workLogin_ProgressChanged方法返回，显示正在登陆界面
            var userName = e.Argument.ToString();  //_worker.RunWorkerAsync异步开始时输入的参数
            var userPwd = Dispatcher.Invoke(new Func<string>(() => TbPassWord.Password)); // the box belongs to the UI thread
            // Login's message becomes e.Result, which the completion handler shows when login
            // fails.
            e.Result = Login(userName, userPwd);  //完成操作后return e.Result
        }
        #endregion
    }
}
