// The part of a media item that is kept; an End of -1 ticks (the default) or 0 means "up to the end".
// GetTrimmedDuration takes the item's duration in milliseconds and returns the length of the kept part.
using System;

namespace Ellemex.Recode.CommonContracts
{
    public class TrimRange
    {
        public TrimRange()
        {
            Start = TimeSpan.Zero;
            End = TimeSpan.FromTicks(-1);
        }

        public TimeSpan Start { get; set; }

        public TimeSpan End { get; set; }

        public bool IsEmpty()
        {
            return Start <= TimeSpan.Zero && End <= TimeSpan.Zero;
        }

        public TimeSpan GetTrimmedDuration(long duration)
        {
            TimeSpan full = TimeSpan.FromMilliseconds(Math.Max(0, duration));
            TimeSpan end = End <= TimeSpan.Zero || End > full ? full : End;
            TimeSpan start = Start < TimeSpan.Zero ? TimeSpan.Zero : Start;

            return end > start ? end - start : TimeSpan.Zero;
        }
    }
}
