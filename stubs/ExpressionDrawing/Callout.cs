// Replacement for the Callout shape of the Expression Blend drawing library, which SimShell.xaml
// uses through its "ed" namespace: a filled box, without the pointer.
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/drawing", "Microsoft.Expression.Controls")]

namespace Microsoft.Expression.Controls
{
    public class Callout : Border
    {
        public string CalloutStyle { get; set; }

        public Brush Fill
        {
            get { return Background; }
            set { Background = value; }
        }
    }
}
