/*
 * Encoder built from a base profile: the transcoder profile comes from the factory using the
 * profile's container, audio format and video format.
 */
namespace Ellemex.Recode.Encoding.PTT
{
    using System.Text;

    using Ellemex.Recode.JobManager;

    public class PttFileEncoder : PttEncoder
    {
        public PttFileEncoder(RecodeBaseProfile baseProfile, int audioStreamCount)
            : base(PttProfileFactory.CreateProfile(baseProfile.ContainerID.ID, baseProfile.Audio.AudioFormatID.ID, baseProfile.VideoFormatID.ID), baseProfile, audioStreamCount)
        {
            // Target size is replaced by an in-memory property fixed at 0 that never reaches the
            // transcoder profile.
            this.TargetSize = new PttEncodingPropertyFake<long>(0);
        }
    }
}
