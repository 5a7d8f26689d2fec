// Stand-in for the maker's media library service configuration (SmmAppConfig); not the real library.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using Ellemex.Framework.SmmContracts;

namespace Ellemex.Framework.SmmAppConfig
{
    /// <summary>Gives and keeps the metadata of media objects.</summary>
    public interface IGlobalMetadataProvider
    {
        /// <summary>The metadata known for the path, or null when none is known.</summary>
        IObjectMetadata GetMetadata(IMediaPath mediaPath, IEnumerable<IPropertyKey> propertiesToRetrieve, DateTime? lastWriteTimeUtc, GmdsUpdate update);

        void StoreMetadata(IMediaPath mediaPath, IPropertyContainer metadata);

        void LicenseHasChanged();
    }

    /// <summary>Gives the thumbnail pictures of media objects.</summary>
    public interface IGlobalStreamThumbnailProvider
    {
        /// <summary>The thumbnail as a picture stream, or null when there is none.</summary>
        Stream GetThumbnailStream(ThumbnailQuery query);

        void LicenseHasChanged();
    }

    /// <summary>Gives the media library id of a path.</summary>
    public interface IObjectIdPathMapper
    {
        IMediaObjectId GetObjectId(IMediaPath mediaPath);
    }

    /// <summary>The media library's channel to other processes.</summary>
    public interface ISimpleIpc
    {
    }

    public enum PolicyParameters
    {
        None
    }

    public enum ThumbnailSize
    {
        ExtraLarge
    }

    public enum ThumbnailExtraction
    {
        ExtractFromMedia
    }

    /// <summary>What thumbnail is wanted of which media object.</summary>
    public sealed class ThumbnailQuery
    {
        public ThumbnailQuery(IMediaObjectId objectId, DateTime? lastWriteTimeUtc, ThumbnailSize size, GmdsUpdate update, ThumbnailExtraction extraction)
        {
            ObjectId = objectId;
            LastWriteTimeUtc = lastWriteTimeUtc;
            Size = size;
            Update = update;
            Extraction = extraction;
        }

        internal IMediaObjectId ObjectId { get; }

        internal DateTime? LastWriteTimeUtc { get; }

        internal ThumbnailSize Size { get; }

        internal GmdsUpdate Update { get; }

        internal ThumbnailExtraction Extraction { get; }
    }

    /// <summary>
    /// Composes the media library services with MEF: the container exports IGlobalMetadataProvider,
    /// IGlobalStreamThumbnailProvider, IObjectIdPathMapper, ISharedIndexedFolderSettings and ISimpleIpc,
    /// each one shared instance that keeps its data in memory.
    /// </summary>
    public class SmmDependencyBuilder
    {
        public CompositionContainer CreateCompositionContainer(int applicationId, PolicyParameters policyParameters)
        {
            var catalog = new TypeCatalog(
                typeof(GlobalMetadataProvider),
                typeof(GlobalStreamThumbnailProvider),
                typeof(ObjectIdPathMapper),
                typeof(SharedIndexedFolderSettings),
                typeof(SimpleIpc));
            return new CompositionContainer(catalog);
        }
    }
}
