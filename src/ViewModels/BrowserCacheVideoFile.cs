using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using Ellemex.Framework.SmmBasics;
using Ellemex.License;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.CommonContracts.Encoding;
using Resolution = Ellemex.Recode.CommonContracts.Resolution;
using Ellemex.Recode.Encoding.PTT.MediaSource;
using Ellemex.Recode.Helper;
using Ellemex.Recode.Utilities;
using Ellemex.Recode.Utilities.BrowserCacheReader;
using Ellemex.Framework.GlobalThumbnailProvider;

namespace Ellemex.Recode.ViewModels
{

	/// <summary>
	/// 	view model class of a single file
	/// </summary>
	public class BrowserCacheVideoFile : NotifyPropertyBase, IThumbnailExtractor
	{
		private IBrowserCacheFile _entry;

		/// <summary>
		/// 	contructor
		/// </summary>
		public BrowserCacheVideoFile(IBrowserCacheFile entry)
		{
			_entry = entry;
			_isInitialized = false;
			FileSize = entry.Size;
		}


		#region Methods

		/// <summary>
		///  get the metadata from the file and set all properties for display
		/// </summary>
		public void GetMetadata()
        {
            NMDataServicesLib.INMDSMetaDataFactoryRegistry2 bml = null;
            NMCoFoundationLib.NMCFStringListClass idsList = null;
            NMCoFoundationLib.NMCFMediaObjectMetaDataFactory obmFactory = null;
            NMCoFoundationLib.INMCFMediaObjectMetaData objMetaData = null;

            try
            {
                bml = new NMDataServicesLib.NMDSMetaDataFactorySMCClass();
                idsList = new NMCoFoundationLib.NMCFStringListClass();
                idsList.Add("NMDS.MetaData.DurationPrecise");       //in seconds
                idsList.Add("NMDS.MetaData.Resolution");
                idsList.Add("NMDS.MetaData.StreamFormat");
                idsList.Add("NMDS.MetaData.StreamType");

                obmFactory = new NMCoFoundationLib.NMCFMediaObjectMetaDataFactoryClass();
                objMetaData = obmFactory.CreateContainer();

                using (var stream = _entry.GetReadStream())
                    bml.ExtractMetaDataFromStream(idsList, stream, objMetaData);

                int iStream = objMetaData.GetStreamCount();
                for (int i = 0; i < iStream; ++i)
                {
                    var m = objMetaData.GetStreamMetaData(i) as NMCoFoundationLib.INMCFPropertyContainer2;
                    
                    if (m != null)
                    {
                        string streamType = m.GetString("NMDS.MetaData.StreamType");
                        switch (streamType)
                        {
                            case "VIDEO":
                                {
                                    if (m.HasProperty("NMDS.MetaData.Resolution"))
                                    {
                                        int width = 0;
                                        int height = m.GetDimension("NMDS.MetaData.Resolution", ref width);
                                        Resolution = new Resolution(width, height);
                                    }

                                    if (m.HasProperty("NMDS.MetaData.DurationPrecise"))
                                    {
                                        Duration = TimeSpan.FromMilliseconds((long)Math.Ceiling(m.GetDouble("NMDS.MetaData.DurationPrecise") * 1000));
                                    }

                                    if (m.HasProperty("NMDS.MetaData.StreamFormat"))
                                    {
                                        this.VideoCodec = m.GetString("NMDS.MetaData.StreamFormat");
                                    }
                                }
                                break;

                            case "AUDIO":
                                {
                                    var id = LicenseLimitationId.AacEncoding;
                                    if (m.HasProperty("NMDS.MetaData.StreamFormat"))
                                    {
                                        AudioCodec = PttFileAudioStream.GetAudioEncoding(m.GetString("NMDS.MetaData.StreamFormat"), 2, ref id);
                                    }
                                }
                                break;
                        }

                        Marshal.ReleaseComObject(m);
                    }
                }
            }
            catch (Exception)
            {
                // ignore any exceptions
            }
            finally
            {
                if (bml != null)
                {
                    Marshal.ReleaseComObject(bml);
                }

                if (idsList != null)
                {
                    Marshal.ReleaseComObject(idsList);
                }

                if (obmFactory != null)
                {
                    Marshal.ReleaseComObject(obmFactory);
                }

                if (objMetaData != null)
                {
                    Marshal.ReleaseComObject(objMetaData);
                }
            }

            // mark as initialized if duration and resolution were loaded
            IsInitialized = Duration != new TimeSpan(0) && Resolution != null && Resolution != new Resolution(0,0);
        }

		/// <summary>
		/// 	get the thumbnail (picture of first frame)
		/// </summary>
		public void GetThumbnail()
        {
            try
            {
                Thumbnail = _entry.GetThumbnail(this);
            }
            catch (Exception)
            {
                // ignore the exceptions
            }
		}

		/// <summary>
		/// 	method called from external, if the file should be saved as another one
		/// </summary>
		public bool CopyTo(string fileName)
		{

			// save the file to new path and refresh thumbnail loading!
			return _entry.CopyTo(fileName);
		}

