/*
 * Button for one topic type: it shows ContentStr, widens itself for long labels once loaded, and
 * on click raises ButtonClickEvent carrying its TopicTypeStr so the owner can tell which type was
 * chosen. SetBlueBtnStyle and ResetQuesTypeBtnStyle switch a given button between the highlighted
 * and normal look.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SimWanClient.mileFen.Dalrelio.Controls
{
    public partial class UcTopicTypeButton : UserControl
    {
        #region 图形界面相关的样式
        /// <summary>
        /// Both styles are looked up in application resources when the control is constructed, so
        /// those resource keys must already exist.
        /// </summary>
        private readonly Style _blueStyle = (Style)Application.Current.Resources["blue_btn"];
        private readonly Style _lightBlueStyle = (Style)Application.Current.Resources["shallblue_btn"];
        #endregion
        #region 成员
        public string ContentStr { get; set; }
        public string TopicTypeStr { get; set; }
        #endregion
        #region 事件

        public event EventHandler<ButtonClickArgs> ButtonClickEvent;
        #endregion

        #region 构造函数

        public UcTopicTypeButton()
        {
            InitializeComponent();
            this.Loaded += UcTopicTypeButton_Loaded;
            this.btnType.Click += BtnType_Click;
        }

        #endregion

        #region 使得自身处于正反颜色选择状态

        /// <summary>
        /// Acts on the button passed in, not necessarily this one, so one instance can restyle
        /// another.
        /// </summary>
        public void SetBlueBtnStyle(UcTopicTypeButton ucButon)
        {
            ucButon.btnType.Style = _blueStyle;
            ucButon.btnType.Foreground = Brushes.White;
        }

        public void ResetQuesTypeBtnStyle(UcTopicTypeButton ucButon)
        {
            ucButon.btnType.Style = _lightBlueStyle;
            ucButon.btnType.Foreground = Brushes.Black;
        }

        #endregion

        #region 控件事件
        private void UcTopicTypeButton_Loaded(object sender, RoutedEventArgs e)
        {
            // Labels longer than four characters add 20 units of width per extra character: six
            // characters add 40. ContentStr must be set before the control loads.
            if (ContentStr.Length > 4)
            {
                this.btnType.Width += (ContentStr.Length - 4) * 20;
            }
            this.btnType.Content = ContentStr;
        }

        private void BtnType_Click(object sender, RoutedEventArgs e)
        {
            
            ButtonClickArgs param = new ButtonClickArgs(this.TopicTypeStr);
            // Raised only when there is a subscriber; the sender is this control.
            if (ButtonClickEvent != null)
                ButtonClickEvent(this, param);
        }
        #endregion
    }
    public class ButtonClickArgs : RoutedEventArgs
    {
        public ButtonClickArgs(string topicTypeStr)
        {
            this.TopicTypeStr = topicTypeStr;
        }

        public string TopicTypeStr { get; set; }
    }
}
