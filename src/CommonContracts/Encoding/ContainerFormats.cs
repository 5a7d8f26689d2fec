// Output and source container formats; Helper.DeviceHelper.Ext derives the file extension from the lower-case name.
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
        AVCHDContainer,
        MP4,
        MP4Container,
        MPEG4,
        Container_MP4,
        _3GP,
        Container_3GP,
        Avi,
        Container_AVI,
        MKV,
        MATROSKA,
        Container_MKV,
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
