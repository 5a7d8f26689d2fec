/*
 * Maps an aspect choice of Original, Widescreen or Fullscreen onto the profile's integer
 * AspectRatioX and AspectRatioY properties and onto a linked frame-placement property built from
 * the same container. Callers should pass the source aspect and an orientation flag to
 * SetAspectValue before assigning Value, because only the Original branch of the setter reads
 * them. Setting Value stores the choice first, then picks a frame placement, then writes the ratio
 * pair. NumericValue reads the pair back from the container, and SupportedValues lists the choices
 * that the allowed frame placements make possible.
 */
using System.Collections.Generic;
using Ellemex.Recode.CommonContracts.Encoding;
using NMTTranscoderLib;

namespace Ellemex.Recode.Encoding.PTT
{
    // @{ [TAG:class]
    internal class PttAspectProperty : EncoderPropertyBase<AspectSelection>
	{
		private IEncoderProperty<FramePlacement> FramePlacement { get; set; }
		private AspectSelection _value = AspectSelection.Original;
		private bool _sameAsBefore = true;
		private INMProfilePropertyContainer _container;
		private IEncoderProperty<VideoEncoding> _codec;
		private double _aspectValue;

		public PttAspectProperty(INMProfilePropertyContainer container, IEncoderProperty<VideoEncoding> codec)
		{
			FramePlacement = PttEncoderPropertyFactory.CreateFramePlacementProperty(container);
			_codec = codec;
			_container = container;
			IsSupported = true;
			IsReadOnly = false;
			Restriction = PropertyRestriction.List;
			_value = AspectSelection.Original;
		}

		/// <summary>
		/// Only stores the two inputs; nothing is written to the container until Value is next set
		/// to Original.
		/// </summary>
		public void SetAspectValue(double aspectValue, bool sameAsBefore)
		{
			_aspectValue = aspectValue;
			_sameAsBefore = sameAsBefore;
		}

		public double NumericValue
		{
			get
			{
				if (!IsSupported)
				{
					/* If the PTT codec does not support custom aspect ratio number, it is always equal to original aspect ratio by design */
					return 0.0;
				}
				// Fresh wrappers are built on each read, so the result follows the container's
				// current values rather than anything cached here.
				var aspectRatioX = new PttIntProperty(_container, "NMT.VideoProperty.AspectRatioX").Value;

				// An X value of -1 is the marker that the Original branch writes when no source
				// aspect is known, and it is returned unchanged as -1.0.
				if (aspectRatioX == -1)
				{
					return -1.0;
				}

				var aspectRatioY = new PttIntProperty(_container, "NMT.VideoProperty.AspectRatioY").Value;

				// Returns 0.0 here so the division below never divides by zero.
				if (aspectRatioY == 0)
				{
					return 0.0;
				}

				// For example, 16 and 9 give about 1.778.
				return (double)aspectRatioX / aspectRatioY;
			}
		}

