/*
 * Runs a WPF user registration form: each field is checked against a local pattern when it loses
 * focus, and the user name and email are also checked with the server on a separate thread.
 * Pressing the register button or Enter locks the form, checks every field again (this time asking
 * the server synchronously), then hands UserRequest.AddUser to CommHelper.ThreadStart and marshals
 * the reply back with Dispatcher.Invoke. On success RegistUser saves the account locally and loads
 * the UserRequest.SynLogin output into a hidden WebBrowser. It then logs in through
 * OnRegistCompleted, which raises RegistCompleted. When the page finishes loading, a handler shows
 * the result panel and sends the optional name and phone fields with UpdateRegisterInfo. Two
 * pieces of state are shared across the flow: _isEnableKeyboard, which blocks Enter while a
 * request is running, and _brushNormal, the default brush captured at load and used to clear red
 * highlighting.
 */
#region <<<<<<<<<<<<<<<<<<<<<<<<<<<<< Using NameSpace
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using ElpSimWan.Model;
using SimWanClient.mileFen.Dalrelio.Common;
using SimWanClient.mileFen.Dalrelio.Notice;
using Brushes = System.Windows.Media.Brushes;
using DragDropEffects = System.Windows.DragDropEffects;
using DragEventArgs = System.Windows.DragEventArgs;
using MessageBox = System.Windows.MessageBox;
using UserControl = System.Windows.Controls.UserControl;
using WebBrowser = System.Windows.Controls.WebBrowser;
#endregion

namespace SimWanClient.mileFen.Dalrelio.Controls
{
    /// <summary>
    ///     注册
    /// </summary>
    public partial class UcRegisterUser : UserControl
    {
        /// <summary>
        ///     Email规则
        /// </summary>
        private const string RuleEmail = @"^[\w-]+(\.[\w-]+)*@[\w-]+(\.[\w-]+)+$";

        /// <summary>
        ///     用户名规则
        /// </summary>
        private const string RuleUserName = @"^(?!_)[\u4e00-\u9fa5_a-zA-Z0-9_]+$";

        /// <summary>
        ///     密码规则
        /// </summary>
        private const string RuleUserPwd = @"^[a-zA-Z_0-9]{4,16}$";

        /// <summary>
        ///     姓名规则
        /// </summary>
        private const string RuleFullName = @"^[\u4e00-\u9fa5 a-zA-Z0-9]+$";

        /// <summary>
        ///     手机规则
        /// </summary>
        private const string RuleMobileNum = @"^([+]?(86)?1[\d]{10})?$";

        /// <summary>
        ///     座机号码规则
        /// </summary>
        private const string RulePhoneNum = @"^(((\(\d{3,4}\))|(\d{3,4})|(\d{3,4}-)?)\d{7,8})?$";

        /// <summary>
        /// Border brush of the user name box, captured in the Loaded handler and reused as the
        /// normal brush for both box borders and message text; it stays null until Loaded runs.
        /// </summary>
        private Brush _brushNormal;

        /// <summary>
        /// Within this file it is raised only from OnRegistCompleted, which RegistUser calls only
        /// after a successful AddUser, so Result is true there.
        /// </summary>
        public event EventHandler<RegistCompletedEventArgs> RegistCompleted;

        /// <summary>
        /// 注册成功登陆服务后获取用户权限
        /// </summary>
        /// <param name="result"></param>
        /// <param name="errorInfo"></param>
        public void OnRegistCompleted(bool result, string errorInfo)
        {
            string errMsg;
            // The boxes are disabled while the request runs, so this logs in with exactly the name
            // and password that were registered; the error text returned through errMsg is not
            // used.
            User userInfo = UserRequest.Login(txtUserName.Text, txtPassword.Password, out errMsg);
            GlobalVar.UserInfo = userInfo;
            // The saved avatar is keyed by this name (UserInfo\userInfo.xml); SetUserInfo loads it.
            GlobalVar.RealName = txtUserName.Text.Trim();
            // The event arguments carry the caller's result and error text, not the outcome of the
            // Login call above.
            RegistCompletedEventArgs e = new RegistCompletedEventArgs
                                             {Result = result, ErrorInfo = errorInfo};
            if (null !=RegistCompleted)
            {
                RegistCompleted(this, e);
            }
        }

