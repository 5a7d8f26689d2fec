/*
 * Gives process-wide access to SMM services through one lazily created instance. The constructor
 * builds a composition container and takes metadata, IPC, thumbnail, path-mapping and
 * folder-settings exports from it, which the properties then hand out. GetThumbnailStream combines
 * the path mapper with the thumbnail provider. DestroyInstance disposes the container and clears
 * the instance, so a later GetInstance builds a new one.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using Ellemex.Framework.SmmAppConfig;
using Ellemex.Framework.SmmBasics;
using Ellemex.Framework.SmmContracts;
using Ellemex.Framework.Toolkit;

namespace Ellemex.Recode.Helper
{
	/// <summary>
	/// Singleton used to provide access to SMM functions
	/// </summary>
	public sealed class SmmHelper : IDisposable
	{
		#region member fields

		/// <summary>
		/// Volatile so that the unlocked first checks in GetInstance and DestroyInstance see a
		/// fully published instance.
		/// </summary>
		static volatile SmmHelper _instance;
		static object m_lock = new object();
		bool _disposed;
		CompositionContainer _compositionContainer;
		static Lazy<IGlobalMetadataProvider> _globalMetadataProvider;
		static Lazy<ISimpleIpc> simpleIpc;

		private static Lazy<IGlobalStreamThumbnailProvider> _globalThumbnailProvider;

		static ISharedIndexedFolderSettings _sharedIndexedFolderSettings;

		#endregion

		SmmHelper()
		{
			var dependencyBuilder = new SmmDependencyBuilder();
			_compositionContainer = dependencyBuilder.CreateCompositionContainer((int)App.EllemexAppId, PolicyParameters.None);
			// Without a container the constructor returns early. The instance is still created,
			// but its services stay unset.
			if (_compositionContainer == null)
			{
				Logger.Error("Not able to Create a SMM CompositionContainer!!!");
				return;
			}
			// GetExport returns Lazy wrappers, so these services are created on first access to
			// Value. GetExportedValue resolves the path mapper and folder settings right away.
			_globalMetadataProvider = _compositionContainer.GetExport<IGlobalMetadataProvider>();
			simpleIpc = _compositionContainer.GetExport<ISimpleIpc>();
			_globalThumbnailProvider = _compositionContainer.GetExport<IGlobalStreamThumbnailProvider>();
			PathMapper = _compositionContainer.GetExportedValue<IObjectIdPathMapper>();
			_sharedIndexedFolderSettings = _compositionContainer.GetExportedValue<ISharedIndexedFolderSettings>();
		}

		public static SmmHelper GetInstance()
		{
			// The outer test skips the lock once the instance exists. The inner test stops two
			// threads that both saw null from each building a container.
			if (_instance == null)
			{
				lock (m_lock)
				{
					if (_instance == null)
					{
						_instance = new SmmHelper();
					}
				}
			}
			return _instance;
		}

		public static void DestroyInstance()
		{
			if (_instance != null)
			{
				lock (m_lock)
				{
					if (_instance != null)
					{
						_instance.Dispose();
						_instance = null;
					}
				}
			}
		}

		#region Properties

		public CompositionContainer CompositionContainer { get { return _compositionContainer; } }

		public ISharedIndexedFolderSettings SharedIndexedFolderSettings { get { return _sharedIndexedFolderSettings; } }

		public IGlobalMetadataProvider GlobalMetadataProvider { get { return _globalMetadataProvider.Value; } }

		public ISimpleIpc SimpleIpc { get { return simpleIpc.Value; } }

		public Stream GetThumbnailStream(IMediaPath mediaPath)
		{
			// The media path is mapped to an object ID, and an extra-large thumbnail extracted
			// from the media is requested for it.
			var objectId = PathMapper.GetObjectId(mediaPath);
			var lastModified = mediaPath.TryGetLastWriteTimeUtc();
			var stream =
				_globalThumbnailProvider.Value.GetThumbnailStream(new ThumbnailQuery(objectId, lastModified,
					ThumbnailSize.ExtraLarge, GmdsUpdate.UpdateOnlyOnNewMedia, ThumbnailExtraction.ExtractFromMedia));
			// globalthumbnailprovider licensehaschange
			if (stream == null)
			{
				GlobalMetadataProvider.LicenseHasChanged();
				_globalThumbnailProvider.Value.LicenseHasChanged();

				stream =
					_globalThumbnailProvider.Value.GetThumbnailStream(new ThumbnailQuery(objectId,
					lastModified, ThumbnailSize.ExtraLarge, GmdsUpdate.UpdateOnlyOnNewMedia,
						ThumbnailExtraction.ExtractFromMedia));
			}

			return stream;
		}

		public IObjectIdPathMapper PathMapper
		{
			get; private set;
		}

		#endregion

		#region IDisposable Members
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		void Dispose(bool releaseManagedResources)
		{
			if (!_disposed)
			{
				if (releaseManagedResources)
				{
					// Guarded by the static instance, which DestroyInstance clears only after this
					// call returns.
					if (_instance != null)
					{
						Logger.Debug("==================> SmmDispose()");
						_compositionContainer.Dispose();
					}


				}
				_disposed = true;
			}
		}

		#endregion

		
	}
}
