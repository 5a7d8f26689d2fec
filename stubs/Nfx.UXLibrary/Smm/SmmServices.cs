// Stand-in for the maker's media library services (the parts composed by SmmDependencyBuilder); not the real library.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using Ellemex.Framework.SmmBasics;
using Ellemex.Framework.SmmContracts;

namespace Ellemex.Framework.SmmAppConfig
{
    /// <summary>
    /// Gives the metadata of a media file, worked out from the file itself (FileMetadataReader), and keeps
    /// general metadata stored for a path: stored values fill the general values not worked out, and are all
    /// that is given for a file that cannot be worked out. A stored entry is dropped when the file has changed
    /// since it was stored, unless the caller asks for no update.
    /// </summary>
    [Export(typeof(IGlobalMetadataProvider))]
    internal sealed class GlobalMetadataProvider : IGlobalMetadataProvider
    {
        private readonly Dictionary<string, Entry> _entries = new Dictionary<string, Entry>(StringComparer.OrdinalIgnoreCase);

        public IObjectMetadata GetMetadata(IMediaPath mediaPath, IEnumerable<IPropertyKey> propertiesToRetrieve, DateTime? lastWriteTimeUtc, GmdsUpdate update)
        {
            var key = MediaPath.KeyOf(mediaPath);
            IPropertyContainer stored = null;
            lock (_entries)
            {
                Entry entry;
                if (_entries.TryGetValue(key, out entry))
                {
                    if (update != GmdsUpdate.DoNotPerformUpdate && lastWriteTimeUtc != entry.LastWriteTimeUtc)
                    {
                        _entries.Remove(key);
                    }
                    else
                    {
                        stored = entry.Metadata;
                    }
                }
            }
            var metadata = FileMetadataReader.Read(key, stored);
            if (metadata == null && stored != null)
            {
                metadata = new ObjectMetadata(stored, new IPropertyContainer[0]);
            }
            return metadata;
        }

        public void StoreMetadata(IMediaPath mediaPath, IPropertyContainer metadata)
        {
            var key = MediaPath.KeyOf(mediaPath);
            lock (_entries)
            {
                _entries[key] = new Entry(metadata, mediaPath.TryGetLastWriteTimeUtc());
            }
        }

        public void LicenseHasChanged()
        {
        }

        private sealed class Entry
        {
            public Entry(IPropertyContainer metadata, DateTime? lastWriteTimeUtc)
            {
                Metadata = metadata;
                LastWriteTimeUtc = lastWriteTimeUtc;
            }

            public IPropertyContainer Metadata { get; }

            public DateTime? LastWriteTimeUtc { get; }
        }
    }

    /// <summary>
    /// Gives no thumbnails: extracting pictures from media is the real service's work, and nothing
    /// hands thumbnails to this stand-in.
    /// </summary>
    [Export(typeof(IGlobalStreamThumbnailProvider))]
    internal sealed class GlobalStreamThumbnailProvider : IGlobalStreamThumbnailProvider
    {
        public Stream GetThumbnailStream(ThumbnailQuery query)
        {
            if (query == null)
            {
                throw new ArgumentNullException(nameof(query));
            }
            return null;
        }

        public void LicenseHasChanged()
        {
        }
    }

    /// <summary>Gives each full path (case-insensitive) one id.</summary>
    [Export(typeof(IObjectIdPathMapper))]
    internal sealed class ObjectIdPathMapper : IObjectIdPathMapper
    {
        private readonly Dictionary<string, MediaObjectId> _ids = new Dictionary<string, MediaObjectId>(StringComparer.OrdinalIgnoreCase);

        public IMediaObjectId GetObjectId(IMediaPath mediaPath)
        {
            var key = MediaPath.KeyOf(mediaPath);
            lock (_ids)
            {
                MediaObjectId id;
                if (!_ids.TryGetValue(key, out id))
                {
                    id = new MediaObjectId();
                    _ids.Add(key, id);
                }
                return id;
            }
        }

        private sealed class MediaObjectId : IMediaObjectId
        {
        }
    }

    /// <summary>Keeps the folders added to the index, each once.</summary>
    [Export(typeof(ISharedIndexedFolderSettings))]
    internal sealed class SharedIndexedFolderSettings : ISharedIndexedFolderSettings
    {
        private readonly List<IMediaObjectId> _folders = new List<IMediaObjectId>();

        public void AddFolder(IMediaObjectId folderId)
        {
            if (folderId == null)
            {
                throw new ArgumentNullException(nameof(folderId));
            }
            lock (_folders)
            {
                if (!_folders.Contains(folderId))
                {
                    _folders.Add(folderId);
                }
            }
        }
    }

    /// <summary>The channel to other processes; this stand-in has no other process to talk to.</summary>
    [Export(typeof(ISimpleIpc))]
    internal sealed class SimpleIpc : ISimpleIpc
    {
    }
}
