/*
 * Builds a media source over a timeline transcoder that joins the linked jobs of a master job.
 * Create adds each linked job's source to a timeline builder, creates a timeline transcoder,
 * attaches the timeline to it and may log the timeline XML, then constructs the root item. The
 * root mirrors the configurator tree into PttTimelineItem nodes and applies the master job's
 * default encoder profile to its direct children. Dispose releases the transcoder COM object.
 */
using System.Runtime.InteropServices;
using Ellemex.License;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.CommonContracts.Encoding;
using Ellemex.Recode.Configuration;
using Ellemex.Recode.Helper;
using Ellemex.Recode.Helper.JobProcessing;
using Ellemex.Recode.ViewModels;
using NMTTranscoderLib;
using Ellemex.Recode.JobOptions;

namespace Ellemex.Recode.Encoding.PTT.MediaSource
{
    internal class PttTimelineItem : PttItem
    {
        public PttTimelineItem(INMTranscoderItemConfigurator _configurator, PttItem parent, PttItem previous, string uniqueId)
            : base(_configurator, parent, previous)
        {
            UniqueId = uniqueId;
        }

        #region Encoder Profile

        /// <summary>
        /// A null encoder, or one without a profile, changes nothing. Otherwise every direct child
        /// gets the same profile.
        /// </summary>
        public void SetEncoderProfile(PttEncoder encoder)
        {
            if (encoder != null)
            {
                foreach (PttItem item in this.ImmediateChildren())
                {
                    if (encoder.Profile != null)
                    {
                        item.SetProfile(encoder.Profile);
                    }
                }
            }
        }

        #endregion
    }

    internal class PttTimelineMediaSource : PttTimelineItem
    {
        public INMTranscoder Transcoder { get; private set; }

        public IEncoder Encoder { get; private set; }

        /// <summary>
        /// Repeat calls return early through _isDisposed. The transcoder is released and cleared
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
                    Marshal.ReleaseComObject(Transcoder);
                    Transcoder = null;
                }
            }

            _isDisposed = true;
        }

        public static PttTimelineMediaSource Create(MediaContentJobVM masterVideoJob)
        {
            FileTranscodingTimelineBuilder timelineBuilder = new FileTranscodingTimelineBuilder();

            if (masterVideoJob != null)
            {
                // Linked jobs are added in the order GetLinkedJobs returns them. A job that is not
                // a MediaContentJobVM is passed on as null by the as-cast.
                foreach (JobVMBase childVideoJobVM in masterVideoJob.GetLinkedJobs(true))
                {
                    timelineBuilder.AddMediaSource(childVideoJobVM as MediaContentJobVM, null);
                }
            }

            // Create Timeline-Transcoder with timeline configuration
            INMTranscoderManager manager = new NMTranscoderManagerOutProcClass();
            // The manager is released right after it creates the transcoder. The transcoder is
            // released here only if attaching, logging or construction throws; otherwise the new
            // source holds it and releases it in Dispose.
            INMTranscoder transcoder = manager.CreateTranscoder("NMT.TranscoderId.Timeline..{1DEEF8A5-F0C0-4179-ADD4-11DAD26F5E87}");
            Marshal.ReleaseComObject(manager);
            try
            {
                timelineBuilder.AttachToTranscoder(transcoder);

                App app = System.Windows.Application.Current as App;
                // Logging runs only when the running application has job logging enabled, and it
                // appends the builder's timeline XML.
                if (app.JobLoggingIsEnabled)
                {
                    // Log timeline
                    JobLoggingTask task = new JobLoggingTask(masterVideoJob);
                    task.AppendInfo("\n\n=== Timeline data: ============================\n" + timelineBuilder.TimelineXmlData);
                }

                return new PttTimelineMediaSource(transcoder, transcoder.GetRootItemConfigurator(), masterVideoJob);
            }
            catch
            {
                Marshal.ReleaseComObject(transcoder);
                throw;
            }
        }


        private PttTimelineMediaSource(INMTranscoder transcoder, INMTranscoderItemConfigurator config, MediaContentJobVM masterVideoJob)
            : base(config, null, null, "Root")
        {
            Transcoder = transcoder;

            AddChildren(this, config);

            // With no master job, the null-conditional leaves Encoder null and SetEncoderProfile
            // does nothing.
            Encoder = masterVideoJob?.Encoder.Default;
            SetEncoderProfile(Encoder as PttEncoder);
        }

        /// <summary>
        /// Each child's id is "Item" plus its position, so ids repeat at every level of the tree;
        /// for example, the first child of any node is Item0.
        /// </summary>
        private void AddChildren(PttTimelineItem item, INMTranscoderItemConfigurator configurator)
        {
            if (item == null)
                return;

            PttFileItem lastItem = null;

            for (int count = configurator.GetChildItemCount(), i = 0; i < count; lastItem = null, i++)
            {
                string id = configurator.GetChildItemId(i);

                INMTranscoderItemConfigurator childConfigurator = configurator.GetChildItemConfigurator(id);

                PttTimelineItem curItem = new PttTimelineItem(childConfigurator, item, lastItem, "Item" + i);
                AddChildren(curItem, childConfigurator);
            }
        }
    }
}
