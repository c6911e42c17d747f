/*
 * Toggle button that switches a hint mode on and off. Turning it on shows a warm-prompt dialog,
 * from which an answer-hint dialog can be opened. The control hands its private callbacks to each
 * dialog. The dialogs call them to open the hint dialog, to close everything, or to report that
 * they unloaded. An unload drops the cached instance, and the lazy getters build a fresh one on
 * next use.
 */
using SimFramework;
using SimWanClient.mileFen.Dalrelio.WinDialogs;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace SimWanClient.mileFen.Dalrelio.Controls
{
    /// <summary>
    /// UcBtnHint.xaml 的交互逻辑
    /// </summary>
    public partial class UcBtnHint : UserControl
    {
        //打开提示框回调函数
        private Action _showHintBack;
        //关闭提示框回调函数
        private Action _closeBack;

        /// <summary>
        /// Given to the warm dialog; clearing the field makes the WarmDialog getter build a new
        /// instance next time.
        /// </summary>
        private Action _unloadDialog;

        private Action _unloadAnswerHintDialog;

        private AnswerHintDialog _hintDialog;

        private WarmPromptDialog _warmDialog;

        //开启提示关闭提示
        public AnswerHintDialog HintDialog { 
            // Created on first read, and created again after an unload callback or the control's
            // own unload sets the field to null.
            get {
                if (_hintDialog == null) {
                    _hintDialog = new AnswerHintDialog();
                }
                return _hintDialog;
            }
            set { _hintDialog = value; }
        }

        public WarmPromptDialog WarmDialog { 
            get {
                if (_warmDialog == null) {
                    _warmDialog = new WarmPromptDialog();
                }
                return _warmDialog;
            }
            set { _warmDialog = value; }
        }

        //打开提示按钮图标
        private BitmapImage imgOpenHint = new BitmapImage(new Uri("../Images/icon_qpts.png", UriKind.RelativeOrAbsolute));
        //关闭提示按钮图标
        private BitmapImage imgCloseHint = new BitmapImage(new Uri("../Images/icon_jy.png", UriKind.RelativeOrAbsolute));

        //是否是开启提示模式
        private bool isHintMode = false;

        public UcBtnHint()
        {
            InitializeComponent();
            InitEvents();
            Initialize();
        }

        private void InitEvents() 
        {
            this.Unloaded += new RoutedEventHandler(UcBtnHint_Unloaded);
            this.btnHtinSwitch.Click += new RoutedEventHandler(btnHtinSwitch_Click);
        }

        private void Initialize() {
            this._closeBack = new Action(DialogClose);
            this._showHintBack = new Action(ShowHintDialog);
            this._unloadDialog = new Action(UnloadDialog);
            this._unloadAnswerHintDialog = new Action(UnloadAnswerHintDialog);
        }

        private void UnloadDialog() {
            this._warmDialog = null;
        }

        private void UnloadAnswerHintDialog() {
            this._hintDialog = null;
        }

        /// <summary>
        /// BtnStyleChange must run before the mode flips, because it picks the label from the
        /// current mode. The hint dialog is checked through its field so closing does not construct
        /// one that was never shown.
        /// </summary>
        private void DialogClose()
        {
            BtnStyleChange();
            this.isHintMode = !this.isHintMode;
            WarmDialog.Hide();
            if (_hintDialog != null)
            {
                HintDialog.Hide();
            }
        }

        private void BtnStyleChange()
        {
            // In hint mode the button offers to turn hints back on; otherwise it offers to turn
            // them off. For example, leaving normal mode shows the close-hint label and icon.
            if (isHintMode)
            {
                this.btnHtinSwitch.Tag = "开启提示";
                this.imgHint.Source = this.imgOpenHint;
            }
            else
            {
                this.btnHtinSwitch.Tag = "关闭提示";
                this.imgHint.Source = this.imgCloseHint;
            }
        }

        //显示提示框
        private void ShowHintDialog()
        {
            WarmDialog.Hide();
            // Callbacks are set again before every Show, because the dialog may be a new instance
            // after an unload.
            this.HintDialog.closeDialog = _closeBack;
            this.HintDialog.UnloadDialog = _unloadAnswerHintDialog;
            this.HintDialog.Show();
        }

        private void UcBtnHint_Unloaded(object sender, RoutedEventArgs e)
        {
            // Leaving the view in hint mode closes both dialogs first, then both cached instances
            // are dropped.
            if (this.isHintMode)
            {
                DialogClose();
            }
            this._hintDialog = null;
            this._warmDialog = null;
        }

        private void btnHtinSwitch_Click(object sender, RoutedEventArgs e)
        {
            if (this.isHintMode)
            {
                DialogClose();
            }
            else
            {
                // Entering hint mode shows the warm dialog first; its callbacks then either open
                // the hint dialog or close everything.
                this.WarmDialog.showHintDialog = _showHintBack;
                this.WarmDialog.closeDialog = _closeBack;
                this.WarmDialog.UnloadDialog = _unloadDialog;
                this.WarmDialog.Show();
                BtnStyleChange();
                this.isHintMode = !this.isHintMode;
            }
        }

    }
}
