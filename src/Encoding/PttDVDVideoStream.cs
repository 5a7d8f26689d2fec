using Ellemex.License;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Helper;
using NMTTranscoderLib;

namespace Ellemex.Recode.Encoding
{
	/// <summary>
	/// Representation of the Video track of a DVD Video
	/// </summary>
	internal class PttDvdVideoStream : PttDvdItem, IVideoStream
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PttDvdVideoStream"/> class.
		/// </summary>
		/// <param name="_configurator">The _configurator.</param>
		/// <param name="parent">The parent.</param>
		/// <param name="previous">The previous.</param>
		public PttDvdVideoStream(INMTranscoderItemConfigurator _configurator, PttItem parent, PttItem previous)
			: base(_configurator, parent, previous)
		{
		}
		/// <summary>
		/// Gets the bit rate.
		/// </summary>
		/// <value>The bit rate.</value>
		#region IVideoStream Members

		public int BitRate
		{
			get { return MetadataHelper.GetMetaInfoIntValue(PttConfigurator, "DvdItem.MetaData.Video.BitRate"); }
		}

		/// <summary>
		/// Gets the frame rate.
		/// </summary>
		/// <value>The frame rate.</value>
		public double FrameRate
		{
			get { return MetadataHelper.GetMetaInfoDoubleValue(PttConfigurator, "DvdItem.MetaData.Video.FrameRate"); }
		}

		/// <summary>
		/// Gets the video resolution.
		/// </summary>
		/// <value>The video resolution.</value>
		public Resolution VideoResolution
		{
			get
			{
				return new Resolution(MetadataHelper.GetMetaInfoIntValue(PttConfigurator, "DvdItem.MetaData.Video.Width"),
				                      MetadataHelper.GetMetaInfoIntValue(PttConfigurator, "DvdItem.MetaData.Video.Height"));
			}
		}

		/// <summary>
		/// Gets the codec.
		/// </summary>
		/// <value>The codec.</value>
		public string Codec
		{
			get { return MetadataHelper.GetMetaInfoStringValue(PttConfigurator, "DvdItem.MetaData.Video.Codec"); }
		}

		/// <summary>
		/// Gets the VideoScanType.
		/// </summary>
		public VideoScanType ScanType
		{
			get { return (MetadataHelper.GetMetaInfoIntValue(PttConfigurator, "DvdItem.MetaData.Video.Interlaced") == 0) ? VideoScanType.Progressive : VideoScanType.Interlaced; }
		}

		/// <summary>
		/// Gets the license limitation.
		/// </summary>
		/// <value>The license limitation.</value>
		public LicenseLimitationId LicenseLimitation
		{
			get { return LicenseLimitationId.DvdTitleSimple; }
		}

		/// <summary>
		/// Gets the aspect ratio.
		/// </summary>
		/// <value>The aspect ratio.</value>
		public double AspectRatio
		{
			get
			{
				var aspectX = MetadataHelper.GetMetaInfoIntValue(PttConfigurator, "DvdItem.MetaData.Video.AspectX");
				var aspectY = MetadataHelper.GetMetaInfoIntValue(PttConfigurator, "DvdItem.MetaData.Video.AspectY");

				if (aspectY == 0)
					return 0;

				return aspectX / (double)aspectY;
			}
		}
		#endregion
	}
}
