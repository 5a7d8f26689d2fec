using Ellemex.Recode.CommonContracts.Encoding;
using NMTTranscoderLib;
using System.Collections.Generic;

namespace Ellemex.Recode.Encoding.PTT
{
    // @{ [TAG:class]
    public class PttDoubleProperty : PttEncoderProperty<double>
    {
		protected override double Convert(object value)
		{
			return System.Convert.ToDouble(value);
		}

		protected override object ConvertBack(double value)
		{
			return value;
		}

		public override bool SupportsValue(double value)
		{
			// NotSupported and Infinite accept any value and Range checks the bounds. List
			// compares each entry through RangeHelpers.EqualsToDouble rather than ==, and any
			// other restriction rejects the value.
			switch (Restriction)
			{
				case PropertyRestriction.NotSupported:
				case PropertyRestriction.Infinite:
					return true;
				case PropertyRestriction.Range:
					return RangeHelpers.IsValueInRange(SupportedRange, value);
				case PropertyRestriction.List:
					foreach (var item in SupportedValues)
					{
						if (RangeHelpers.EqualsToDouble(item, value))
							return true;
					}
					break;
				default:
					break;
			}
			return false;
		}
		public PttDoubleProperty(INMProfilePropertyContainer container, string propertyName)
			: base(container, propertyName)
		{			
		}
	}
    // @} [TAG:class]
}
