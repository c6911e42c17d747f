// Stand-in for QuartzTypeLib, the DirectShow COM interop of quartz.dll (a renderer, not rebuilt here).
// Plain types with only the members DirectXMediaPlayer uses: the graph records what it is given,
// renders nothing, reports a zero duration and never posts events.
using System.Runtime.InteropServices;

namespace QuartzTypeLib
{
    public interface IMediaControl
    {
        void Run();

        void Pause();

        void Stop();
    }

    public interface IMediaPosition
    {
        double CurrentPosition { get; set; }

        double Duration { get; }
    }

    public interface IBasicAudio
    {
        int Volume { get; set; }
    }

    public interface IVideoWindow
    {
        int Owner { get; set; }

        int WindowStyle { get; set; }

        int Visible { get; set; }

        int AutoShow { get; set; }

        void SetWindowPosition(int left, int top, int width, int height);
    }

    public interface IMediaEvent
    {
    }

    public interface IMediaEventEx : IMediaEvent
    {
        void SetNotifyWindow(int hwnd, int msg, int instanceData);

        void GetEvent(out int lEventCode, out int lParam1, out int lParam2, int msTimeout);

        void FreeEventParams(int lEventCode, int lParam1, int lParam2);
    }

    public class FilgraphManager : IMediaControl, IMediaPosition, IBasicAudio, IVideoWindow, IMediaEventEx
    {
        private string _fileName;

        public double CurrentPosition { get; set; }

        public double Duration => 0;

        public int Volume { get; set; }

        public int Owner { get; set; }

        public int WindowStyle { get; set; }

        public int Visible { get; set; }

        public int AutoShow { get; set; }

        public void RenderFile(string strFilename)
        {
            _fileName = strFilename;
        }

        public void Run()
        {
        }

        public void Pause()
        {
        }

        public void Stop()
        {
        }

        public void SetWindowPosition(int left, int top, int width, int height)
        {
        }

        public void SetNotifyWindow(int hwnd, int msg, int instanceData)
        {
        }

        // Like the real graph with a zero timeout: an empty event queue is reported as E_ABORT.
        public void GetEvent(out int lEventCode, out int lParam1, out int lParam2, int msTimeout)
        {
            throw new COMException("No graph event.", unchecked((int)0x80004004));
        }

        public void FreeEventParams(int lEventCode, int lParam1, int lParam2)
        {
        }
    }
}
