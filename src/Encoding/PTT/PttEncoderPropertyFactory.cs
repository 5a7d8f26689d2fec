/*
 * Creates typed wrappers for enumerated profile properties. Each wrapper pairs a container
 * property name with a PropertyConverter table that maps raw container strings or longs to
 * application enum values. Every Create method rebuilds its converter and stores it in a static
 * field before returning a new PttCustomTypeProperty. Each field therefore holds the converter
 * from the latest call, and stays null until its method has run at least once.
 */
using Ellemex.Recode.CommonContracts.Encoding;
using NMTTranscoderLib;

namespace Ellemex.Recode.Encoding.PTT
{
    // @{ [TAG:class]
    public static class PttEncoderPropertyFactory
    {
		/// <summary>
		/// These static fields are overwritten on every call to the matching Create method, and all
		/// wrappers receive the converter instance that was built for that call.
		/// </summary>
		internal static PropertyConverter<long, AudioChannel> PttAudioChannelsConverter;
		internal static PropertyConverter<string, ResizingMethod> PttResizingMethodConverter;
		internal static PropertyConverter<string, FramePlacement> FramePlacementConverter;
		internal static PropertyConverter<string, bool> PassthroughConverter;
		internal static PropertyConverter<string, BitrateMode> BitrateModeConverter;
		internal static PropertyConverter<string, AudioEncoding> AudioEncodingConverter;
		internal static PropertyConverter<long, EncodingPassValues> EncodingPassConverter;
        internal static PropertyConverter<string, HardwareAccelerationMode> HWAModePropertyConverter;
        internal static PropertyConverter<string, Deinterlacing> DeinterlacingMethodProperty;
        internal static PropertyConverter<string, VideoSignalType> SignalTypeMethodProperty;

        public static IEncoderProperty<AudioChannel> CreateAudioChannelsProperty(INMProfilePropertyContainer container)
		{
			// Raw values are channel counts: 0 maps to Original, 1 to Mono, 2 to Stereo and 6 to
			// FiveOne. Other counts such as 4 have no entry.
			PttAudioChannelsConverter = new PropertyConverter<long, AudioChannel>(-1, AudioChannel.Unknown)
			{
				{0, AudioChannel.Original},
				{1, AudioChannel.Mono},
				{2, AudioChannel.Stereo},
				{6, AudioChannel.FiveOne}
			};
			return new PttCustomTypeProperty<long, AudioChannel>(container, "NMT.AudioProperty.Channels",
				PttAudioChannelsConverter);
		}

		public static IEncoderProperty<ResizingMethod> CreateResizingMethodProperty(INMProfilePropertyContainer container)
		{
			// NearestNeighbor is passed to the converter's constructor but has no string entry of
			// its own in the table, unlike the seven other methods.
			PttResizingMethodConverter = new PropertyConverter<string, ResizingMethod>(string.Empty, ResizingMethod.NearestNeighbor)
			{
				{"Resizing.Bilinear", ResizingMethod.Bilinear},
				{"Resizing.Bicubic", ResizingMethod.Bicubic},
				{"Resizing.Lanczos", ResizingMethod.Lanczos},
				{"Resizing.SimpleBilinear", ResizingMethod.SimpleBilinear},
				{"Resizing.SimpleBicubic", ResizingMethod.SimpleBicubic},
				{"Resizing.SimpleLanczos", ResizingMethod.SimpleLanczos},
				{"Resizing.SuperResolution", ResizingMethod.SuperResolution}
			};
			return new PttCustomTypeProperty<string, ResizingMethod>(container, "NMT.VideoProperty.Resizing",
				PttResizingMethodConverter);
		}

		public static IEncoderProperty<FramePlacement> CreateFramePlacementProperty(INMProfilePropertyContainer container)
		{
			// PttAspectProperty uses this wrapper to set Stretch, Letterbox or PanAndScan, and
			// derives its offered aspect choices from the supported placements.
			FramePlacementConverter = new PropertyConverter<string, FramePlacement>(string.Empty, FramePlacement.Unknown)
			{
				{"FramePlacement.Letterbox", FramePlacement.Letterbox},
				{"FramePlacement.PanAndScan", FramePlacement.PanAndScan},
				{"FramePlacement.Stretch", FramePlacement.Stretch}
			};
			return new PttCustomTypeProperty<string, FramePlacement>(container, "NMT.VideoProperty.FramePlacement",
				FramePlacementConverter);
		}

		public static IEncoderProperty<bool> CreatePassthroughProperty(INMProfilePropertyContainer container)
		{
			PassthroughConverter = new PropertyConverter<string, bool>(string.Empty, false)
			{
				{"PassThrough.Enabled", true},
				{"PassThrough.Disabled", false}
			};
			return new PttCustomTypeProperty<string, bool>(container, "NMT.AudioProperty.PassThrough",
				PassthroughConverter);
		}

		/// <summary>
		/// This is the only factory method that takes the property name from the caller, so the
		/// same converter can serve whichever container property holds a bitrate mode.
		/// </summary>
		public static IEncoderProperty<BitrateMode> CreateBitrateModeProperty(INMProfilePropertyContainer container, string propertyName)
		{
			BitrateModeConverter = new PropertyConverter<string, BitrateMode>(string.Empty, BitrateMode.Unknown)
			{
				{"BitrateMode.Average", BitrateMode.Average},
				{"BitrateMode.Constant", BitrateMode.Constant},
				{"BitrateMode.Variable", BitrateMode.Variable}
			};
			return new PttCustomTypeProperty<string, BitrateMode>(container, propertyName, BitrateModeConverter);
		}

