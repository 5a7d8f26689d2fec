/*
 * Models the items of a Blu-ray source that the transcoder configurator reports: angles,
 * multi-angle titles, audio streams, video streams and stream containers. The audio and video
 * stream constructors read the item's metadata dictionary once. They turn codec keys into values
 * through static lookup tables and store the results in read-only properties that the common
 * stream interfaces expose. License limitations are derived on each read from the stored format,
 * channel count or codec string. The container returns its immediate children filtered by stream
 * interface, and hides audio streams whose format is PCM_HD or Unknown.
 */
using System;
using Ellemex.License;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.CommonContracts.Encoding;
using Resolution = Ellemex.Recode.CommonContracts.Resolution;
using Ellemex.Recode.Helper;
using Ellemex.Recode.JobManager;
using System.Linq;

namespace Ellemex.Recode.Encoding
{
    #region Title and angles
    /// <summary>
    /// An angle is a title that changes only how automatic crop detection is obtained.
    /// </summary>
    internal class PttBdAngle : PttBdTitle
    {
        public PttBdAngle(NMTTranscoderLib.INMTranscoderItemConfigurator _configurator, PttItem parent, PttItem previous, int internalIndex)
            : base(_configurator, parent, previous, internalIndex)
        {

        }

        /// <summary>
        /// When no crop is cached, this asks GetTitleCropping using the parent's index and this
        /// angle's own index. If the parent is not a PttBdItem, or the field stays null, an empty
        /// CropRect is returned. The lookup is then retried on the next call.
        /// </summary>
        public override CropRect GetAutoDetectedCrop()
        {
            // If the _originalCropRect is null, try to refresh it from SDK
            if (_originalCropRect == null)
            {
                PttBdItem parent = Parent as PttBdItem;

                if (parent != null)
                    GetTitleCropping(parent.InternalIndex, InternalIndex);
            }

            return _originalCropRect ?? new CropRect();
        }
    }

    internal class PttBdMultiangleTitle : PttBdItem, IMultiAngleTitle
    {
        public PttBdMultiangleTitle(NMTTranscoderLib.INMTranscoderItemConfigurator _configurator, PttItem parent, PttItem previous, int internalIndex)
           : base(_configurator, parent, previous, internalIndex)
        {

        }
    }
    #endregion

    #region Audio
    internal class PttBdAudioStream : PttBdItem, IAudioStream, IAudioStreamWithProfile
    {
        public PttBdAudioStream(NMTTranscoderLib.INMTranscoderItemConfigurator _configurator, PttItem parent, PttItem previous, int internalIndex)
            : base(_configurator, parent, previous, internalIndex)
        {
            // Created before the metadata is read, so AudioAttributes is non-null even when the
            // configurator returns no metadata.
            AudioAttributes = new Ellemex.Recode.JobManager.ProfileAudioAttributes();

            NMCoFoundationLib.INMCFConstStringVariantDictionary _metaInfo = _configurator.GetItemMetaInformation();
            if (_metaInfo != null)
            {
                // Unlike the other fields, the bit rate is read through MetadataHelper from the
                // configurator rather than from the dictionary fetched above.
                BitRate = MetadataHelper.GetMetaInfoIntValue(PttConfigurator, @"BdItem.MetaData.Audio.BitRate");

                // if bitrate is 0, it's mixed audio in bdmv, we cannot get the actual bitrate -> set it to highest
                if (BitRate == 0)
                    BitRate = 224000;

                // Convert.ToInt32 turns a missing (null) value into 0, but throws on text that is
                // not numeric.
                SampleRate = Convert.ToInt32(_metaInfo.GetValue(@"BdItem.MetaData.Audio.SampleRate"));
                Channels = Convert.ToInt32(_metaInfo.GetValue(@"BdItem.MetaData.Audio.Channels"));

                Language = _metaInfo.GetValue(@"BdItem.MetaData.Audio.Language") as String;
                // The table below maps both HD audio keys to PCM_HD, AC3 to AC3 and LPCM to LPCM.
                Format = _converterEncoding.Convert(_metaInfo.GetValue(@"BdItem.MetaData.Audio.Codec") as String);

                // This is a plain cast, so the raw channel count must equal the numeric value of
                // the matching AudioChannel member.
                AudioChannel audioChannels = (AudioChannel)Channels;
                // Name uses the enum name of Format. GetItemDisplayName uses DisplayFormat and
                // GetChannelsDisplayString instead, so the two strings can differ.
                Name = Language + " " + Format + " " + audioChannels.GetLocalizedDescription();

                TwoLetterLC = _metaInfo.GetValue(@"BdItem.MetaData.Audio.ISO639Alpha2") as String;

                // Releases the COM dictionary only after every read, and only in the branch where
                // it was obtained.
                System.Runtime.InteropServices.Marshal.ReleaseComObject(_metaInfo);
            }
        }

