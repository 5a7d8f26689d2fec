/*
 * Maps video and audio encoders to license limitation ids and turns those ids into limitation
 * states, optionally advertising an upgrade when a codec is not available.
 * GetLicenseForAllProfileAttributes walks every registered video and audio profile attribute item
 * and stores each item's state and blocked flag, using the same lookups that the per-encoder
 * methods expose. Encoders with no mapping resolve to LicenseLimitationId.None, which
 * CheckLimitationID treats as available without consulting LicenseHelper.
 */
using Ellemex.License;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.CommonContracts.Encoding;
using Ellemex.Recode.Helper;
using Ellemex.Recode.JobManager;

namespace Ellemex.Recode.Encoding
{
    public static class EncoderLicenseHandling
    {
        public static void GetLicenseForAllProfileAttributes()
        {
            foreach (ProfileAttributeItem<VideoEncoding> o in ProfileAttributeItem<VideoEncoding>.dict.Values)
            {
                o.LicenseLim = GetVideoEncoderLicenseState(o.ID, false);
                // An item is blocked only when it is not available and its limitation is also
                // reported as disabled.
                o.IsBlocked = (o.LicenseLim == RecodeLimitationState.NotAvailable) && LicenseHelper.IsLimitationDisabled(GetVideoCodecLimitationID(o.ID));
            }
            foreach (ProfileAttributeItem<AudioEncoding> o in ProfileAttributeItem<AudioEncoding>.dict.Values)
            {
                // Audio is checked with zero channels, which for SS20 takes the combined two- and
                // six-channel path in GetAudioEncoderLicenseState.
                o.LicenseLim = GetAudioEncoderLicenseState(o.ID, 0, false);
                // For SS20, the limitation id looked up with zero channels is None, because only
                // two or six channels are mapped.
                o.IsBlocked = (o.LicenseLim == RecodeLimitationState.NotAvailable) && LicenseHelper.IsLimitationDisabled(GetAudioCodecLimitationID(o.ID, 0));
            }
        }

        public static LicenseLimitationId GetVideoCodecLimitationID(VideoEncoding encoder)
        {
            switch (encoder)
            {
                case VideoEncoding.H264:
                    return LicenseLimitationId.MPEG4AVCCodec;
                case VideoEncoding.MPEG2:
                    return LicenseLimitationId.MPEG2Codec;
                case VideoEncoding.MPEG2PS:
                case VideoEncoding.DVD:
                    return LicenseLimitationId.DVDEncoding;
                case VideoEncoding.Xvid:
                    return LicenseLimitationId.XVIDCodec;
            }

            return LicenseLimitationId.None;
        }

        public static LicenseLimitationId GetAudioCodecLimitationID(AudioEncoding encoder, int channels)
        {
            switch (encoder)
            {
                case AudioEncoding.AAC:
                    return LicenseLimitationId.AACCodec;
                case AudioEncoding.DD:
                    return LicenseLimitationId.DolbyDigitalCodec;
                case AudioEncoding.Vorbis:
                    return LicenseLimitationId.VorbisCodec;
                case AudioEncoding.DTS:
                    return LicenseLimitationId.DTSCodec;
                case AudioEncoding.DTSHD:
                    return LicenseLimitationId.DTSHDCodec;
                case AudioEncoding.LPCM:
                    return LicenseLimitationId.LPCMCodec;
                case AudioEncoding.MP2:
                    return LicenseLimitationId.MPEG2AudioCodec;
                case AudioEncoding.SS51:
                    return LicenseLimitationId.SurroundSound51Codec;
                // SS20 has an id only for two or six channels; any other count breaks out of the
                // switch and falls through to None.
                case AudioEncoding.SS20:
                    switch (channels)
                    {
                        case 2:
                            return LicenseLimitationId.SurroundSoundCodec;
                        case 6:
                            return LicenseLimitationId.SurroundSoundCodec;
                    }
                    break;
                case AudioEncoding.FLAC:
                    return LicenseLimitationId.FLACCodec;
                case AudioEncoding.WAV:
                    return LicenseLimitationId.WAVCodec;
                case AudioEncoding.Mp3:
                    return LicenseLimitationId.MP3Codec;
                case AudioEncoding.WMA:
                    return LicenseLimitationId.WMACodec;
                case AudioEncoding.AC3:
                    return LicenseLimitationId.AC3Codec;
            }
            return LicenseLimitationId.None;
        }

        public static RecodeLimitationState GetVideoEncoderLicenseState(VideoEncoding encoder, bool showUpgradeDialog)
        {
            return CheckLimitationID(GetVideoCodecLimitationID(encoder), showUpgradeDialog);
        }

        public static RecodeLimitationState GetAudioEncoderLicenseState(AudioEncoding encoder, int channels, bool showUpgradeDialog)
        {
            // With zero channels, both the two-channel and the six-channel limitations are checked
            // and their results merged.
            if (encoder == AudioEncoding.SS20 && channels == 0)
            {
                LicenseLimitationId audioCodecLimitationID = EncoderLicenseHandling.GetAudioCodecLimitationID(encoder, 2);
                RecodeLimitationState recodeLimitationState = LicenseHelper.CheckLimitationState(audioCodecLimitationID, true);
                RecodeLimitationState recodeLimitationState2 = LicenseHelper.CheckLimitationState(EncoderLicenseHandling.GetAudioCodecLimitationID(encoder, 6), true);
                // Matching states are returned as they are, and the upgrade is advertised when
                // requested and the state is not available. If the two states differ, the encoder
                // counts as available. Example: both states NotAvailable with showUpgradeDialog
                // true advertises the upgrade and returns NotAvailable.
                if (recodeLimitationState == recodeLimitationState2)
                {
                    if (showUpgradeDialog && recodeLimitationState != RecodeLimitationState.Available)
                    {
                        LicenseHelper.AdvertiseButDontConsume(audioCodecLimitationID);
                    }
                    return recodeLimitationState;
                }
                return RecodeLimitationState.Available;
            }
            // Other encoders, and SS20 with a non-zero channel count, go through
            // CheckLimitationID. For instance, SS20 with four channels maps to None and yields
            // Available.
            return EncoderLicenseHandling.CheckLimitationID(EncoderLicenseHandling.GetAudioCodecLimitationID(encoder, channels), showUpgradeDialog);
        }

        public static RecodeLimitationState CheckLimitationID(LicenseLimitationId limitationId, bool showUpgradeDialog)
        {
            // None short-circuits to Available, so no license lookup is made for unmapped codecs.
            RecodeLimitationState recodeLimitationState = (limitationId == LicenseLimitationId.None) ? RecodeLimitationState.Available : LicenseHelper.CheckLimitationState(limitationId, true);
            // Advertising happens only on request and never for an available codec; the state is
            // returned either way.
            if (showUpgradeDialog && recodeLimitationState != RecodeLimitationState.Available)
            {
                LicenseHelper.AdvertiseButDontConsume(limitationId);
            }
            return recodeLimitationState;
        }
    }
}
