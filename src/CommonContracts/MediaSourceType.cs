// Kinds of media sources, used as flags: the path scanner reports single kinds (BD, AVCHD, DVD, CD,
// ContentVideo, ContentAudio, Photo), requests and job lists use the groups, which contain those kinds
// plus a marker bit of their own so that every member has a distinct value.
using System;

namespace Ellemex.Recode.CommonContracts
{
    [Flags]
    public enum MediaSourceType : long
    {
        None = 0,

        BD = 1L << 0,
        AVCHD = 1L << 1,
        DVD = 1L << 2,
        CD = 1L << 3,
        ContentVideo = 1L << 4,
        ContentAudio = 1L << 5,
        Photo = 1L << 6,

        Unknown = 1L << 7,
        Vcd = 1L << 8,
        AudioInput = 1L << 9,
        NEROFILE = 1L << 10,
        Local = 1L << 11,
        RetailMedia = 1L << 12,
        WwwOrNetwork = 1L << 13,
        BD_DualLayer = 1L << 14,
        Stacked_BD = 1L << 15,
        StandardDefinition = 1L << 16,
        HighDefinition = 1L << 17,
        DVDVideo = 1L << 18,
        BluRayAV = 1L << 19,
        AudioDisc = 1L << 21,
        VideoDisc = 1L << 22,
        Music = 1L << 23,
        MediaStore_AVCHD_BD = 1L << 26,
        MediaStore_BD_AVCHD = 1L << 27,

        Video = 1L << 32 | ContentVideo,
        Audio = 1L << 33 | ContentAudio,
        Movie = 1L << 34 | ContentVideo,
        VideoFile = 1L << 35 | ContentVideo,
        AudioFile = 1L << 36 | ContentAudio,
        FromFile = 1L << 37 | ContentVideo | ContentAudio,
        MediaFile = 1L << 38 | ContentVideo | ContentAudio | Photo,
        Online = 1L << 39 | ContentVideo,
        BluRay = 1L << 40 | BD,
        InstantBluRay = 1L << 41 | AVCHD,
        AVCHDBluray = BluRay | InstantBluRay,
        BDFolder = 1L << 42 | BD | AVCHD,
        Folder = 1L << 43 | DVD | BD | AVCHD,
        Disc = 1L << 44 | DVD,
    }
}
