/*
 * Exposes one DVD audio track to the encoding layer by reading its attributes from the transcoder
 * item's metadata through MetadataHelper. Most properties query the configurator on every access,
 * while BitRate is captured once in the constructor and can later be overwritten. Codec and
 * extension strings are turned into enums through two static lookup tables shared by all
 * instances. The display name combines the language, the codec text and the channel text.
 */
namespace Ellemex.Recode.Encoding
{
    using Ellemex.License;
    using Ellemex.Recode.CommonContracts;
    using Ellemex.Recode.CommonContracts.Encoding;
    using Ellemex.Recode.Helper;
    using Ellemex.Recode.JobManager;
    using NMTTranscoderLib;

    internal class PttDvdAudioStream : PttDvdItem, IAudioStream, IAudioStreamWithProfile
    {
        #region Initialization

        /// <summary>
        /// AudioAttributes starts as a fresh attribute set. BitRate is read only here and stored,
        /// so later metadata changes do not reach it unless the property is set again.
        /// </summary>
        public PttDvdAudioStream(INMTranscoderItemConfigurator _configurator, PttItem parent, PttItem previous)
            : base(_configurator, parent, previous)
        {
            AudioAttributes = new ProfileAudioAttributes();
            BitRate = MetadataHelper.GetMetaInfoIntValue(PttConfigurator, "DvdItem.MetaData.Audio.BitRate");
        }

        protected override string GetItemDisplayName()
        {
            // Joins the current Language, the codec display text and the channel text with single
            // spaces. An empty or null Language leaves a leading space.
            return string.Format("{0} {1} {2}", Language, DisplayFormat, GetChannelsDisplayString(Channels));
        }


        #endregion // Initialization

        #region Properties

        public ProfileAudioAttributes AudioAttributes { get; set; }

        /// <summary>
        /// Gets the Bit Rate of the source media for the selected audio.
        /// </summary>
        public int BitRate  { get; set; }

        /// <summary>
        /// Gets the number of channels in the selected audio content for the source DVD.
        /// </summary>
        public int Channels
        {
            // Read from metadata on every access rather than cached, unlike BitRate.
            get { return MetadataHelper.GetMetaInfoIntValue(PttConfigurator, "DvdItem.MetaData.Audio.Channels"); }
        }

        /// <summary>
        /// Gets the index of the audio content relative to the entire source media.
        /// </summary>
        public int InternalIndex
        {
            get { return MetadataHelper.GetMetaInfoIntValue(PttConfigurator, "DvdItem.MetaData.Index"); }
        }

        /// <summary>
        /// Gets the samples per second, expressed in hertz (Hz), for the audio content of interest.
        /// </summary>
        public int SampleRate
        {
            get { return MetadataHelper.GetMetaInfoIntValue(PttConfigurator, "DvdItem.MetaData.Audio.SampleRate"); }
        }

        /// <summary>
        /// Gets a string that represents the type code from the audio portion of the source media.
        /// </summary>
        public string DisplayFormat
        {
            // Derived from Format on each call, so the text follows the codec mapping table below.
            get { return GetFormatDisplayString(Format); }
        }

        /// <summary>
        /// Codec of the DVD Audio track
        /// </summary>
        public AudioEncoding Format
        {
            // The raw codec key from metadata is looked up in _converterEncoding. For example, a
            // metadata value of "DvdItem.MetaData.Audio.Codec.LPCM" yields AudioEncoding.LPCM.
            get { return _converterEncoding.Convert(MetadataHelper.GetMetaInfoStringValue(PttConfigurator, "DvdItem.MetaData.Audio.Codec")); }
        }

        public AudioExtension Extension
        {
            // Follows the same lookup pattern as Format, but uses the extension table.
            get { return _converterExtension.Convert(MetadataHelper.GetMetaInfoStringValue(PttConfigurator, "DvdItem.MetaData.Audio.Extension")); }
        }

        public string Language
        {
            get { return MetadataHelper.GetMetaInfoStringValue(PttConfigurator, "DvdItem.MetaData.Audio.Language"); }
        }

        public string TwoLetterLC
        {
            // Reads the ISO 639 alpha-2 code, which is a separate metadata entry from the Language
            // text above.
            get { return MetadataHelper.GetMetaInfoStringValue(PttConfigurator, "DvdItem.MetaData.Audio.ISO639Alpha2"); }
        }

        #endregion // Properties

        #region IOfferItemLicense implementation

        /// <summary>
        /// Retrieves Type of license required.
        /// </summary>
        public LicenseLimitationId LicenseLimitation
        {
            // Constant for every audio stream, so the license requirement does not vary with codec
            // or channel count.
            get { return LicenseLimitationId.DvdAudio; }
        }

        #endregion // IOfferItemLicense implementation

        #region Static Members

        /// <summary>
        /// Static, so the language builds it before any instance exists and all streams share it.
        /// It maps the four extension keys to AudioExtension values, and AudioExtension.Unkown is
        /// passed to the converter's constructor.
        /// </summary>
        private static PttStringToTypeConverter<AudioExtension> _converterExtension
            = new PttStringToTypeConverter<AudioExtension>(AudioExtension.Unkown)
                  {
                      {
                          "DvdItem.MetaData.Audio.Extension.Normal",
                          AudioExtension.Normal
                      },
                      {
                          "DvdItem.MetaData.Audio.Extension.VisualImpaired",
                          AudioExtension.VisuallyImpaired
                      },
                      {
                          "DvdItem.MetaData.Audio.Extension.DirComments1",
                          AudioExtension.Director1
                      },
                      {
                          "DvdItem.MetaData.Audio.Extension.DirComments2",
                          AudioExtension.Director2
                      },
                  };

        /// <summary>
        /// Maps the four codec keys to AudioEncoding values: HDA maps to DTSHigh and MPEG2 maps to
        /// MPEG. AudioEncoding.Invalid is passed to the converter's constructor.
        /// </summary>
        private static PttStringToTypeConverter<AudioEncoding> _converterEncoding
            = new PttStringToTypeConverter<AudioEncoding>(AudioEncoding.Invalid)
                  {
                      {
                          "DvdItem.MetaData.Audio.Codec.AC3",
                          AudioEncoding.AC3
                      },
                      {
                          "DvdItem.MetaData.Audio.Codec.HDA",
                          AudioEncoding.DTSHigh
                      },
                      {
                          "DvdItem.MetaData.Audio.Codec.LPCM",
                          AudioEncoding.LPCM
                      },
                      {
                          "DvdItem.MetaData.Audio.Codec.MPEG2",
                          AudioEncoding.MPEG
                      }
                  };

        #endregion //Static members
    }
}
