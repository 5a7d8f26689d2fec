/*
 * Describes one video stream of a file source from its stream metadata: codec, the license
 * limitation its codec falls under, bit rate, frame rate, aspect ratio, resolution and scan type.
 * Construction fails for Theora streams. When the stream reports no average frame rate, the
 * constructor walks up the parent chain to the owning file media source and asks the global
 * metadata provider for that stream's frame rate instead.
 */
using System;
using Ellemex.Framework.SmmBasics;
using Ellemex.Framework.SmmContracts;
using Ellemex.License;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Helper;
using NMTTranscoderLib;

namespace Ellemex.Recode.Encoding.PTT.MediaSource
{
    public class PttFileVideoStream : PttFileItem, IVideoStream
    {
        #region construction

        public PttFileVideoStream(IPropertyContainer streamMetaData, INMTranscoderItemConfigurator configurator, PttFileItem parent, PttFileItem previous, string uniqueId, bool isInterlaced, int streamId)
            : base(streamMetaData, configurator, parent, previous, uniqueId)
        {
            Codec = StreamMetaData.GetStringValue(PredefinedPropertyKey.VideoCodec);

            // The comparison ignores case, so any casing of THEORA throws and stops construction
            // of this stream.
            if (string.Compare(Codec, "THEORA", true) == 0)
                throw new Exception("Unsupported video Codec");

            LicenseLimitation = GetLicenseLimitation();
            BitRate = StreamMetaData.GetInt32Value(PredefinedPropertyKey.VideoBitRate);
            FrameRate = StreamMetaData.GetDoubleValue(PredefinedPropertyKey.VideoFrameRateAverage);

            // A zero average frame rate starts the fallback. FrameRate stays 0 if the fallback
            // throws, finds no PttFileMediaSource ancestor or gets no metadata.
            if (FrameRate == 0)
            {
                try
                {
                    // Only the nearest PttFileMediaSource ancestor is queried; the loop breaks
                    // after it whether or not a value was found.
                    for (IItem root = parent; root != null; root = root.Parent)
                    {
                        if (root is PttFileMediaSource)
                        {
                            MediaPath item = new MediaPath((root as PttFileMediaSource).SourcePath, false);
                            var metaData = SmmHelper.GetInstance().GlobalMetadataProvider.GetMetadata(item,
                                new[] { PropertyKeyFactory.Create(PredefinedPropertyKey.VideoFrameRate) },
                                item.TryGetLastWriteTimeUtc(), GmdsUpdate.Auto);
                            if (metaData == null)
                                break;

                            // streamId selects this stream's entry in the file-wide metadata.
                            var valueContainer = metaData.GetStreamMetadata(streamId);
                            FrameRate = valueContainer.GetDoubleValue(PredefinedPropertyKey.VideoFrameRate);

                            break;
                        }
                    }
                }
                catch (Exception) { }
            }

            AspectRatio = StreamMetaData.GetDoubleValue(PredefinedPropertyKey.VideoDisplayAspectRatio);

            // An ArgumentException while reading the image size gives a 0x0 resolution instead of
            // failing construction.
            try
            {
                IPropertyKey pk = PropertyKeyFactory.Create(PredefinedPropertyKey.VideoImageSize);
                Dimension dimension = StreamMetaData.GetDimension(pk);
                VideoResolution = new Resolution(dimension.Width, dimension.Height);
            }
            catch (ArgumentException)
            {
                VideoResolution = new Resolution(0, 0);
            }
            ScanType = StreamMetaData.GetInt32Value(PredefinedPropertyKey.VideoAnalysisInterlacedProbability) != 0 ? VideoScanType.Interlaced : VideoScanType.Progressive;

            // The scan type that is finally kept comes from the caller's isInterlaced argument.
            ScanType = isInterlaced ? VideoScanType.Interlaced : VideoScanType.Progressive;
        }

        #endregion

        #region public properties

        public int BitRate { get; private set; }

        public double FrameRate { get; private set; }

        public double AspectRatio { get; private set; }

        public Resolution VideoResolution { get; private set; }

        public string Codec { get; private set; }

        /// <summary>
        /// Unlike the other properties, this one has a public setter, so it can change after
        /// construction.
        /// </summary>
        public VideoScanType ScanType { get; set; }

        public LicenseLimitationId LicenseLimitation { get; private set; }

        #endregion

        #region helper methods

        /// <summary>
        /// Maps the codec string to its license limitation. MPEG4_P2 and MPEG4_H261 share
        /// CodecMpeg4, and unlisted or differently cased codecs give Unspecified.
        /// </summary>
        private LicenseLimitationId GetLicenseLimitation()
        {
            switch (StreamMetaData.GetStringValue(PredefinedPropertyKey.VideoCodec))
            {
                case "VC1":
                    return LicenseLimitationId.CodecVc1;
                case "MPEG4_H264":
                    return LicenseLimitationId.CodecH264;
                case "MPEG4_H263":
                    return LicenseLimitationId.CodecH263;
                case "MPEG1":
                    return LicenseLimitationId.CodecMpeg1;
                case "MPEG2":
                    return LicenseLimitationId.CodecMpeg2;
                case "MPEG4_P2":
                case "MPEG4_H261":
                    return LicenseLimitationId.CodecMpeg4;
                case "VP6":
                    return LicenseLimitationId.CodecVp6;
                default:
                    return LicenseLimitationId.Unspecified;
            }
        }

        #endregion
    }
}