		public static IEncoderProperty<AudioEncoding> CreateAudioEncodingProperty(INMProfilePropertyContainer container)
		{
			// Several strings map to distinct AAC variants, so "Encoding.Audio.Aac" and
			// "Encoding.Audio.Aac.LowComplexity" give different enum values.
			AudioEncodingConverter = new PropertyConverter<string, AudioEncoding>(string.Empty, AudioEncoding.Unknown)
			{
				{"Encoding.Audio.Mp3", AudioEncoding.Mp3},
				{"Encoding.Audio.Hda", AudioEncoding.Ac3Hda},
				{"Encoding.Audio.Mp3.Pro", AudioEncoding.MpegProAdts},
				{"Encoding.Audio.Aac", AudioEncoding.AAC},
				{"Encoding.Audio.Aac.LowComplexity", AudioEncoding.AacLcAdts},
				{"Encoding.Audio.Aac.HighDefinition", AudioEncoding.AacHdAdts},
				{"Encoding.Audio.Aac.HighEfficiency", AudioEncoding.AacHeAdts},
				{"Encoding.Audio.Aac.ParametricStereo", AudioEncoding.AacPsAdts},
				{"Encoding.Audio.Ac3", AudioEncoding.AC3},
				{"Encoding.Audio.Lpcm", AudioEncoding.Pcm},
				{"Encoding.Audio.Mpeg2", AudioEncoding.MpegBcAdts}
			};
			return new PttCustomTypeProperty<string, AudioEncoding>(container, "NMT.AudioProperty.Encoding",
				AudioEncodingConverter);
		}

		public static IEncoderProperty<EncodingPassValues> CreateEncodingPassProperty(INMProfilePropertyContainer container)
		{
			// Raw values are pass counts 1 and 2; the constructor pair uses 1 instead of a
			// sentinel, together with Unknown.
			EncodingPassConverter = new PropertyConverter<long, EncodingPassValues>(1, EncodingPassValues.Unknown)
			{
				{1, EncodingPassValues.Pass1},
				{2, EncodingPassValues.Pass2}
			};
			return new PttCustomTypeProperty<long, EncodingPassValues>(container, "NMT.GeneralProperty.EncodingPass",
				EncodingPassConverter);
		}

		public static IEncoderProperty<HardwareAccelerationMode> CreateHWAModeProperty(INMProfilePropertyContainer container)
		{
            // The constructor pair uses NoneOnly, which is also the value mapped from
            // "HardwareAcceleration.None".
            HWAModePropertyConverter = new PropertyConverter<string, HardwareAccelerationMode>(string.Empty, HardwareAccelerationMode.NoneOnly)
			{
				{"HardwareAcceleration.None", HardwareAccelerationMode.NoneOnly},
				{"HardwareAcceleration.NVidiaCuda", HardwareAccelerationMode.NVIDIA},
				{"HardwareAcceleration.IntelMsdk", HardwareAccelerationMode.Intel},
				{"HardwareAcceleration.AtiStream", HardwareAccelerationMode.AMD }
            };
			return new PttCustomTypeProperty<string, HardwareAccelerationMode>(container, "NMT.GeneralProperty.HardwareAcceleration", HWAModePropertyConverter);
		}

        public static IEncoderProperty<Deinterlacing> CreateDeinterlacingMethodProperty(INMProfilePropertyContainer container)
        {
            // Five deinterlacing strings are mapped, and the constructor pair uses NotSupported
            // rather than an Unknown member.
            DeinterlacingMethodProperty = new PropertyConverter<string, Deinterlacing>(string.Empty, Deinterlacing.NotSupported)
            {
                {"Deinterlacing.Weave", Deinterlacing.Weave },
                {"Deinterlacing.Blend", Deinterlacing.Blend },
                {"Deinterlacing.Interpolate", Deinterlacing.Interpolate},
                {"Deinterlacing.InterpolateAdaptive", Deinterlacing.AdaptiveInterpolate},
                {"Deinterlacing.MotionAdaptive", Deinterlacing.MotionAdaptive}
            };
            return new PttCustomTypeProperty<string, Deinterlacing>(container, "NMT.VideoProperty.Deinterlacing", DeinterlacingMethodProperty);
        }

        public static IEncoderProperty<VideoSignalType> CreateSignalTypeProperty(INMProfilePropertyContainer container)
        {
            // Four signal types are mapped, and the constructor pair uses Unknown.
            SignalTypeMethodProperty = new PropertyConverter<string, VideoSignalType>(string.Empty, VideoSignalType.Unknown)
            {
                {"SignalType.Progressive", VideoSignalType.Progressive },
                {"SignalType.PassThrough", VideoSignalType.PassThrough },
                {"SignalType.BottomFieldFirst", VideoSignalType.BottomFieldFirst},
                {"SignalType.TopFieldFirst", VideoSignalType.TopFieldFirst},
            };
            return new PttCustomTypeProperty<string, VideoSignalType>(container, "NMT.VideoProperty.SignalType", SignalTypeMethodProperty);
        }
    }
    // @} [TAG:class]
}
