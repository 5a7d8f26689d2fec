/*
 * Wraps one encoder, built at construction with one as the count the file container fills with an
 * audio stream count. It returns that encoder for every item, whatever item is passed.
 */
using System.Collections.Generic;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.CommonContracts.Encoding;
using Ellemex.Recode.JobManager;

namespace Ellemex.Recode.Encoding
{
    public class PttDvdEncoderContainer : EncoderContainer
    {
        public override IEncoder this[IItem mediaItem]
        {
            get
            {
                return _default;
            }
        }

        public override IEnumerable<IEncoder> Encoders
        {
            get
            {
                // Always yields exactly one element, which is null when the factory produced no
                // encoder.
                yield return _default;
            }
        }

        public PttDvdEncoderContainer(RecodeBaseProfile baseProfile)
            : base(baseProfile)
        {
            base.Default = EncoderFactory.CreateEncoder(baseProfile, 1);
        }

        public override string DumpSettings()
        {
            // With no encoder the dump is an empty string.
            if (base.Default == null)
            {
                return string.Empty;
            }

            return base.Default.DumpSettings(true);
        }
    }
}
