// Stand-in for QuartzTypeLib, the DirectShow COM interop of quartz.dll (a renderer, not rebuilt here).
// Plain types with only the members DirectXMediaPlayer uses. The graph plays the file's audio with
// NAudio (duration, position, run, pause, stop and volume act on it) and draws no video frames; when
// the file has played to its end it posts the notify message and GetEvent hands out EC_COMPLETE once.
using System;
using System.Runtime.InteropServices;
using NAudio.Wave;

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
        private const int EcComplete = 1;

        private AudioFileReader _reader;
        private WaveOutEvent _output;
        private int _volume, _notifyWindow, _notifyMessage, _instanceData;
        private volatile bool _complete;

        public double CurrentPosition
        {
            get => _reader?.CurrentTime.TotalSeconds ?? 0;
            set { if (_reader != null) _reader.CurrentTime = TimeSpan.FromSeconds(value); }
        }

        public double Duration => _reader?.TotalTime.TotalSeconds ?? 0;

        // Hundredths of a decibel: 0 is full volume, -10000 silence.
        public int Volume
        {
            get => _volume;
            set
            {
                _volume = value;
                if (_reader != null) _reader.Volume = (float)Math.Pow(10, value / 2000.0);
            }
        }

        public int Owner { get; set; }

        public int WindowStyle { get; set; }

        public int Visible { get; set; }

        public int AutoShow { get; set; }

        // A missing or unreadable file throws.
        public void RenderFile(string strFilename)
        {
            _reader = new AudioFileReader(strFilename);
        }

        public void Run()
        {
            if (_output == null)
            {
                _output = new WaveOutEvent();
                _output.PlaybackStopped += Output_PlaybackStopped;
                _output.Init(_reader);
            }
            _output.Play();
        }

        public void Pause()
        {
            _output?.Pause();
        }

        // The stopped output is let go, so that only the end of the playing one completes.
        public void Stop()
        {
            var output = _output;
            _output = null;
            output?.Dispose();
        }

        public void SetWindowPosition(int left, int top, int width, int height)
        {
        }

        public void SetNotifyWindow(int hwnd, int msg, int instanceData)
        {
            _notifyWindow = hwnd;
            _notifyMessage = msg;
            _instanceData = instanceData;
        }

        // Like the real graph with a zero timeout: an empty event queue is reported as E_ABORT.
        public void GetEvent(out int lEventCode, out int lParam1, out int lParam2, int msTimeout)
        {
            if (!_complete) throw new COMException("No graph event.", unchecked((int)0x80004004));
            _complete = false;
            lEventCode = EcComplete;
            lParam1 = lParam2 = 0;
        }

        public void FreeEventParams(int lEventCode, int lParam1, int lParam2)
        {
        }

        private void Output_PlaybackStopped(object sender, StoppedEventArgs e)
        {
            if (sender != _output) return;
            _complete = true;
            if (_notifyWindow != 0) PostMessage((IntPtr)_notifyWindow, _notifyMessage, IntPtr.Zero, (IntPtr)_instanceData);
        }

        [DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
    }
}
