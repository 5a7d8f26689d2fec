/*
 * Exposes the video settings of a PttEncoder's profile as typed encoder properties. A
 * PttProfilePropertyWrapper built from the encoder's Profile supplies the video and general
 * property containers. Most getters return a new property object bound to one named key of those
 * containers, so reads and writes go to the profile rather than to fields of this class. The
 * Encoding getter also derives an ND profile GUID from the base profile's container format and
 * writes it to the general container through PttEncoderVideoEncodingProperty.
 */
using System;
using System.Linq;
using System.Text;

using Ellemex.License;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.CommonContracts.Encoding;
using Ellemex.Recode.Encoding.PTT.MediaSource;
using Ellemex.Recode.JobManager;
using NMTTranscoderLib;

namespace Ellemex.Recode.Encoding.PTT
{
	internal class PttVideoEncoder : IVideoEncoder
	{
		public IEncoderProperty<VideoSignalType> SignalType { get { return PttEncoderPropertyFactory.CreateSignalTypeProperty(_propertyWrapper.VideoPropertyContainer); } }

		// Holds info if source media is imported from video list but init wasn't finished
		// This property is needed for supporting Settings-Check
		// In the end settings of the decoder have to be adjusted to target
		// This check pover prevents early settings check
		public bool IsFromVideoList
		{
			get
			{
				// Returns false when there is no encoder, no base profile or an empty device GUID.
				// Otherwise the base profile's DeviceGUID must equal the fixed GUID below,
				// compared case-insensitively under the current culture.
				if (_encoder != null && _encoder.BaseProfile != null)
				{
					string id = _encoder.BaseProfile.DeviceGUID;
					if(!string.IsNullOrEmpty(id))
						return string.Compare(id, "87FAECB3-AE94-406E-8B3E-ABD4319D81E6", StringComparison.CurrentCultureIgnoreCase) == 0;
				}
				return false;
			}
		}

		public bool SupportsHardwareAcceleration
		{
			get
			{
				// Reads _encoder.BaseProfile with no null check, so the encoder passed to the
				// constructor must carry a base profile.
				return NDGuids.IsHWASupported(_encoder.BaseProfile);
			}
		}

		/// <summary>
		/// Each access creates a new PttIntProperty keyed by the NMT property name, and the other
		/// container-backed getters in this class follow the same pattern.
		/// </summary>
		public virtual IEncoderProperty<int> Width
		{
			get	{ return new PttIntProperty(_propertyWrapper.VideoPropertyContainer, "NMT.VideoProperty.Width"); }
		}

		public virtual IEncoderProperty<int> Height
		{
			get { return new PttIntProperty(_propertyWrapper.VideoPropertyContainer, "NMT.VideoProperty.Height"); }
		}

		public virtual IEncoderProperty<double> Framerate
		{
			get { return new PttDoubleProperty(_propertyWrapper.VideoPropertyContainer, "NMT.VideoProperty.FrameRate"); }
		}

		public IEncoderProperty<double> Quality
		{
			get { return new PttDoubleProperty(_propertyWrapper.VideoPropertyContainer, "NMT.VideoProperty.EncodingQuality"); }
		}

		public IEncoderProperty<Deinterlacing> Deinterlacing
		{
			get	{ return PttEncoderPropertyFactory.CreateDeinterlacingMethodProperty(_propertyWrapper.VideoPropertyContainer); }
		}

		public IEncoderProperty<AspectSelection> AspectRatio
		{
			// The aspect property receives the Encoding property, so each access also runs the
			// Encoding getter along with its GUID write.
			get	{ return new PttAspectProperty(_propertyWrapper.VideoPropertyContainer, Encoding); }
		
		}

		public IEncoderProperty<EncodingPassValues> EncodingPass { get { return PttEncoderPropertyFactory.CreateEncodingPassProperty(_propertyWrapper.GeneralPropertyContainer); } }

		public IEncoderProperty<ResizingMethod> ResizingMethod
		{
			get { return PttEncoderPropertyFactory.CreateResizingMethodProperty(_propertyWrapper.VideoPropertyContainer); }
		}


