// Stand-in for the maker's media library service (the metadata it reads from media files); not the real library.
using System;
using System.Collections.Generic;
using System.IO;
using Ellemex.Framework.SmmBasics;
using Ellemex.Framework.SmmContracts;
using NMCoFoundationLib;

namespace Ellemex.Framework.SmmAppConfig
{
    /// <summary>
    /// Works out the metadata of a media file plainly, without decoding it: kind and codec names from the
    /// extension, duration from the file length at a nominal bitrate, nominal picture and sound values.
    /// </summary>
    internal static class FileMetadataReader
    {
        // shared with the other stand-ins (NominalMedia): picture and sound of a file with video make its VideoFileBitRate
        private const int NominalVideoBitRate = NominalMedia.VideoFileBitRate - NominalMedia.AudioBitRate;
        private const int NominalAudioBitRate = NominalMedia.AudioBitRate;
        private const int SampleRate = NominalMedia.SampleRate;
        private const int Channels = NominalMedia.Channels;
        private const int Width = NominalMedia.Width;
        private const int Height = NominalMedia.Height;
        private const double FrameRate = 25.0;

        /// <summary>Extension: video codec (null for sound only) and audio codec.</summary>
        private static readonly Dictionary<string, string[]> Codecs = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            { ".mp3", new[] { null, "MPEG1_L3" } }, { ".mp2", new[] { null, "MPEG1_L2" } }, { ".wav", new[] { null, "PCM" } },
            { ".wma", new[] { null, "WMA" } }, { ".aac", new[] { null, "AAC" } }, { ".m4a", new[] { null, "AAC" } },
            { ".flac", new[] { null, "FLAC" } }, { ".ogg", new[] { null, "VORBIS" } }, { ".ac3", new[] { null, "AC3" } },
            { ".aif", new[] { null, "AIFF" } }, { ".aiff", new[] { null, "AIFF" } }, { ".amr", new[] { null, "AMR" } },
            { ".mp4", new[] { "MPEG4_H264", "AAC" } }, { ".m4v", new[] { "MPEG4_H264", "AAC" } }, { ".mov", new[] { "MPEG4_H264", "AAC" } },
            { ".mkv", new[] { "MPEG4_H264", "AAC" } }, { ".f4v", new[] { "MPEG4_H264", "AAC" } }, { ".avi", new[] { "MPEG4_P2", "MPEG1_L3" } },
            { ".wmv", new[] { "WMV", "WMA" } }, { ".asf", new[] { "WMV", "WMA" } }, { ".mpg", new[] { "MPEG2", "MPEG1_L2" } },
            { ".mpeg", new[] { "MPEG2", "MPEG1_L2" } }, { ".mpe", new[] { "MPEG2", "MPEG1_L2" } }, { ".vob", new[] { "MPEG2", "AC3" } },
            { ".ts", new[] { "MPEG2", "MPEG1_L2" } }, { ".m2ts", new[] { "MPEG4_H264", "AC3" } }, { ".mts", new[] { "MPEG4_H264", "AC3" } },
            { ".flv", new[] { "VP6", "MPEG1_L3" } }, { ".3gp", new[] { "MPEG4_H263", "AMR" } }, { ".webm", new[] { "VP8", "VORBIS" } }
        };