		public override AspectSelection Value
		{
			get
			{
				return _value;
			}
			set
			{
				if (!IsSupported || IsReadOnly)
					return;

				var aspectRatioX = new PttIntProperty(_container, "NMT.VideoProperty.AspectRatioX");
				var aspectRatioY = new PttIntProperty(_container, "NMT.VideoProperty.AspectRatioY");
				// The choice is stored before any container write, so the getter reports it even
				// when the ratio writes below are refused.
				_value = value;

				// Fullscreen selects Stretch, Widescreen selects Letterbox, and every other
				// choice, Original included, selects PanAndScan.
				if (FramePlacement.IsSupported && !FramePlacement.IsReadOnly)
				{
					if (value == AspectSelection.Fullscreen)
						FramePlacement.SetValueIfSupported(Ellemex.Recode.CommonContracts.Encoding.FramePlacement.Stretch);
					else if (value == AspectSelection.Widescreen)
						FramePlacement.SetValueIfSupported(Ellemex.Recode.CommonContracts.Encoding.FramePlacement.Letterbox);
					else
						FramePlacement.SetValueIfSupported(Ellemex.Recode.CommonContracts.Encoding.FramePlacement.PanAndScan);
				}

				if (value == AspectSelection.Original)
				{
					// Zero, negative values and NaN all fail this test, because NaN > 0 is false,
					// and they reset both ratio parts to -1.
					if (!(_aspectValue > 0))
					{
						aspectRatioX.SetValueIfSupported(-1);
						aspectRatioY.SetValueIfSupported(-1);
						return;
					}
					// Folds a portrait value into landscape form so one set of thresholds serves
					// both orientations; for example, 0.5 becomes 2.0.
					var aspect = _aspectValue > 1.0 ? _aspectValue : 1 / _aspectValue;

					// The buckets are above 1.9 for 2:1, above 1.5 for 16:9, and otherwise 4:3.
					// When _sameAsBefore is false, a source below 1 is written in landscape order.
					// For example, 0.5625 gives 16:9 when the flag is false and 9:16 when it is
					// true.
					if (aspect > 1.9)
					{
						if ((_sameAsBefore && _aspectValue > 1.9) || (!_sameAsBefore && _aspectValue < 1))
						{
							aspectRatioX.SetValueIfSupported(2);
							aspectRatioY.SetValueIfSupported(1);
						}
						else
						{
							aspectRatioX.SetValueIfSupported(1);
							aspectRatioY.SetValueIfSupported(2);
						}
					}
					else if (aspect > 1.5)
					{
						if ((_sameAsBefore && _aspectValue > 1.5) || (!_sameAsBefore && _aspectValue < 1))
						{
							aspectRatioX.SetValueIfSupported(16);
							aspectRatioY.SetValueIfSupported(9);
						}
						else
						{
							aspectRatioX.SetValueIfSupported(9);
							aspectRatioY.SetValueIfSupported(16);
						}
					}
					else
					{
						// With _sameAsBefore true, an exact 1.0 fails the > 1.0 test and is
						// written as 3:4.
						if ((_sameAsBefore && _aspectValue > 1.0) || (!_sameAsBefore && _aspectValue < 1))
						{
							aspectRatioX.SetValueIfSupported(4);
							aspectRatioY.SetValueIfSupported(3);
						}
						else
						{
							aspectRatioX.SetValueIfSupported(3);
							aspectRatioY.SetValueIfSupported(4);
						}
					}
				}
				else
				{
					// Widescreen and Fullscreen copy the ratio straight from the output width and
					// height.
					var width = new PttIntProperty(_container, "NMT.VideoProperty.Width").Value;
					var height = new PttIntProperty(_container, "NMT.VideoProperty.Height").Value;
					if (_codec.Value == VideoEncoding.H265)
					{
						/* H265 codec does not support custom aspect ratio so it has to be set to its closest value */
						var aspectRatio = (double)width / height;
						var distance = 100.0;
						var possible = new List<int>(aspectRatioX.SupportedValues);
						if (possible.Contains(4))
						{
							width = 4;
							height = 3;
							distance = System.Math.Abs(((double)width / height) - aspectRatio);
						}
						// 16:9 replaces 4:3 only when it is strictly closer, so a tie keeps 4:3.
						if (possible.Contains(16) && System.Math.Abs(16.0/9.0 - aspectRatio) < distance)
						{
							width = 16;
							height = 9;
						}
					}

					aspectRatioX.SetValueIfSupported(width);
					aspectRatioY.SetValueIfSupported(height);
				}
			}
		}

		public override SupportedValueRange<AspectSelection> SupportedRange
		{
			get
			{
				return null;
			}
		}

		public override IEnumerable<AspectSelection> SupportedValues
		{
			get
			{
				yield return AspectSelection.Original;
				// Original is always offered. PanAndScan adds no entry, and neither does any other
				// placement apart from Letterbox and Stretch.
				if (FramePlacement.IsSupported)
				{
					foreach (var framePlacement in FramePlacement.SupportedValues)
					{
						if (framePlacement == Ellemex.Recode.CommonContracts.Encoding.FramePlacement.Letterbox)
							yield return AspectSelection.Widescreen;
						else if (framePlacement == Ellemex.Recode.CommonContracts.Encoding.FramePlacement.Stretch)
							yield return AspectSelection.Fullscreen;
					}
				}
			}
		}

		/// <summary>
		/// Assigns through the Value setter, so frame placement and ratio are updated too. Returns
		/// false and changes nothing when the value is not supported.
		/// </summary>
		public override bool SetValueIfSupported(AspectSelection value)
		{
			var supported = SupportsValue(value);
			if (supported)
				Value = value;
			return supported;
		}
	}
	// @} [TAG:class]
}
