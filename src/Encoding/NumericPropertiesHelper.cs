using System.Linq;
using Ellemex.Recode.CommonContracts.Encoding;

namespace Ellemex.Recode.Encoding
{
    public static class NumericPropertiesHelper
    {
        /// <summary>
        /// Checks if an <see cref="IEncoderProperty{T}"/> property has supported items defined for the property.
        /// For which queries the restriction, and validates the associated property as well.
        /// with all these checks in place, returns true if any supported items are found.
        /// </summary>
        public static bool HasSupportedItems<T>(this IEncoderProperty<T> property)
        {
            if (property == null)
                return false;

            switch (property.Restriction)
            {
                case PropertyRestriction.List:
                    {
                        var values = property.SupportedValues;
                        return values != null && values.Any();
                    }

                case PropertyRestriction.Range:
                    {
                        var range = property.SupportedRange;
                        return range != null && !range.Max.Equals(range.Min);
                    }
            }

            return false;
        }

        /// <summary>
        /// Returns the best matching value supported by the <see cref="IEncoderProperty{Int32}"/> property that is closest to the desired value.
        /// </summary>
        /// <param name="numProperty">The numeric property to check for best match</param>
        /// <param name="desiredValue">The desired value</param>
        /// <returns>A value supported by the property that is closest to the desired value</returns>
        public static int GetBestMatchingValue(this IEncoderProperty<int> numProperty, int desiredValue, bool smallerValueOnly = false)
        {
            if (numProperty == null || !numProperty.IsSupported)
                return 0;

            switch (numProperty.Restriction)
            {
                case PropertyRestriction.List:
                    {
                        // find the closest value in set (smaller or equal than the desired value)
                        int closestValue = numProperty.SupportedValues.FirstOrDefault();
                        foreach (int val in numProperty.SupportedValues)
                        {
                            if (val == desiredValue)
                                return desiredValue;
                            if (val > desiredValue)
                            {
                                return smallerValueOnly || ((val - desiredValue) > (desiredValue - closestValue))
                                     ? closestValue
                                     : val;
                            }
                            closestValue = val;
                        }
                        return closestValue;
                    }

                case PropertyRestriction.Range:
                    {

                        var range = numProperty.SupportedRange;
                        if (range == null)
                            return desiredValue;

                        // check for min/max
                        if (range.Min > desiredValue)
                            return range.Min;

                        if (range.Max < desiredValue)
                            return range.Max;

                        // if the step is 0 the desired value is the only value found in range
                        if (range.Step == 0)
                            return desiredValue;

                        if (desiredValue == range.Max)
                            return desiredValue;

                        // find the closest step (smaller or equal than the desired value)
                        int closestStep = 0;
                        for (int curStep = range.Min; curStep <= range.Max; curStep += range.Step)
                        {
                            if (curStep == desiredValue)
                                return desiredValue;
                            if (curStep > desiredValue)
                            {
                                return !smallerValueOnly && ((curStep - desiredValue) <= (desiredValue - closestStep))
                                    ? curStep
                                    : closestStep;
                            }
                            closestStep = curStep;
                        }
                        return closestStep;
                    }
            }

            // should not happen
            return desiredValue;
        }


        /// <summary>
        /// Returns the best matching value supported by the <see cref="IEncoderProperty{Double}"/> property that is closest to the desired value.
        /// </summary>
        /// <param name="numProperty">The numeric property to check for best match</param>
        /// <param name="desiredValue">The desired value</param>
        /// <returns>A value supported by the property that is closest to the desired value</returns>
        public static double GetBestMatchingValue(this IEncoderProperty<double> numProperty, double desiredValue)
        {
            if (numProperty == null || !numProperty.IsSupported)
                return 0.0;

            switch (numProperty.Restriction)
            {
                case PropertyRestriction.List:
                    {
                        // find the closest value in set (smaller than the desired value)
                        double closestValue = numProperty.SupportedValues.FirstOrDefault();
                        foreach (double val in numProperty.SupportedValues)
                        {
                            if (val.Equals(desiredValue))
                                return desiredValue;
                            if (val > desiredValue)
                            {
                                return ((val - desiredValue) > (desiredValue - closestValue))
                                    ? closestValue
                                    : val;
                            }
                            closestValue = val;
                        }
                        return closestValue;
                    }

                case PropertyRestriction.Range:
                    {
                        var range = numProperty.SupportedRange;
                        if (range == null)
                            return desiredValue;

                        // check for min/max
                        if (range.Min > desiredValue)
                            return range.Min;

                        if (range.Max < desiredValue)
                            return range.Max;

                        // if the step is 0 the desired value is the only value found in range
                        if (range.Step == 0.0 || range.Step < 1)
                            return desiredValue;

                        if (RangeHelpers.EqualsToDouble(desiredValue, range.Max))
                            return desiredValue;

                        // find the closest step (smaller than the desired value)
                        double closestStep = 0;

                        for (double curStep = range.Min; curStep <= range.Max; curStep += range.Step)
                        {
                            if (curStep.Equals(desiredValue))
                                return desiredValue;
                            if (curStep > desiredValue)
                            {
                                return ((curStep - desiredValue) <= (desiredValue - closestStep))
                                            ? curStep
                                            : closestStep;
                            }
                            closestStep = curStep;
                        }
                        return closestStep;
                    }
            }
            // should not happen
            return desiredValue;
        }

        /// <summary>
        /// Returns the maximum value supported by the <see cref="IEncoderProperty{Int32}"/> property.
        /// </summary>
        /// <param name="numProperty">The numeric property to check for best match</param>
        /// <param name="desiredValue">The desired value</param>
        /// <returns>The maximum value supported by the property</returns>
        public static int GetMaxValue(this IEncoderProperty<int> numProperty, int desiredValue)
        {
            if (numProperty == null || !numProperty.IsSupported)
                return desiredValue;

            switch (numProperty.Restriction)
            {
                case PropertyRestriction.List:
                    {
                        // find the maximum value in set
                        int maxValue = 0;
                        foreach (int val in numProperty.SupportedValues)
                        {
                            if (val > maxValue)
                            {
                                maxValue = val;
                            }
                        }
                        return maxValue;
                    }

                case PropertyRestriction.Range:
                    {
                        var range = numProperty.SupportedRange;
                        if (range != null)
                            return range.Max;
                    }
                    break;
            }

            return desiredValue;
        }

        /// <summary>
        /// A convenient extension that allows user to set the value on the IEncoderProperty{double} data member with matching value that supported by the encoder.
        /// </summary>
        /// <param name="numProperty">IEncoderProperty{double} data member</param>
        /// <param name="desiredValue">Value to be set to IEncoderProperty{double} data member</param>
        public static void SetBestMatchingSupportedValue(this IEncoderProperty<double> numProperty, double desiredValue)
        {
            numProperty.SetValueIfSupported(numProperty.GetBestMatchingValue(desiredValue));
        }

        /// <summary>
        /// A convenient extension that allows user to set the value on the IEncoderProperty{int} data member with matching value that supported by the encoder.
        /// </summary>
        /// <param name="numProperty">IEncoderProperty{int} data member</param>
        /// <param name="desiredValue">Value to be set to IEncoderProperty{int} data member</param>
        public static void SetBestMatchingSupportedValue(this IEncoderProperty<int> numProperty, int desiredValue)
        {
            numProperty.SetValueIfSupported(numProperty.GetBestMatchingValue(desiredValue));
        }
    }
}