        #region PttBdItem

        protected override String GetItemDisplayName()
        {
            return String.Format("{0} {1} {2}", Language, DisplayFormat, GetChannelsDisplayString(Channels));
        }

        #endregion

        #region IPttAudioStream

        public Int32 BitRate
        {
            get;
            protected set;
        }

        public Int32 Channels
        {
            get;
            protected set;
        }

        public Int32 SampleRate
        {
            get;
            protected set;
        }

        public AudioEncoding Format
        {
            get;
            protected set;
        }

        public String DisplayFormat
        {
            get
            {
                return GetFormatDisplayString(Format);
            }
        }

        /// <summary>
        /// Always MP4, whatever the source Format is.
        /// </summary>
        public AudioExtension Extension
        {
            get
            {
                return AudioExtension.MP4;
            }
        }

        public String Language
        {
            get;
            protected set;
        }

        public String TwoLetterLC
        {
            get;
            protected set;
        }

        /// <summary>
        /// Static, so it is shared by all audio streams.
        /// </summary>
        private static PttStringToTypeConverter<AudioEncoding> _converterEncoding = new PttStringToTypeConverter<AudioEncoding>(AudioEncoding.Unknown)
            {
                { @"BdItem.MetaData.Audio.Codec.AC3", AudioEncoding.AC3 },
                { @"BdItem.MetaData.Audio.Codec.HDA", AudioEncoding.PCM_HD },
                { @"BdItem.MetaData.Audio.Codec.HDAHD", AudioEncoding.PCM_HD },
                { @"BdItem.MetaData.Audio.Codec.LPCM", AudioEncoding.LPCM }
            };

        #endregion

        #region IPttLicenseLimitable implementation

        /// <summary>
        /// Computed on each read, so it follows any later change to Format or Channels.
        /// </summary>
        public LicenseLimitationId LicenseLimitation
        {
            get
            {
                return EncoderLicenseHandling.GetAudioCodecLimitationID(Format, Channels);
            }
        }

        #endregion

        #region IAudioStreamWithProfile

        /// <summary>
        /// Publicly settable, unlike the stream properties, so other code can replace the
        /// attributes object.
        /// </summary>
        public ProfileAudioAttributes AudioAttributes
        {
            get;
            set;
        }

        #endregion
    }
    #endregion

    #region Video
    internal class PttBdVideoStream : PttBdItem, IVideoStream
    {
        public PttBdVideoStream(NMTTranscoderLib.INMTranscoderItemConfigurator _configurator, PttItem parent, PttItem previous, int internalIndex)
            : base(_configurator, parent, previous, internalIndex)
        {
            NMCoFoundationLib.INMCFConstStringVariantDictionary _metaInfo = _configurator.GetItemMetaInformation();
            if (_metaInfo != null)
            {
                var aspectX = Convert.ToInt32(_metaInfo.GetValue(@"BdItem.MetaData.Video.AspectX"));
                var aspectY = Convert.ToInt32(_metaInfo.GetValue(@"BdItem.MetaData.Video.AspectY"));
                // Guards the division: a zero AspectY gives 0. For example, 16 and 9 give about
                // 1.778.
                AspectRatio = aspectY != 0 ? (aspectX / (double)aspectY) : 0;

                // Codec keys not in the table below leave Codec as the localized "idsUnknown" text
                // given to the converter.
                Codec = _converterEncoding.Convert(_metaInfo.GetValue(@"BdItem.MetaData.Video.Codec") as String);
                FrameRate = Convert.ToDouble(_metaInfo.GetValue(@"BdItem.MetaData.Video.FrameRate"));

                var width = Convert.ToInt32(_metaInfo.GetValue(@"BdItem.MetaData.Video.Width"));
                var height = Convert.ToInt32(_metaInfo.GetValue(@"BdItem.MetaData.Video.Height"));
                VideoResolution = new Resolution(width, height);

                BitRate = Convert.ToInt32(_metaInfo.GetValue(@"BdItem.MetaData.Video.BitRate"));
                // Any non-zero Interlaced value counts as interlaced; 0 or a missing value gives
                // progressive.
                ScanType = Convert.ToInt32(_metaInfo.GetValue(@"BdItem.MetaData.Video.Interlaced")) != 0 ? VideoScanType.Interlaced : VideoScanType.Progressive;
            }
        }

