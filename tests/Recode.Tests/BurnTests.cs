using Ellemex.Recode.Helper;
using Xunit;

namespace Ellemex.Recode.Tests
{
    // Under Mono: DVDSaveISOTask and DVDBurnTask cannot load here (Locator; a Window field) and BurnHelper's
    // constructor needs DependencyPropertyDescriptor.AddValueChanged, which Mono lacks. What runs is the disc label rule
    // both tasks apply when the options do not allow 16-bit Unicode labels.
    public class BurnTests
    {
        [Fact]
        public void DiscLabelKeepsItsLengthWithOnlyIsoCharacters()
        {
            Assert.Equal("Urlaub 2019_S_d_ Teil_1 (A-Z)", BurnHelper.IsoFromJolietName("Urlaub 2019/Süd: Teil*1 (A-Z)"));
        }
    }
}
