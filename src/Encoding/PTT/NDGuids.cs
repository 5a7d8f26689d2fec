/*
 * Maps a recode profile's codec, sub-profile and hardware acceleration mode to one entry from a
 * fixed table of braced GUID strings. GetMkvGUID and GetMp4GUID both begin by calling
 * FixHardwareAccelerationMode, which writes back into the profile passed in, so the caller's
 * profile carries the adjusted mode after either call returns. GetMp4GUID selects first by codec,
 * then by acceleration mode, then by sub-profile. IsHWASupported is separate: it reads only the
 * global default mode and the profile's container and codec.
 */
namespace Ellemex.Recode.Encoding.PTT
{
    using System;
    using System.Linq;

    using Ellemex.Recode.JobManager;
    using CommonContracts.Encoding;

    public static class NDGuids
    {
        /// <summary>
        /// Each string is a GUID in registry-style braces, as returned to callers; the field names
        /// pair an acceleration family with a target, and the getters below pick among them by name
        /// only.
        /// </summary>
        public static string CLSID_EllemexDigital_Profile_MPEG4_3GPP = "{5000000A-E965-440D-9C3E-E04704629F99}";
        public static string CLSID_EllemexDigital_Profile_AVI_Generic = "{80000002-E965-440D-9C3E-E04704629F99}";

        public static string CLSID_EllemexDigital_Profile_AVC_New_Standard_Mkv = "{90000005-E965-440D-9C3E-E04704629F99}";
        public static string CLSID_EllemexDigital_Profile_NVAVC_New_Standard_Mkv = "{B000000B-E965-440D-9C3E-E04704629F99}";
        public static string CLSID_EllemexDigital_Profile_IntelAVC_New_Standard_Mkv = "{C0000009-E965-440D-9C3E-E04704629F99}";
        public static string CLSID_EllemexDigital_Profile_ATIAVC_New_Standard_Mkv = "{D0000008-E965-440D-9C3E-E04704629F99}";

        public static string CLSID_EllemexDigital_Profile_AVC_New_Standard = "{90000001-E965-440D-9C3E-E04704629F99}";
        public static string CLSID_EllemexDigital_Profile_NVAVC_New_Standard = "{B000000A-E965-440D-9C3E-E04704629F99}";
        public static string CLSID_EllemexDigital_Profile_IntelAVC_New_Standard = "{C0000008-E965-440D-9C3E-E04704629F99}";
        public static string CLSID_EllemexDigital_Profile_ATIAVC_New_Standard = "{D0000007-E965-440D-9C3E-E04704629F99}";
        public static string CLSID_EllemexDigital_Profile_MPEG4_New_Standard = "{90000002-E965-440D-9C3E-E04704629F99}";
        public static string CLSID_EllemexDigital_Profile_FLV = "{70000003-E965-440D-9C3E-E04704629F99}";

        public static string CLSID_EllemexDigital_Profile_AVC_AppleIPOD25 = "{6000000D-E965-440D-9C3E-E04704629F99}";
        public static string CLSID_EllemexDigital_Profile_NVAVC_AppleIPOD25 = "{B0000009-E965-440D-9C3E-E04704629F99}";
	    public static string CLSID_EllemexDigital_Profile_IntelAVC_AppleIPOD25 = "{C0000007-E965-440D-9C3E-E04704629F99}";
        public static string CLSID_EllemexDigital_Profile_ATIAVC_AppleIPOD25 = "{D0000006-E965-440D-9C3E-E04704629F99}";

        public static string CLSID_EllemexDigital_Profile_AVC_AppleIPOD40 = "{6000000F-E965-440D-9C3E-E04704629F99}";
        public static string CLSID_EllemexDigital_Profile_NVAVC_AppleIPOD40 = "{B000000C-E965-440D-9C3E-E04704629F99}";
        public static string CLSID_EllemexDigital_Profile_IntelAVC_AppleIPOD40 = "{C000000A-E965-440D-9C3E-E04704629F99}";
	    public static string CLSID_EllemexDigital_Profile_ATIAVC_AppleIPOD40 = "{D0000009-E965-440D-9C3E-E04704629F99}";

