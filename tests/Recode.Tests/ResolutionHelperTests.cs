/*
 * Checks how RecodeBaseProfile.GetResolutionValues combines a profile's resolution choice, set
 * through ResolutionID.ID, with a source width and height to give the output size.
 */
using Ellemex.Recode.Encoding;
using Ellemex.Recode.JobManager;
using Xunit;
using EncodingResolution = Ellemex.Recode.CommonContracts.Encoding.Resolution;
using Resolution = Ellemex.Recode.CommonContracts.Resolution;

namespace Ellemex.Recode.Tests
{
    public class ResolutionHelperTests
    {
        [Fact]
        public void SameAsSourceKeepsTheSourceSize()
        {
            var profile = new RecodeBaseProfile();
            profile.ResolutionID.ID = EncodingResolution.SameAsSource;

            // A 1920 x 1080 source is expected to give 1920 x 1080 back.
            var result = profile.GetResolutionValues(new Resolution(1920, 1080));

            Assert.Equal(1920, result.Horizontal);
            Assert.Equal(1080, result.Vertical);
        }

        [Fact]
        public void CustomSizeFillsMissingSideFromSource()
        {
            // Only the width is set; with a 1280 x 720 source the height is expected to be the
            // source's 720, not 360 as keeping the aspect ratio would give.
            var profile = new RecodeBaseProfile { ResolutionX = 640 };
            profile.ResolutionID.ID = EncodingResolution.Custom;

            var result = profile.GetResolutionValues(new Resolution(1280, 720));

            Assert.Equal(640, result.Horizontal);
            Assert.Equal(720, result.Vertical);
        }
    }
}
