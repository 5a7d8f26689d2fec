/*
 * Stands in for an encoder property that the container does not provide, holding a single value in
 * memory. The property reports itself supported, its restriction is List, and its only allowed
 * value is whatever is currently stored.
 */
namespace Ellemex.Recode.Encoding.PTT
{
    using System.Collections.Generic;

    using Ellemex.Recode.CommonContracts.Encoding;

    public class PttEncodingPropertyFake<T> : EncoderPropertyBase<T>
    {
        private T _defaultValue;

        public PttEncodingPropertyFake(T defaultValue)
        {
            this.IsSupported = true;
            this._defaultValue = defaultValue;
            this.Restriction = PropertyRestriction.List;
        }

        public override T Value
        {
            get
            {
                return this._defaultValue;
            }

            set
            {
                this._defaultValue = value;
            }
        }

        public override SupportedValueRange<T> SupportedRange
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// The list tracks the stored value, so after a set it contains only the new value.
        /// </summary>
        public override IEnumerable<T> SupportedValues
        {
            get
            {
                yield return this._defaultValue;
            }
        }
    }
}