        public static string CLSID_EllemexDigital_Profile_AVC_SonyPSP = "{60000007-E965-440D-9C3E-E04704629F99}";
	    public static string CLSID_EllemexDigital_Profile_NVAVC_SonyPSP = "{B0000004-E965-440D-9C3E-E04704629F99}";
	    public static string CLSID_EllemexDigital_Profile_IntelAVC_SonyPSP = "{C0000002-E965-440D-9C3E-E04704629F99}";
	    public static string CLSID_EllemexDigital_Profile_ATIAVC_SonyPSP = "{D0000001-E965-440D-9C3E-E04704629F99}";

        public static string CLSID_EllemexDigital_Profile_AVC_SonyPS3 = "{6000000A-E965-440D-9C3E-E04704629F99}";
	    public static string CLSID_EllemexDigital_Profile_NVAVC_SonyPS3 = "{B0000008-E965-440D-9C3E-E04704629F99}";
	    public static string CLSID_EllemexDigital_Profile_IntelAVC_SonyPS3 = "{C0000006-E965-440D-9C3E-E04704629F99}";
	    public static string CLSID_EllemexDigital_Profile_ATIAVC_SonyPS3 = "{D0000005-E965-440D-9C3E-E04704629F99}";

        /// <summary>
        /// Returns the AVC GUID for the MKV container after correcting the profile's acceleration
        /// mode; any mode other than the three vendor modes, NoneOnly included, yields the plain
        /// AVC Mkv entry.
        /// </summary>
        public static string GetMkvGUID(RecodeBaseProfile baseProfile)
        {
            FixHardwareAccelerationMode(baseProfile);

            switch (baseProfile.HardwareAcceleration)
            {
                case HardwareAccelerationMode.NVIDIA:
                    return CLSID_EllemexDigital_Profile_NVAVC_New_Standard_Mkv;
                case HardwareAccelerationMode.Intel:
                    return CLSID_EllemexDigital_Profile_IntelAVC_New_Standard_Mkv;
                case HardwareAccelerationMode.AMD:
                    return CLSID_EllemexDigital_Profile_ATIAVC_New_Standard_Mkv;
                default:
                    return CLSID_EllemexDigital_Profile_AVC_New_Standard_Mkv;
            }
        }

        /// <summary>
        /// Replaces the profile's mode with EncoderGlobalSettings.DefaultHwaMode when it cannot be
        /// used, mutating the profile in place. Example: profile NVIDIA, SupportedHWA holding only
        /// Intel, default Intel, so the profile becomes Intel.
        /// </summary>
        private static void FixHardwareAccelerationMode(RecodeBaseProfile profile)
        {
            // With no supported list at all, every mode is overwritten with the default, including
            // NoneOnly.
            if (EncoderGlobalSettings.SupportedHWA == null)
            {
                profile.HardwareAcceleration = EncoderGlobalSettings.DefaultHwaMode;
                return;
            }

            // NoneOnly is kept as an explicit choice; any other mode missing from the supported
            // list falls back to the default.
            if (profile.HardwareAcceleration != HardwareAccelerationMode.NoneOnly && !EncoderGlobalSettings.SupportedHWA.Contains(profile.HardwareAcceleration))
            {
                profile.HardwareAcceleration = EncoderGlobalSettings.DefaultHwaMode;
            }
        }

        /// <summary>
        /// True only when the global default is not NoneOnly and the container is MP4 with any
        /// codec, or MKV with AVC. Example: MKV with MPEG4 gives false. Neither the profile's own
        /// mode nor SupportedHWA is consulted.
        /// </summary>
        public static bool IsHWASupported(RecodeBaseProfile baseProfile)
        {
            return (EncoderGlobalSettings.DefaultHwaMode != HardwareAccelerationMode.NoneOnly
                    && (baseProfile.ContainerID.ID == ContainerFormats.MP4
                        || (baseProfile.ContainerID.ID == ContainerFormats.MKV
                            && baseProfile.VideoFormatID.ID == VideoEncoding.AVC)));
        }

