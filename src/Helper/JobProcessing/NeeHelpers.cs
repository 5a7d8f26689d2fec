/*
 * Small conversions for NEE timeline values: start/stop pairs into REFERENCE_TIME_SPAN, and a
 * frame rate into a FrameDuration value.
 */
using System;
using NEE;

namespace Ellemex.Recode.Helper.JobProcessing
{
    public static class NeeHelpers
    {
        /// <summary>
        /// Stores TimeSpan ticks, which are 100-nanosecond units, so one second becomes 10,000,000.
        /// </summary>
        public static REFERENCE_TIME_SPAN ToReferenceTimeSpan(TimeSpan startTime, TimeSpan stopTime)
        {
            return new REFERENCE_TIME_SPAN()
            {
                StartTime = startTime.Ticks,//Start
                StopTime = stopTime.Ticks//Stop
            };
        }

        /// <summary>
        /// The values pass through unchanged, so they must already be in the tick units the
        /// TimeSpan overload produces.
        /// </summary>
        public static REFERENCE_TIME_SPAN ToReferenceTimeSpan(long startTime, long stopTime)
        {
            return new REFERENCE_TIME_SPAN()
            {
                StartTime = startTime,//Start
                StopTime = stopTime//Stop
            };
        }

        public static FrameDuration ToFrameDuration(double frameRate)
        {
            // Rounding to three decimals lets a rate such as 29.97002997 match 29.97 exactly. Any
            // rate not listed, such as 30 or 60, gives FrameDuration.Invalid.
            frameRate = Math.Round(frameRate, 3);
            if (frameRate == 23.976)
                return FrameDuration.Fps23Point976;
            else if (frameRate == 24.000)
                return FrameDuration.Fps24;
            else if (frameRate == 25.000)
                return FrameDuration.Fps25;
            else if (frameRate == 50.000)
                return FrameDuration.Fps50;
            else if (frameRate == 29.97)
                return FrameDuration.Fps29DPoint97;
            else if (frameRate == 59.94)
                return FrameDuration.Fps59DPoint94;
            else
            return FrameDuration.Invalid;
        }
    }
}
