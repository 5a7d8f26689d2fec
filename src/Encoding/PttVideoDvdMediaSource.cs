/*
 * Builds the item tree for a whole DVD source and provides the factory that opens one. The factory
 * creates an in-process or out-of-process transcoder manager and a DvdToFile or DvdToDvd
 * transcoder. It points the transcoder's video DVD source at either an opened NMTVideoDvd or a
 * path, then constructs the media source from the root item configurator. The media source
 * constructor walks the configurator tree recursively, creating a typed item for each child
 * according to its metadata type, and then derives the main title and total duration. The source
 * holds the video DVD and transcoder COM objects and fully releases them on dispose.
 */
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.CommonContracts.Encoding;
using Ellemex.Recode.Encoding.PTT;
using Ellemex.Recode.Encoding.PTT.MediaSource;
using Ellemex.Recode.Helper;
using Ellemex.Recode.Helper.Serializer;
using Ellemex.Recode.ViewModels;
using Nfx.Toolkit;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using NMTTranscoderLib;

namespace Ellemex.Recode.Encoding
{
    public class PttDvdMediaSource : PttDvdItem, IDvdMediaSource
    {
        public PttDvdMediaSource(NMTVideoDvd videoDvd, INMTranscoder transcoder, INMTranscoderItemConfigurator config, string sourcePath)
            : base(config, null, null)
        {
            VideoDvd = videoDvd;
            Transcoder = transcoder;

            // The tree must exist before MainTitle and Duration are computed, since both read it.
            AddChildren(this, PttConfigurator);

            Uri = new Uri(sourcePath);
            // MainTitle is null when no title is found or when the first one is not an
            // IStreamContainer.
            MainTitle =  MediaSourceExtensions.MediaTitles(this, false).FirstOrDefault() as IStreamContainer;
            // Sums titles and angles whether or not they are enabled; for example, titles of 60
            // and 30 give 90.
            Duration = GetDurationItems().Sum(o => o.Duration);

            // Runs only after the whole tree exists, whereas nested items get PostConstruct before
            // their own children are added.
            PostConstruct();
        }

        /// <summary>
        /// Only items that are titles or angles and not menus are counted. A multi-angle title is
        /// not a PttDvdTitle, so its length is counted through its angles instead.
        /// </summary>
        private IEnumerable<PttItem> GetDurationItems()
        {
            return this.Descendants().Where(o => !(o is IDvdMenu) && (o is PttDvdAngle || o is PttDvdTitle)).Select(o => o as PttItem);
        }

        public NMTVideoDvd VideoDvd { get; private set; }
        public virtual void SetEncoderProfile(IEncoderContainer encoderContainer)
        {
            // Titles whose lookup gives no PttEncoder, or an encoder without a profile, keep their
            // current profile.
            if (null == encoderContainer) return;

            foreach (var item in MediaSourceExtensions.MediaTitles(this, true))
            {
                var encoder = encoderContainer[item] as PttEncoder;
                if (null != encoder && null != encoder.Profile)
                {
                    item.SetProfile(encoder.Profile);
                }
            }
        }

        /// <summary>
        /// Reads the transcoder's estimated output size into CompressedSize, and any exception sets
        /// it to 0. The options object is released in finally even when the estimate throws. When
        /// no options object exists, the size is left unchanged, but it is still reported and
        /// TargetDuration is still recomputed.
        /// </summary>
        public virtual void UpdateEstimatedSize()
        {
            try
            {
                var options = PttConfigurator.GetItemOptions();
                if (options != null)
                {
                    try
                    {
                        CompressedSize = OptionsHelper.GetEstimatedSize(options);
                    }
                    finally
                    {
                        Marshal.ReleaseComObject(options);
                    }
                }
            }
            catch (Exception)
            {
                CompressedSize = 0;
            }
            ReportPropertyChanged("CompressedSize");
            UpdateTargetDuration();
        }

        public void UpdateTargetDuration()
        {
            // Using TimeSpan.Zero as start value for a correct Sum calculation of the TargetDuration.
            TargetDuration = TimeSpan.Zero;
            
            // Only enabled titles and angles contribute, each adding Trim.GetTrimmedDuration of
            // its own Duration.
            foreach (PttItem item in GetDurationItems() )
            {
                if (item.Enabled)
                {
                    TargetDuration += item.Trim.GetTrimmedDuration(item.Duration);
                }
            }
            ReportPropertyChanged("TargetDuration");
        }

