/*
 * Defines the abstract base of the client's media players. Four dependency properties forward each
 * change to an abstract handler, and Source is first turned into a path by ToPath. Playback,
 * position and duration are left to subclasses. A subclass reports its player's open, end and
 * failure through the protected OnMediaOpened, OnMediaEnded and OnMediaFailed methods, which raise
 * the public events.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace MediaPlayer.Base
{
    /// <summary>
    /// Base of the media player controls: the MediaElement-like surface the client uses.
    /// </summary>
    public abstract class BaseMediaPlayer : UserControl
    {
        /// <summary>
        /// The change callback runs only when the effective value changes, so setting the same Uri
        /// again does not reopen it. The null default never reaches OnSourcePropertyChanged unless
        /// a value is set and then cleared.
        /// </summary>
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(
            "Source", typeof(Uri), typeof(BaseMediaPlayer),
            new PropertyMetadata(null, (d, e) => ((BaseMediaPlayer)d).OnSourcePropertyChanged(ToPath((Uri)e.NewValue))));

        /// <summary>
        /// Volume starts at 1.0, IsMuted at false and LoadedBehavior at Play; as with Source, these
        /// defaults are not passed to the handlers, so a subclass sees them only through the
        /// getters.
        /// </summary>
        public static readonly DependencyProperty VolumeProperty = DependencyProperty.Register(
            "Volume", typeof(double), typeof(BaseMediaPlayer),
            new PropertyMetadata(1.0, (d, e) => ((BaseMediaPlayer)d).OnVolumePropertyChanged((double)e.NewValue)));

        public static readonly DependencyProperty IsMutedProperty = DependencyProperty.Register(
            "IsMuted", typeof(bool), typeof(BaseMediaPlayer),
            new PropertyMetadata(false, (d, e) => ((BaseMediaPlayer)d).OnIsMutedPropertyChanged((bool)e.NewValue)));

        public static readonly DependencyProperty LoadedBehaviorProperty = DependencyProperty.Register(
            "LoadedBehavior", typeof(MediaState), typeof(BaseMediaPlayer),
            new PropertyMetadata(MediaState.Play, (d, e) => ((BaseMediaPlayer)d).OnLoadedBehaviorPropertyChanged((MediaState)e.NewValue)));

        public event RoutedEventHandler MediaOpened;

        public event RoutedEventHandler MediaEnded;

        public event EventHandler<ExceptionRoutedEventArgs> MediaFailed;

        public Uri Source
        {
            get { return (Uri)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public double Volume
        {
            get { return (double)GetValue(VolumeProperty); }
            set { SetValue(VolumeProperty, value); }
        }

        public bool IsMuted
        {
            get { return (bool)GetValue(IsMutedProperty); }
            set { SetValue(IsMutedProperty, value); }
        }

        public MediaState LoadedBehavior
        {
            get { return (MediaState)GetValue(LoadedBehaviorProperty); }
            set { SetValue(LoadedBehaviorProperty, value); }
        }

        public abstract TimeSpan Position { get; set; }

        public abstract Duration NaturalDuration { get; }

        public abstract bool CanPause { get; }

        public abstract void Play();

        public abstract void Pause();

        public abstract void Stop();

        public abstract void Close();

        public abstract void OnSourceInit();

        protected abstract void OnSourcePropertyChanged(string source);

        protected abstract void OnVolumePropertyChanged(double volume);

        protected abstract void OnIsMutedPropertyChanged(bool mute);

        protected abstract void OnLoadedBehaviorPropertyChanged(MediaState mstate);

        protected void OnMediaOpened(object sender, RoutedEventArgs e)
        {
            // A null argument is replaced with a fresh RoutedEventArgs, so subscribers never
            // receive null.
            MediaOpened?.Invoke(sender, e ?? new RoutedEventArgs());
        }

        protected void OnMediaEnded(object sender, RoutedEventArgs e)
        {
            MediaEnded?.Invoke(sender, e ?? new RoutedEventArgs());
        }

        protected void OnMediaFailed(object sender, ExceptionEventArgs e)
        {
            // The player's ExceptionEventArgs is rewrapped as the routed kind; a null argument
            // yields an event whose ErrorException is null.
            MediaFailed?.Invoke(sender, new ExceptionRoutedEventArgs(e?.ErrorException));
        }

        // A local file Uri becomes a plain path (what the renderers open); anything else keeps its original text.
        private static string ToPath(Uri uri)
        {
            if (uri == null)
            {
                return null;
            }

            return uri.IsAbsoluteUri && uri.IsFile ? uri.LocalPath : uri.OriginalString;
        }
    }
}
