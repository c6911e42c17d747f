/*
 * A draggable prompt window that reports the user's choice through Action fields the caller sets.
 * Yes invokes showHintDialog and leaves it in place. No and the close button invoke closeDialog
 * and clear it, so it runs at most once. When the window unloads, UnloadDialog is invoked first,
 * then any closeDialog not yet used, and both are cleared.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace SimWanClient.mileFen.Dalrelio.WinDialogs
{
    /// <summary>
    /// 温馨提示窗体
    /// </summary>
    public partial class WarmPromptDialog : Window
    {
        #region 共有属性
        private int length;
        /// <summary>
        /// Any of these may stay null; each is checked before it is invoked.
        /// </summary>
        public Action showHintDialog;
        public Action closeDialog;
        public Action UnloadDialog;
        #endregion

        #region 构造方法
        public WarmPromptDialog()
        {
            InitializeComponent();
            InitEvents();

        }
        #endregion

        #region 初始化事件
        private void InitEvents()
        {
            this.btnYes.Click += new RoutedEventHandler(btnYes_Click);
            this.btnNo.Click += new RoutedEventHandler(btnCloseHint_Click);
            this.btnClose.Click += new RoutedEventHandler(btnCloseHint_Click);
            this.lblTitle.MouseLeftButtonDown += new MouseButtonEventHandler(lblTitle_MouseLeftButtonDown);
            this.Unloaded += new RoutedEventHandler(WarmPromptDialog_Unloaded);
        }
        private void WarmPromptDialog_Unloaded(object sender, RoutedEventArgs e)
        {
            if (this.UnloadDialog != null)
            {
                this.UnloadDialog();
                this.UnloadDialog = null;
            }
            if (this.closeDialog != null)
            {
                this.closeDialog();
                this.closeDialog = null;
            }

        }
        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            if (this.showHintDialog != null)
            {
                this.showHintDialog();
            }
        }
        private void btnCloseHint_Click(object sender, RoutedEventArgs e)
        {
            if (this.closeDialog != null)
            {
                this.closeDialog();
                this.closeDialog = null;
            }
        }
        #endregion

        /// <summary>
        /// DragMove moves the window while the left button is held, so the title acts as the drag
        /// handle.
        /// </summary>
        private void lblTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
    }
}
