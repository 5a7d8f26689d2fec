// Stand-in for the maker's media library service contracts (SmmContracts); not the real library.
using System;

namespace Ellemex.Framework.SmmContracts
{
    /// <summary>
    /// The metadata properties a media object can carry. VideoBitrate and STREAM_TYPE are the
    /// second spellings of VideoBitRate and StreamType.
    /// </summary>
    public enum PredefinedPropertyKey
    {
        AlbumArtistName,
        AlbumTitle,
        AspectRatio,
        AudioBitrate,
        AudioCdTrackIndex,
        AudioChannelCenter,
        AudioChannelFrontLeft,
        AudioChannelFrontRight,
        AudioChannelSubWoofer,
        AudioChannelSurroundLeft,
        AudioChannelSurroundRight,
        AudioChannels,
        AudioEqualizationPreset,
        AudioLengthInSeconds,
        AudioSampleRate,
        CONTENTDESC_NAME,
        ClassWmp,
        Comment,
        Copyright,
        Dimension,
        DisplayAspectRatio,
        DisplayDimension,
        DurationInSeconds,
        GenreName,
        MEDIA_DURATION,
        MediaStreamType,
        NMT_Audiostream_BitRate,
        NMT_Audiostream_Channels,
        NMT_Audiostream_Format,
        NMT_Audiostream_SampleRate,
        PKEY_Music_AlbumTitle,
        PKEY_Music_Artist,
        PKEY_Music_Genre,
        PKEY_Music_TrackNumber,
        PKEY_Music_Year,
        PKEY_Title,
        PKEY_Video_EncodingBitrate,
        PKEY_Video_PeakValue,
        PrettyName,
        RecordingDate,
        ReleaseDate,
        STREAM_NAME,
        StreamType,
        Tags,
        TrackNumber,
        TrackTitle,
        VideoAnalysisInterlacedProbability,
        VideoBitRate,
        VideoCodec,
        VideoDisplayAspectRatio,
        VideoFrameRate,
        VideoFrameRateAverage,
        VideoFrameWidth,
        VideoFramesPerSecond,
        VideoImageSize,
        VideoLengthInSeconds,
        STREAM_TYPE = StreamType,
        VideoBitrate = VideoBitRate
    }

    /// <summary>Identifies a metadata property (made by PropertyKeyFactory).</summary>
    public interface IPropertyKey
    {
    }

    /// <summary>Width and height of a picture, in pixels.</summary>
    public struct Dimension
    {
        public Dimension(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }

        public int Height { get; }
    }

    /// <summary>A set of metadata values.</summary>
    public interface IPropertyContainer
    {
        bool HasProperty(IPropertyKey key);

        int GetInt32(IPropertyKey key);

        string GetString(IPropertyKey key);

        double GetDouble(IPropertyKey key);

        Dimension GetDimension(IPropertyKey key);
    }

    /// <summary>The metadata of a media object: general values and one set per stream.</summary>
    public interface IObjectMetadata
    {
        IPropertyContainer GeneralMetadata { get; }

        int StreamCount { get; }

        /// <summary>The values of a stream, or null for an index outside 0..StreamCount-1.</summary>
        IPropertyContainer GetStreamMetadata(int index);
    }

    /// <summary>The location of a media file or folder.</summary>
    public interface IMediaPath
    {
        /// <summary>The last write time (UTC), or null when the file or folder cannot be read.</summary>
        DateTime? TryGetLastWriteTimeUtc();
    }

    /// <summary>Identifies a media object in the media library.</summary>
    public interface IMediaObjectId
    {
    }

    /// <summary>The folders the media library indexes.</summary>
    public interface ISharedIndexedFolderSettings
    {
        void AddFolder(IMediaObjectId folderId);
    }

    /// <summary>When the media library refreshes what it knows of a media object.</summary>
    public enum GmdsUpdate
    {
        Auto,
        DoNotPerformUpdate,
        UpdateOnlyOnNewMedia
    }
}

namespace Ellemex.Framework.SmmContracts.MediaLibrary
{
    /// <summary>The kind of content of a media object.</summary>
    public enum MediaKind
    {
        Unknown,
        Audio,
        Video
    }
}
