/*
 * Wraps one named property of a transcoder property container as a typed encoder property. Support
 * and read-only flags are queried once in the constructor. Restriction, range and list data are
 * fetched lazily on first access and then kept for the object's lifetime. Subclasses change only
 * Convert and ConvertBack, which translate between raw container values and T in both directions.
 */
namespace Ellemex.Recode.Encoding.PTT
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    using Ellemex.Framework.Toolkit;
    using Ellemex.Recode.CommonContracts.Encoding;

    using NMTTranscoderLib;

    /// <summary>
    /// Holds the restriction data read from the container; it defaults to Infinite with no range or
    /// value list, and stays that way for unsupported properties.
    /// </summary>
    public class CurrentCache<T>
    {
        public PropertyRestriction Restriction { get; set; }

        public SupportedValueRange<T> SupportedRange { get; set; }

        public List<T> SupportedValues { get; set; }

        public CurrentCache()
        {
            this.Restriction = PropertyRestriction.Infinite;
        }
    }

    public class PttEncoderProperty<T> : EncoderPropertyBase<T>
    {
        protected string _propName;
        protected INMProfilePropertyContainer _container;
        protected CurrentCache<T> _currentValues = null;

        /// <summary>
        /// The default conversions are a plain cast and a pass-through; subclasses override them
        /// when the raw type differs from T.
        /// </summary>
        protected virtual T Convert(object value)
        {
            return (T)value;
        }

        protected virtual object ConvertBack(T value)
        {
            return value;
        }

        /// <summary>
        /// The cache is built only once because the null check is skipped after the first call.
        /// Every later call returns the stored data, even if the container's allowed values change.
        /// </summary>
        private void RefreshCurrentValues()
        {
            if (this._currentValues == null)
            {
                this._currentValues = new CurrentCache<T>();
                if (this.IsSupported)
                {
                    // Values are only queried when supported, which keeps calls away from
                    // containers that throw for unsupported names.
                    INMProfilePropertyValues val = this._container.get_CurrentValues(this._propName);

                    string restr = val.RestrictionType;

                    switch (restr)
                    {
                        case "RestrictionType.List":
                            this._currentValues.Restriction = PropertyRestriction.List;
                            this._currentValues.SupportedValues = new List<T>();
                            // A null value list leaves an empty but non-null list.
                            var valList = val.ValueList;
                            if (valList != null)
                            {
                                for (var i = 0; i < valList.Count; i++)
                                {
                                    this._currentValues.SupportedValues.Add(this.Convert(valList.get_ValueByIndex(i)));
                                }
                            }

                            break;
                        case "RestrictionType.Range":
                            this._currentValues.Restriction = PropertyRestriction.Range;
                            // Min, max and alignment each go through Convert, so subclasses with
                            // numeric conversions normalize all three.
                            this._currentValues.SupportedRange = new SupportedValueRange<T>(
                                this.Convert(val.Min), this.Convert(val.Max), this.Convert(val.Alignment));
                            break;
                        case "RestrictionType.Infinite":
                            this._currentValues.Restriction = PropertyRestriction.Infinite;
                            break;
                        // An unrecognized restriction string marks the property unsupported from
                        // then on, so later reads return default(T) and writes are ignored.
                        default:
                            this._currentValues.Restriction = PropertyRestriction.Infinite;
                            this.IsSupported = false;
                            break;
                    }
                }
            }
        }

        public PttEncoderProperty(INMProfilePropertyContainer container, string propertyName)
        {
            this._propName = propertyName;
            this._container = container;
            this.IsSupported = this._container.get_IsPropertySupported(this._propName);
            // Read-only is queried only for supported properties; the short-circuit keeps
            // PttFakeProfilePropertyContainer from throwing here.
            this.IsReadOnly = this.IsSupported && this._container.get_IsPropertyReadOnly(this._propName);
        }

        public override T Value
        {
            get
            {
                // Unsupported properties and COM failures both yield default(T); only COMException
                // is caught, so other exceptions propagate.
                T ret = default(T);
                try
                {
                    if (this.IsSupported)
                    {
                        ret = this.Convert(this._container.get_PropertyValue(this._propName));
                    }
                }
                catch (COMException)
                {
                    Logger.Error(
                        "COM Error --> Could not retrieve Value for propname: " + this._propName.ToString());
                }

                return ret;
            }

            set
            {
                // Writes to unsupported or read-only properties are dropped without an error; a
                // COM failure during the write is not caught.
                if (this.IsSupported && !this.IsReadOnly)
                {
                    this._container.set_PropertyValue(this._propName, this.ConvertBack(value));
                }
            }
        }

        public override PropertyRestriction Restriction
        {
            get
            {
                this.RefreshCurrentValues();
                return this._currentValues.Restriction;
            }
        }

        public override SupportedValueRange<T> SupportedRange
        {
            get
            {
                this.RefreshCurrentValues();
                return this._currentValues.SupportedRange;
            }
        }

        public override IEnumerable<T> SupportedValues
        {
            get
            {
                this.RefreshCurrentValues();
                return this._currentValues.SupportedValues;
            }
        }
    }
}
