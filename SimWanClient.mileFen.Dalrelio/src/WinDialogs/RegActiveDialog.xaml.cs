/*
 * A product-activation window. On load, a worker thread reads the machine code and checks whether
 * the logged-in user's stored machine record matches it and has an activation code. If it does,
 * the four serial boxes are filled and locked, and the button becomes a confirm button that closes
 * the window. Otherwise the user types a four-part alphanumeric serial, and the button starts
 * another thread that sends the serial, user name and machine code through
 * UserRequest.AddMachineCode. All UI updates from the workers are marshalled back through
 * Dispatcher.Invoke. The window refuses to close unless one of its buttons has set isClose.
 */
namespace SimWanClient.mileFen.Dalrelio.WinDialogs
{
    using ElpSimWan.Model;
    using SimWanClient.mileFen.Dalrelio.Common;
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Net;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// RegActiveDialog.xaml 的交互逻辑
    /// </summary>
    public partial class RegActiveDialog : Window
    {
        #region members
        /// <summary>
        /// Last accepted text of each serial box, keyed by the box's TabIndex, so that an edit the
        /// handler rejects can be rolled back.
        /// </summary>
        private Hashtable _storeText;
        /// <summary>
        /// Compared in the TextChanged handler with the dash-joined serial to decide whether to
        /// enable the activate button.
        /// </summary>
        private string _storeNum = string.Empty;
        /// <summary>
        /// Set on the UI thread once activation is confirmed; it switches btnActive_Click from
        /// starting activation to closing the window.
        /// </summary>
        bool _isActived = false;
        /// <summary>
        /// Guard read by the Closing handler. Only the close and confirm buttons set it to true, so
        /// every other close request is cancelled.
        /// </summary>
        bool isClose;
        /// <summary>
        /// Filled by LoadedThread and reused by Activing, which looks it up again if it is still
        /// empty.
        /// </summary>
        private string _machineCode = string.Empty;
        #endregion

        #region constructors
        public RegActiveDialog()
        {
            InitializeComponent();
            InitEvents();
        }

        #endregion

        #region private methods
        private void InitEvents()
        {
            this.Closing += new CancelEventHandler(RegActiveDialog_Closing);
            this.btnActive.Click += new RoutedEventHandler(btnActive_Click);
            this.btnClosePopForm.Click += new RoutedEventHandler(btnClosePopForm_Click);
            // All four boxes share one handler, which tells them apart by sender and TabIndex.
            this.txtSerialNum1.TextChanged += new TextChangedEventHandler(txtSerialNum_TextChanged);
            this.txtSerialNum2.TextChanged += new TextChangedEventHandler(txtSerialNum_TextChanged);
            this.txtSerialNum3.TextChanged += new TextChangedEventHandler(txtSerialNum_TextChanged);
            this.txtSerialNum4.TextChanged += new TextChangedEventHandler(txtSerialNum_TextChanged);
            this.Loaded += new RoutedEventHandler(MainWindow_Loaded);

            this.txtSerialNum1.Focus();
            _storeText = new Hashtable();
        }

        private void RegActiveDialog_Closing(object sender, CancelEventArgs e)
        {
            // Cancels any close request while isClose is false, including the title-bar close
            // button and Alt+F4.
            if (!isClose)
                e.Cancel = true;
        }

        private void btnClosePopForm_Click(object sender, RoutedEventArgs e)
        {
            isClose = true;
            Close();
        }

        #region loaded & init


        #region loaded
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            isClose = false;
            tbkNotice.Text = "请在联网状态下输入序列号激活产品。";
            // Kept disabled until the background check decides which state to show.
            btnActive.IsEnabled = false;
            // The machine-code lookup runs off the UI thread so the window can render while it is
            // in progress.
            new Thread(new ThreadStart(LoadedThread)).Start();
        }
        #endregion