        /// <summary>The metadata of the file, or null when it is no existing media file; storedGeneral fills the general values not worked out.</summary>
        public static IObjectMetadata Read(string path, IPropertyContainer storedGeneral)
        {
            string[] codecs;
            long size;
            try
            {
                if (!Codecs.TryGetValue(Path.GetExtension(path), out codecs) || !File.Exists(path))
                {
                    return null;
                }
                size = new FileInfo(path).Length;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                return null;
            }
            bool hasVideo = codecs[0] != null;
            int audioBitRate = codecs[1] == "PCM" ? NominalMedia.PcmBitRate : NominalAudioBitRate;
            double seconds = size * 8.0 / ((hasVideo ? NominalVideoBitRate : 0) + audioBitRate);

            var general = new PropertyContainer(storedGeneral)
                .Add(PredefinedPropertyKey.ClassWmp, hasVideo ? "object.item.videoItem" : "object.item.audioItem.musicTrack")
                .Add(PredefinedPropertyKey.MEDIA_DURATION, seconds)
                .Add(PredefinedPropertyKey.DurationInSeconds, seconds);
            var streams = new List<IPropertyContainer>();
            if (hasVideo)
            {
                var size2D = new Dimension(Width, Height);
                double ratio = (double)Width / Height;
                streams.Add(Stream("VIDEO", seconds)
                    .Add(PredefinedPropertyKey.VideoCodec, codecs[0])
                    .Add(PredefinedPropertyKey.VideoBitRate, NominalVideoBitRate)
                    .Add(PredefinedPropertyKey.PKEY_Video_EncodingBitrate, NominalVideoBitRate)
                    .Add(PredefinedPropertyKey.VideoFrameRate, FrameRate)
                    .Add(PredefinedPropertyKey.VideoFrameRateAverage, FrameRate)
                    .Add(PredefinedPropertyKey.VideoImageSize, size2D)
                    .Add(PredefinedPropertyKey.Dimension, size2D)
                    .Add(PredefinedPropertyKey.DisplayDimension, size2D)
                    .Add(PredefinedPropertyKey.AspectRatio, ratio)
                    .Add(PredefinedPropertyKey.DisplayAspectRatio, ratio)
                    .Add(PredefinedPropertyKey.VideoDisplayAspectRatio, ratio));
            }
            streams.Add(Stream("AUDIO", seconds)
                .Add(PredefinedPropertyKey.NMT_Audiostream_Format, codecs[1])
                .Add(PredefinedPropertyKey.NMT_Audiostream_BitRate, audioBitRate)
                .Add(PredefinedPropertyKey.NMT_Audiostream_Channels, Channels)
                .Add(PredefinedPropertyKey.NMT_Audiostream_SampleRate, SampleRate));
            return new ObjectMetadata(general, streams);
        }

        private static PropertyContainer Stream(string type, double seconds)
        {
            return new PropertyContainer(null)
                .Add(PredefinedPropertyKey.StreamType, type)
                .Add(PredefinedPropertyKey.MediaStreamType, type)
                .Add(PredefinedPropertyKey.MEDIA_DURATION, seconds)
                .Add(PredefinedPropertyKey.DurationInSeconds, seconds);
        }
    }

    /// <summary>General values and the values of each stream.</summary>
    internal sealed class ObjectMetadata : IObjectMetadata
    {
        private readonly IList<IPropertyContainer> _streams;

        public ObjectMetadata(IPropertyContainer generalMetadata, IList<IPropertyContainer> streams)
        {
            GeneralMetadata = generalMetadata;
            _streams = streams;
        }

        public IPropertyContainer GeneralMetadata { get; }

        public int StreamCount => _streams.Count;

        public IPropertyContainer GetStreamMetadata(int index)
        {
            return index >= 0 && index < _streams.Count ? _streams[index] : null;
        }
    }

    /// <summary>Values by key; a key it lacks is looked up in the fallback container, if any.</summary>
    internal sealed class PropertyContainer : IPropertyContainer
    {
        private readonly Dictionary<IPropertyKey, object> _values = new Dictionary<IPropertyKey, object>();
        private readonly IPropertyContainer _fallback;

        public PropertyContainer(IPropertyContainer fallback)
        {
            _fallback = fallback;
        }

        public PropertyContainer Add(PredefinedPropertyKey key, object value)
        {
            _values[PropertyKeyFactory.Create(key)] = value;
            return this;
        }

        public bool HasProperty(IPropertyKey key)
        {
            return _values.ContainsKey(key) || (_fallback != null && _fallback.HasProperty(key));
        }

        public int GetInt32(IPropertyKey key) => Get(key, (c, k) => c.GetInt32(k));

        public string GetString(IPropertyKey key) => Get(key, (c, k) => c.GetString(k));

        public double GetDouble(IPropertyKey key) => Get(key, (c, k) => c.GetDouble(k));

        public Dimension GetDimension(IPropertyKey key) => Get(key, (c, k) => c.GetDimension(k));

        private T Get<T>(IPropertyKey key, Func<IPropertyContainer, IPropertyKey, T> fromFallback)
        {
            object value;
            if (_values.TryGetValue(key, out value))
            {
                return (T)value;
            }
            if (_fallback != null && _fallback.HasProperty(key))
            {
                return fromFallback(_fallback, key);
            }
            throw new ArgumentException("The metadata has no value for " + key + ".", nameof(key));
        }
    }
}
