/*
 * Wraps the engine's playback speed control so a caller can ask for any speed. The speed is first
 * snapped to the nearest one the engine supports, then checked against the backward or forward
 * range, and applied only if the control accepts it. The Try methods report a refused speed by
 * returning false instead of throwing. The range checks use the four bounds from
 * GetPlaybackSpeedRanges: the first pair is the backward range and the second pair the forward
 * range.
 */
using System;
using NMPlaybackComponentLib;

namespace Ellemex.Recode.Helper
{
    public static class SpeedControlExtensions
    {
        public static bool TrySetForwardPlaybackSpeedTo(this INMPCRTPlaybackSpeed speedControl, double speed)
        {
            if (speedControl == null)
            {
                throw new ArgumentNullException("speedControl");
            }

            // The check and the set both use the snapped value, not the requested one. For
            // example, if 1.7 is requested and the control reports 2.0 as nearest, then 2.0 is
            // what gets range-checked and set.
            var nearestSupportedSpeed = speedControl.GetNearestPossiblePlaybackSpeed(speed);

            // The && short-circuits, so SetPlaybackSpeed is never called for a snapped speed
            // outside the forward range.
            return IsValidForwardPlaybackSpeed(speedControl, nearestSupportedSpeed) &&
                   TrySetPlaybackSpeedTo(speedControl, nearestSupportedSpeed);
        }

        public static bool TrySetBackwardPlaybackSpeedTo(this INMPCRTPlaybackSpeed speedControl, double speed)
        {
            if (speedControl == null)
            {
                throw new ArgumentNullException("speedControl");
            }

            var nearestSupportedSpeed = speedControl.GetNearestPossiblePlaybackSpeed(speed);

            return IsValidBackwardPlaybackSpeed(speedControl, nearestSupportedSpeed) &&
                   TrySetPlaybackSpeedTo(speedControl, nearestSupportedSpeed);
        }

        public static bool TrySetPlaybackSpeedTo(this INMPCRTPlaybackSpeed speedControl, double speed)
        {
            if (speedControl == null)
            {
                throw new ArgumentNullException("speedControl");
            }

            // The control decides here. A speed inside the reported range can still be refused,
            // and then the call returns false without changing anything.
            if (speedControl.CanSetPlaybackSpeed(speed))
            {
                speedControl.SetPlaybackSpeed(speed);
                return true;
            }

            return false;
        }

        public static bool IsValidPlaybackSpeed(this INMPCRTPlaybackSpeed speedControl, double speed)
        {
            // Negative speeds are checked against the backward range and positive ones against the
            // forward range. A speed of exactly 0.0 is never valid. A null control throws only
            // when the speed is non-zero, because zero short-circuits both branches.
            return (speed < 0.0d && IsValidBackwardPlaybackSpeed(speedControl, speed))
                || (speed > 0.0d && IsValidForwardPlaybackSpeed(speedControl, speed));
        }

        public static bool IsValidBackwardPlaybackSpeed(this INMPCRTPlaybackSpeed speedControl, double speed)
        {
            if (speedControl == null)
            {
                throw new ArgumentNullException("speedControl");
            }

            double min;
            double max;
            double pMinForwards;
            double pMaxForwards;
            // Only the first pair of bounds (backward) is used, and both ends are inclusive. The
            // forward pair is read only because the call returns all four.
            speedControl.GetPlaybackSpeedRanges(out min, out max, out pMinForwards, out pMaxForwards);

            return min <= speed && speed <= max;
        }

        public static bool IsValidForwardPlaybackSpeed(this INMPCRTPlaybackSpeed speedControl, double speed)
        {
            if (speedControl == null)
            {
                throw new ArgumentNullException("speedControl");
            }

            double pMinBackwards;
            double pMaxBackwards;
            double min;
            double max;
            // Here the outputs are named the other way round: the third and fourth values become
            // min and max, so this method tests the forward range, inclusive at both ends.
            speedControl.GetPlaybackSpeedRanges(out pMinBackwards, out pMaxBackwards, out min, out max);

            return min <= speed && speed <= max;
        }
    }
}
