/*
 * 64-bit integer encoder property; it converts raw values with Convert.ToInt64 and checks Range
 * restrictions locally.
 */
namespace Ellemex.Recode.Encoding.PTT
{
    using System;
    using System.Text;

    using Ellemex.Recode.CommonContracts.Encoding;

    using NMTTranscoderLib;

    public class PttLongProperty : PttEncoderProperty<long>
    {
        protected override long Convert(object value)
        {
            return System.Convert.ToInt64(value);
        }

        protected override object ConvertBack(long value)
        {
            // The value is boxed as long, so the container receives a 64-bit integer, not an int.
            return value;
        }

        /// <summary>
        /// As in PttIntProperty, only Range restrictions are evaluated here, using the cached
        /// range, and other restriction types defer to the base class.
        /// </summary>
        public override bool SupportsValue(long value)
        {
            if (this.Restriction == PropertyRestriction.Range)
            {
                return RangeHelpers.IsValueInRange(this.SupportedRange, value);
            }

            return base.SupportsValue(value);
        }

        public PttLongProperty(INMProfilePropertyContainer container, string propertyName)
            : base(container, propertyName)
        {
        }
    }
}
