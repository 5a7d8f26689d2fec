using Ellemex.Recode.CommonContracts.Encoding;
using Ellemex.Recode.Helper;
using Xunit;

namespace Ellemex.Recode.Tests
{
    // A disc job's progress is split between import, transcode, burn and image writing by its target.
    public class DiscRippingProgressTests
    {
        [Theory]
        [InlineData(TargetType.DISC, 0.35, 0.35, 0.0)]
        [InlineData(TargetType.LocalDrive, 0.7, 0.0, 0.0)]
        [InlineData(TargetType.ISO, 0.5, 0.0, 0.2)]
        public void SharesFollowTheTargetAndAlwaysMakeTheWhole(TargetType target, double shrink, double burn, double iso)
        {
            var splitter = new DiscRippingProgressSplitter(target);
            Assert.Equal(shrink, splitter.Shrink, 6);
            Assert.Equal(burn, splitter.Burn, 6);
            Assert.Equal(iso, splitter.WriteISO, 6);

            // A slow file-system analysis takes a larger share; the other steps shrink in proportion.
            splitter.Import = 0.5;
            Assert.Equal(1.0, splitter.Import + splitter.Shrink + splitter.Burn + splitter.WriteISO, 6);
            Assert.Equal(shrink / 0.7 * 0.5, splitter.Shrink, 6);
        }
    }
}
