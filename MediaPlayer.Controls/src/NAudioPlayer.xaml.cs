/*
 * Plays .wav and .mp3 files through NAudio. When the source is new, Play builds the chain reader,
 * SampleChannel, MeteringSampleProvider, SampleToWaveProvider and WaveOut. It then keeps delegates
 * to the channel's volume, and _storeFile records which file is open. Later calls with the same
 * source resume a paused device or restart a stopped one, while Close releases the device and the
 * file so the next Play reopens it. Volume and mute requests made before a file is open are kept
 * in fields and applied when Play builds the chain.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;

namespace MediaPlayer.Controls
{
	using System.Diagnostics.CodeAnalysis;

	using MediaPlayer.Base;

	/// <summary>
	/// NAudio media player
	/// </summary>
	public partial class NAudioPlayer
	{
        #region Fields
		private IWavePlayer _waveOut;
		private WaveStream _waveStream;
		/// <summary>
		/// Both delegates capture the SampleChannel of the open file and stay null until Play first
		/// opens one.
		/// </summary>
		private Action<float> _setVolume;
		private GetVolume _getVolume;

		private string _sourceFile = string.Empty;
		private string _storeFile = string.Empty;
		/// <summary>
		/// The volume to restore on unmute.
		/// </summary>
		private float _storeVolume = 0;
		/// <summary>
		/// A linear gain with 1 as the unchanged level; it persists across files.
		/// </summary>
		private float _volume = 1;
        #endregion

		private delegate float GetVolume();

		/// <summary>
		/// Constructor to create media player
		/// </summary>
		public NAudioPlayer()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Destructor
		/// </summary>
		~NAudioPlayer()
		{
			// The finalizer stops the device and releases the reader and the device.
			this.Stop();
			this.CloseWaveStream();
		}

		/// <summary>
		/// Get or set current media position
		/// </summary>
		public override TimeSpan Position
		{
			get
			{
				if (this._waveStream != null)
				{
					return this._waveStream.CurrentTime;
				}

				return new TimeSpan(0);
			}

			set
			{
				if (this._waveStream != null)
				{
					this._waveStream.CurrentTime = value;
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
				if (this._waveStream != null)
				{
					return this._waveStream.TotalTime;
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
			if (!string.IsNullOrEmpty(this._sourceFile))
			{
				this._sourceFile = this._sourceFile.Replace("file:///", "").Replace("file://", "").ToLower();

				if (this._storeFile != this._sourceFile)
				{
					try
					{
						// A missing file returns without raising any event.
						if (!File.Exists(this._sourceFile))
						{
							return;
						}

						this.CloseWaveStream();

						this._waveOut = new WaveOut();

						this._waveOut.PlaybackStopped += waveOut_PlaybackStopped;

						// Only these two endings choose a reader; any other ending leaves
						// _waveStream null when it reaches SampleChannel.
						if (this._sourceFile.EndsWith(".wav"))
						{
							this._waveStream = OpenWavStream(this._sourceFile);
						}

						if (this._sourceFile.EndsWith(".mp3"))
						{
							this._waveStream = new Mp3FileReader(this._sourceFile);
						}

						// PCM --> 32PCM
						var sampleChannel = new SampleChannel(this._waveStream);

						// Meter
						this._setVolume = vol => sampleChannel.Volume = vol;
						this._getVolume = () => sampleChannel.Volume;

						var meterProvider = new MeteringSampleProvider(sampleChannel);

						// 32PCM --> PCM
						this._waveOut.Init(new SampleToWaveProvider(meterProvider));

						// The last requested volume is applied, because the volume delegates only
						// now exist; while muted it is kept for unmuting and silence is applied.
						this._storeVolume = this._volume;
						this._setVolume(this.IsMuted ? 0 : this._volume);

						_waveOut.Play();

						OnMediaOpened(this, null);

						// This is recorded only after playback starts, so a failed open is retried
						// on the next Play.
						this._storeFile = this._sourceFile;
					}
					catch (Exception ex)
					{
						OnMediaFailed(this, new ExceptionEventArgs(ex));
					}
				}
				else
				{
					if (this._waveOut != null)
					{
						// The device state decides the action: a playing device is left alone, a
						// paused one resumes where it was, and a stopped one rewinds and starts
						// over, raising MediaOpened again.
						if (this._waveOut.PlaybackState == PlaybackState.Playing)
						{
							return;
						}

						if (this._waveOut.PlaybackState == PlaybackState.Paused)
						{
							this._waveOut.Play();
						}

						if (this._waveOut.PlaybackState == PlaybackState.Stopped)
						{
							if (this._waveStream != null)
							{
								this._waveStream.Position = 0;
								this._waveOut.Play();
								OnMediaOpened(this, null);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Pause media
		/// </summary>
        public override void Pause()
		{
			if (this._waveOut != null)
			{
				if (this._waveOut.PlaybackState == PlaybackState.Playing) this._waveOut.Pause();
			}
		}

		/// <summary>
		/// Stop media
		/// </summary>
        public override void Stop()
		{
			if (this._waveOut != null)
			{
				this._waveOut.Stop();
				// Rewinding means the next Play starts from the beginning.
				if (this._waveStream != null) this._waveStream.Position = 0;
			}
		}

		/// <summary>
		/// Close media
		/// </summary>
        public override void Close()
		{
            this.Stop();
            // Releases the file and the output device; the next Play opens the source again.
            this.CloseWaveStream();
            this._storeFile = string.Empty;
		}

		/// <summary>
		/// Initial source
		/// </summary>
		public override void OnSourceInit()
		{
		}

        protected override void OnVolumePropertyChanged( double volume )
		{
			this._volume = (float)volume;
			if (this._setVolume != null)
			{
				// Applied immediately when a file is open; otherwise Play applies _volume when it
				// opens the next file.
				this._setVolume(this._volume);
			}
		}

		protected override void OnSourcePropertyChanged( string source )
		{
			this._sourceFile = source;
		}

		protected override void OnIsMutedPropertyChanged( bool mute )
		{
			// Before any file is opened, muting takes effect only when Play opens one.
			if (this._setVolume != null)
			{
				if (mute)
				{
					// The gain in effect at the moment of muting is stored, so unmuting restores
					// it.
					this._storeVolume = this._getVolume();
					this._setVolume(0);
				}
				else
				{
					this._setVolume(this._storeVolume);
				}
			}
		}

		protected override void OnLoadedBehaviorPropertyChanged( MediaState mstate )
		{
		}
        
		private void waveOut_PlaybackStopped( object sender, EventArgs e )
		{
			// Every PlaybackStopped from the device is reported as MediaEnded.
			OnMediaEnded(this, null);
		}

		private static WaveStream OpenWavStream( string fileName )
		{
			WaveStream readerStream = new WaveFileReader(fileName);

			// Non-PCM wave data is converted to PCM, and the result is wrapped in a block-aligning
			// stream.
			if (readerStream.WaveFormat.Encoding != WaveFormatEncoding.Pcm)
			{
				readerStream = WaveFormatConversionStream.CreatePcmStream(readerStream);
				readerStream = new BlockAlignReductionStream(readerStream);
			}

			return readerStream;
		}

		private void CloseWaveStream()
		{
			if (this._waveStream != null)
			{
				// The reader is disposed before the output device, and both fields are nulled so
				// the next Play opens new ones.
				this._waveStream.Dispose();
				this._waveStream = null;
			}

			if (this._waveOut != null)
			{
				this._waveOut.Dispose();
				this._waveOut = null;
			}
		}
	}
}
