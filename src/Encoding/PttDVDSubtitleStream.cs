/*
 * Reads a DVD subtitle track's language, ISO 639 two-letter code, caption kind and index from the
 * item's metadata through MetadataHelper. Each property queries the configurator on every access
 * and stores nothing. Only the caption kind goes through the static string-to-enum converter
 * table.
 */
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Helper;
using NMTTranscoderLib;

namespace Ellemex.Recode.Encoding
{
	/// <summary>
	/// Represents one subtitle track
	/// </summary>
	internal class PttDvdSubtitleStream : PttDvdItem, ISubtitleStream
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PttDvdSubtitleStream"/> class.
		/// </summary>
		/// <param name="_configurator">The _configurator.</param>
		/// <param name="parent">The parent.</param>
		/// <param name="previous">The previous.</param>
		public PttDvdSubtitleStream(INMTranscoderItemConfigurator _configurator, PttItem parent, PttItem previous)
			: base(_configurator, parent, previous)
		{
		}
		/// <summary>
		/// Gets the language.
		/// </summary>
		/// <value>The language.</value>
		#region ISubtitleStream Members

		public string Language
		{
			get { return MetadataHelper.GetMetaInfoStringValue(PttConfigurator, "DvdItem.MetaData.Subtitle.Language"); }
		}

		/// <summary>
		/// Gets the two letter LC.
		/// </summary>
		/// <value>The two letter LC.</value>
		public string TwoLetterLC
		{
			get { return MetadataHelper.GetMetaInfoStringValue(PttConfigurator, "DvdItem.MetaData.Subtitle.ISO639Alpha2"); }
		}

		/// Extension string converter
		private static PttStringToTypeConverter<SubtitleExtension> _converterExtension = new PttStringToTypeConverter<SubtitleExtension>(SubtitleExtension.NoInfo)
		{
			{"DvdItem.MetaData.Subtitle.Extension.Normal", SubtitleExtension.NormalCaptions},
			{"DvdItem.MetaData.Subtitle.Extension.Big", SubtitleExtension.Big},
			{"DvdItem.MetaData.Subtitle.Extension.Child", SubtitleExtension.Children},
			{"DvdItem.MetaData.Subtitle.Extension.ClosedNormal", SubtitleExtension.NormalCaptionsClosed},
			{"DvdItem.MetaData.Subtitle.Extension.ClosedBig", SubtitleExtension.BigCaptionsClosed},
			{"DvdItem.MetaData.Subtitle.Extension.ClosedChild", SubtitleExtension.ChildrenCaptionsClosed},
			{"DvdItem.MetaData.Subtitle.Extension.Forced", SubtitleExtension.Forced},
			{"DvdItem.MetaData.Subtitle.Extension.DirCommentNormal", SubtitleExtension.NormalCaptionsDirectors},
			{"DvdItem.MetaData.Subtitle.Extension.DirCommentBig", SubtitleExtension.BigCaptionsDirectors},
			{"DvdItem.MetaData.Subtitle.Extension.DirCommentChild", SubtitleExtension.ChildrenCaptionsDirectors},
		};

		/// <summary>
		/// Maps the metadata string to a SubtitleExtension through the shared converter table. A
		/// null string, or one that is not among the ten listed keys, gives
		/// SubtitleExtension.NoInfo.
		/// </summary>
		public SubtitleExtension Extension
		{
			get { return _converterExtension.Convert(MetadataHelper.GetMetaInfoStringValue(PttConfigurator, "DvdItem.MetaData.Subtitle.Extension")); }
		}

		/// <summary>
		/// This index comes from the track's metadata. It is not taken from the item's position in
		/// the sibling chain or from PttItem.Index, which reads the order option.
		/// </summary>
		public int InternalIndex
		{
			get { return MetadataHelper.GetMetaInfoIntValue(PttConfigurator, "DvdItem.MetaData.Index"); }
		}
		#endregion
	}
}
