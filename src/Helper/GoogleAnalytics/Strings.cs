/*
 * Constant text values passed as screen, category, action and label fields to GAnalyticsHelper,
 * plus the custom-data slot for the product type. The strings are sent as they stand, so editing
 * one changes what gets recorded for that interaction. Entries ending in {0} are String.Format
 * patterns that need a device or format name filled in before use. The rest are sent unchanged.
 */
namespace Ellemex.Recode.Helper.GoogleAnalytics
{
    /// <summary>
    /// Screen names. GlobalOutputSettings is the default screen of TrackEvent, and UserData is the
    /// default screen of TrackCustomData.
    /// </summary>
    public class GAnalyzeStringScreen
    {
        public const string GlobalOutputSettings = "Global Output Settings screen";
        public const string UserData = "UserData";
    }

    /// <summary>
    /// Category texts. TrackEvent sends nothing when its category is null or empty, so one of these
    /// or another non-empty value is needed.
    /// </summary>
    public class GAnalyzeStringCategory
    {
        public const string Level1 = "Level 1";
        public const string Level2 = "Level 2";
        public const string Level3 = "Level 3";
    }

    /// <summary>
    /// Action texts for ripping discs and converting video and audio files. Where a plain entry and
    /// a {0} entry share a prefix, the {0} entry adds a name after it; for example,
    /// String.Format(RipVideoDiscToTabletDevice, "X") yields "Rip video disc to tablet X".
    /// </summary>
    public class GAnalyzeStringAction
    {
        public const string RipFromVideoDisc = "Rip from video disc";
        /// <summary>
        /// Several texts describe the same action at different detail. For example,
        /// RipFromDVD_Video sits alongside RipFromDVD_VideoDisc and RipFromDVD_VideoStucture, which
        /// split it by disc or structure source.
        /// </summary>
        public const string RipFromDVD_Video = "Rip from DVD-Video";
        public const string RipFromDVD_VideoDisc = "Rip from DVD-Video disc";
        public const string RipFromDVD_VideoStucture = "Rip from DVD-Video stucture";
        public const string RipFromAVCHD = "Rip from AVCHD";
        public const string RipFromAVCHDDisc = "Rip from AVCHD disc";
        public const string RipFromAVCHDStructure = "Rip from AVCHD structure";
        public const string RipFromBD = "Rip from BD";
        public const string RipFromBDDisc = "Rip from BD disc";
        public const string RipFromBDStucture = "Rip from BD stucture";
        public const string RipVideoDiscToVideoFile = "Rip video disc to video file";
        public const string RipVideoDiscToMPEG_4 = "Rip video disc to MPEG-4";
        public const string RipVideoDiscToTablet = "Rip video disc to tablet";
        public const string RipVideoDiscToTabletDevice = "Rip video disc to tablet {0}";
        public const string RipVideoDiscToSmartPhone = "Rip video disc to smartphone";
        public const string RipVideoDiscToSmartPhoneDevice = "Rip video disc to smartphone {0}";
        public const string RipVideoDiscToHomeEntertainment = "Rip video disc to home entertainment";
        public const string RipVideoDiscToHomeEntertainmentDevice = "Rip video disc to home entertainment {0}";
        public const string RipVideoDiscToIPod = "Rip video disc to iPod";
        public const string RipVideoDiscToIPodDevice = "Rip video disc to iPod {0}";
        /// <summary>
        /// The DVD-to-DVD group has no {0} entries. The DVD 5, DVD 9, disc image and hard drive
        /// structure outputs are separate fixed texts.
        /// </summary>
        public const string RipDVDToDVD = "Rip DVD to DVD";
        public const string RipDVDToDVDDisc = "Rip DVD to DVD disc";
        public const string RipDVDToDVD5 = "Rip DVD to DVD 5";
        public const string RipDVDToDVD9 = "Rip DVD to DVD 9";
        public const string RipDVDToDiscImage = "Rip DVD to disc image";
        public const string RipDVDToHardDriveStructure = "Rip DVD to hard drive structure";

