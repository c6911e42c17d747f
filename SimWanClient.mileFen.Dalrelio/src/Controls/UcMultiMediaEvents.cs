using System;

namespace SimWanClient.mileFen.Dalrelio.Controls
{
    public enum UcMultimediaEnumPages
    {
        VidoeWebPlay
    }

    /// <summary>
    /// Asks the page to show a media view; Url is the page address it plays.
    /// </summary>
    public class EventUcMultimediaArgs : EventArgs
    {
        public EventUcMultimediaArgs(UcMultimediaEnumPages currPage, string url)
        {
            CurrPage = currPage;
            Url = url;
        }

        public UcMultimediaEnumPages CurrPage { get; private set; }
        public string Url { get; private set; }
    }

    public partial class UcMultiMedia
    {
        public delegate void EventUcMultimedia(object sender, EventUcMultimediaArgs e);
    }
}
