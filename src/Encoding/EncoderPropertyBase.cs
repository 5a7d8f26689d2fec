/*
 * Provides the shared behaviour for encoder properties whose concrete classes supply the current
 * Value, a supported range and a supported value list. SupportsValue decides whether a candidate
 * is allowed from the current Restriction. SetValueIfSupported runs that check before assigning.
 * IsSupported, IsReadOnly and Restriction can only be set by derived classes.
 */
using System.Collections.Generic;
using Ellemex.Recode.CommonContracts.Encoding;

namespace Ellemex.Recode.Encoding
{
    // Common class for nunmerous encoder properties where we expose a Value and optionally a range or a list of values.
    public abstract class EncoderPropertyBase<T> : IEncoderProperty<T>
    {
        #region Public Properties

        public abstract T Value { get; set; }
        public abstract SupportedValueRange<T> SupportedRange { get; }
        public abstract IEnumerable<T> SupportedValues { get; }

        #endregion

        public override string ToString()
        {
            return Value.ToString();
        }

        /// <summary>
        /// Accepts every value under Infinite and searches SupportedValues under List. Any other
        /// restriction, Range included, returns false unless a derived class overrides this method.
        /// </summary>
        public virtual bool SupportsValue(T value)
        {
            PropertyRestriction restriction = Restriction;

            switch (restriction)
            {
            case PropertyRestriction.Infinite:
                // simply allow everything
                return true;

            case PropertyRestriction.List:
                foreach (T item in SupportedValues)
                {
                    if (item.Equals(value))
                        return true;
                }
                break;

            default:
                break;
            }

            // Fault. Not supported.
            return false;
        }

        /// <summary>
        /// Returns false at once for an unsupported property. If the value equals the current one,
        /// it returns true without validating it or calling the Value setter. object.Equals makes
        /// this comparison work when either side is null.
        /// </summary>
        public virtual bool SetValueIfSupported(T value)
        {
            if (!IsSupported)
                return false;

            if (object.Equals(value, Value))
                return true;

            bool isSupported = SupportsValue(value);

            if (isSupported)
                Value = value;

            return isSupported;
        }

        #region IEncoderPropertyBase Members

        /// <summary>
        /// Defaults to false, so SetValueIfSupported rejects every value until a derived class sets
        /// this to true.
        /// </summary>
        public virtual bool IsSupported
        {
            get;
            protected set;
        }

        public bool IsReadOnly
        {
            get;
            protected set;
        }

        public virtual PropertyRestriction Restriction
        {
            get;
            protected set;
        }

        #endregion
    }
}
