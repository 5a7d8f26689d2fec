// Stand-in for the maker's media library service basics (SmmBasics); not the real library.
using System;
using System.Collections.Generic;
using System.IO;
using Ellemex.Framework.SmmContracts;
using Ellemex.Framework.SmmContracts.MediaLibrary;

namespace Ellemex.Framework.SmmBasics
{
    /// <summary>Makes the key of a predefined metadata property.</summary>
    public static class PropertyKeyFactory
    {
        public static IPropertyKey Create(PredefinedPropertyKey key)
        {
            return new PropertyKey(key);
        }

        private sealed class PropertyKey : IPropertyKey
        {
            private readonly PredefinedPropertyKey _key;

            public PropertyKey(PredefinedPropertyKey key)
            {
                _key = key;
            }

            public override bool Equals(object obj)
            {
                var other = obj as PropertyKey;
                return other != null && other._key == _key;
            }

            public override int GetHashCode()
            {
                return (int)_key;
            }

            public override string ToString()
            {
                return _key.ToString();
            }
        }
    }

    /// <summary>The location of a media file, or of a folder when isFolder is true.</summary>
    public class MediaPath : IMediaPath
    {
        public MediaPath(string path)
            : this(path, false)
        {
        }

        public MediaPath(string path, bool isFolder)
        {
            Path = path ?? throw new ArgumentNullException(nameof(path));
            IsFolder = isFolder;
        }

        internal string Path { get; }

        internal bool IsFolder { get; }

        public DateTime? TryGetLastWriteTimeUtc()
        {
            try
            {
                if (IsFolder ? Directory.Exists(Path) : File.Exists(Path))
                {
                    return IsFolder ? Directory.GetLastWriteTimeUtc(Path) : File.GetLastWriteTimeUtc(Path);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
            }
            return null;
        }

        /// <summary>The key under which the media library keeps what it knows of a path.</summary>
        internal static string KeyOf(IMediaPath mediaPath)
        {
            var path = mediaPath as MediaPath;
            if (path == null)
            {
                throw new ArgumentException("Not a MediaPath of this media library.", nameof(mediaPath));
            }
            try
            {
                return System.IO.Path.GetFullPath(path.Path);
            }
            catch (Exception ex) when (ex is ArgumentException || ex is NotSupportedException || ex is PathTooLongException)
            {
                return path.Path;
            }
        }
    }

    /// <summary>The metadata properties a timeline needs of its sources.</summary>
    public static class TimelineHelpers
    {
        public static readonly IEnumerable<IPropertyKey> PropertyKeys = new List<IPropertyKey>
        {
            PropertyKeyFactory.Create(PredefinedPropertyKey.DurationInSeconds),
            PropertyKeyFactory.Create(PredefinedPropertyKey.MediaStreamType),
            PropertyKeyFactory.Create(PredefinedPropertyKey.Dimension),
            PropertyKeyFactory.Create(PredefinedPropertyKey.DisplayAspectRatio)
        };
    }

    /// <summary>
    /// Opens a URI as one of the media library's data-service objects. Those objects belong to the
    /// real service, not to this stand-in, so no URI opens: the result is always null.
    /// </summary>
    public static class UriAccessFactory
    {
        public static T OpenUriAs<T>(this Uri uri) where T : class
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }
            return null;
        }
    }
}

namespace Ellemex.Framework.SmmBasics.Helper
{
    /// <summary>Maps a UPnP media class ("object.item.audioItem...", "object.item.videoItem...") to a media kind.</summary>
    public static class UPnPMediaClassToMediaKindConverter
    {
        public static MediaKind Convert(string mediaClass)
        {
            if (string.IsNullOrEmpty(mediaClass))
            {
                return MediaKind.Unknown;
            }
            if (mediaClass.StartsWith("object.item.audioItem", StringComparison.OrdinalIgnoreCase))
            {
                return MediaKind.Audio;
            }
            if (mediaClass.StartsWith("object.item.videoItem", StringComparison.OrdinalIgnoreCase))
            {
                return MediaKind.Video;
            }
            return MediaKind.Unknown;
        }
    }
}