        #region IPttVideoStream

        public Int32 BitRate
        {
            get;
            protected set;
        }

        public Double FrameRate
        {
            get;
            protected set;
        }

        public Resolution VideoResolution
        {
            get;
            protected set;
        }

        public String Codec
        {
            get;
            protected set;
        }

        public VideoScanType ScanType
        {
            get;
            protected set;
        }

        public Double AspectRatio
        {
            get;
            protected set;
        }

        /// <summary>
        /// Its values are exactly the strings that LicenseLimitation switches on. Renaming one
        /// would send that codec to LicenseLimitationId.unknown.
        /// </summary>
        static private PttStringToTypeConverter<String> _converterEncoding = new PttStringToTypeConverter<String>(Resources.StringLoader.Load("idsUnknown"))
        {
            { @"BdItem.MetaData.Video.Codec.H264", "H264" },
            { @"BdItem.MetaData.Video.Codec.Mpeg2", "MPEG2" },
            { @"BdItem.MetaData.Video.Codec.MVC", "MVC" }
        };

        #endregion

        #region IPttLicenseLimitable implementation

        public LicenseLimitationId LicenseLimitation
        {
            get
            {
                // The localized unknown codec text matches no case and returns
                // LicenseLimitationId.unknown.
                switch (Codec)
                {
                    case "H264":
                        return LicenseLimitationId.bluray_burn_feature_video003_h264;
                    case "MPEG2":
                        return LicenseLimitationId.bluray_burn_feature_video004_mpeg2;
                    case "MVC":
                        return LicenseLimitationId.bluray_burn_feature_video006_mvc;
                    default:
                        return LicenseLimitationId.unknown;
                }
            }
        }

        #endregion
    }
    #endregion

    #region Container

    internal class PttBdStreamContainer : PttBdItem, IStreamContainer
    {
        public PttBdStreamContainer(NMTTranscoderLib.INMTranscoderItemConfigurator _configurator, PttItem parent, PttItem previous, int internalIndex)
            : base(_configurator, parent, previous, internalIndex)
        {
        }

        /// <summary>
        /// Looks only at immediate children, not deeper descendants. The query is lazy, so it is
        /// evaluated again on each enumeration.
        /// </summary>
        private System.Collections.Generic.IEnumerable<T> GetStreams<T>()
        {
            return this.ImmediateChildren().Where(a => a is T).Select(a => (T)a);
        }

        public System.Collections.Generic.IEnumerable<IAudioStream> AudioStreams
        {
            get
            {
                // Leaves out PCM_HD and Unknown streams, so HD audio and unrecognized codecs are
                // never offered as audio streams of this container.
                return this.GetStreams<IAudioStream>().Where(item => item.Format != AudioEncoding.PCM_HD && item.Format != AudioEncoding.Unknown);
            }
        }

        public System.Collections.Generic.IEnumerable<IVideoStream> VideoStreams
        {
            get
            {
                return this.GetStreams<IVideoStream>();
            }
        }

        public System.Collections.Generic.IEnumerable<ISubtitleStream> SubtitleStreams
        {
            get
            {
                return this.GetStreams<ISubtitleStream>();
            }
        }
    }
    #endregion
}