        #region LoadedThread
        private void LoadedThread()
        {
            // Runs on the worker thread; every UI change below goes through Dispatcher.Invoke.
            this._machineCode = CommHelper.GetMachineCode();

            // Counts as activated only when all of these hold: the user and their machine record
            // exist, the local machine code is non-empty and equals the stored one, and a stored
            // activation code is present.
            if ((GlobalVar.UserInfo != null)
                && (GlobalVar.UserInfo.UserMachine != null)
                && (!string.IsNullOrEmpty(_machineCode))
                && (GlobalVar.UserInfo.UserMachine.MachineCode == _machineCode) //机器码一致
                && (!string.IsNullOrEmpty(GlobalVar.UserInfo.UserMachine.ActiveCode)) //激活码不为空
                )
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    _isActived = true;

                    ClientLog.Log.Info(string.Format("LoadedThread: actived normal."));

                    tbkStatus.Text = "您已经成功激活，可以正常使用！";
                    tbkStatus.Foreground = new SolidColorBrush(Colors.Green);
                    // The stored serial must split into at least four dash-separated parts, e.g.
                    // "AB12CD-EF34GH-IJ56KL-MN78OP" gives four six-character parts. Setting each
                    // box fires txtSerialNum_TextChanged, which records the part in _storeText.
                    string[] nums = GlobalVar.UserInfo.UserMachine.SerialNumber.Split(new string[] { "-" }, StringSplitOptions.RemoveEmptyEntries);
                    txtSerialNum1.Text = nums[0];
                    txtSerialNum2.Text = nums[1];
                    txtSerialNum3.Text = nums[2];
                    txtSerialNum4.Text = nums[3];
                    // Called after the boxes are filled so that its locked boxes and confirm
                    // button override what the TextChanged events set.
                    ShowActived();
                }));
            }

            else
                this.Dispatcher.Invoke(new Action(() =>
                {
                    ClientLog.Log.Info(string.Format("LoadedThread: not actived."));
                    // Unlocks the boxes for input; the button stays disabled until a box's text
                    // changes.
                    ShowNotActive();
                }));
        }
        #endregion

        #region activing
        /// <summary>
        /// 激活线程
        /// </summary>
        private void Activing()
        {
            bool addResult = false;
            string actErrDesc = string.Empty;

            // LoadedThread may have left this empty, so one more lookup is tried before sending.
            if (string.IsNullOrEmpty(this._machineCode))
            {
                this._machineCode = CommHelper.GetMachineCode();
                if (string.IsNullOrEmpty(this._machineCode))
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        ShowErrorInfo("激活失败，无法获取本机机器码！");
                        ShowNotActive();
                    }));
                }
            }

            try
            {
                string num1 = string.Empty;
                string num2 = string.Empty;
                string num3 = string.Empty;
                string num4 = string.Empty;
                // The text boxes belong to the UI thread, so they are read inside a synchronous
                // Invoke into locals that the lambda captures.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    num1 = this.txtSerialNum1.Text.Trim();
                    num2 = this.txtSerialNum2.Text.Trim();
                    num3 = this.txtSerialNum3.Text.Trim();
                    num4 = this.txtSerialNum4.Text.Trim();
                }));

                #region 验证序列号输入
                // All four boxes empty and some boxes empty get different messages; only a fully
                // filled serial is sent.
                if (string.IsNullOrEmpty(num1) && string.IsNullOrEmpty(num2) && string.IsNullOrEmpty(num3) && string.IsNullOrEmpty(num4))
                {
                    actErrDesc = "请输入序列号！";
                }
                else if (string.IsNullOrEmpty(num1) || string.IsNullOrEmpty(num2) || string.IsNullOrEmpty(num3) || string.IsNullOrEmpty(num4))
                {
                    actErrDesc = "请输入完整的序列号！";
                }
                else
                #endregion
                {
                    // Rejoins the parts with dashes, the same form that LoadedThread splits.
                    string snum = string.Format("{0}-{1}-{2}-{3}", num1, num2, num3, num4);
                    User tempUser = GlobalVar.UserInfo;
                    // Reuses the existing machine record or creates one, attaches it to tempUser,
                    // then fills in the serial, user name and machine code before sending.
                    UserMachine userMachine = GlobalVar.UserInfo.UserMachine ?? new UserMachine();
                    tempUser.UserMachine = userMachine;
                    userMachine.UserName = GlobalVar.UserInfo.UserName;
                    userMachine.SerialNumber = snum;
                    userMachine.MachineCode = this._machineCode;
                    // On failure, the service's message comes back through actErrDesc and is shown
                    // by the finally block.
                    addResult = UserRequest.AddMachineCode(userMachine, out actErrDesc);
                }
            }
            #region catch
            catch (System.Net.WebException)
            {
                // A WebException gets a network-specific message and any other exception a generic
                // one; neither is rethrown, so finally always reports the outcome.
                actErrDesc = "激活失败，检查您的网络连接是否正常！";
            }
            catch (Exception)
            {
                actErrDesc = "激活失败！";
            }
            #endregion
            #region finally
            finally
            {
                // addResult is true only when AddMachineCode returned success. Either way, exactly
                // one of the two UI updates below runs per attempt.
                if (addResult)
                {
                    ClientLog.Log.Info("Activing: active success!");

                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this._isActived = true;
                        tbkStatus.Text = "您已经成功激活，可以正常使用！";
                        tbkStatus.Foreground = new SolidColorBrush(Colors.Green);
                        ShowActived();
                    }));
                }
                else
                {
                    ClientLog.Log.Info("Activing: active failed!");
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this._isActived = false;
                        ClientLog.Log.Error(actErrDesc);
                        // The full message is logged, but the status line is shortened: a
                        // 45-character message shows its first 30 characters followed by "...".
                        if (actErrDesc.Length > 30)
                            actErrDesc = actErrDesc.Substring(0, 30) + "...";
                        ShowErrorInfo(actErrDesc);
                        ShowNotActive();
                    }));
                }
            }
            #endregion
        }
        #endregion

        #region ui
        /// <summary>
        /// Locks all input while the request is in flight; the finally block in Activing then
        /// unlocks it or switches to the activated state.
        /// </summary>
        private void ShowActiving()
        {
            this.txtSerialNum1.IsEnabled = false;
            this.txtSerialNum2.IsEnabled = false;
            this.txtSerialNum3.IsEnabled = false;
            this.txtSerialNum4.IsEnabled = false;
            this.btnActive.IsEnabled = false;
        }

        /// <summary>
        /// The button stays enabled because, with _isActived set, clicking it closes the window.
        /// </summary>
        private void ShowActived()
        {
            this.txtSerialNum1.IsEnabled = false;
            this.txtSerialNum2.IsEnabled = false;
            this.txtSerialNum3.IsEnabled = false;
            this.txtSerialNum4.IsEnabled = false;
            this.btnActive.IsEnabled = true;
            this.btnActive.Content = "确  定";
        }

        /// <summary>
        /// The button stays disabled until a text change in one of the boxes enables it again.
        /// </summary>
        private void ShowNotActive()
        {
            this.txtSerialNum1.IsEnabled = true;
            this.txtSerialNum2.IsEnabled = true;
            this.txtSerialNum3.IsEnabled = true;
            this.txtSerialNum4.IsEnabled = true;
            this.btnActive.IsEnabled = false;
            this.btnActive.Content = "激  活";
        }

        void ShowErrorInfo(string error)
        {
            this.tbkStatus.Text = error;
            this.tbkStatus.Foreground = new SolidColorBrush(Colors.Red);
        }
        #endregion

        #endregion

        #region txt event
        /// <summary>
        /// Keeps each box alphanumeric by rolling it back to its last accepted text, moves focus to
        /// the next box when one reaches six characters, and enables the activate button.
        /// </summary>
        private void txtSerialNum_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                TextBox txt = sender as TextBox;
                string sctxt = txt.Text.Trim();

                // The text is trimmed before the check, so surrounding spaces pass and an empty
                // box is accepted and stored. For example, typing "AB1-" over a stored "AB1"
                // restores "AB1" with the caret at its end.
                if (!string.IsNullOrEmpty(sctxt) && !Regex.IsMatch(sctxt, @"^[a-zA-Z0-9]+$"))
                {
                    if (_storeText[txt.TabIndex] != null)
                    {
                        // Assigning Text here fires TextChanged again, now with valid text, which
                        // passes the check and is stored again.
                        txt.Text = _storeText[txt.TabIndex].ToString();
                        txt.SelectionStart = _storeText[txt.TabIndex].ToString().Length;
                    }
                    else
                    {
                        txt.Text = string.Empty;
                    }
                    return;
                }

                _storeText[txt.TabIndex] = sctxt;

                // Focus moves to the box whose TabIndex is one higher, so the boxes need
                // consecutive TabIndex values inside pnlSerialNum; the last box finds no next box
                // and keeps focus.
                if (sctxt.Length == 6)
                {
                    foreach (object c in pnlSerialNum.Children)
                    {
                        if (c is TextBox)
                        {
                            if (((TextBox)c).TabIndex == txt.TabIndex + 1)
                            {
                                ((TextBox)c).Focus();
                            }
                        }
                    }
                }

                // Joins the untrimmed texts, unlike the trimmed values Activing later sends.
                string str = string.Format("{0}-{1}-{2}-{3}", txtSerialNum1.Text, txtSerialNum2.Text, txtSerialNum3.Text, txtSerialNum4.Text);

                if (string.Compare(str, _storeNum) != 0)
                {
                    btnActive.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                ClientLog.Log.Error("txtSerialNum_TextChanged", ex);
            }
        }
        #endregion

        #endregion

        #region btn envet
        /// <summary>
        /// One button serves two roles: it closes the window once activated, otherwise it locks the
        /// inputs and runs Activing on a new thread.
        /// </summary>
        private void btnActive_Click(object sender, RoutedEventArgs e)
        {
            if (_isActived)
            {
                isClose = true;
                this.Close();
            }
            else
            {
                ShowActiving();
                tbkStatus.Text = "正在激活，请稍候...";
                new Thread(new ThreadStart(Activing))
                {

                }.Start();
            }
        }
        #endregion
    }
}
