namespace Ellemex.Recode.Encoding
{
    using Ellemex.Framework.SmmContracts;
    using Ellemex.Recode.CommonContracts;
    using Ellemex.Recode.CommonContracts.Encoding;
    using Ellemex.Recode.Encoding.PTT;
    using Ellemex.Recode.Encoding.PTT.Helpers;
    using Ellemex.Recode.Encoding.PTT.MediaSource;
    using Ellemex.Recode.Helper;
    using Ellemex.Recode.ViewModels;
    using NMTTranscoderLib;
    using System;
    using System.Drawing;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// PTT File Media Source.
    /// </summary>
    public class PttFileMediaSource : PttFileItem, IMediaSource
    {
        public static readonly string RootTitleName = "Title";

        public bool IsInterlaced { get; private set; }
        public bool IsTelecined { get; private set; }
        public bool IsTopFieldFirst { get; private set; }
        public bool IsUltraHD { get; private set; }
        public bool IsHevc { get; private set; }
        public CropRect CropRectangle { get; private set; }

        private long _compressedSize = 0;

        protected override void Dispose(bool releaseManagedResources)
        {
            if (_isDisposed)
            {
                return;
            }

            base.Dispose(releaseManagedResources);

            if (releaseManagedResources && (Transcoder != null))
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(Transcoder);
                Transcoder = null;
            }

            _isDisposed = true;
        }

        public static PttFileMediaSource Create(MediaContentJobVM masterVideoJob, PttFileMediaSource source)
        {
            PttFileMediaSource mediaSource = null;

            string path = masterVideoJob.Job.MediaSourcePath;
            NMTranscoderManagerOutProcClass transcoderManager = new NMTranscoderManagerOutProcClass();
            INMTranscoder transcoder = transcoderManager.CreateTranscoder("NMT.TranscoderId.File..{3E857FFE-9C32-4BC5-A1A7-016B2C4926EB}");
            System.Runtime.InteropServices.Marshal.ReleaseComObject(transcoderManager);
            try
            {
                TranscodeHelper.AddSourceFile(transcoder, path);

                // pass thumbnail to media source
                mediaSource = new PttFileMediaSource(source.RetrievedMetaData, transcoder, transcoder.GetRootItemConfigurator(), path, source.Thumbnail);
            }
            catch
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(transcoder);
                throw;
            }

            if (mediaSource != null)
            {
                // Deserialize saved MediaItemProperties for captions
                Ellemex.Recode.Helper.Serializer.MediaSourceItemSerializer.Read(mediaSource, masterVideoJob.Job);
                masterVideoJob.UpdateEncoder(mediaSource);
            }

