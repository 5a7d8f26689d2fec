/*
 * Represents a DVD title as a stream container and takes its auto-detected crop from the metadata
 * of its first video stream child.
 */
using System;
using System.Linq;
using Ellemex.Recode.CommonContracts;
using NMTTranscoderLib;
using NMCoFoundationLib;
using Ellemex.Recode.Helper;

namespace Ellemex.Recode.Encoding
{
    class PttDvdTitle : PttDvdStreamContainer, IDvdTitle, ICompressableItem
    {
        public PttDvdTitle(INMTranscoderItemConfigurator configurator, PttItem parent, PttItem previous)
            : base(configurator, parent, previous)
        {
        }

        public override CropRect GetAutoDetectedCrop()
        {
            return GetVideoAutoDetectedCrop(this);
        }

        /// <summary>
        /// Static, so other stream containers can reuse it. Only the first IVideoStream child is
        /// consulted, and it must be a PttDvdItem to supply a configurator. If there is no such
        /// child, or any of the four crop values cannot be read, the default CropRect is returned.
        /// </summary>
        public static CropRect GetVideoAutoDetectedCrop(PttDvdStreamContainer title)
        {
            try
            {
                if (title.Children.Where(o => o is IVideoStream).FirstOrDefault() is PttDvdItem metadata)
                {
                    return new CropRect(
                        MetadataHelper.GetMetaInfoIntValue(metadata.PttConfigurator, "DvdItem.MetaData.Video.CropLeft"),
                        MetadataHelper.GetMetaInfoIntValue(metadata.PttConfigurator, "DvdItem.MetaData.Video.CropTop"),
                        MetadataHelper.GetMetaInfoIntValue(metadata.PttConfigurator, "DvdItem.MetaData.Video.CropRight"),
                        MetadataHelper.GetMetaInfoIntValue(metadata.PttConfigurator, "DvdItem.MetaData.Video.CropBottom"));
                }
            }
            catch (Exception)
            {
                // Do nothing, fall back to no crop, as the base item gives.
            }
            return new CropRect();
        }
    }
}