		public virtual IEncoderProperty<VideoEncoding> Encoding
		{
			get
			{
				// Stays empty for any container not listed below, and the NDProfileGUID setter
				// ignores an empty string, so the existing NDProfileType is left as it is.
				var ndProfileGuid = "";
				var containerId = _encoder.BaseProfile.ContainerID.ID;
				// The MKV and MP4 GUIDs depend on more of the base profile, and MP4 also on its
				// video format, so they come from NDGuids helpers instead of constants.
				switch (containerId)
				{
					case ContainerFormats._3GP:
						ndProfileGuid = NDGuids.CLSID_EllemexDigital_Profile_MPEG4_3GPP;
						break;
					case ContainerFormats.Avi:
						ndProfileGuid = NDGuids.CLSID_EllemexDigital_Profile_AVI_Generic;
						break;
					case ContainerFormats.MKV:
						ndProfileGuid = NDGuids.GetMkvGUID(_encoder.BaseProfile);
						break;
					case ContainerFormats.MP4:
						ndProfileGuid = NDGuids.GetMp4GUID(_encoder.BaseProfile.VideoFormatID.ID, _encoder.BaseProfile);
						break;
					case ContainerFormats.Container_FLV:
						ndProfileGuid = NDGuids.CLSID_EllemexDigital_Profile_FLV;
						break;
					default:
						break;
				}

				PttEncoderVideoEncodingProperty encodingProperty = null;
				// MP4 and MKV get subclasses that also receive the encoder. Every other container,
				// including 3GP, AVI and FLV, gets the plain property, which is bound only to the
				// wrapper.
				if (containerId == ContainerFormats.MP4)
					encodingProperty = new PttMp4VideoEncodingProperty(_propertyWrapper, _encoder);
				else if (containerId == ContainerFormats.MKV)
					encodingProperty = new PttMkvVideoEncodingProperty(_propertyWrapper, _encoder);
				else
					encodingProperty = new PttEncoderVideoEncodingProperty(_propertyWrapper);

				// Merely reading Encoding writes NMT.GeneralProperty.NDProfileType in the general
				// container whenever the GUID is non-empty.
				encodingProperty.NDProfileGUID = ndProfileGuid;
				return encodingProperty;
			}
		}

		public IEncoderProperty<int> Bitrate
		{
			get	{ return new PttIntProperty(_propertyWrapper.VideoPropertyContainer, "NMT.VideoProperty.Bitrate"); }
		}

		public IEncoderProperty<BitrateMode> BitrateMode
		{
			get	{ return PttEncoderPropertyFactory.CreateBitrateModeProperty(_propertyWrapper.VideoPropertyContainer, "NMT.VideoProperty.BitrateMode"); }
		}

		public IEncoderProperty<bool> SquarePixelsOnly
		{
			get	{ return new PttBoolProperty(_propertyWrapper.VideoPropertyContainer, "NMT.VideoProperty.SquarePixel"); }
		}

		public int MaxSubtitleStreamsSupported
		{
			// Taken from the encoder's Profile, whereas Encoding and IsFromVideoList read
			// BaseProfile.
			get { return _encoder.Profile.SupportedSubpictureStreamCount; }
		}

		//Begin advanced features =========================================

		public IEncoderProperty<int> MaxReferenceFrames
		{
			get	{ return new PttIntProperty(_propertyWrapper.VideoPropertyContainer, "NMT.VideoProperty.MaxReferenceFrames"); 	}
		}
		
		public IEncoderProperty<int> MaxKeyframeInterval
		{
			get	{ return new PttIntProperty(_propertyWrapper.VideoPropertyContainer, "NMT.VideoProperty.MaxGopSize"); }
		}

		public IEncoderProperty<int> UMotionVectors
		{
			get	{ return new PttIntProperty(_propertyWrapper.VideoPropertyContainer, "NMT.VideoProperty.UnrestrictedMotionVectors"); }
		}

		public IEncoderProperty<int> Deblocking
		{
			get	{ return new PttIntProperty(_propertyWrapper.VideoPropertyContainer, "NMT.VideoProperty.Deblocking"); }
		}

		public IEncoderProperty<int> DeblockingStrength
		{
			get	{ return new PttIntProperty(_propertyWrapper.VideoPropertyContainer, "NMT.VideoProperty.DeblockingStrength"); }
		}

		public IEncoderProperty<int> FourMotionVectorsPM
		{
			get	{ return new PttIntProperty(_propertyWrapper.VideoPropertyContainer, "NMT.VideoProperty.4MotionVectors"); }
		}

		public IEncoderProperty<int> BidirectPrediction
		{
			get	{ return new PttIntProperty(_propertyWrapper.VideoPropertyContainer, "NMT.VideoProperty.BiPrediction"); }
		}

		public IEncoderProperty<int> MaxConsBFrames
		{
			get	{ return new PttIntProperty(_propertyWrapper.VideoPropertyContainer, "NMT.VideoProperty.MaxConsecutiveBFrames"); }
		}

		public IEncoderProperty<int> Cabac
		{
			get	{ return new PttIntProperty(_propertyWrapper.VideoPropertyContainer, "NMT.VideoProperty.Cabac"); }
		}

		public IEncoderProperty<int> WPrediction
		{
			get	{ return new PttIntProperty(_propertyWrapper.VideoPropertyContainer, "NMT.VideoProperty.WeightedPrediction"); }
		}

