using System;
using System.Windows;
using System.Windows.Controls;

namespace SimWanClient.mileFen.Dalrelio.Controls
{
    /// <summary>
    /// A browser in the shell's video popup for a recommended course's page. It shows itself on
    /// LoadUrl and hides, leaving the page, when the popup hides.
    /// </summary>
    public class AxWebBrower : Border
    {
        private readonly WebBrowser _browser = new WebBrowser();

        public AxWebBrower()
        {
            Child = _browser;
            Visibility = Visibility.Collapsed;
            IsVisibleChanged += (s, e) =>
            {
                if (!IsVisible)
                {
                    Visibility = Visibility.Collapsed;
                    _browser.Navigate("about:blank");
                }
            };
        }

        public void LoadUrl(string url)
        {
            Visibility = Visibility.Visible;
            _browser.Navigate(new Uri(url));
        }
    }
}
