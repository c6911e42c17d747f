/*
 * User control that shows a title and content text; the constructor builds the XAML elements, then
 * InitUcComment fills them.
 */
using SimUtils;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace SimWanClient.mileFen.Dalrelio.Controls
{
    public partial class UcComment : UserControl
    {
        public UcComment()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each call overwrites both texts, so a control can be reused.
        /// </summary>
        public void InitUcComment(string title, string content)
        {
            commTitle.Text = title;
            commContent.Text = content;
        }
    }
}
