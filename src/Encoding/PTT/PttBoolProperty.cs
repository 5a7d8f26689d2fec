/*
 * Maps an integer-valued container property to bool: reading treats any non-zero number as true,
 * and writing stores 1 or 0.
 */
namespace Ellemex.Recode.Encoding.PTT
{
    using Ellemex.Recode.CommonContracts.Encoding;

    using NMTTranscoderLib;

    public class PttBoolProperty : PttEncoderProperty<bool>
    {
        protected override bool Convert(object value)
        {
            // Convert.ToInt64 returns 0 for null, so a null raw value reads as false; a
            // non-numeric string throws.
            return System.Convert.ToInt64(value) != 0;
        }

        protected override object ConvertBack(bool value)
        {
            return value ? 1 : 0;
        }

        public PttBoolProperty(INMProfilePropertyContainer container, string propertyName)
            : base(container, propertyName)
        {
        }
    }
}