        /// <summary>
        /// 限制键盘事件的发生
        /// </summary>
        private bool _isEnableKeyboard = true;

        /// <summary>
        ///     构造函数
        /// </summary>
        public UcRegisterUser()
        {
            // InitEvents runs before Init, so the handlers are in place before Init disables the
            // register button; the Loaded handler turns the button back on.
            InitializeComponent();
            InitEvents();
            Init();
        }

        /// <summary>
        ///     加载License
        /// </summary>
        public static string InitLicense()
        {
            // The license text is read from the application's base directory using the system
            // default ANSI code page.
            string licensePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "license.txt");
            if (File.Exists(licensePath))
                return File.ReadAllText(licensePath, Encoding.Default);
            else
            {
                ClientLog.Log.Error("缺少文件退出系统：" + licensePath);
                // Shutdown only requests that the application end, so the method still reaches the
                // return below and the license box is given an empty string.
                Application.Current.Shutdown(0);
            }

            return "";
        }

        /// <summary>
        ///     EnableTextBox
        /// </summary>
        /// <param name="isEnable"></param>
        public void EnableTextBox(bool isEnable)
        {
            // Used to lock the form while a registration request is in flight and to unlock it
            // when validation or the server rejects the data; the register button itself is
            // toggled separately by the callers.
            txtPassword.IsEnabled = isEnable;
            txtPhoneNum.IsEnabled = isEnable;
            txtRePassword.IsEnabled = isEnable;
            txtUserName.IsEnabled = isEnable;
            txtEmail.IsEnabled = isEnable;
            txtFullName.IsEnabled = isEnable;
            txtCancleRegiste.IsEnabled = isEnable;
            chbReadLience.IsEnabled = isEnable;
        }

        /// <summary>
        ///     事件初始化
        /// </summary>
        private void InitEvents()
        {
            // The Unloaded handler has an empty body; Loaded resets the form each time the control
            // is shown.
            Loaded += RegistrationPageLoaded;
            PreviewKeyDown += RegistrationPagePreviewKeyDown;
            Unloaded += RegistrationPage_Unloaded;

            btnRegist.Click += BtnRegistClick;

            txtUserName.GotFocus += TxtUserNameGotFocus;
            txtPassword.GotFocus += TxtPasswordGotFocus;
            txtRePassword.GotFocus += TxtRePasswordGotFocus;
            txtEmail.GotFocus += TxtEmailGotFocus;

            txtUserName.LostFocus += TxtUserNameLostFocus;
            txtPassword.LostFocus += TxtPasswordLostFocus;
            txtRePassword.LostFocus += TxtRePasswordLostFocus;
            txtEmail.LostFocus += TxtEmailLostFocus;

            // Both Checked and Unchecked go to the same handler, which reads the current IsChecked
            // value, so the register button follows the license box in either direction.
            chbReadLience.Checked += ChbReadLienceChecked;
            chbReadLience.Unchecked += ChbReadLienceChecked;
          
            txtFullName.GotFocus += TxtFullNameGotFocus;
            txtFullName.LostFocus += TxtFullNameLostFocus;
            txtPhoneNum.GotFocus += TxtPhoneNumGotFocus;
            txtPhoneNum.LostFocus += TxtPhoneNumLostFocus;
            // The password and confirm boxes share these two handlers, which add and remove the
            // Caps Lock key watcher; when focus moves between the boxes, the Lost handler removes
            // the watcher before the Got handler adds it again.
            txtPassword.GotKeyboardFocus += txtPassword_GotKeyboardFocus;
            txtPassword.LostKeyboardFocus += txtPassword_LostKeyboardFocus;
            this.txtRePassword.GotKeyboardFocus += txtPassword_GotKeyboardFocus;
            this.txtRePassword.LostKeyboardFocus += txtPassword_LostKeyboardFocus;
        }

