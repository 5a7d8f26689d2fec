/*
 * Integer encoder property; Range restrictions are checked locally against the cached min, max and
 * alignment.
 */
namespace Ellemex.Recode.Encoding.PTT
{
    using Ellemex.Recode.CommonContracts.Encoding;

    using NMTTranscoderLib;

    public class PttIntProperty : PttEncoderProperty<int>
    {
        protected override int Convert(object value)
        {
            // Convert.ToInt32 rounds fractional raw values to the nearest even integer, so 2.5
            // becomes 2, and throws OverflowException outside the Int32 range.
            return System.Convert.ToInt32(value);
        }

        protected override object ConvertBack(int value)
        {
            return value;
        }

        /// <summary>
        /// Only Range restrictions are checked here; List and Infinite fall through to the base
        /// class check.
        /// </summary>
        public override bool SupportsValue(int value)
        {
            if (this.Restriction == PropertyRestriction.Range)
            {
                return RangeHelpers.IsValueInRange(this.SupportedRange, value);
            }

            return base.SupportsValue(value);
        }

        public PttIntProperty(INMProfilePropertyContainer container, string propertyName)
            : base(container, propertyName)
        {
        }
    }
}
