/*
 * Holds the encoders for one recoding profile and picks which encoder handles a given item. The
 * static factory builds a single-encoder DVD container when the profile's video format is DVD, and
 * a file container otherwise. It hands back null when the result has no default encoder.
 * Subclasses supply the per-item indexer and the encoder list, while the base keeps the profile
 * GUID and the container format read at construction.
 */
using System.Collections.Generic;
using System.Linq;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.CommonContracts.Encoding;
using Ellemex.Recode.Encoding.PTT;
using Ellemex.Recode.JobManager;

namespace Ellemex.Recode.Encoding
{
    public abstract class EncoderContainer : IEncoderContainer
    {
        protected IEncoder _default;

        public abstract IEncoder this[IItem mediaItem]
        {
            get;
        }

        public abstract IEnumerable<IEncoder> Encoders
        {
            get;
        }

        public IEncoder Default
        {
            get
            {
                // Prefers the first encoder the subclass enumerates and falls back to _default
                // only when that list is empty or starts with null.
                return Encoders.FirstOrDefault() ?? _default;
            }

            protected set
            {
                _default = value;
            }
        }

        public string ProfileGUID
        {
            get;
            private set;
        }

        public ContainerFormats ContainerID
        {
            get;
            private set;
        }

        public abstract string DumpSettings();

        protected EncoderContainer(RecodeBaseProfile baseProfile)
        {
            ProfileGUID = baseProfile.GUID;
            ContainerID = (ContainerFormats)((ProfileAttribute<ContainerFormats>)baseProfile.ContainerID).ID;
        }

        public static EncoderContainer CreateEncoderContainer(RecodeBaseProfile baseProfile, IMediaSource mediaSource)
        {
            EncoderContainer encoderContainer = null;
            if ((VideoEncoding)((ProfileAttribute<VideoEncoding>)baseProfile.VideoFormatID).ID == VideoEncoding.DVD)
            {
                encoderContainer = new PttDvdEncoderContainer(baseProfile);
            }
            else
            {
                encoderContainer = new PttFileEncoderContainer(baseProfile, mediaSource);
            }

            // A container without a usable default encoder is reported as null instead of being
            // returned.
            if (encoderContainer == null || encoderContainer.Default == null)
            {
                return null;
            }

            return encoderContainer;
        }

        public virtual void InitEncoderForItem(IItem item)
        {
        }
    }
}