        /// <summary>
        /// Hides the Caps Lock tips and detaches the key watcher, so key presses outside the
        /// password boxes no longer change the tip.
        /// </summary>
        private void txtPassword_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            //1、密码输入框失去光标显示大小写的提示信息
            CapsLockShow(false);
            //2、注册界面失去键盘响应事件，主要为了空格键不切换大小写
            this.PreviewKeyDown -= UcRegisterUser_PreviewKeyDown;

        }

        /// <summary>
        /// Caps Lock state comes from the Windows Forms helper, which reads the toggle state of the
        /// key; if Caps Lock is off, no tip is shown until the key is pressed.
        /// </summary>
        private void txtPassword_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            //1、密码输入框获得光标后，判断大小写之间的大小写，来决定是否显示大小写的提示信息
            if (System.Windows.Forms.Control.IsKeyLocked(System.Windows.Forms.Keys.Capital))
            {
                //已大写
                CapsLockShow(true);
            }
            //点击密码输入框，需要出发大小写切换
            this.PreviewKeyDown += this.UcRegisterUser_PreviewKeyDown;
        }

        private void TxtPhoneNumLostFocus(object sender, RoutedEventArgs e)
        {
            CheckPhoneNum();
        }

        /// <summary>
        /// Each GotFocus handler replaces the field's message with a hint and resets its colour;
        /// the matching LostFocus handler validates the field and may turn the message red again.
        /// </summary>
        private void TxtPhoneNumGotFocus(object sender, RoutedEventArgs e)
        {
            tbPhoneNumInfo.Text = "  请输入您的联系电话";

            SetTextBlockForeground(tbPhoneNumInfo, false);
        }

        private void TxtFullNameLostFocus(object sender, RoutedEventArgs e)
        {
            CheckFullName();
        }

        private void TxtFullNameGotFocus(object sender, RoutedEventArgs e)
        {
            tbFullNameInfo.Text = "  请输入姓名（仅允许：汉字、字母、数字）";

            SetTextBlockForeground(tbFullNameInfo, false);
        }

        /// <summary>
        /// Enter anywhere on the form submits it, but only while the register button is enabled.
        /// </summary>
        private void RegistrationPagePreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (false == btnRegist.IsEnabled)
                return;
            if (e.Key == Key.Return)
            {
                // When the button itself has focus, the key press is left to the button, so the
                // handler does not submit a second time.
                if (false == btnRegist.IsFocused)
                {
                    // _isEnableKeyboard is cleared while AddUser is running, so repeated Enter
                    // presses cannot start a second request.
                    if (this._isEnableKeyboard)
                    {
                        BtnRegistClick(new object(),new RoutedEventArgs());
                    }
                }
            }
        }

        private void ChbReadLienceChecked(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool; a null (indeterminate) state counts as unchecked and
            // disables the button.
            IsEnableRegistBtn(null != chbReadLience.IsChecked && (bool) chbReadLience.IsChecked);
        }

        private void TxtEmailLostFocus(object sender, RoutedEventArgs e)
        {
            CheckEmail(false);
        }

        private void TxtRePasswordLostFocus(object sender, RoutedEventArgs e)
        {
            CheckRePassword(false);
        }

        private void TxtPasswordLostFocus(object sender, RoutedEventArgs e)
        {
            CheckPassword(false);
        }

        private void TxtUserNameLostFocus(object sender, RoutedEventArgs e)
        {
            CheckUserName(false);
        }

        private void TxtEmailGotFocus(object sender, RoutedEventArgs e)
        {
            tbEmailInfo.Text = "  请输入您的常用邮箱";

            SetTextBlockForeground(tbEmailInfo, false);
        }

        private void TxtRePasswordGotFocus(object sender, RoutedEventArgs e)
        {
            tbRePwdInfo.Text = "  请再次输入密码";

            SetTextBlockForeground(tbRePwdInfo, false);
        }

        private void TxtPasswordGotFocus(object sender, RoutedEventArgs e)
        {
            tbPwdInfo.Text = "  4到16个字符(仅允许：字母，数字，下划线)";

            SetTextBlockForeground(tbPwdInfo, false);
        }

        private void TxtUserNameGotFocus(object sender, RoutedEventArgs e)
        {
            tbUserNameInfo.Text = "  4到12个字符（允许：汉字、字母、数字、下划线）";

            SetTextBlockForeground(tbUserNameInfo, false);
        }

        private void RegistrationPage_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void RegistrationPageLoaded(object sender, RoutedEventArgs e)
        {
            // The border brush is captured before any validation can paint the box red, so it
            // serves as the normal brush for all fields and messages.
            _brushNormal = txtUserName.BorderBrush;
            ReSetThis();
            txtUserName.Focus();
        }

        /// <summary>
        ///     重新设置
        /// </summary>
        private void ReSetThis()
        {
            // Setting IsChecked to true raises Checked only if the box was not already checked, so
            // the button is also enabled directly on the next lines.
            chbReadLience.IsEnabled = true;
            chbReadLience.IsChecked = true;
            btnRegist.IsEnabled = true;
            // Only the name, email and password fields are cleared; the full name and phone number
            // keep any earlier text.
            txtPassword.Password = "";
            txtRePassword.Password = "";
            txtUserName.Text = "";
            txtEmail.Text = "";
        }

        /// <summary>
        ///     初始化
        /// </summary>
        private void Init()
        {
            // MaxLength counts characters, while CheckUserName limits the name to 4 to 12 bytes in
            // the default encoding, so a 12-character name can still fail that check.
            txtEmail.MaxLength = 100;
            txtPassword.MaxLength = 16;
            txtRePassword.MaxLength = 16;
            txtUserName.MaxLength = 12;
            txtFullName.MaxLength = 30;
            txtPhoneNum.MaxLength = 16;
            // The button starts disabled and is enabled again by ReSetThis when the control loads.
            IsEnableRegistBtn(false);
            txtLicense.Text = InitLicense();
        }

        /// <summary>
        ///     注册按钮点击处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnRegistClick(object sender, RoutedEventArgs e)
        {
            // The button and fields are locked before validation because CheckRegistInfo(true)
            // calls the server synchronously for the user name and email.
            btnRegist.IsEnabled = false;
            // Moving focus here raises LostFocus on the box that was being edited, so its own
            // check runs before the full validation below.
            txtPhoneNum.Focus();
            EnableTextBox(false);
            if (CheckRegistInfo(true))
            {
                User user = new User
                                {
                                    Email = txtEmail.Text.Trim(),
                                    Password = txtPassword.Password.Trim(),
                                    UserName = txtUserName.Text.Trim(),
                                    ProductID = ProductInfo.ProductId,
                                    Nickname = txtFullName.Text.Trim()
                                };

                // Phone numbers that fit the mobile pattern, such as 13812345678 or
                // +8613812345678, go to MobilePhone; others, such as 010-12345678, go to
                // PhoneNumber. An empty value matches the mobile pattern because its whole group
                // is optional, so it is stored as an empty MobilePhone.
                string phoneNum = txtPhoneNum.Text.Trim();
                if (IsMatchRules(phoneNum, RuleMobileNum))
                    user.MobilePhone = phoneNum;
                else
                    user.PhoneNumber = phoneNum;
                this._isEnableKeyboard = false;
                // The form stays locked until RegistUser runs on the UI thread; RegistUser unlocks
                // it only if registration fails.
                CommHelper.ThreadStart(() =>
                {
                                           string resInfo = UserRequest.AddUser(user);
                                           Dispatcher.Invoke(new Action(() => RegistUser(resInfo, user)));
                                       });
            }
            else
            {
                this._isEnableKeyboard = true;
                btnRegist.IsEnabled = true;
                EnableTextBox(true);
            }

        }

        
        private void RegistUser(string resInfo, User user)
        {
            // An empty or null reply from AddUser means success; any other text is a failure, and
            // on failure the form is simply unlocked without showing that text.
            if (string.IsNullOrEmpty(resInfo))
            {
                // These globals are read later by webBrowerLogin_LoadCompleted to send the full
                // name and phone numbers after the hidden page loads.
                GlobalVar.UserInfo = user;
                GlobalVar.userRegFullName = user.Nickname;
                GlobalVar.userRegPhoneNum = user.PhoneNumber;
                GlobalVar.userRegMobieNum = user.MobilePhone;
                //保存注册到本地的用户信息
                GlobalVar.SavedUserInfo.UserName = user.UserName;
                GlobalVar.SavedUserInfo.Password = user.Password;
                GlobalVar.SavedUserInfo.UserNickName = user.Nickname;
                // The saved record keeps the name and password but turns off remember-login.
                GlobalVar.SavedUserInfo.RememberLogin = false;
                SaveUserInfoManager.SaveUserInfo(GlobalVar.SavedUserInfo);

                StringBuilder html = new StringBuilder();
                // The SynLogin result is placed into an HTML body unchanged and rendered in the
                // hidden browser, so any markup or script in it runs there.
                html.AppendFormat("<html><body>{0}</body></html>", UserRequest.SynLogin(user.UserName, user.Password));
                this.webBrowerLogin.NavigateToString(html.ToString());
                // The load handler is attached on each successful registration, so the result
                // panel and UpdateRegisterInfo follow the page load.
                this.webBrowerLogin.LoadCompleted += new LoadCompletedEventHandler(this.webBrowerLogin_LoadCompleted);
                // resInfo is empty on this path, so the event reports success with an empty error
                // string.
                OnRegistCompleted(true, resInfo);
            }
            else
            {
                this._isEnableKeyboard = true;
                btnRegist.IsEnabled = true;
                EnableTextBox(true);
            }
        }

        //通过隐藏的webBrowser将用户信息同步到统一认证系统
        private void webBrowerLogin_LoadCompleted(object sender, NavigationEventArgs e)
        {
            ClientLog.Log.Info("show regist result info excute");
            // The registration panel is hidden and the success panel shown before the extra info
            // is sent, so the user sees success whatever UpdateRegisterInfo returns.
            NoticeProxy.GetInstance().ShowRegistPanel(false);
            NoticeProxy.GetInstance().ShowRegistResInfo(true,string.Empty);
            ClientLog.Log.Info("show regist result info excute success");
            ClientLog.Log.Info("RegisterUser, UpdateRegisterInfo start-----------");
            // The update is skipped only when the user name, full name and mobile number are all
            // empty; the landline number alone does not prevent the skip.
            if (string.IsNullOrEmpty(GlobalVar.UserInfo.UserName) && string.IsNullOrEmpty(GlobalVar.userRegFullName) && string.IsNullOrEmpty(GlobalVar.userRegMobieNum))
            {
                return;
            }
            // GlobalVar.UserInfo here holds whichever value was assigned last: the user from
            // RegistUser or the UserRequest.Login result from OnRegistCompleted.
            bool res = UserRequest.UpdateRegisterInfo(GlobalVar.UserInfo.UserName, GlobalVar.userRegFullName, GlobalVar.userRegMobieNum, GlobalVar.userRegPhoneNum);
            if (res)
            {
                ClientLog.Log.Info("RegisterUser, UpdateRegisterInfo res = true");
            }
            else
            {
                ClientLog.Log.Error("RegisterUser, UpdateRegisterInfo res = false");
            }
            ClientLog.Log.Info("RegisterUser, UpdateRegisterInfo end-----------");
        }

        /// <summary>
        /// check 结果完成后通知界面显示结果
        /// </summary>
        /// <param name="isUserName">是否是UserName 的Check</param>
        /// <param name="checkInfo">检查的用户名或者邮箱</param>
        /// <param name="res">用户名或者邮箱是否可用</param>
        private void CheckCompleted(bool isUserName, string checkInfo, string res)
        {
            // CheckCompleted is called from the worker thread, so control access is marshalled to
            // the UI thread. Tag records the trimmed text present when the reply arrives, not the
            // text that was sent; a reply for text that has since changed marks nothing.
            Dispatcher.Invoke(new Action(()=>
                                             {
                                                 txtUserName.Tag = txtUserName.Text.Trim();
                                                 txtEmail.Tag = txtEmail.Text.Trim();
                                             // A null or empty reply means the name or email is
                                             // available; only a non-empty reply is shown, as a
                                             // red message.
                                             if (!string.IsNullOrEmpty(res) && checkInfo == (isUserName ? txtUserName : txtEmail).Text.Trim())
                                             {
                                                 if (isUserName)
                                                 {
                                                     SetTextBoxBorderBrush(txtUserName, true);
                                                     tbUserNameInfo.Text = res;
                                                     SetTextBlockForeground(tbUserNameInfo, true);
                                                 }
                                                 else
                                                 {
                                                     SetTextBoxBorderBrush(txtEmail, true);
                                                     tbEmailInfo.Text = res;
                                                     SetTextBlockForeground(tbEmailInfo, true);
                                                 }
                                             }
                                             }));

        }

        /// <summary>
        ///  检查Email和Email是否可用
        /// </summary>
        /// <param name="isUserName"></param>
        /// <param name="checkInfo">检查的用户名或者邮箱</param>
        private void CheckUserNameOrEmail(bool isUserName, string checkInfo)
        {
            // A new thread is started for every lost focus. Replies for earlier and later text can
            // therefore arrive in either order, so each reply carries the text it was asked for.
            Thread checkThread= new Thread(() =>
                                         {
                                              string res = CallServerHandleCheck(isUserName, checkInfo);
                                              CheckCompleted(isUserName, checkInfo, res);
                                         });
            checkThread.Start();
        }

        private string CallServerHandleCheck(bool isUserName, string checkInfo)
        {
            // Both server calls return an empty string when the value is free and message text
            // otherwise; callers rely on that convention.
            return isUserName
                             ? UserRequest.CheckUserName(checkInfo)
                             : UserRequest.CheckEmail(checkInfo);
        }

        /// <summary>
        ///     检查UserName
        /// </summary>
        /// <returns></returns>
        private bool CheckUserName(bool isBtnClick)
        {
            // The length limit counts bytes of the untrimmed text in the system default encoding,
            // while the pattern is applied to the trimmed text.
            byte[] encodedBytes = Encoding.Default.GetBytes(txtUserName.Text);

            if (encodedBytes.Length <= 12 && encodedBytes.Length >= 4 && IsMatchRules(txtUserName.Text.Trim(), RuleUserName))
            {
                if (isBtnClick)
                {
                    // On submit the server check is synchronous and its message is not displayed;
                    // a non-empty reply just makes the form fail validation.
                    if (string.IsNullOrEmpty(CallServerHandleCheck(true,txtUserName.Text.Trim())))
                    {
                        return true;
                    }
                    else
                        return false;
                }
                else
                {
                    // On lost focus the box is cleared to normal at once and the server result
                    // arrives later through CheckCompleted, so true here means only that the local
                    // rules passed.
                    SetTextBoxBorderBrush(txtUserName, false);
                    tbUserNameInfo.Text = "";
                    SetTextBlockForeground(tbUserNameInfo, false);
                    CheckUserNameOrEmail(true, txtUserName.Text.Trim());
                    return true;
                }
            }
            else
            {
                SetTextBoxBorderBrush(txtUserName, true);

                // Example: "ab" is 2 bytes and gets the "less than 4" message; a name of 4 to 12
                // bytes that fails the pattern gets the special-character message.
                if (encodedBytes.Length < 4)
                {
                    tbUserNameInfo.Text = "  用户名小于 4 个字符";
                }
                else if (encodedBytes.Length > 12)
                {
                    tbUserNameInfo.Text = "  用户名大于 12 个字符（注:1个汉字为2个字符）";
                }
                else
                {
                    tbUserNameInfo.Text = "  含有特殊字符";
                }

                SetTextBlockForeground(tbUserNameInfo, true);
                return false;
            }
        }

        /// <summary>
        ///     检查密码栏
        /// </summary>
        /// <returns></returns>
        private bool CheckPassword(bool isRePwdCall)
        {
            // PasswordBox is not a TextBox, so its border is set directly instead of through
            // SetTextBoxBorderBrush.
            if (txtPassword.Password.Length < 4)
            {
                txtPassword.BorderBrush = Brushes.Red;
                tbPwdInfo.Text = txtPassword.Password.Length == 0 ? "  请输入密码(仅允许：字母，数字，下划线)" : "  密码不能少于4位";

                SetTextBlockForeground(tbPwdInfo, true);
                return false;
            }
            // The pattern requires 4 to 16 letters, digits or underscores; a space or any other
            // symbol fails, so the Trim in BtnRegistClick never changes a valid password.
            if (!IsMatchRules(txtPassword.Password, RuleUserPwd))
            {
                txtPassword.BorderBrush = Brushes.Red;
                tbPwdInfo.Text = "  您输入的密码不符合规则";
                SetTextBlockForeground(tbPwdInfo, true);
                return false;
            }
            else
            {
                txtPassword.BorderBrush = _brushNormal;
                tbPwdInfo.Text = "";
                SetTextBlockForeground(tbPwdInfo, false);
                //如果密码栏和密码确认栏有密码，则需要判断确认密码是否验证通过
                if (!string.IsNullOrEmpty(txtRePassword.Password))
                {
                    // The isRePwdCall flag stops the two checks from calling each other endlessly:
                    // CheckRePassword(false) calls CheckPassword(true), which does not call back.
                    if (!isRePwdCall && !CheckRePassword(true))
                        return false;
                }

                return true;
            }
        }

        /// <summary>
        ///     检查确认密码栏
        /// </summary>
        /// <returns></returns>
        private bool CheckRePassword(bool isPwdCall)
        {
            // The main password is checked again only to refresh its own message; its result does
            // not affect the return value here.
            if (!isPwdCall)
                CheckPassword(true);
            if (string.IsNullOrEmpty(txtRePassword.Password))
            {
                txtRePassword.BorderBrush = Brushes.Red;
                tbRePwdInfo.Text = "  请输入密码(仅允许：字母，数字，下划线)";

                SetTextBlockForeground(tbRePwdInfo, true);
                return false;
            }
            // The comparison is exact and untrimmed, so a confirm value that differs only by a
            // space does not match.
            if (txtRePassword.Password != txtPassword.Password)
            {
                txtRePassword.BorderBrush = Brushes.Red;
                tbRePwdInfo.Text = "  两次输入的密码不一致";

                SetTextBlockForeground(tbRePwdInfo, true);
                return false;
            }
            else
            {

                txtRePassword.BorderBrush = _brushNormal;
                tbRePwdInfo.Text = "";
                SetTextBlockForeground(tbRePwdInfo, false);
                return true;
            }
        }

        /// <summary>
        ///     检查Email
        /// </summary>
        /// <returns></returns>
        private bool CheckEmail(bool isBtnClick)
        {
            if (IsMatchRules(txtEmail.Text.Trim(), RuleEmail))
            {
                if (isBtnClick)
                {
                    // As with the user name, the submit path asks the server synchronously and
                    // fails quietly when the reply is not empty.
                    if (string.IsNullOrEmpty(CallServerHandleCheck(false, txtEmail.Text.Trim())))
                    {
                        return true;
                    }
                    else
                        return false;
                }
                else
                {
                    SetTextBoxBorderBrush(txtEmail, false);
                    tbEmailInfo.Text = "";
                    SetTextBlockForeground(tbEmailInfo, false);

                    CheckUserNameOrEmail(false, txtEmail.Text.Trim());

                    return true;
                }
            }
            else
            {
                SetTextBoxBorderBrush(txtEmail, true);
                // The empty-field message is chosen from the untrimmed length, so an email of only
                // spaces gets "invalid" instead of "please enter".
                tbEmailInfo.Text = txtEmail.Text.Length == 0 ? "  请输入邮箱地址" : "  Email 地址无效";

                SetTextBlockForeground(tbEmailInfo, true);
                return false;
            }
        }

        /// <summary>
        /// 检查Fullname信息
        /// </summary>
        /// <returns></returns>
        private bool CheckFullName()
        {
            // The full name is optional; empty or all-space input passes without a message.
            tbFullNameInfo.Text = "";
            if (txtFullName.Text.Trim() == "")
            {
                SetTextBoxBorderBrush(txtFullName, false);
                return true;
            }
            else if (IsMatchRules(txtFullName.Text.Trim(), RuleFullName))
            {
                SetTextBoxBorderBrush(txtFullName, false);
                tbFullNameInfo.Text = "";
                SetTextBlockForeground(tbFullNameInfo, false);
                return true;
            }
            else
            {
                SetTextBoxBorderBrush(txtFullName, true);
                tbFullNameInfo.Text = "  输入了不符合要求的字符，请修改";
                SetTextBlockForeground(tbFullNameInfo, true);
                return false;
            }
        }

        /// <summary>
        ///  检查手机号码
        /// </summary>
        /// <returns></returns>
        private bool CheckPhoneNum()
        {
            tbPhoneNumInfo.Text = "";
            // The phone number is optional as well; empty input passes, and BtnRegistClick then
            // stores it as an empty mobile number.
            if (txtPhoneNum.Text.Trim() == "")
            {
                SetTextBoxBorderBrush(txtPhoneNum, false);
                return true;
            }
            else if (IsMatchRules(txtPhoneNum.Text.Trim(), RulePhoneNum) || IsMatchRules(txtPhoneNum.Text.Trim(), RuleMobileNum))
            {
                SetTextBoxBorderBrush(txtPhoneNum, false);
                tbPhoneNumInfo.Text = "";
                SetTextBlockForeground(tbPhoneNumInfo, false);
                return true;
            }
            else
            {
                SetTextBoxBorderBrush(txtPhoneNum, true);
                tbPhoneNumInfo.Text = "  对不起，请输入合法联系电话";
                SetTextBlockForeground(tbPhoneNumInfo, true);
                return false;
            }
        }

        /// <summary>
        ///     检查注册信息
        /// </summary>
        /// <returns></returns>
        private bool CheckRegistInfo(bool isBtnClick)
        {
            // Every check runs instead of stopping at the first failure, so each field shows its
            // own message; with isBtnClick true, the user name and email checks also call the
            // server.
            bool isReg = CheckUserName(isBtnClick);

            if (!CheckPassword(false))
                isReg = false;
            if (!CheckRePassword(false))
                isReg = false;
            if (!CheckEmail(isBtnClick))
                isReg = false;
            if (!CheckFullName())
                isReg = false;
            if (!CheckPhoneNum())
                isReg = false;
            return isReg;
        }

        /// <summary>
        ///     规则匹配结果
        /// </summary>
        /// <param name="info"></param>
        /// <param name="rules"></param>
        /// <returns></returns>
        private static bool IsMatchRules(string info, string rules)
        {
            // A new Regex is built from the pattern on each call, and IsMatch throws if info is
            // null.
            return new Regex(rules).IsMatch(info);
        }

        /// <summary>
        ///     设置BorderBrush
        /// </summary>
        /// <param name="tb"></param>
        /// <param name="isRedBorder"></param>
        private void SetTextBoxBorderBrush(TextBox tb, bool isRedBorder)
        {
            // Restoring uses the brush captured at load; before Loaded runs it is null, which
            // clears the brush.
            tb.BorderBrush = isRedBorder ? Brushes.Red : _brushNormal;
        }

        /// <summary>
        ///     设置前景色为红色或恢复指定颜色
        /// </summary>
        /// <param name="tb"></param>
        /// <param name="isRedColor"></param>
        private void SetTextBlockForeground(TextBlock tb, bool isRedColor)
        {
            // Text colour is restored with the same border brush, so normal messages take the
            // colour of the user name box's default border.
            tb.Foreground = isRedColor ? Brushes.Red : _brushNormal;
        }

        private void IsEnableRegistBtn(bool isEnable)
        {
            btnRegist.IsEnabled = isEnable;
        }

        /// <summary>
        /// CapsLock键按下，检测控件是否获取焦点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UcRegisterUser_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            //鼠标单击,判断控件是否获取焦点，获取焦点设置大小写提示
            if (e.Key == Key.Capital)
            {
                // Only the Caps Lock key itself re-reads the toggle state; any other key pressed
                // inside a password box hides the tip.
                if (System.Windows.Forms.Control.IsKeyLocked(System.Windows.Forms.Keys.Capital))
                {
                    //已大写
                    CapsLockShow(true);
                }
                else
                {
                    //未大写
                    CapsLockShow(false);
                }
            }
            else
            {
                CapsLockShow(false);
            }

        }

        /// <summary>
        /// 显示大小写提示信息
        /// </summary>
        /// <param name="show"></param>
        private void CapsLockShow(bool show)
        {
            if (show)
            {
                // The tip is shown only beside the box that currently has focus; hiding clears
                // both tips.
                if (txtPassword.IsFocused)
                {
                    TipPwd.Visibility = Visibility.Visible;
                }
                else if (txtRePassword.IsFocused)
                {
                    TipRePwd.Visibility = Visibility.Visible;
                }
            }
            else
            {
                TipPwd.Visibility = Visibility.Hidden;
                TipRePwd.Visibility = Visibility.Hidden;
            }
        }
    }

    /// <summary>
    /// 自定义注册成功事件参数
    /// </summary>
    public class RegistCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// Plain backing fields; the class only carries the result and error text from
        /// OnRegistCompleted to RegistCompleted subscribers.
        /// </summary>
        private bool result;
        /// <summary>
        /// true:成功
        /// false：失败
        /// </summary>
        public bool Result
        {
            get
            {
                return result;
            }
            set
            {
                result = value;
            }
        }
        private string errorInfo;
        /// <summary>
        /// 错误信息，成功的时候返回空
        /// </summary>
        public string ErrorInfo
        {
            get
            {
                return errorInfo;
                
            }
            set
            {
                errorInfo = value;
            }
        }

    }
}
