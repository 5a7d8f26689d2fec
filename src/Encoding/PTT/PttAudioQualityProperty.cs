/*
 * Presents a single audio quality number that routes to either the profile's normal Quality
 * property or its VbrQuality property. The target is chosen again from the current bitrate mode on
 * every access. Changing the bitrate mode therefore switches which property Value, SupportedRange,
 * SupportedValues, Restriction and IsSupported refer to.
 */
using System.Collections.Generic;

using Ellemex.Recode.CommonContracts.Encoding;
using NMTTranscoderLib;


namespace Ellemex.Recode.Encoding.PTT
{
	// @{ [TAG:class]
	internal class PttAudioQualityProperty : EncoderPropertyBase<double>
	{
		private PttDoubleProperty _normalQuality;
		private PttDoubleProperty _vbrQuality;
		private IEncoderProperty<BitrateMode> _bitrateModeProperty;

		public PttAudioQualityProperty(INMProfilePropertyContainer container, IEncoderProperty<BitrateMode> bitrateModeProperty)
		{
			_normalQuality = new PttDoubleProperty(container, "NMT.AudioProperty.Quality");
			_vbrQuality = new PttDoubleProperty(container, "NMT.AudioProperty.VbrQuality");
			_bitrateModeProperty = bitrateModeProperty;
			IsReadOnly = false;
		}

		private PttDoubleProperty GetCurrentProperty()
		{
			// VBR quality is used only when a bitrate-mode property was given, VBR quality is
			// supported and the mode is Variable. Otherwise the normal property is used, even if
			// it is unsupported.
			if (_bitrateModeProperty != null && _vbrQuality.IsSupported && _bitrateModeProperty.Value == BitrateMode.Variable)
			{
				return _vbrQuality;
			}
			return _normalQuality;
		}

		public override double Value
		{
			get
			{
				PttDoubleProperty currentProperty = GetCurrentProperty();
				return (currentProperty != null) ? currentProperty.Value : 0;
			}
			set
			{
				// IsSupported here is the overridden getter, so it reflects whichever property is
				// currently selected.
				if (IsSupported && !IsReadOnly)
				{
					PttDoubleProperty currentProperty = GetCurrentProperty();
					// A write that the selected property cannot accept is dropped silently.
					if (currentProperty != null && currentProperty.IsSupported && !currentProperty.IsReadOnly)
						currentProperty.Value = value;
				}
			}
		}

		public override SupportedValueRange<double> SupportedRange
		{
			get
			{
				PttDoubleProperty currentProperty = GetCurrentProperty();
				return (currentProperty != null) ? currentProperty.SupportedRange : null;
			}
		}
		public override IEnumerable<double> SupportedValues
		{
			get
			{
				PttDoubleProperty currentProperty = GetCurrentProperty();
				return (currentProperty != null) ? currentProperty.SupportedValues : null;
			}
		}
		public override PropertyRestriction Restriction
		{
			get
			{
				PttDoubleProperty currentProperty = GetCurrentProperty();
				return (currentProperty != null) ? currentProperty.Restriction : PropertyRestriction.NotSupported;
			}

		}

		public override bool IsSupported
		{
			get
			{
				PttDoubleProperty currentProperty = GetCurrentProperty();
				return (currentProperty != null) ? currentProperty.IsSupported : false;
			}
		}

		public override bool SupportsValue(double value)
		{
			// A Range restriction is checked against the selected property's SupportedRange; every
			// other restriction defers to the base check.
			if (Restriction == PropertyRestriction.Range)
				return RangeHelpers.IsValueInRange(SupportedRange, value);
			else
				return base.SupportsValue(value);
		}
	}
	// @} [TAG:class]
}