		public IEncoderProperty<int> InterlacedEnc
		{
			// Returns a fixed property holding 0 that is not bound to any profile container.
			get	{ return new PttEncodingPropertyFake<int>(0); }
		}

		public IEncoderProperty<int> QuaterPixelPrecision
		{
			get	{ return new PttIntProperty(_propertyWrapper.VideoPropertyContainer, "NMT.VideoProperty.QuarterPixel"); }
		}

		public IEncoderProperty<int> GMotionCompensation
		{
			get	{ return new PttIntProperty(_propertyWrapper.VideoPropertyContainer, "NMT.VideoProperty.GlobalMotionCompensation"); }
		} 

		public IEncoderProperty<int> Transform8x8
		{
			get { return new PttIntProperty(_propertyWrapper.VideoPropertyContainer, "NMT.VideoProperty.8x8Transformation"); } 
		}

		public IEncoderProperty<int> PictureLevel
		{
			get { return new PttIntProperty(_propertyWrapper.VideoPropertyContainer, "NMT.VideoProperty.PsychoVisualPicture"); } 
		}
		public IEncoderProperty<int> MacroblockLevel
		{
			get { return new PttIntProperty(_propertyWrapper.VideoPropertyContainer, "NMT.VideoProperty.PsychoVisualMacroBlock"); } 
		}

		//End advanced features ===========================================


		public PttVideoEncoder(PttEncoder encoder)
		{
			// The wrapper is built from encoder.Profile, so every container-backed getter works on
			// that profile, while the base profile is reached only through _encoder.
			_propertyWrapper = new PttProfilePropertyWrapper(encoder.Profile);

			_encoder = encoder;
		}

		private PttProfilePropertyWrapper _propertyWrapper = null;
		private PttEncoder _encoder = null;
	}



	/// <summary>
	/// Binds to NMT.VideoProperty.Encoding in the video container. Values are converted between the
	/// profile's encoding strings and VideoEncoding by a shared static converter, which is built
	/// from six string and enum pairs, with an empty string and VideoEncoding.Unavailable passed to
	/// its constructor.
	/// </summary>
	internal class PttEncoderVideoEncodingProperty : PttEncoderProperty<VideoEncoding>
	{
		// Converter
		protected static PropertyConverter<string, VideoEncoding> _converter = new PropertyConverter<string, VideoEncoding>("", VideoEncoding.Unavailable) 
		{
			{ "Encoding.Video.H263",						VideoEncoding.H263 },
			{ "Encoding.Video.Avc",							VideoEncoding.AVC	},
			{ "Encoding.Video.Mpeg2",						VideoEncoding.MPEG2	},
			{ "Encoding.Video.Mpeg4",						VideoEncoding.MPEG4	},
			{ "Encoding.Video.Wmv9.AdvancedProfile.VC-1",	VideoEncoding.wmv	},
			{ "Encoding.Video.Wmv9.MainProfile",			VideoEncoding.wmv9	}
		};
		protected override VideoEncoding Convert(object value)
		{
			return _converter.Convert(value);
		}

		protected override object ConvertBack(VideoEncoding value)
		{
			return _converter.ConvertBack(value);
		}

		protected PttProfilePropertyWrapper _propertyWrapper;

		public string NDProfileGUID
		{
			get
			{
				// Reads NDProfileType from the general container through a new property object on
				// each call.
				var ndProfileProp = new PttEncoderProperty<string>(_propertyWrapper.GeneralPropertyContainer, "NMT.GeneralProperty.NDProfileType");
				if (null == ndProfileProp)
					return string.Empty;
				else
					return ndProfileProp.Value;
			}
			set
			{
				// Null or empty values skip the write entirely. Otherwise the value goes through
				// SetValueIfSupported, and any exception is swallowed, so a failed write never
				// propagates out of the Encoding getter.
				if (!string.IsNullOrEmpty(value))
				{
					try
					{
						var ndProfileProp = new PttEncoderProperty<string>(_propertyWrapper.GeneralPropertyContainer, "NMT.GeneralProperty.NDProfileType");

						if (null != ndProfileProp)
						{
							ndProfileProp.SetValueIfSupported(value);
						}
					}
					catch (Exception)
					{
						// If we can't set the value, just continue with
						// standard (maybe settable) GUID
					}
				}
			}
		}

		/// <summary>
		/// Keeps the whole wrapper, not only the video container passed to the base class, because
		/// NDProfileGUID needs the general container.
		/// </summary>
		public PttEncoderVideoEncodingProperty(PttProfilePropertyWrapper propertyWrapper)
			: base(propertyWrapper.VideoPropertyContainer, "NMT.VideoProperty.Encoding")
		{
			_propertyWrapper = propertyWrapper;
		}
	}
}
