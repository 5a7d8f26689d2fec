using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Ellemex.Recode.Helper;
using Ellemex.Recode.Utilities;
using Ellemex.Recode.Utilities.BrowserCacheReader;
using Timer = System.Threading.Timer;

namespace Ellemex.Recode.ViewModels
{
	public class ThreadRunner
	{
        /// <summary>
        /// true for stop the threads
        /// </summary>
        private bool _stopTheThreads;

        /// <summary>
        /// starts two threads to collect the information of each cachefile, name, size, thumbnail etc.
        /// </summary>
        /// <param name="cacheEntries"></param>
        public ThreadRunner(BrowserCacheVideoFile[] cacheEntries)
        {
            if (cacheEntries == null || cacheEntries.Length == 0)
                return;

            // read meta data
            Task.Factory.StartNew(
                () =>
                {
                    // if there a new files readed, check the metadata
                    foreach (BrowserCacheVideoFile videoFile in cacheEntries)
                    {
                        if (!videoFile.IsMetadataChecked)
                        {
                            videoFile.GetMetadata();
                            videoFile.IsMetadataChecked = true;
                        }

                        if (_stopTheThreads)
                            break;
                    }
                }
                );

            // read thumbnails
            Task.Factory.StartNew(
                () =>
                {
                    // if there a new files readed, check for thumbnails
                    foreach (BrowserCacheVideoFile videoFile in cacheEntries)
                    {
                        if (!videoFile.IsThumbnailChecked)
                        {
                            videoFile.GetThumbnail();
                            videoFile.IsThumbnailChecked = true;
                        }

                        if (_stopTheThreads)
                            break;
                    }
                }
                );
        }

        /// <summary>
        /// if this is called from user, the both runner threads have to stop
        /// </summary>
        public void Stop()
        {
            _stopTheThreads = true;
        }
    }

	public class ImportOnlineMediaVM : ViewModelBase
	{
		#region Fields

        /// <summary>
        /// thread for refreshing cache and reading metadata
        /// </summary>
		private ThreadRunner _threadRunner;

        /// <summary>
        /// true, if cache refreshing is active
        /// </summary>
        private int _refreshRunningFlag;
	    private readonly BrowserCacheReader _cacheReader = new BrowserCacheReader();

		#endregion Fields

		#region Construction

		/// <summary>
		/// 	constructor
		/// </summary>
		public ImportOnlineMediaVM()
		{
			SelectedFiles = new List<string>();

			CacheEntries = new ObservableCollection<BrowserCacheVideoFile>();
		}
        #endregion Construction


		/// <summary>
		/// 	called when an item property was changed
		/// </summary>
		private void ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "IsSelected")
			{
				ReportPropertyChanged("SelectedItemCount");
			}
		}

		/// <summary>
		/// 	returns the number of selected entries
		/// </summary>
		public int SelectedItemCount
		{
            get
            {
                return CacheEntries.Where(i => i.IsInitialized && i.IsSelected).Count();
            }
		}

        /// <summary>
        /// List of CacheEntries for UI
        /// </summary>
	    private ObservableCollection<BrowserCacheVideoFile> _cacheEntries = new ObservableCollection<BrowserCacheVideoFile>();

	    /// <summary>
		/// 	files of the chached list in browsers
		/// </summary>
		public ObservableCollection<BrowserCacheVideoFile> CacheEntries
		{
			get
			{
				return _cacheEntries;
			}
			private set
			{
				foreach (var item in _cacheEntries)
				{
					item.PropertyChanged -= ItemPropertyChanged;
				}
				_cacheEntries = value;
				foreach (var item in _cacheEntries)
				{
					item.PropertyChanged += ItemPropertyChanged;
				}
				ReportPropertyChanged("CacheEntries");
				ReportPropertyChanged("SelectedItemCount");
			}
		}

		List<string> _selectedFiles = new List<string>();


		/// <summary>
		/// 	names of selected cached files
		/// </summary>
		public List<string> SelectedFiles
		{
			get
			{
				return _selectedFiles;
			}
			private set
			{
				_selectedFiles = value;
			}
		}

		
		/// <summary>
		/// 	stops the threads reading metadata and thumbnails
		/// </summary>
		public void StopThreads()
		{
            if (_threadRunner != null)
                _threadRunner.Stop();
            _threadRunner = null;
		}


		/// <summary>
		/// 	does the refresh of the cached list
		/// </summary>
		public void ReloadCache()
		{
			// start a thread running in background
			Task.Factory.StartNew(() =>
			{
                // if the thread is already running return!
                if (Interlocked.Exchange(ref _refreshRunningFlag, 1) == 1)
                {
                    return;
                }

                try
                {
			    // set wait cursor
			    Dispatcher.Invoke(() =>
			    {
			        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
			    });

			    StopThreads();

                BrowserCacheVideoFile[] cacheEntries =
                    _cacheReader.GetCacheEntries(a => (a.Contains("video/mp4") ||
                        a.Contains("video/flv") || 
                        a.Contains("video/x-flv") || a.Contains("application/octet-stream"))).Where(a => a != null && a.IsValid).
                        Select(a => CreateCacheEntry(a)).ToArray();

                _threadRunner = new ThreadRunner(cacheEntries);

			    // set some settings i main thread
				Dispatcher.Invoke(() =>
				{
					CacheEntries = new ObservableCollection<BrowserCacheVideoFile>(cacheEntries);
					System.Windows.Input.Mouse.OverrideCursor = null;
				});

                }
                finally
                {
                    Dispatcher.Invoke(() =>
                    {
                        System.Windows.Input.Mouse.OverrideCursor = null;
                    });
                    Interlocked.Exchange(ref _refreshRunningFlag, 0);
                }
			});
		}

		private BrowserCacheVideoFile CreateCacheEntry(IBrowserCacheFile entry)
		{
			var result = CacheEntries.FirstOrDefault(o => o.FirstFilePath == entry.LocalPath);

			return result ?? new BrowserCacheVideoFile(entry);
		}

		#region Commands

		/// <summary>
		/// 	reload the cache
		/// </summary>
		public ICommand RefreshCommand
		{
			get
			{
				return new RelayCommand(a => ReloadCache());

			}
		}
		#endregion Commands


		#region Private Methods
        /// <summary>
        /// copies the selected cache files to unique temporary files for external usage
        /// </summary>
		public void SaveSelectedFiles()
		{
		    SelectedFiles.Clear();

            try
            {
                String tmpDir = Path.Combine(Path.GetTempPath(), "RecodeTempMedia");
                if (!Directory.Exists(tmpDir))
                {
                    Directory.CreateDirectory(tmpDir);
                }

                String tmpFileName = Path.Combine(tmpDir, "OnlineMedia");

                foreach (BrowserCacheVideoFile entry in CacheEntries.Where(a => a.IsSelected && a.IsInitialized))
                {
                    String realFileName;

                    string extension;
                    if (entry.ContentType.Contains("flv"))
                        extension = ".flv";
                    else if (entry.ContentType.Contains("mp4"))
                        extension = ".mp4";
                    else if (entry.ContentType.Contains("webm"))
                        extension = ".webm";
                    else
                        extension = ".avi";

                    if (DefaultPaths.GetUniqueFilePath(tmpFileName + extension, out realFileName, 200))
                    {
                        if (entry.CopyTo(realFileName))
                            SelectedFiles.Add(realFileName);
                    }
                }
            }
            catch (Exception)
            {
            }
		}
		#endregion Private Methods
	}
}
