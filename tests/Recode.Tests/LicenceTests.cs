using Ellemex.License;
using Ellemex.Recode.CommonContracts.Encoding;
using Ellemex.Recode.Encoding;
using Xunit;

namespace Ellemex.Recode.Tests
{
    // The licence gates themselves (LicenseHelper) read App.Current.License, and App cannot load under Mono. What runs is
    // the choice of the limitation that gates a codec: a codec mapped to None is never checked against the licence.
    public class LicenceTests
    {
        [Fact]
        public void LicensedCodecsAreGatedByTheirLimitation()
        {
            Assert.Equal(LicenseLimitationId.MPEG4AVCCodec, EncoderLicenseHandling.GetVideoCodecLimitationID(VideoEncoding.H264));
            Assert.Equal(LicenseLimitationId.DVDEncoding, EncoderLicenseHandling.GetVideoCodecLimitationID(VideoEncoding.DVD));
            Assert.Equal(LicenseLimitationId.DVDEncoding, EncoderLicenseHandling.GetVideoCodecLimitationID(VideoEncoding.MPEG2PS));
            Assert.Equal(LicenseLimitationId.DTSCodec, EncoderLicenseHandling.GetAudioCodecLimitationID(AudioEncoding.DTS, 6));

            // Surround sound is one limitation for stereo and 5.1; with no channel count the caller checks both.
            Assert.Equal(LicenseLimitationId.SurroundSoundCodec, EncoderLicenseHandling.GetAudioCodecLimitationID(AudioEncoding.SS20, 2));
            Assert.Equal(LicenseLimitationId.SurroundSoundCodec, EncoderLicenseHandling.GetAudioCodecLimitationID(AudioEncoding.SS20, 6));
            Assert.Equal(LicenseLimitationId.None, EncoderLicenseHandling.GetAudioCodecLimitationID(AudioEncoding.SS20, 0));
        }
    }
}
