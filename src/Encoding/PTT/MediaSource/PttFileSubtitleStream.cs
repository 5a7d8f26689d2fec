/*
 * Represents one subtitle stream of a file source. The constructor reads the stream language from
 * the configurator's metadata and turns its three-letter code into a display name and a two-letter
 * code. It then maps the codec string from the stream's property container to a subtitle format.
 * All values are fixed at construction.
 */
using Ellemex.Framework.SmmBasics;
using Ellemex.Framework.SmmContracts;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Encoding.PTT.Helpers;
using Ellemex.Recode.Helper;
using NMTTranscoderLib;

namespace Ellemex.Recode.Encoding.PTT.MediaSource
{
    internal class PttFileSubtitleStream : PttFileItem, ISubtitleStream
    {
        /// <summary>
        /// Holds the same property container that is passed to the base constructor.
        /// </summary>
        private IPropertyContainer retrievedMetaData;

        public PttFileSubtitleStream(IPropertyContainer streamMetaData,
            INMTranscoderItemConfigurator configurator,
            PttFileItem parent, PttFileItem previous,
            string uniqueId,
            int internalIndex)
            : base(streamMetaData, configurator, parent, previous, uniqueId)
        {
            InternalIndex = internalIndex;
            retrievedMetaData = streamMetaData;
            LanguageHelper.Language language = LanguageHelper.LanguageFromThreeLetterCode(MetadataHelper.GetMetaInfoStringValue(configurator, "NMT.MetaData.StreamLanguage"));

            // The language's display name serves as both the item Name and Language.
            Name = Language = language.DisplayName;
            TwoLetterLC = language.Iso639Alpha2;

            string format = retrievedMetaData.GetString(Ellemex.Framework.SmmBasics.PropertyKeyFactory.Create(Ellemex.Framework.SmmContracts.PredefinedPropertyKey.VideoCodec));
            // Matching is exact and case-sensitive. Any other codec string, including null, gives
            // Unknown.
            switch (format)
            {
                case "DVD":
                    Format = Subtitles.SubtitleFormat.Dvd_Subpicture;
                    break;
                case "ASS":
                    Format = Subtitles.SubtitleFormat.Text_Ass;
                    break;
                case "SRT":
                    Format = Subtitles.SubtitleFormat.Text_Srt;
                    break;
                case "SSA":
                    Format = Subtitles.SubtitleFormat.Text_Ssa;
                    break;
                case "UTF-8":
                    Format = Subtitles.SubtitleFormat.Text_Utf8;
                    break;
                default:
                    Format = Subtitles.SubtitleFormat.Unknown;
                    break;
            }
        }

        public Subtitles.SubtitleFormat Format { get; private set; }
        public string Language { get; private set; }
        public string TwoLetterLC { get; private set; }
        /// <summary>
        /// Always Empty for a stream read from a file.
        /// </summary>
        public SubtitleExtension Extension { get { return SubtitleExtension.Empty; } }
        public int InternalIndex { get; private set; }
    }
}
