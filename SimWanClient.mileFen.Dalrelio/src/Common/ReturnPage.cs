using System.Windows.Controls;

namespace SimWanClient.mileFen.Dalrelio.Common
{
    /// <summary>
    /// The site QuickReturn goes back to, with the page saved for it.
    /// </summary>
    public class ReturnPage
    {
        public string Site { get; set; }
        public Page SitePage { get; set; }
    }
}
