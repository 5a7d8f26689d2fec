// Checks of numeric values against a SupportedValueRange (within Min..Max and, for a positive Step, on a step
// counted from Min; no range accepts nothing), with a tolerance for floating point values.
using System;

namespace Ellemex.Recode.CommonContracts.Encoding
{
    public static class RangeHelpers
    {
        private const double Tolerance = 1e-6;

        public static bool EqualsToDouble(double first, double second)
        {
            return Math.Abs(first - second) <= Tolerance * Math.Max(1.0, Math.Max(Math.Abs(first), Math.Abs(second)));
        }

        public static bool IsValueInRange<T>(SupportedValueRange<T> range, T value) where T : IConvertible
        {
            if (range == null)
                return false;

            double min = range.Min.ToDouble(null);
            double max = range.Max.ToDouble(null);
            double step = range.Step.ToDouble(null);
            double val = value.ToDouble(null);

            if ((val < min && !EqualsToDouble(val, min)) || (val > max && !EqualsToDouble(val, max)))
                return false;

            if (step <= 0)
                return true;

            double steps = (val - min) / step;
            return EqualsToDouble(steps, Math.Round(steps));
        }
    }
}
