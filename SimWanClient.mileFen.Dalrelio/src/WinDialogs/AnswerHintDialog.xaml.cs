/*
 * A window that lists answer hints for the current paper, chosen by exam type when the window is
 * built. For SpeakResponse it shows each line of the first role-play topic's passage as a label
 * and text pair in alternating colors. For SpeakTopic it shows up to five numbered key points from
 * the first retelling topic. Other exam types leave the panel empty. Both close buttons call
 * closeDialog, and unloading calls UnloadDialog once, then closeDialog.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using ElpSimWan.Model.PaperInfos;
using SimWanClient.mileFen.Dalrelio.Common;
using SimWanClient.mileFen.Dalrelio.Controls;
using SimWanClient.mileFen.Dalrelio.Notice;


namespace SimWanClient.mileFen.Dalrelio.WinDialogs
{
    /// <summary>
    /// AnswerHintDialog.xaml 的交互逻辑
    /// </summary>
    public partial class AnswerHintDialog : Window
    {
        /// <summary>
        /// 提示控件
        /// </summary>
        private UcStackPanelHint _ucPanelHint = null;
        /// <summary>
        /// 提示数据
        /// </summary>
        private TopicInfo _hintInfo = null;
        /// <summary>
        /// Set by the owner; both close buttons call it and so does Unloaded, because this window
        /// never closes itself.
        /// </summary>
        public Action closeDialog;
        /// <summary>
        /// 系统关闭，外部调用此方法
        /// </summary>
        public Action UnloadDialog;
        /// <summary>
        /// Holds the number of passage lines or key points that Initialize works from.
        /// </summary>
        private int length;
        public AnswerHintDialog()
        {
            InitializeComponent();
            InitEvents();
            Initialize();
        }

        #region EventHandler
        private void InitEvents()
        {
            //dialog
            lblTitle.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(lblTitle_MouseLeftButtonDown);
            // The title-bar close button and the panel's close button share one handler.
            btnClose.Click += new RoutedEventHandler(btnCloseHint_Click);
            //panel
            btnCloseHint.Click += new RoutedEventHandler(btnCloseHint_Click);
            this.Unloaded += AnswerHintDialog_Unloaded;
        }

        void AnswerHintDialog_Unloaded(object sender, RoutedEventArgs e)
        {
            // UnloadDialog is cleared after it runs, so a later Unloaded does not call it again.
            if (UnloadDialog != null)
            {
                UnloadDialog();
                UnloadDialog = null;
            }
            if (closeDialog != null)
            {
                closeDialog();
            }
        }
        private void Initialize()
        {
            switch (GlobalVar.CurrentRecord.CurrentExamType)
            {
                #region 角色扮演
                case ExamType.SpeakResponse:
                    {
                        _hintInfo = GlobalVar.CurrentRecord.CurrentPaper.RolePlays.TopicInfos[0];
                        // The passage is split on CRLF and empty lines are dropped, so each hint
                        // is one non-empty line.
                        string[] hints = _hintInfo.OrignalPassage.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                        length = hints.Length;
                        string color = string.Empty;
                        for (int i = 0; i < length; i++)
                        {
                            if (i % 2 == 0)
                            {
                                color = "black";
                            }
                            else
                            {
                                color = "yellow";
                            }
                            // Text before the first ":" becomes the label and the next piece
                            // becomes the content. For "A: b: c" the content is " b", and anything
                            // after a second colon is not shown.
                            string[] message = hints[i].Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
                            _ucPanelHint = new UcStackPanelHint();
                            _ucPanelHint.Initialize(color, message[0], message[1]);
                            panelHint.Children.Add(_ucPanelHint);
                        }
                    }
                    break;
                #endregion
                #region 和前面的话题谈话
                case ExamType.SpeakTopic:
                    {
                        _hintInfo = GlobalVar.CurrentRecord.CurrentPaper.Retelling.TopicInfos[0];
                        length = _hintInfo.KeyPoint.Count;//关键点个数
                        // With fewer than ten key points, at most the first five are shown: 7
                        // points show 5 and 3 points show 3.
                        if (length < 10)
                        {
                            length = length < 5 ? length : 5;
                            for (int i = 0; i < length; ++i)
                            {
                                //关键点内容
                                string hintStr = _hintInfo.KeyPoint[i].Substring(_hintInfo.KeyPoint[i].IndexOf('.') + 1);
                                _ucPanelHint = new UcStackPanelHint();
                                _ucPanelHint.Initialize("yellow", (i + 1).ToString(), hintStr);
                                panelHint.Children.Add(_ucPanelHint);

                            }
                        }
                        else//两行5行，每行分为左右两列
                        {
                            int j = 1;
                            // With ten or more points, i advances twice per pass, so points 0, 2,
                            // 4, 6 and 8 are shown, numbered 1 to 5. Points after the tenth are
                            // ignored.
                            for (int i = 0; i < 10; ++i)
                            {
                                //关键点内容
                                string hintStr = _hintInfo.KeyPoint[i].Substring(_hintInfo.KeyPoint[i].IndexOf('.') + 1);
                                _ucPanelHint = new UcStackPanelHint();
                                _ucPanelHint.Initialize("yellow", (j++).ToString(), hintStr);
                                panelHint.Children.Add(_ucPanelHint);
                                i++;
                            }

                        }
                    }
                    break;
                #endregion

                    }
        }

        private void btnCloseHint_Click(object sender, RoutedEventArgs e)
        {
            if (closeDialog != null)
            {
                closeDialog();
            }
        }

        private void lblTitle_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Lets the user move the window by dragging its title label.
            this.DragMove();
        }
        #endregion
    }
}
