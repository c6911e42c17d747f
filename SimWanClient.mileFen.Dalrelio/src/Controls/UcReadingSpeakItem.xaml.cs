using System.Windows.Controls;

namespace SimWanClient.mileFen.Dalrelio.Controls
{
    /// <summary>
    /// The scored items of a record, one column per measure; the result page sets the widths.
    /// </summary>
    public partial class UcReadingSpeakItem : UserControl
    {
        public UcReadingSpeakItem()
        {
            InitializeComponent();
        }
    }
}
