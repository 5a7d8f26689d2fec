/*
 * Two-way lookup table from raw keys of type T1 to values of type T2, with a fixed fallback in
 * each direction for entries that are not found.
 */
namespace Ellemex.Recode.Encoding.PTT
{
    using System.Collections.Generic;

    using Ellemex.Recode.CommonContracts.Encoding;

    public class PropertyConverter<T1, T2> : Dictionary<T1, T2>
    {
        private T1 _defKey;
        private T2 _defValue;

        public PropertyConverter(T1 defKey, T2 defValue)
        {
            this._defKey = defKey;
            this._defValue = defValue;
        }

        /// <summary>
        /// The argument is cast to T1 before lookup, so it must already hold a T1 or the cast
        /// throws; a key that is absent yields the default value.
        /// </summary>
        public T2 Convert(object value)
        {
            T2 ret;
            if (this.TryGetValue((T1)value, out ret) == false)
            {
                return this._defValue;
            }

            return ret;
        }

        /// <summary>
        /// Reverse lookup is a linear scan that returns the key of the first entry, in enumeration
        /// order, whose value equals the argument, or the default key if none does.
        /// </summary>
        public object ConvertBack(T2 value)
        {
            foreach (var converter in this)
            {
                if (converter.Value.Equals(value))
                {
                    return converter.Key;
                }
            }

            return this._defKey;
        }
    }
}
