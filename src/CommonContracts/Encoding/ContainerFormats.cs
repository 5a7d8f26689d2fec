// Output and source container formats; Helper.DeviceHelper.Ext derives the file extension from the lower-case name.
// One container has one member: M2TS is the AVCHD container; MPEG_4 (the engine's MPEG video profile) is not MP4.
namespace Ellemex.Recode.CommonContracts.Encoding
{
    public enum ContainerFormats
    {
        Unknown = 0,
        MPEG,
        MPEG_PS,
        VCD,
        SVCD,
        DVD,
        M2TS,
        MP4,
        MPEG_4,
        _3GP,
        Avi,
        MKV,
        Container_FLV,
        WMV,
        WMA,
        MP3,
        ADTS,
        OGG,
        AIFF,
        APE,
        FLAC,
        WAVE,
    }
}
