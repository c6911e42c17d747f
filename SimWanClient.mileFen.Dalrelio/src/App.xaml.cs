using System.Windows;


namespace SimWanClient.mileFen.Dalrelio
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
    }
}
