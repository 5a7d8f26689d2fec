/*
 * Property container that reports every property as unsupported and holds no properties. All other
 * members throw NotImplementedException. PttEncoderProperty checks support before each value,
 * read-only or restriction call, so through that class only get_IsPropertySupported is ever
 * reached on this container.
 */
namespace Ellemex.Recode.Encoding.PTT
{
    using System;

    using NMTTranscoderLib;

    public class PttFakeProfilePropertyContainer : INMProfilePropertyContainer
    {
        public int SupportedPropertyCount
        {
            get
            {
                return 0;
            }
        }

        public INMProfilePropertyValues get_CurrentValues(string bstrProperty)
        {
            throw new NotImplementedException();
        }

        public bool get_IsPropertyReadOnly(string bstrProperty)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returning false here drives every wrapping property to IsSupported false.
        /// </summary>
        public bool get_IsPropertySupported(string bstrProperty)
        {
            return false;
        }

        public object get_PropertyValue(string bstrProperty)
        {
            throw new NotImplementedException();
        }

        public string get_SupportedPropertyByIndex(int lIndex)
        {
            throw new NotImplementedException();
        }

        public INMProfilePropertyValues get_SupportedValues(string bstrProperty)
        {
            throw new NotImplementedException();
        }

        public string get_ValueType(string bstrProperty)
        {
            throw new NotImplementedException();
        }

        public void set_PropertyValue(string bstrProperty, object pvarValue)
        {
            throw new NotImplementedException();
        }
    }
}
