namespace Ellemex.Recode.Controls
{
    /// <summary>
    /// Playback state reported by a video player.
    /// </summary>
    public enum VideoPlaybackFeedback
    {
        Undefined = 0,
        Play = 1,
        Pause = 2,
        FastBackward = 3,
        FastForward = 4,
        SlowBackward = 5,
        SlowForward = 6,
        Stopped = 7,
        UserOperationUnavailable = 8,
    }
}