		#endregion Methods

		#region Properties

		/// <summary>
		/// 	type of the browser that gives back the file
		/// </summary>
		public BrowserType Origin { get { return _entry.Origin; } }

		/// <summary>
		/// 	content type this file is encoded
		/// </summary>
		public string ContentType { get { return _entry.ContentType; } }

		/// <summary>
		/// 	shows if this entry is choosen as export (import) source
		/// </summary>
		public bool IsSelected
		{
			get
			{
				return _isSelected;
			}
			set
			{
				if (value != _isSelected)
				{
					_isSelected = value;
					ReportPropertyChanged("IsSelected");
				}
			}
		}

		/// <summary>
		/// 	get the thumbnail image of the file
		/// </summary>
		public BitmapImage GetMediaThumbnail(string path)
		{
			try
			{
				if (!String.IsNullOrEmpty(path) && File.Exists(path))
				{
				    var stream = UriAccessFactory.OpenUriAs<NMDataServicesLib.INMDSGetObjectThumbnail2>(new Uri(path)).GetThumbnailStream("", 128, 3u);
					using (var strm = new ComStreamAdapter(stream))
					{
						using (var bmp = new System.Drawing.Bitmap(strm))
						if (bmp != null)
						{
							return BitmapUtils.BitmapToBitmapImage(bmp);
						}
					}
				}
			}
			catch (Exception)
			{
			}
			return null;
		}

		/// <summary>
		/// 	the thumbnail image of the file
		/// </summary>
		public BitmapImage Thumbnail
		{
			get
			{
				return _thumbnail;
			}
			set
			{

				if (_thumbnail != value)
				{
					_thumbnail = value;
					ReportPropertyChanged("Thumbnail");
				}
			}
		}

		/// <summary>
		/// 	the duration of the file
		/// </summary>
		private TimeSpan _duration;

		/// <summary>
		/// 	the duration of the file
		/// </summary>
		public TimeSpan Duration
		{
			get
			{
				return _duration;
			}
			set
			{
				if (_duration != value)
				{
					_duration = value;
					ReportPropertyChanged("Duration");
				}
			}
		}

		/// <summary>
		/// 	the resolution of the file, if avaialble
		/// </summary>
		private Resolution _resolution;

		/// <summary>
		/// 	the resolution of the file, if available
		/// </summary>
		public Resolution Resolution
		{
			get
			{
				return _resolution;
			}
			set
			{
				if (_resolution != value)
				{
					_resolution = value;
					ReportPropertyChanged("Resolution");
				}
			}
		}

		/// <summary>
		/// 	used codec for video encoding
		/// </summary>
		private string _videoCodec;

		/// <summary>
		/// 	used codec name for video encoding
		/// </summary>
		public string VideoCodec
		{
			get
			{
				return _videoCodec;
			}
			set
			{
				if (_videoCodec != value)
				{
					_videoCodec = value;
					ReportPropertyChanged("VideoCodec");
				}
			}
		}

		/// <summary>
		/// 	used codec for audio encoding
		/// </summary>
		private AudioEncoding _audioCodec;

		/// <summary>
		/// 	used codec name for audio encoding
		/// </summary>
		public AudioEncoding AudioCodec
		{
			get
			{
				return _audioCodec;
			}
			set
			{
				if (_audioCodec != value)
				{
					_audioCodec = value;
					ReportPropertyChanged("AudioCodec");
				}
			}
		}

		/// <summary>
		/// 	size of the file in bytes
		/// </summary>
		private long _fileSize;

		/// <summary>
		/// 	size of the file in bytes
		/// </summary>
		public long FileSize
		{
			get
			{
				return _fileSize;
			}
			set
			{
				if (_fileSize != value)
				{
					_fileSize = value;
					ReportPropertyChanged("FileSize");
				}
			}
		}

		/// <summary>
		/// 	true if Metadata was already read for this entry
		/// </summary>
		public bool IsMetadataChecked { get; set; }

		/// <summary>
		/// 	true if a tumbnail was already read for this entry
		/// </summary>
		public bool IsThumbnailChecked { get; set; }

		/// <summary>
		/// is true, if the duration and resolution of the file are loaded
		/// </summary>
		private bool _isInitialized;
		

		/// <summary>
		/// is true, if the duration and resolution of the file are loaded
		/// </summary>
		public bool IsInitialized
		{
			get
			{
				return _isInitialized;
			}
			set
			{
                if (_isInitialized != value)
                {
                    _isInitialized = value;
                    ReportPropertyChanged("IsInitialized");
                }
			}
		}

		public string FirstFilePath
		{
			get
			{
				return _entry.LocalPath;
			}
		}

        private BitmapImage _thumbnail;

        /// <summary>
        /// is selected as an import Target or not - based on user choice
        /// </summary>
        private bool _isSelected;

		#endregion Properties
	}
}
