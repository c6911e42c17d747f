using System;
using System.Windows;

namespace MediaPlayer.Base
{
    /// <summary>
    /// A media failure as reported by a player implementation.
    /// </summary>
    public class ExceptionEventArgs : EventArgs
    {
        public ExceptionEventArgs(Exception errorException)
        {
            ErrorException = errorException;
        }

        public Exception ErrorException { get; }
    }

    /// <summary>
    /// A media failure as handed to MediaFailed subscribers.
    /// </summary>
    public class ExceptionRoutedEventArgs : RoutedEventArgs
    {
        public ExceptionRoutedEventArgs(Exception errorException)
        {
            ErrorException = errorException;
        }

        public Exception ErrorException { get; }
    }
}
