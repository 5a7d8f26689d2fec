/*
 * Presents a Blu-ray transcoder's item tree as a media source. Create builds an out-of-process
 * transcoder, points it at the source path and passes its root configurator to the constructor.
 * The constructor mirrors the configurator tree into typed title, angle and stream items by their
 * metadata type, sums durations, picks the main title, reads the source type and thumbnail, and
 * numbers titles and angles. Create then reads saved job data into the source and aligns the job's
 * encoder. UpdateEstimatedSize and IsAudioOnly later spread user choices across the tree.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using AppFormatCOM.Interop;
using Ellemex.License;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.CommonContracts.Encoding;
using Ellemex.Recode.Configuration;
using Ellemex.Recode.Helper;
using Ellemex.Recode.Helper.JobProcessing;
using Ellemex.Recode.Helper.Serializer;
using Ellemex.Recode.JobOptions;
using Ellemex.Recode.Resources;
using Ellemex.Recode.ViewModels;
using NMTTranscoderLib;

namespace Ellemex.Recode.Encoding.PTT.MediaSource
{
    internal class PttBdMediaSource : PttBdItem, IMediaSource
    {
        /// <summary>
        /// True only while the constructor runs AddChildren, so any UpdateEstimatedSize call made
        /// on the half-built tree returns at once.
        /// </summary>
        private bool _skipUpdateEstimatedSize = false;
        private bool _isAudioOnly;

        public PttBdMediaSource(INMTranscoder transcoder, INMTranscoderItemConfigurator config, INMTVideoBD videoBD, string sourcePath)
            : base(config, null, null, 0)
        {
            VideoBD = videoBD;
            Transcoder = transcoder;

            _skipUpdateEstimatedSize = true;
            AddChildren(this, PttConfigurator);
            _skipUpdateEstimatedSize = false;

            // calc media source duration peacefully
            Duration = GetDurationItems().Sum(o => o.Duration);

            // The first media title becomes the main one. A source with no titles throws here, and
            // Create then releases the transcoder and rethrows.
            MainTitle = this.MediaTitles(false).FirstOrDefault() as IStreamContainer;

            if (MainTitle == null)
                throw new Exception();

            var metaData = PttConfigurator.GetItemMetaInformation();

            if (metaData != null)
            {
                // The source's application format decides the source type: a BdvMux application
                // type counts as web or network content, anything else as retail media. Each
                // detector object is released only if it really is a COM wrapper.
                AppFormatDetectorClass detector = new AppFormatDetectorClass();
                IAppFormat appFormat = detector.Detect(sourcePath);
                SourceType = appFormat.ApplicationType == AppTypes.AppTypeBdvMux 
                    ? MediaSourceType.WwwOrNetwork 
                    : MediaSourceType.RetailMedia;
                if (Marshal.IsComObject(appFormat))
                {
                    Marshal.ReleaseComObject(appFormat);
                }
                if (Marshal.IsComObject(detector))
                {
                    Marshal.ReleaseComObject(detector);
                }

                // A missing or undecodable thumbnail is ignored, and the finally block releases
                // the metadata object whether or not decoding worked.
                try
                {
					object thumbnail = metaData.GetValue("BdItem.MetaData.Thumbnail");
					byte[] byteArray = thumbnail as byte[];
					if (byteArray != null)
					{
						MemoryStream ms = new MemoryStream(byteArray);
						if (ms != null)
						{
							Thumbnail = new Bitmap(ms);
						}
					}

                }
                catch (Exception)
                {

                }
                finally
                {
                    Marshal.ReleaseComObject(metaData);
                }
            }
            else
            {
                SourceType = MediaSourceType.Unknown;
            }

            Uri = new Uri(sourcePath);
            SourcePath = sourcePath;

            // Names are set only on the root's direct children, after the whole tree exists.
            FixItemNames(this);
            PostConstruct();
        }

        public static PttBdMediaSource Create(MediaContentJobVM masterVideoJob)
        {
            string sourcePath = masterVideoJob.Job.MediaSourcePath;
            PttBdMediaSource mediaSource = null;
            // The manager is needed only to create the transcoder and is released at once. The
            // transcoder is released here only when setup or construction throws; otherwise it
            // stays in the new source's Transcoder property.
            INMTranscoderManager manager = new NMTranscoderManagerOutProcClass();
            INMTranscoder transcoder = manager.CreateTranscoder("NMT.TranscoderId.BdToFile..{40CD3572-130F-45F7-8557-4AC5010B1D96}");
            Marshal.ReleaseComObject(manager);

            try
            {
                TranscodeHelper.SetSourcePath(transcoder, sourcePath);

                mediaSource = new PttBdMediaSource(transcoder, transcoder.GetRootItemConfigurator(), null, sourcePath);
            }
            catch
            {
                Marshal.ReleaseComObject(transcoder);
                throw;
            }

            // Runs only after the tree is fully built and named, so the job's saved data is read
            // against the final set of items.
            if (mediaSource != null)
            {
                // retrieve all relevant properties from
                // serialized data
                MediaSourceItemSerializer.Read(mediaSource, masterVideoJob.Job);
                // align encoder settings with serialized data
                masterVideoJob.UpdateEncoder(mediaSource);
            }

            return mediaSource;
        }

        /// <summary>
        /// Durations come from plain titles and from angles. Multi-angle containers and streams are
        /// left out; their angles are counted instead.
        /// </summary>
        private IEnumerable<PttItem> GetDurationItems()
        {
            return this.Descendants().Where(o => (o is PttBdTitle || o is PttBdAngle)).Select(o => o as PttItem);
        }

        #region structural modification

        /// <summary>
        /// Titles and multi-angle titles share one running counter, so children [Title, MultiAngle,
        /// Title] get names ending in 1, 2 and 3. Angle numbers restart at 1 inside each
        /// multi-angle title.
        /// </summary>
        private void FixItemNames(PttBdItem item)
        {
            int count = 1;

            foreach (var titleItem in item.ImmediateChildren())
            {
                if (titleItem is PttBdTitle)
                {
                    titleItem.Name = String.Format("{0} {1}", StringLoader.Load("idsDvdJobTitle"), count++);
                }
                else if (titleItem is PttBdMultiangleTitle)
                {
                    titleItem.Name = String.Format("{0} {1} {2}", StringLoader.Load("idsMultiangle"), StringLoader.Load("idsDvdJobTitle"), count++);
                    int angleCount = 1;

                    foreach (var back in titleItem.ImmediateChildren())
                    {
                        if (back is PttBdAngle)
                        {
                            back.Name = String.Format("{0} {1}", StringLoader.Load("idsAngle"), angleCount++);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recursively mirrors the configurator's children as typed items, each linked to the
        /// previous built sibling through lastItem. Default enabling works as follows: streams copy
        /// the parent's Enabled, only a title at child index 0 is on, a multi-angle title is on
        /// when its InternalIndex is 0, and an angle is on only as child 0 of a parent whose
        /// InternalIndex is 0.
        /// </summary>
        private void AddChildren(PttBdItem item, INMTranscoderItemConfigurator configurator)
        {
            if (item == null)
                return;

            PttItem lastItem = null;
            // Audio streams get their own running index. Other items receive the raw child
            // position i, which also counts children of skipped types.
            int audioStreamIndex = 0;

            for (int count = configurator.GetChildItemCount(), i = 0; i < count; i++)
            {
                PttBdItem curItem = null;

                string id = configurator.GetChildItemId(i);
                INMTranscoderItemConfigurator childConfigurator = configurator.GetChildItemConfigurator(id);
                
                switch (MetadataHelper.GetMetaInfoStringValue(childConfigurator, "BdItem.MetaData.Type"))
                {
                    case "BdItem.MetaData.Type.StreamAudio":
                        curItem = new PttBdAudioStream(childConfigurator, item, lastItem, audioStreamIndex++);
                        curItem.Enabled = item.Enabled;
                        break;
                    case "BdItem.MetaData.Type.StreamVideo":
                        curItem = new PttBdVideoStream(childConfigurator, item, lastItem, i);
                        curItem.Enabled = item.Enabled;
                        break;
                    case "BdItem.MetaData.Type.Title":
                        curItem = new PttBdTitle(childConfigurator, item, lastItem, i);
                        curItem.Enabled = i == 0;
                        break;
                    case "BdItem.MetaData.Type.TitleMultiAngle":
                        curItem = new PttBdMultiangleTitle(childConfigurator, item, lastItem, i);
                        curItem.Enabled = curItem.InternalIndex == 0;
                        break;
                    case "BdItem.MetaData.Type.Angle":
                        curItem = new PttBdAngle(childConfigurator, item, lastItem, i);
                        curItem.Enabled = (i == 0) ? (item.InternalIndex == 0) : (false);
                        break;
                    case "BdItem.MetaData.Type.Bd":
                    default: // nothing should go here, but just to be safe if more types added
                        break;
                }
                
                // Each item is post-constructed before its own children are added, so the
                // recursion sees the Enabled value set above, which the stream cases copy.
                if (curItem != null)
                {
                    curItem.PostConstruct();
                    AddChildren(curItem, curItem.PttConfigurator);
                    lastItem = curItem;

                    // Once a title's or angle's children exist, they are passed to ReindexStreams
                    // as one group.
                    if (curItem is PttBdTitle || curItem is PttBdAngle)
                        MediaSourceExtensions.ReindexStreams(curItem.ImmediateChildren());
                }
            }
        }

        #endregion

        public MediaSourceType SourceType { get; protected set; }

        public Uri Uri { get; set; }

        public Bitmap Thumbnail { get; set; }

        /// <summary>
        /// Sums every title's compressed size after asking each title for its own estimate with
        /// !title.Enabled. It then adds up the trimmed durations of enabled titles and angles.
        /// Example: enabled titles of 60 and 30 minutes, trimmed to 50 and 30, give a
        /// TargetDuration of 80 minutes.
        /// </summary>
        public void UpdateEstimatedSize()
        {
            if (_skipUpdateEstimatedSize)
                return;

            CompressedSize = 0;

            // All descendant titles count toward the size, not only direct children, and disabled
            // titles are included with whatever size their own estimate yields.
            foreach (PttBdTitle title in this.Descendants().Where(a => a is PttBdTitle).Select(a => a as PttBdTitle))
            {
                title.UpdateEstimatedSize(!title.Enabled);
                CompressedSize += title.CompressedSize;
            }

            TargetDuration = TimeSpan.Zero;

            foreach (PttItem item in GetDurationItems())
            {
                if (item.Enabled)
                {
                    TargetDuration += item.Trim.GetTrimmedDuration(item.Duration);
                }
            }
            ReportPropertyChanged("TargetDuration");
            ReportPropertyChanged("CompressedSize");
        }

        /// <summary>
        /// This method is the pendant to the Burn source IMediaSource.SetEncoderProfile(IEncoderContainer encoderContainer)
        /// </summary>
        /// <param name="encoderContainer">
        /// encoder for all titles and extracted video tracks
        /// </param>
        public void SetEncoderProfile(IEncoderContainer encoderContainer)
        {
            // A null container leaves all profiles unchanged. A title whose encoder is missing, is
            // not a PttEncoder or has no profile keeps its current profile.
            if (null != encoderContainer)
            {
                foreach (PttItem item in this.MediaTitles(true))
                {
                    PttEncoder currentEncoder = encoderContainer[item] as PttEncoder;
                    if (null != currentEncoder &&
                        null != currentEncoder.Profile)
                    {
                        item.SetProfile(currentEncoder.Profile);
                    }
                }
            }
        }


        /// <summary>
        /// Setting this pushes the flag into every configurator's options, unless it was false and
        /// stays false. Afterwards every video stream whose parent is enabled is enabled exactly
        /// when the source is not audio-only.
        /// </summary>
        public bool IsAudioOnly
        {
            get
            {
                return _isAudioOnly;
            }
            set
            {
                bool wasAudioOnly = _isAudioOnly;
                _isAudioOnly = value;

                if (_isAudioOnly || wasAudioOnly)
                {
                    foreach (INMTranscoderItemConfigurator configurator in PttConfigurator.Descendants())
                    {
                        // A configurator without options, or one that throws, is skipped on its
                        // own, so one failure does not stop the rest.
                        try
                        {
                            INMTranscoderOptions options = configurator.GetItemOptions();
                            if (options != null)
                            {
                                options.SetAudioOnly(_isAudioOnly);
                                Marshal.ReleaseComObject(options);
                            }
                        }
                        catch (Exception)
                        {

                        }
                    }
                }
                // ToArray takes a snapshot of the matches before their Enabled values change.
                foreach (IItem item in this.Descendants().Where(i => i is IVideoStream && i.Parent.Enabled).ToArray())
                {
                    item.Enabled = !_isAudioOnly;
                }
            }
        }

        public INMTranscoder Transcoder { get; private set; }

        public string SourcePath { get; private set; }

        public long CompressedSize { get; protected set; }

        public TimeSpan TargetDuration { get; private set; }

        public INMTVideoBD VideoBD { get; private set; }

        public IStreamContainer MainTitle { get; private set; }

        /// <summary>
        /// The _isDisposed guard makes repeat calls do nothing. The Transcoder reference is cleared
        /// only when managed resources are being released.
        /// </summary>
        protected override void Dispose(bool releaseManagedResources)
        {
            if (_isDisposed)
                return;

            base.Dispose(releaseManagedResources);

            if (releaseManagedResources)
            {
                if (Transcoder != null)
                {
                    Transcoder = null;
                }
            }

            _isDisposed = true;
        }
    }
}
