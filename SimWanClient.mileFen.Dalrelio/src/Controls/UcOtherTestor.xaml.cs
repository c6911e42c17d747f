/*
 * Shows one other user's exam result as a tile: whole-number score, exam time, user name and
 * avatar on a background the caller chooses. InitUcTestor must run before any click, because both
 * the avatar and name handlers read the UserDynamic it stores and open that user's forum link in
 * the browser when one is set.
 */
using System.Windows.Controls;
using System.Windows.Media;
using ElpSimWan.Model;
using SimWanClient.mileFen.Dalrelio.Common;
using System.Windows;
using System.Windows.Input;

namespace SimWanClient.mileFen.Dalrelio.Controls
{
    /// <summary>
    /// UcOtherTestor.xaml 的交互逻辑
    /// </summary>
    public partial class UcOtherTestor : UserControl
    {
        private UserDynamic _userDynamic;
        public UcOtherTestor()
        {
            InitializeComponent();
            this.btnUserName.Click += btnUserName_Click;
            this.imgUserHead.MouseLeftButtonDown+=imgUserHead_MouseLeftButtonDown;
        }

        public void InitUcTestor(UserDynamic userDynamic, string color)
        {
            _userDynamic = userDynamic;
            string score = userDynamic.UserScore;
            // Cuts off the fraction, so 87.5 becomes 87; a score that starts with a dot, such as
            // .5, is kept whole because IndexOf returns 0.
            score = score.IndexOf('.') > 0 ? score.Substring(0, score.IndexOf('.')) : score;
            this.tblkUserScore.Text = string.Format("{0}分", score);
            this.tblkTime.Text = userDynamic.UserExamTime;
            BrushConverter brushConverter = new BrushConverter();
            // 改变背景色
            this.mainGrid.Background = brushConverter.ConvertFromString(color) as Brush;
            // The name is trimmed for both the tag and the tooltip.
            this.btnUserName.Tag = userDynamic.UserName.Trim();
            this.btnUserName.ToolTip = userDynamic.UserName.Trim();
            
            // 加载头像
            var headImg = CommHelper.GetNetPic(userDynamic.UserImg);
            // If no picture comes back, the avatar defined in the XAML stays in place.
            if(headImg!=null)
                this.imgUserHead.Source = headImg;

        }

        private void imgUserHead_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_userDynamic.DiscuzLink != null)
            {
                CommHelper.OpenUrlInBrowser(_userDynamic.DiscuzLink, true, "");
            }
        }
        private void btnUserName_Click(object sender, RoutedEventArgs e)
        {
            if (_userDynamic.DiscuzLink != null)
            {
                CommHelper.OpenUrlInBrowser(_userDynamic.DiscuzLink, true, "");
            }
        }
    }
}
