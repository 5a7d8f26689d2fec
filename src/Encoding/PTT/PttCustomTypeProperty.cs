/*
 * Property whose raw container values are translated through a PropertyConverter. An unknown raw
 * value reads as the converter's default value, and a value with no matching entry is written as
 * the converter's default key.
 */
namespace Ellemex.Recode.Encoding.PTT
{
    using Ellemex.Recode.CommonContracts.Encoding;

    using NMTTranscoderLib;

    public class PttCustomTypeProperty<T1, T> : PttEncoderProperty<T>
    {
        /// <summary>
        /// Set once by the constructor and used for both directions, including converting each raw
        /// entry of a List restriction.
        /// </summary>
        protected PropertyConverter<T1, T> Converter { get; private set; }

        protected override T Convert(object value)
        {
            return this.Converter.Convert(value);
        }

        protected override object ConvertBack(T value)
        {
            return this.Converter.ConvertBack(value);
        }

        public PttCustomTypeProperty(
            INMProfilePropertyContainer container, string propertyName, PropertyConverter<T1, T> converter)
            : base(container, propertyName)
        {
            this.Converter = converter;
        }
    }
}
