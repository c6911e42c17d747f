/*
 * Wraps a DirectShow filter graph as a WPF media control. Play captures two window handles through
 * OnSourceInit, then resumes, reruns or rebuilds the graph depending on _mediaState and whether
 * the source changed. PlayNewMedia renders the file, docks the video window in the hosted panel
 * and tells the graph to post WmGraphnotify to the WPF window, where WndProc drains the graph's
 * events and raises MediaEnded. StopMedia rewinds and detaches the hook, and CleanUp drops the
 * graph and every interface taken from it. Volume and mute requests are stored so each new graph
 * starts with them.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;

namespace MediaPlayer.Controls
{
	using System.Diagnostics.CodeAnalysis;
	using System.Reflection;

	using MediaPlayer.Base;

	using QuartzTypeLib;

	/// <summary>
	/// DirectX MediaPlayer
	/// </summary>
	public partial class DirectXMediaPlayer
	{
	    #region Constant
		/// <summary>
		/// Window styles for the video window: it becomes a child of the panel window and leaves
		/// the areas of its own child windows undrawn.
		/// </summary>
		private const int WsChild = 0x40000000;
	    private const int WsClipchildren = 0x2000000;
	    private const int WmApp = 0x8000;
		/// <summary>
		/// Private message that the graph posts to _msgHandle; WmApp + 1 is 0x8001.
		/// </summary>
		private const int WmGraphnotify = WmApp + 1;
		private const int EcComplete = 0x01;
		private const int EcOpen = 0x0d;

	    #endregion

		#region Fields
		/// <summary>
		/// The filter graph and the interfaces cast from it; they are non-null only between
		/// PlayNewMedia and CleanUp.
		/// </summary>
		private FilgraphManager _mFilGraphManager = null;
		private IBasicAudio _mBasicAudio = null;
		private IVideoWindow _mVideoWindow = null;
		private IMediaEvent _mMediaEvent = null;
		private IMediaEventEx _mMediaEventEx = null;
		private IMediaPosition _mMediaPosition = null;
		private IMediaControl _mMediaControl = null;

		private double _mCurrentVolume = 0;
		/// <summary>
		/// Last level computed by OnVolumePropertyChanged in IBasicAudio units, from 0 (full) to
		/// -10000 (silent); it is applied whenever a graph starts running.
		/// </summary>
		private int _initVolume = 0;
		private bool _initMuted = false;
		private string _mediaFile = string.Empty;
		/// <summary>
		/// The source the current graph was built from; Play compares it with _mediaFile to choose
		/// between resuming, rerunning and rebuilding.
		/// </summary>
		private string _storeMediaFile = string.Empty;

		/// <summary>
		/// Panel window that owns the video window, and the WPF window that receives graph
		/// notifications and carries the WndProc hook. Both stay zero until OnSourceInit, and
		/// StopMedia zeroes them again.
		/// </summary>
		private IntPtr _handle = IntPtr.Zero;
		private IntPtr _msgHandle = IntPtr.Zero;

		private MediaStates _mediaState = MediaStates.Idle;
		#endregion

		/// <summary>
		/// Constructor to create media player
		/// </summary>
		public DirectXMediaPlayer()
		{
			InitializeComponent();

			SizeChanged += DirectXMediaPlay_SizeChanged;
            Loaded += DirectXMediaPlayer_Loaded;
            Unloaded += DirectXMediaPlayer_Unloaded;

			pnlContainer.Enabled = false;
		}

		private void DirectXMediaPlayer_Loaded(object sender, RoutedEventArgs e)
		{
		}

		private void DirectXMediaPlayer_Unloaded(object sender, RoutedEventArgs e)
		{
			// Close stops playback and drops the graph, so the CleanUp call that follows finds
			// every field already null.
			axHost.Dispose();
			Close();
			CleanUp();
		}

	    /// <summary>
		/// Get or set current media position
		/// </summary>
		public override TimeSpan Position
		{
			get
			{
				if (_mMediaPosition != null)
				{
					// CurrentPosition is in seconds: 2.5 s gives 2.5 * 1000 * 10000 = 25,000,000
					// ticks.
					return new TimeSpan((long)(_mMediaPosition.CurrentPosition * 1000 * TimeSpan.TicksPerMillisecond));
				}

				return new TimeSpan(0);
			}

			set
			{
				if (_mMediaPosition != null)
				{
					_mMediaPosition.CurrentPosition = value.TotalSeconds;
				}
			}
		}

		/// <summary>
		/// Get duration
		/// </summary>
		public override Duration NaturalDuration
		{
			get
			{
				if (_mMediaPosition != null)
				{
					return new Duration(new TimeSpan((long)(_mMediaPosition.Duration * 1000 * TimeSpan.TicksPerMillisecond)));
				}

				return new TimeSpan(0);
			}
		}

        /// <summary>
        /// Check media can pause
        /// </summary>
        public override bool CanPause => true;

	    /// <summary>
		/// Play media
		/// </summary>
        public override void Play()
		{
			// The handles must exist before PlayNewMedia, which passes them to the graph as the
			// video owner and the notify window.
			OnSourceInit();

			axHost.Visibility = Visibility.Visible;
			pnlContainer.Visible = true;

			// When paused on the same source, the existing graph is resumed without rebuilding
			// it, and no opened event is raised.
			if (this._mediaState == MediaStates.Pause && this._storeMediaFile == this._mediaFile)
			{
				if (_mMediaControl != null) _mMediaControl.Run();
				this._mediaState = MediaStates.Playing;
			}
			else
			{
				// A changed source stops and throws away the old graph, so the branch below builds
				// a new one.
				if (this._storeMediaFile != this._mediaFile)
				{
					if (_mMediaControl != null) _mMediaControl.Stop();
					CleanUp();
				}

				// After Stop, but not Close, the graph for the same source still exists. It runs
				// again from the position StopMedia reset to 0, the stored volume is reapplied and
				// MediaOpened is raised again.
				if (_mMediaControl != null)
				{
					_mMediaControl.Run();
					_mBasicAudio.Volume = _initVolume;
					this._mediaState = MediaStates.Playing;
					OnMediaOpened(this, null);
				}
				else
				{
					this.PlayNewMedia();
					this._mediaState = MediaStates.Playing;
				}
			}
		}

		/// <summary>
		/// Pause media
		/// </summary>
        public override void Pause()
		{
			// Pause before any Play is ignored, so the state stays Idle.
			if (_mediaState == MediaStates.Idle) return;
		    if (_mMediaControl != null) _mMediaControl.Pause();
		    this._mediaState = MediaStates.Pause;
		}

		/// <summary>
		/// Stop media
		/// </summary>
        public override void Stop()
		{
			StopMedia();
		}

		/// <summary>
		/// Close media
		/// </summary>
        public override void Close()
		{
			this._mediaState = MediaStates.Idle;
			axHost.Visibility = Visibility.Hidden;
			pnlContainer.Visible = false;
			StopMedia();
			CleanUp();
		}

		protected override void OnVolumePropertyChanged( double volume )
		{
			// Maps 0..1 onto -3000..0: 0.5 gives (0.5 - 1) * 3000 = -1500. Values above 1 clamp to
			// 0, and 0 or below jumps to -10000 (silent).
			int volumeLevel = (int)((volume - 1) * 3000);
			if (volumeLevel > 0) volumeLevel = 0;
			if (volumeLevel <= -3000) volumeLevel = -10000;
			if (_mBasicAudio != null) _mBasicAudio.Volume = volumeLevel;
			this._initVolume = volumeLevel;
		}

		protected override void OnSourcePropertyChanged( string source )
		{
			this._mediaFile = source;
		}

		protected override void OnIsMutedPropertyChanged( bool mute )
		{
			if (mute)
			{
				// The previous Volume is kept so that unmuting restores it.
				this._mCurrentVolume = this.Volume;
				this.Volume = -10000;
			}
			else
			{
				this.Volume = this._mCurrentVolume;
			}

			this._initMuted = mute;
		}

		protected override void OnLoadedBehaviorPropertyChanged( MediaState mstate )
		{
			// AutoShow changes only while a graph exists; the Close, Pause and Stop states leave
			// it unchanged.
			if (_mVideoWindow != null)
			{
				switch (mstate)
				{
					case MediaState.Manual:
						this._mVideoWindow.AutoShow = 0;
						break;

					case MediaState.Play:
						this._mVideoWindow.AutoShow = 1;
						break;

					case MediaState.Close:
						break;

					case MediaState.Pause:
						break;

					case MediaState.Stop:
						break;
				}
			}
		}

		internal void DirectXMediaPlay_SizeChanged( object sender, SizeChangedEventArgs e )
		{
			if (_mVideoWindow != null)
			{
				// The video window follows the grid's actual size, truncated to whole pixels.
				this._mVideoWindow.SetWindowPosition(0, 0, (int)this.grdMain.ActualWidth, (int)this.grdMain.ActualHeight);
			}
		}
		
		private void CleanUp()
		{
			// Notifications are switched off and the video window is hidden and detached from its
			// owner before the references are dropped.
			if (this._mMediaEventEx != null) this._mMediaEventEx.SetNotifyWindow(0, 0, 0);

			if (this._mVideoWindow != null) this._mVideoWindow.Visible = 0;

			if (this._mVideoWindow != null)
			{
				this._mVideoWindow.Visible = 0;
				this._mVideoWindow.Owner = 0;
			}

			// Once every reference is null, the next Play goes through PlayNewMedia and builds a
			// new graph.
			if (this._mMediaControl != null) this._mMediaControl = null;
			if (this._mMediaPosition != null) this._mMediaPosition = null;
			if (this._mMediaEventEx != null) this._mMediaEventEx = null;
			if (this._mVideoWindow != null) this._mVideoWindow = null;
			if (this._mBasicAudio != null) this._mBasicAudio = null;
			if (this._mMediaEvent != null) this._mMediaEvent = null;
			if (this._mFilGraphManager != null) this._mFilGraphManager = null;
		}

		private void StopMedia()
		{
			// Removing the hook and zeroing both handles makes the next OnSourceInit read them
			// again and attach a new hook.
			var source = PresentationSource.FromVisual(this) as HwndSource;
			if (source != null && this._msgHandle != IntPtr.Zero)
			{
				source.RemoveHook(WndProc);
				this._msgHandle = IntPtr.Zero;
				this._handle = IntPtr.Zero;
			}

			if (_mMediaControl != null)
			{
				_mMediaControl.Stop();
			}

			// Rewinding to 0 makes a later Run start from the beginning.
			if (_mMediaPosition != null) this._mMediaPosition.CurrentPosition = 0;
			if (_mVideoWindow != null) this._mVideoWindow.Visible = 0;
		}

		private void PlayNewMedia()
		{
			this._storeMediaFile = this._mediaFile;
			// Creates the DirectShow filter graph (the interop's coclass, CLSID_FilterGraph).
			_mFilGraphManager = new FilgraphManager();
			try
			{
				// RenderFile builds the filter chain for the file. On failure MediaFailed is
				// raised and the graph is dropped before any interface is taken from it.
				_mFilGraphManager.RenderFile(_storeMediaFile);
			}
			catch (Exception ex)
			{
				OnMediaFailed(this, new ExceptionEventArgs(ex));
				_mFilGraphManager = null;
				return;
			}

			_mBasicAudio = _mFilGraphManager as IBasicAudio;

			try
			{
				// Any failure while attaching the video window leaves _mVideoWindow null, so the
				// null checks elsewhere skip video handling.
				_mVideoWindow = _mFilGraphManager as IVideoWindow;
				_mVideoWindow.Owner = (int)this._handle;
				_mVideoWindow.WindowStyle = WsChild | WsClipchildren;
				this._mVideoWindow.SetWindowPosition(0, 0, (int)this.grdMain.ActualWidth, (int)this.grdMain.ActualHeight);
			}
			catch
			{
				_mVideoWindow = null;
			}

			_mMediaEvent = _mFilGraphManager as IMediaEvent;
			_mMediaEventEx = _mFilGraphManager as IMediaEventEx;
			// Graph events now arrive as WmGraphnotify on the WPF window, where WndProc handles
			// them.
			_mMediaEventEx.SetNotifyWindow((int)this._msgHandle, WmGraphnotify, 0);

			_mMediaPosition = _mFilGraphManager as IMediaPosition;

			_mMediaControl = (IMediaControl)_mFilGraphManager;
			_mFilGraphManager.Run();

			// The stored volume and mute settings are applied to the new graph once it runs.
			_mBasicAudio.Volume = this._initVolume;
			this.IsMuted = this._initMuted;
			OnMediaOpened(this, null);
		}

		/// <summary>
		/// Initial source
		/// </summary>
		public override void OnSourceInit()
		{
			// The hook is added only once; the handle check keeps repeated Play calls from adding
			// it again.
			if (this._msgHandle == IntPtr.Zero)
			{
				var source = PresentationSource.FromVisual(this) as HwndSource;
				if (source != null)
				{
					this._msgHandle = source.Handle;
					source.AddHook(WndProc);
				}
			}

			if (this._handle == IntPtr.Zero)
			{
				this._handle = pnlContainer.Handle;
			}
		}

		// ReSharper disable once RedundantAssignment
		private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			if (msg == WmGraphnotify)
			{
				// Drains every queued event. GetEvent has a zero timeout, and the exception it
				// throws once nothing is queued ends the loop.
				while (true)
				{
					try
					{
						int lCode;
						int lParam1;
						int lParam2;
						this._mMediaEventEx.GetEvent(out lCode, out lParam1, out lParam2, 0);
						this._mMediaEventEx.FreeEventParams(lCode, lParam1, lParam2);

						// When playback completes, the graph is rewound and the hook removed
						// before MediaEnded is raised.
						if (lCode == EcComplete)
						{
							this.StopMedia();
							this.OnMediaEnded(this, null);
						}
					}
					catch (Exception)
					{
						break;
					}
				}
			}

			return IntPtr.Zero;
		}
	}
}
