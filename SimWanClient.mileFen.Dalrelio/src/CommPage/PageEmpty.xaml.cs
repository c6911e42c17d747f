using System.Windows.Controls;

namespace SimWanClient.mileFen.Dalrelio.CommPage
{
    /// <summary>
    /// Blank content for the frame the shell hides.
    /// </summary>
    public partial class PageEmpty : Page
    {
        public PageEmpty()
        {
            InitializeComponent();
        }
    }
}