        public const string ConvertFromVideoFiles = "Convert from video files";
        /// <summary>
        /// These two patterns put the name after the source type, so formatting with "X" gives
        /// "Convert from video file X" or "Convert from online video X".
        /// </summary>
        public const string ConvertFromVideoFileFormat = "Convert from video file {0}";
        public const string ConvertFromOnlineVideo = "Convert from online video";
        public const string ConvertFromOnlineVideoFormat = "Convert from online video {0}";
        public const string ConvertVideoFileTo = "Convert video file to";
        public const string ConvertVideoFileToFileFormat = "Convert video file to file format";
        public const string ConvertVideoFileToFormat = "Convert video file to {0}";
        public const string ConvertVideoFileToTablet = "Convert video file to tablet";
        public const string ConvertVideoFileToTabletDevice = "Convert video file to tablet {0}";
        public const string ConvertVideoFileToSmartPhone = "Convert video file to smartphone";
        public const string ConvertVideoFileToSmartPhoneDevice = "Convert video file to smartphone {0}";
        public const string ConvertVideoFileToHomeEntertainment = "Convert video file to home entertainment";
        public const string ConvertVideoFileToHomeEntertainmentDevice = "Convert video file to home entertainment {0}";
        public const string ConvertVideoFileToIPod = "Convert video file to iPod";
        public const string ConvertVideoFileToIPodDevice = "Convert video file to iPod {0}";

        public const string ConvertAudioFrom = "Convert audio from";
        public const string ConvertAudioFromFormat = "Convert audio from {0}";
        public const string ConvertAudioTo = "Convert audio to";
        public const string ConvertAudioToFileFormat = "Convert audio to file format";
        /// <summary>
        /// Unlike ConvertVideoFileToFormat, this pattern keeps the words "file format" before the
        /// placeholder, so formatting with "X" yields "Convert audio to file format X".
        /// </summary>
        public const string ConvertAudioToFormat = "Convert audio to file format {0}";
        /// <summary>
        /// The audio targets below have no {0} variant, so they carry no device name.
        /// </summary>
        public const string ConvertAudioToTablet = "Convert audio to tablet";
        public const string ConvertAudioToSmartPhone = "Convert audio to smartphone";
        public const string ConvertAudioToAudioPlayer = "Convert audio to audio player";
        public const string ConvertAudioToHomeEntertainment = "Convert audio to home entertainment";
    }


    /// <summary>
    /// Label texts. Every entry except General has the same text as the action constant of the same
    /// name, and none contain {0}.
    /// </summary>
    public class GAnalyzeStringLabel
    {
        public const string General = "General";
        public const string RipFromVideoDisc = "Rip from video disc";
        public const string RipFromDVD_Video = "Rip from DVD-Video";
        public const string RipFromAVCHD = "Rip from AVCHD";
        public const string RipFromBD = "Rip from BD";
        public const string RipVideoDiscToVideoFile = "Rip video disc to video file";
        public const string RipVideoDiscToTablet = "Rip video disc to tablet";
        public const string RipVideoDiscToSmartPhone = "Rip video disc to smartphone";
        public const string RipVideoDiscToHomeEntertainment = "Rip video disc to home entertainment";
        public const string RipVideoDiscToIPod = "Rip video disc to iPod";
        public const string RipDVDToDVD = "Rip DVD to DVD";
        public const string RipDVDToDVDDisc = "Rip DVD to DVD disc";
                     
        public const string ConvertFromVideoFiles = "Convert from video files";
        public const string ConvertFromOnlineVideo = "Convert from online video";
        public const string ConvertVideoFileTo = "Convert video file to";
        public const string ConvertVideoFileToFileFormat = "Convert video file to file format";
        public const string ConvertVideoFileToTablet = "Convert video file to tablet";        
        public const string ConvertVideoFileToSmartPhone = "Convert video file to smartphone";
        public const string ConvertVideoFileToHomeEntertainment = "Convert video file to home entertainment";
        public const string ConvertVideoFileToIPod = "Convert video file to iPod";

        public const string ConvertAudioFrom = "Convert audio from";
        public const string ConvertAudioTo = "Convert audio to";
        public const string ConvertAudioToFileFormat = "Convert audio to file format";        
    }

    /// <summary>
    /// Custom-data positions for TrackCustomData. Values must lie in 1 to 20, or the call sends
    /// nothing.
    /// </summary>
    public class GAnalyzeCustomDataIndex
    {
        /// <summary>
        /// The slot used by SendCustomDataProductType for the licensed product name.
        /// </summary>
        public const uint ProductType = 1;
    }
}
