// Video codecs of source streams, profiles and encoder settings.
namespace Ellemex.Recode.CommonContracts.Encoding
{
    public enum VideoEncoding
    {
        None = 0,
        Invalid,
        Unavailable,
        NoEncoding,
        NoVideo,
        MPEG1,
        MPEG2,
        MPEG2PS,
        /// <summary>
        /// MPEG2_DVD, DVDVideo and AvCodecDVD share DVD's value, so they compare equal and cannot
        /// appear as separate case labels in one switch.
        /// </summary>
        DVD,
        MPEG2_DVD = DVD,
        DVDVideo = DVD,
        AvCodecDVD = DVD,
        MPEG4,
        Xvid,
        AVI,
        H263,
        H264,
        H264HP,
        AVC,
        H265,
        FlashVideo,
        wmv,
        wmv9,
        EllemexDigital,
        EllemexDigitalV2,
    }
}