        /// <summary>
        /// Mode correction runs before the codec test, so even an MPEG4 request leaves the
        /// profile's mode adjusted.
        /// </summary>
        public static string GetMp4GUID(VideoEncoding codec, RecodeBaseProfile baseProfile)
        {
            FixHardwareAccelerationMode(baseProfile);

            // MPEG4 has a single entry whatever the mode and sub-profile; every other codec value
            // takes the AVC path below.
            if (codec == VideoEncoding.MPEG4)
            {
                return CLSID_EllemexDigital_Profile_MPEG4_New_Standard;
            }

            var hwaMode = baseProfile.HardwareAcceleration;
            // Each vendor branch maps four sub-profiles to their own entries and sends any other
            // sub-profile to that vendor's New_Standard entry. Example: Intel with SonyPS3 returns
            // the IntelAVC_SonyPS3 GUID.
            switch (hwaMode)
            {
                case HardwareAccelerationMode.NVIDIA:
                    switch (baseProfile.SubProfile)
                    {
                        case SubProfile.iPod25:
                            return CLSID_EllemexDigital_Profile_NVAVC_AppleIPOD25;
                        case SubProfile.iPod40:
                            return CLSID_EllemexDigital_Profile_NVAVC_AppleIPOD40;
                        case SubProfile.SonyPS3:
                            return CLSID_EllemexDigital_Profile_NVAVC_SonyPS3;
                        case SubProfile.SonyPSP:
                            return CLSID_EllemexDigital_Profile_NVAVC_SonyPSP;
                        default:
                            return CLSID_EllemexDigital_Profile_NVAVC_New_Standard;
                    }
                case HardwareAccelerationMode.Intel:
                    switch (baseProfile.SubProfile)
                    {
                        case SubProfile.iPod25:
                            return CLSID_EllemexDigital_Profile_IntelAVC_AppleIPOD25;
                        case SubProfile.iPod40:
                            return CLSID_EllemexDigital_Profile_IntelAVC_AppleIPOD40;
                        case SubProfile.SonyPS3:
                            return CLSID_EllemexDigital_Profile_IntelAVC_SonyPS3;
                        case SubProfile.SonyPSP:
                            return CLSID_EllemexDigital_Profile_IntelAVC_SonyPSP;
                        default:
                            return CLSID_EllemexDigital_Profile_IntelAVC_New_Standard;
                    }
                case HardwareAccelerationMode.AMD:
                    switch (baseProfile.SubProfile)
                    {
                        case SubProfile.iPod25:
                            return CLSID_EllemexDigital_Profile_ATIAVC_AppleIPOD25;
                        case SubProfile.iPod40:
                            return CLSID_EllemexDigital_Profile_ATIAVC_AppleIPOD40;
                        case SubProfile.SonyPS3:
                            return CLSID_EllemexDigital_Profile_ATIAVC_SonyPS3;
                        case SubProfile.SonyPSP:
                            return CLSID_EllemexDigital_Profile_ATIAVC_SonyPSP;
                        default:
                            return CLSID_EllemexDigital_Profile_ATIAVC_New_Standard;
                    }
                // NoneOnly and any unlisted mode use the software AVC entries.
                default:
                    switch (baseProfile.SubProfile)
                    {
                        case SubProfile.iPod25:
                            return CLSID_EllemexDigital_Profile_AVC_AppleIPOD25;
                        case SubProfile.iPod40:
                            return CLSID_EllemexDigital_Profile_AVC_AppleIPOD40;
                        case SubProfile.SonyPS3:
                            return CLSID_EllemexDigital_Profile_AVC_SonyPS3;
                        case SubProfile.SonyPSP:
                            return CLSID_EllemexDigital_Profile_AVC_SonyPSP;
                        default:
                            return CLSID_EllemexDigital_Profile_AVC_New_Standard;
                    }
            }
        }
    }
}