        public TimeSpan TargetDuration { get; protected set; }


        /// <summary>
        /// Builds the tree depth first. For each child id the child's configurator is fetched, its
        /// metadata type selects the item class, and the new item gets PostConstruct before its own
        /// children are built. prevItem links each new item to its previous sibling. Unknown types
        /// and the Dvd type create nothing: their subtrees are not visited and they never become
        /// prevItem. ReindexStreams runs on each level once all its children exist.
        /// </summary>
        private void AddChildren(PttDvdItem item, INMTranscoderItemConfigurator configurator)
        {
            if (item == null) return;

            PttItem prevItem = null;
            var childrenCount = configurator.GetChildItemCount();
            for (var idx = 0; idx < childrenCount; idx++)
            {
                PttDvdItem newItem = null;

                var childId = configurator.GetChildItemId(idx);
                var childConfigurator = configurator.GetChildItemConfigurator(childId);
                switch (MetadataHelper.GetMetaInfoStringValue(childConfigurator, "DvdItem.MetaData.Type"))
                {
                    // Category items set MainMovies, Menus or Extras on this source at whatever
                    // depth they occur; a later category of the same kind replaces an earlier one.
                    case "DvdItem.MetaData.Type.CategoryMovie":
                        newItem = new PttDvdCategory(childConfigurator, item, prevItem, DvdCategoryType.MainMovieCategory);
                        MainMovies = newItem as IDvdCategory;
                        break;
                    case "DvdItem.MetaData.Type.CategoryMenus":
                        newItem = new PttDvdCategory(childConfigurator, item, prevItem, DvdCategoryType.MenuCategory);
                        Menus = newItem as IDvdCategory;
                        break;
                    case "DvdItem.MetaData.Type.CategoryExtra":
                        newItem = new PttDvdCategory(childConfigurator, item, prevItem, DvdCategoryType.ExtraCategory);
                        Extras = newItem as IDvdCategory;
                        break;
                    case "DvdItem.MetaData.Type.StreamAudio":
                        newItem = new PttDvdAudioStream(childConfigurator, item, prevItem);
                        break;
                    case "DvdItem.MetaData.Type.StreamVideo":
                        newItem = new PttDvdVideoStream(childConfigurator, item, prevItem);
                        break;
                    case "DvdItem.MetaData.Type.StreamSubtitle":
                        newItem = new PttDvdSubtitleStream(childConfigurator, item, prevItem);
                        break;
                    case "DvdItem.MetaData.Type.Title":
                        newItem = new PttDvdTitle(childConfigurator, item, prevItem);
                        break;
                    case "DvdItem.MetaData.Type.TitleMultiAngle":
                        newItem = new PttDvdMultiAngleTitle(childConfigurator, item, prevItem);
                        break;
                    case "DvdItem.MetaData.Type.Angle":
                        newItem = new PttDvdAngle(childConfigurator, item, prevItem);
                        break;
                    case "DvdItem.MetaData.Type.Menu":
                        newItem = new PttDvdMenu(childConfigurator, item, prevItem);
                        break;
                    case "DvdItem.MetaData.Type.MenuLanguage":
                        newItem = new PttDvdMenuLanguage(childConfigurator, item, prevItem);
                        break;
                    case "DvdItem.MetaData.Type.Dvd":
                        break;
                }
                if (newItem != null)
                {
                    newItem.PostConstruct();
                    AddChildren(newItem, newItem.PttConfigurator);
                    prevItem = newItem;
                }
            }
            item.ImmediateChildren().ReindexStreams();
        }

        public INMTranscoder Transcoder { get; private set; }

        /// <summary>
        /// The profile goes to this root first, then to each enabled title and multi-angle title;
        /// disabled titles keep their previous profile.
        /// </summary>
        public override void SetProfile(INMTranscoderProfileGeneric profile)
        {
            base.SetProfile(profile);

            //transfer it to all titles, because compressed size calculation is done on titles
            foreach (var title in this.Descendants().Where(a => a.Enabled && (a is PttDvdTitle || a is PttDvdMultiAngleTitle)).Select(a => (PttItem)a))
            {
                title.SetProfile(profile);
            }
        }

