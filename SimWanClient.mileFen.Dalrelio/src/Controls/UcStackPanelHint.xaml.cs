/*
 * A user control that shows a number on a colored block beside a hint text, with the pair of
 * colors chosen in Initialize.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SimWanClient.mileFen.Dalrelio.Controls
{
    /// <summary>
    /// UcStackPanelHint.xaml 的交互逻辑
    /// </summary>
    public partial class UcStackPanelHint : UserControl
    {
        public UcStackPanelHint()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public void Initialize(string color, string num, string hint)
        {
            System.Windows.Media.BrushConverter brushConverter = new System.Windows.Media.BrushConverter();
            string[] colors;
            // Only the exact lowercase string "black" selects the gray and black pair; any other
            // value, null included, gets the orange pair.
            if (color == "black")
            {
                colors = new string[] { "#FF666666", "#000000" };
            }
            else
            {
                colors = new string[] { "#FFFF9900", "#FFFF6600" };
            }
            // Index 0 fills the number's grid, and index 1 colors the hint text.
            this.gridNum.Background = (Brush)brushConverter.ConvertFromString(colors[0]);
            this.txtHint.Foreground = (Brush)brushConverter.ConvertFromString(colors[1]);
            this.txtNum.Text = num;
            this.txtHint.Text = hint;
        }
    }
}
