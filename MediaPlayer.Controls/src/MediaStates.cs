namespace MediaPlayer.Controls
{
	/// <summary>
	/// Playback states of the media player
	/// </summary>
	internal enum MediaStates
	{
		/// <summary>
		/// The stopped state is also represented by Idle.
		/// </summary>
		Idle = 0,
		Playing = 1,
		Pause = 2
	}
}