        /// <summary>
        /// Get main menus category
        /// </summary>
        public IDvdCategory Menus { get; protected set; }
        /// <summary>
        /// Gets main movies category
        /// </summary>
        public IDvdCategory MainMovies { get; protected set; }
        /// <summary>
        /// Gets extra content category
        /// </summary>
        public IDvdCategory Extras { get; protected set; }

        public MediaSourceType SourceType { get { return MediaSourceType.DVD; } }

        public Uri Uri { get; private set; }

        public System.Drawing.Bitmap Thumbnail { get; set; }
        
        public IStreamContainer MainTitle {get; private set;}
        
        /// <summary>
        /// A second call does nothing. The base is disposed before the video DVD and transcoder are
        /// fully released, and both references are then cleared.
        /// </summary>
        protected override void Dispose(bool releaseManagedResources)
        {
            if (_isDisposed) return;

            base.Dispose(releaseManagedResources);
            if (releaseManagedResources)
            {
                if (VideoDvd != null)
                {
                    Marshal.FinalReleaseComObject(VideoDvd);
                    VideoDvd = null;
                }
                if (Transcoder != null)
                {
                    Marshal.FinalReleaseComObject(Transcoder);
                    Transcoder = null;
                }
            }
            _isDisposed = true;
        }

        private bool _isAudioOnly = false;

        /// <summary>
        /// Only an actual change walks the tree. Video and subtitle streams are set to the opposite
        /// of the flag. Categories and titles are disabled when none of their audio streams is
        /// enabled, but they are not re-enabled when the flag is cleared.
        /// </summary>
        public bool IsAudioOnly
        {
            get
            {
                return _isAudioOnly;
            }
            set
            {
                if (value != _isAudioOnly)
                {
                    _isAudioOnly = value;

                    foreach (IItem item in this.Descendants())
                    {
                        if (item is IVideoStream || item is ISubtitleStream)
                        {
                            item.Enabled = !_isAudioOnly;
                        }
                        else if (item is IDvdCategory || item is IDvdTitle)
                        {
                            if (!item.Descendants().Where(i => (i is IAudioStream && i.Enabled)).Any())
                            {
                                item.Enabled = false;
                            }
                        }
                    }
                }
            }
        }
    }

    public static class PttDvdMediaSourceFactory
    {
        /// <summary>
        /// Factory Method to create a Ptt MediaSource from a videoDvd
        /// </summary>
        /// <param name="sourcePath">source path</param>
        /// <param name="type">Ptt Media Source Type</param>
        /// <returns>Ptt Media Source</returns>
        public static PttDvdMediaSource Create(string sourcePath, PttDvdMediaSourceType type)
        {
            // Returns null when opening the DVD or building the source throws, and the video DVD
            // object is then released; on success the source holds the object and releases it on
            // dispose.
            PttDvdMediaSource source = null;
            NMTVideoDvdClass videoDvd = null;
            try
            {
                videoDvd = new NMTVideoDvdClass();
                videoDvd.OpenVideoDvd(sourcePath);
                source = CreateFromVideoDvd(videoDvd, type, sourcePath);
            }
            catch (Exception)
            {
                if (videoDvd != null)
                {
                    Marshal.FinalReleaseComObject(videoDvd);
                }
            }

            return source;
        }