            return mediaSource;
        }

        public static PttFileMediaSource Create(INMTranscoder transcoder, string path, FileAnalysis analysis = null)
        {
            PttFileMediaSource mediaSource = null;
            Bitmap thumbnail = null;

            IObjectMetadata metaData = MetadataHelper.GetFileMetaDataAndThumbnail(path, MetadataHelper.PropertySets.All,
                out thumbnail);
            if (metaData != null && metaData.StreamCount > 0)
            {
                try
                {
                    mediaSource = new PttFileMediaSource(metaData, transcoder, transcoder.GetRootItemConfigurator(),
                        path, thumbnail);
                    if (mediaSource != null && analysis != null)
                    {
                        mediaSource.SetAnalysis(analysis);
                    }
                }
                catch (Exception)
                {
                    // This happens mostly when the file contains unknown codecs or the size is smaller than 4 bytes
                }
            }

            return mediaSource;
        }

        public void SetAnalysis(FileAnalysis analysis)
        {
            if (analysis == null)
            {
                return;
            }

            IsInterlaced = analysis.IsInterlaced;
            IsTelecined = analysis.IsTelecined;
            IsTopFieldFirst = analysis.IsTopFieldFirst;
            CropRectangle = analysis.CropRectangle;

            // Pass results to the PTT
            foreach (var video in this.Descendants().Where(s => s is PttFileVideoStream).Select(s => s as PttFileVideoStream))
            {
                // PTT only needs the info if it is interlaced, not which scan type it is
                video.ScanType = IsInterlaced ? VideoScanType.Interlaced : VideoScanType.Progressive;
            }

            var firstItem = FirstChild as PttItem;
            if (firstItem != null)
            {
                firstItem.SetChapters(analysis.Chapters);
            }
        }

        /// <summary>
        /// Initializes a new instance of the PttFileMediaSource class for the specified file.
        /// </summary>
        /// <param name="metaData">The metadata retrieved from the file.</param>
        /// <param name="transcoder">The transcoder holding the source file.</param>
        /// <param name="config">The root item configurator of the transcoder.</param>
        /// <param name="path">The path of the source file.</param>
        /// <param name="thumbnail">Thumbnail preview image for the media source.</param>
        private PttFileMediaSource(IObjectMetadata metaData, INMTranscoder transcoder,
                                             INMTranscoderItemConfigurator config, string path, Bitmap thumbnail)
            : base(metaData.GetStreamMetadata(0), config, null, null, "Root")
        {
            RetrievedMetaData = metaData;
            Transcoder = transcoder;
            Thumbnail = thumbnail;

            // set Source specific files
            Uri = new Uri(path);
            SourcePath = path;
            Size = new FileInfo(path).Length;

            AddFirstChild(this, PttConfigurator);

            // set main title; maybe null if we does not have a video title
            MainTitle = this.MediaTitles(false).FirstOrDefault() as IStreamContainer;

            IsUltraHD = false;

            // Find ultra HD and HEVC. Take the first video stream of the first title as reference. Since we don't have audio only titles, video stream must exist.
            if (MainTitle != null)
            {
                var videoStream = MainTitle.VideoStreams.FirstOrDefault();
                if (videoStream != null)
                {
                    IsUltraHD = (videoStream.VideoResolution.Horizontal * videoStream.VideoResolution.Vertical) >= (3840 * 2160);
                    IsHevc = videoStream.Codec.Equals("MPEGH_H265");
                }
            }

            // get duration from first child
            Duration = ((PttFileItem)FirstChild).Duration;

            // Audios in WMA does not have this information... head is also not present.
            if (Duration == 0 && string.Compare(((PttFileItem)FirstChild).StreamType, "audio", StringComparison.CurrentCultureIgnoreCase) == 0)
            {
                Duration = PttFileItem.GetDuration(metaData.GeneralMetadata);
            }

            Name = string.IsNullOrEmpty(FirstChild.Name) ? Path.GetFileNameWithoutExtension(SourcePath) : FirstChild.Name;
            PostConstruct();
        }

        /// <summary>
        /// Modifies the profile of the encoder.
        /// </summary>
        /// <param name="encoderContainer">The new encoder container for profile generation.</param>
        public virtual void SetEncoderProfile(IEncoderContainer encoderContainer)
        {
            if (encoderContainer != null)
            {
                // get encoder for a title
                foreach (PttItem title in this.MediaTitles(true))
                {
                    PttEncoder enc = encoderContainer[title] as PttEncoder;
                    if (enc != null && enc.Profile != null)
                    {
                        title.SetProfile(enc.Profile);
                    }
                }
            }
        }

        public void UpdateEstimatedSize()
        {
            try
            {
                INMTranscoderOptions options = PttConfigurator.GetItemOptions();
                if (options != null)
                {
                    try
                    {
                        CompressedSize = Ellemex.Recode.Helper.OptionsHelper.GetEstimatedSize(options);
                    }
                    finally
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(options);
                    }
                }
            }
            catch (Exception)
            {
                CompressedSize = 0;
            }

            var firstChild = FirstChild as PttItem;
            long duration = firstChild.Duration;
            // HACK: For audios in WMA we might not have audio duration info... head is also not present.
            if (duration == 0 && string.Compare(((PttFileItem)FirstChild).StreamType, "audio", StringComparison.CurrentCultureIgnoreCase) == 0)
            {
                duration = PttFileItem.GetDuration(RetrievedMetaData.GeneralMetadata);
            }

            TargetDuration = firstChild == null ? TimeSpan.Zero : firstChild.Trim.GetTrimmedDuration(duration);
            ReportPropertyChanged("TargetDuration");
        }

        #region Properties

        /// <summary>
        /// Retrieves the source path on the local storage.
        /// </summary>
        public string SourcePath { get; private set; }

        /// <summary>
        /// Retrieves or sets the size of the media source if it would exist on optical media.
        /// </summary>
        public long CompressedSize
        {
            get
            {
                return _compressedSize;
            }
            protected set
            {
                this.UpdateNotifyableProperty(ref _compressedSize, value, "CompressedSize");
            }
        }

        public TimeSpan TargetDuration { get; private set; }

        /// <summary>
        /// Retrieves the URI of the groups.
        /// </summary>
        public Uri Uri { get; private set; }
        #endregion // Properties

        #region Internal Methods

        #region Creation

        private void AddFirstChild(PttFileItem item, INMTranscoderItemConfigurator configurator)
        {
            if (item == null)
            {
                return;
            }

            PttFileItem previous = null;
            for (int i = 0, n = configurator.GetChildItemCount(); i < n; i++)
            {
                var itemId = configurator.GetChildItemId(i);
                INMTranscoderItemConfigurator childConfigurator = configurator.GetChildItemConfigurator(itemId);
                var pttFileContainer = new PttFileStreamContainer(RetrievedMetaData.GetStreamMetadata(i), childConfigurator, item, previous,
                                                                   RootTitleName + i.ToString());
                if (pttFileContainer != null)
                {
                    AddChildren(pttFileContainer, pttFileContainer.PttConfigurator);
                    pttFileContainer.EnableAll(true);
                    previous = pttFileContainer;
                }
            }
        }

        private void AddChildren(PttFileItem item, INMTranscoderItemConfigurator configurator)
        {
            int audioStreamCount = 0;
            int videoStreamCount = 0;
            PttFileItem previous = null;
            IPropertyContainer streamMetadata = null;
            IPropertyKey typeKey = Ellemex.Framework.SmmBasics.PropertyKeyFactory.Create(PredefinedPropertyKey.StreamType);

            int nStreams = RetrievedMetaData.StreamCount < configurator.GetChildItemCount() ? RetrievedMetaData.StreamCount : configurator.GetChildItemCount();

            // We need an ordering of the streams independent of their kinds
            int streamIndex = 0;

            // We need an ordering of the audio and subtitle streams
            int audioStreamIndex = 0;
            int subtitleStreamIndex = 0;

            for (int i = 0; i < nStreams; ++i)
            {
                INMTranscoderItemConfigurator childConfigurator = configurator.GetChildItemConfigurator(configurator.GetChildItemId(i));

                PttFileItem itemStream = null;
                streamMetadata = RetrievedMetaData.GetStreamMetadata(i);
                if (streamMetadata == null)
                {
                    // In this case the file may get IOtransform untouched
                    System.Diagnostics.Debug.Assert(false);
                    return;
                }

                string metaDataTypeString = streamMetadata.GetString(typeKey);
                Ellemex.Recode.Helper.MetadataHelper.GetMetaInfoStringValue(childConfigurator, "NMT.MetaData.Item.Type");
                string itemName = "Stream" + streamIndex++;

                switch (metaDataTypeString)
                {
                    case "VIDEO":
                        itemStream = new PttFileVideoStream(streamMetadata, childConfigurator, item, previous, itemName, IsInterlaced, i);
                        ++videoStreamCount;
                        itemStream.Name = String.Format(Resources.StringLoader.Load("idsVideoTitle"), videoStreamCount);

                        // item.Duration is now set to 0 but we want the MainAudioTitle returns our Title0 (with the first video stream).
                        this.Duration = itemStream.Duration;

                        break;
                    case "AUDIO":
                        itemStream = new PttFileAudioStream(streamMetadata, childConfigurator, item, previous, itemName, audioStreamIndex++);
                        ++audioStreamCount;
                        break;
                    case "SUBPICTURE":
                        itemStream = new PttFileSubtitleStream(streamMetadata, childConfigurator, item, previous, itemName, subtitleStreamIndex++);
                        break;
                }

                if (itemStream != null)
                {
                    itemStream.PostConstruct();
                    itemStream.EnableAll(true);
                    previous = itemStream;
                }
            }

            item.ImmediateChildren().ReindexStreams();
            SourceType = videoStreamCount == 0 ? MediaSourceType.Audio : MediaSourceType.Video;
            SingleAudioTrack = audioStreamCount == 1;
        }

        #endregion // Creation

        #endregion // Internal methods

        public MediaSourceType SourceType { get; private set; }
        public bool SingleAudioTrack { get; private set; }

        private bool _isAudioOnly = false;

        public INMTranscoder Transcoder { get; private set; }

        public System.Drawing.Bitmap Thumbnail { get; protected set; }
        public IObjectMetadata RetrievedMetaData { get; protected set; }

        public bool IsAudioOnly
        {
            get { return _isAudioOnly; }
            set
            {
                bool wasAudioOnly = _isAudioOnly;
                _isAudioOnly = value;
                if (_isAudioOnly || wasAudioOnly)
                {
                    // Set Audio Only option for all stream, which will be queried by ifolder and iexport.
                    foreach (INMTranscoderItemConfigurator configurator in
                        Ellemex.Recode.Helper.TranscodeHelper.Descendants(PttConfigurator))
                    {
                        try
                        {
                            INMTranscoderOptions options = configurator.GetItemOptions();
                            if (options != null)
                            {
                                Ellemex.Recode.Helper.OptionsHelper.SetAudioOnly(options, _isAudioOnly);
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(options);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                // Disable certain item types
                foreach (IItem item in this.FirstChild.Descendants().Where(
                    i => !(i is IAudioStream) && !(i is ISubtitleStream)).ToArray())
                {
                    item.Enabled = !_isAudioOnly;
                }
            }

        }

        public IStreamContainer MainTitle { get; private set; }
    }
}
