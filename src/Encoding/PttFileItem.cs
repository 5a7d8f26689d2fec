/*
 * A media item built from a stream metadata container. The constructor copies the item's identity,
 * duration, stream type and display name from that container. Crop lookup is handed to the nearest
 * enclosing file media source.
 */
using System;
using System.Text;
using Ellemex.Framework.SmmContracts;
using Ellemex.Framework.SmmBasics;
using Ellemex.Recode.CommonContracts;
using NMTTranscoderLib;

namespace Ellemex.Recode.Encoding
{
    public class PttFileItem : PttItem
    {
        public PttFileItem(IPropertyContainer streamMetaData, INMTranscoderItemConfigurator configurator, PttFileItem parent, PttFileItem previous, string uniqueId)
            :base(configurator, parent, previous)
        {
            UniqueId = uniqueId;

            this.StreamMetaData = streamMetaData;
            this.Duration = GetDuration(StreamMetaData);
            // streamMetaData must not be null, since HasProperty is called on it here outside any
            // try block.
            if(this.StreamMetaData.HasProperty(PropertyKeyFactory.Create(PredefinedPropertyKey.STREAM_TYPE)))
            {
                StreamType =  streamMetaData.GetString(PropertyKeyFactory.Create(PredefinedPropertyKey.STREAM_TYPE));
            }
            // Name prefers STREAM_NAME and falls back to CONTENTDESC_NAME; with neither, it keeps
            // whatever the base constructor set.
            if (this.StreamMetaData.HasProperty(PropertyKeyFactory.Create(PredefinedPropertyKey.STREAM_NAME)))
            {
                this.Name = streamMetaData.GetString(PropertyKeyFactory.Create(PredefinedPropertyKey.STREAM_NAME));
            }
            else if (this.StreamMetaData.HasProperty(PropertyKeyFactory.Create(PredefinedPropertyKey.CONTENTDESC_NAME)))
            {
                this.Name = streamMetaData.GetString(PropertyKeyFactory.Create(PredefinedPropertyKey.CONTENTDESC_NAME));
            }
        }

        /// <summary>
        /// A missing key or any exception, including one from a null container, gives 0.
        /// </summary>
        public static long GetDuration(IPropertyContainer streamMetaData)
        {
            try
            {
                IPropertyKey numKey = PropertyKeyFactory.Create(PredefinedPropertyKey.MEDIA_DURATION);
                if (streamMetaData.HasProperty(numKey))
                {
                    // The stored value is multiplied by 1000 and rounded up, so 12.3456 becomes
                    // 12346.
                    return (long)Math.Ceiling(1000 * streamMetaData.GetDouble(numKey));
                }
            }
            catch (Exception)
            {
            }
            return 0;
        }

        public IPropertyContainer StreamMetaData 
        {
            get;
            private set;
        }

        public override CropRect GetAutoDetectedCrop()
        {
            // The search starts at this item and climbs Parent links to the first
            // PttFileMediaSource. If none is found, an empty CropRect is returned.
            IItem parent = this;
            while (parent != null)
            {
                if (parent is PttFileMediaSource)
                {
                    return (parent as PttFileMediaSource).CropRectangle;
                }
                parent = parent.Parent;
            }
            return new CropRect();
        }
    }
}