        /// <summary>
        /// Factory Method to create a Ptt MediaSource from a masterVideoJob
        /// </summary>
        /// <param name="masterVideoJob">masterVideoJob instance</param>
        /// <returns>Ptt Media Source</returns>
        public static PttDvdMediaSource CreateFromJob(MediaContentJobVM masterVideoJob)
        {
            // Rebuilds a DvdToFile source from a saved job using only its path and an
            // out-of-process manager. The job's stored settings are then read into the tree, and
            // the job's encoder is updated; VideoDvd stays null.
            string sourcePath = masterVideoJob.Job.MediaSourcePath;
            PttDvdMediaSource source = CreateFromVideoDvd(null, PttDvdMediaSourceType.DvdToFile, sourcePath, true);
            MediaSourceItemSerializer.Read(source, masterVideoJob.Job);
            masterVideoJob.UpdateEncoder(source);
            return source;
        }
        /// <summary>
        /// Factory Method to create a Ptt MediaSource from a video DVD object
        /// </summary>
        /// <param name="dvd">Video DVD object.</param>
        /// <param name="type">Ptt Media Source Type</param>
        /// <param name="path">source path</param>
        /// <param name="oop">out of process</param>
        /// <returns>Ptt Media Source</returns>
        public static PttDvdMediaSource CreateFromVideoDvd(NMTVideoDvd dvd, PttDvdMediaSourceType type, string path = null, bool oop = false)
        {
            PttDvdMediaSource source = null;

            INMTranscoderManager tm;

            // The manager is needed only to create the transcoder and is released before
            // returning.
            if (oop)
            {
                tm = new NMTranscoderManagerOutProcClass();
            }
            else
            {
                tm = new NMTranscoderManagerClass();
            }

            INMTranscoder transcoder = null;
            INMTranscoderConfiguratorSourceVideoDvd videoDvdConfig;

            // An opened DVD's own path takes precedence over the path argument.
            string sourcePath = (dvd != null) ? dvd.VideoDvdPath : path;

            switch (type)
            {
                case PttDvdMediaSourceType.DvdToFile:
                    transcoder = tm.CreateTranscoder("NMT.TranscoderId.DvdToFile..{BF73B917-6BEB-4D03-9E3F-6EC8C5CE4996}");
                    videoDvdConfig = transcoder.GetTranscoderSource().GetSourceConfigurator("NMT.Configurator.Source.VideoDvd..{CF02FBBE-4D0C-49D1-B0F6-63B54D4CA390}") as INMTranscoderConfiguratorSourceVideoDvd;

                    // Without a video DVD object the transcoder is given the path; otherwise the
                    // opened DVD is handed to the source configurator.
                    if (dvd == null)
                    {
                        TranscodeHelper.SetSourcePath(transcoder, path);
                    }
                    else
                    {
                        videoDvdConfig.VideoDvd = dvd;
                    }

                    source = new PttDvdMediaSource(dvd, transcoder, transcoder.GetRootItemConfigurator(), sourcePath);

                    break;
                case PttDvdMediaSourceType.DvdToDvd:
                    transcoder = tm.CreateTranscoder("NMT.TranscoderId.DvdToDvd..{FE5CDA7D-A153-43b8-B933-9C981FDF7019}");
                    videoDvdConfig = transcoder.GetTranscoderSource().GetSourceConfigurator("NMT.Configurator.Source.VideoDvd..{CF02FBBE-4D0C-49D1-B0F6-63B54D4CA390}") as INMTranscoderConfiguratorSourceVideoDvd;
            
                    if (dvd == null)
                    {
                        TranscodeHelper.SetSourcePath(transcoder, path);
                    }
                    else
                    {
                        videoDvdConfig.VideoDvd = dvd;
                    }

                    // DvdToDvd uses the shrinking subclass with the same setup; any other type
                    // leaves source null.
                    source = new PttDvdShrinkingMediaSource(dvd, transcoder, transcoder.GetRootItemConfigurator(), sourcePath);
                
                    break;
            }

            // Only a source named "DVD" is renamed from its path. A VIDEO_TS folder takes its
            // parent folder's name, or, when that parent is a drive root, the drive's volume label
            // if it has one. Any other folder gives its own name; for example,
            // D:\Movies\Film\VIDEO_TS becomes Film.
            if ((source != null) && (source.Name == "DVD"))
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(sourcePath);

                if (directoryInfo != null)
                {
                    if (directoryInfo.Name.Equals("VIDEO_TS", StringComparison.InvariantCultureIgnoreCase))
                    {
                        DirectoryInfo parent = directoryInfo.Parent;

                        if (parent != null)
                        {
                            if (parent.Parent != null)
                            {
                                source.Name = parent.Name;
                            }
                            else
                            {
                                DriveInfo driveInfo = new DriveInfo(parent.Name);

                                if ((driveInfo != null) && !String.IsNullOrEmpty(driveInfo.VolumeLabel))
                                {
                                    source.Name = driveInfo.VolumeLabel;
                                }
                            }
                        }                       
                    }
                    else
                    {
                        source.Name = directoryInfo.Name;
                    }
                }
            }

            Marshal.ReleaseComObject(tm);
            return source;
        }
    }
}
