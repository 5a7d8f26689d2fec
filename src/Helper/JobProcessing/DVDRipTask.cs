/*
 * Rips enabled DVD titles through the shared transcoding base, with _oop set. On the first
 * StartTranscoding it records the NMDllhost process ids already running, builds the media source
 * from the job view model, and keeps the id of the host that appeared in between. Dispose releases
 * that source and kills that host. GetItemsForTranscoding gives the base the source's transcoder,
 * root configurator and enabled titles.
 */
using System.Collections.Generic;
using System.Linq;
using Ellemex.Recode.Helper;
using Ellemex.Recode.Encoding;
using Ellemex.Recode.JobManager;
using Ellemex.Recode.ViewModels;

using NMTTranscoderLib;
namespace Ellemex.Recode.Helper.JobProcessing
{
    class DVDRipTask : PttTranscodingBase
    {
        /// <summary>
        /// gets the prepared chapter source
        /// </summary>
        public PttDvdMediaSource TranscodeMediaSource { get; private set; }

        /// <summary>
        /// PID of NMDllhost instance that has been created for the
        /// transcoding process
        /// </summary>
        public int NewCreateNMDllHostId { get; private set; }

        public DVDRipTask(double progressRange, MediaContentJobVM jobViewModel)
            : base(progressRange, jobViewModel)
        {
            _oop = true;
        }

        /// <summary>
        /// Guarded by _isDisposed so repeated calls do nothing; the host is killed only when
        /// managed resources are released and a prepared source exists.
        /// </summary>
        protected override void Dispose(bool releaseManagedResources)
        {
            if (_isDisposed)
            {
                return;
            }

            base.Dispose(releaseManagedResources);

            if (releaseManagedResources && TranscodeMediaSource != null)
            {
                TranscodeMediaSource.Dispose();
                TranscodeMediaSource = null;

                if (NewCreateNMDllHostId != 0)
                {
                    ProcessExtensions.KillNMDllHostById(NewCreateNMDllHostId);
                    NewCreateNMDllHostId = 0;
                }
            }

            _isDisposed = true;
        }

        protected override void StartTranscoding()
        {
            TaskState = TaskState.Running;
            // Prepared only once per task, so a restart reuses the same source and host id.
            if (TranscodeMediaSource == null)
            {
                NewCreateNMDllHostId = 0;

                // The snapshot is taken before the source is created, so the new host can be found
                // by difference.
                IList<int> oldPidsOfNMDllHostInstances = ProcessExtensions.CurrentNMDllhost();
                TranscodeMediaSource = PttDvdMediaSourceFactory.CreateFromJob(_jobViewModel);
                NewCreateNMDllHostId = ProcessExtensions.NewCreateNMDllHost(oldPidsOfNMDllHostInstances);
            }

            base.StartTranscoding();
        }

        protected override IEnumerable<IPttConfigurableItem> GetItemsForTranscoding(out INMTranscoderItemConfigurator pttRootConfigurator)
        {
            PttDvdMediaSource mediaSource;
            // Falls back to the job view model's source when StartTranscoding has not prepared
            // one.
            mediaSource = TranscodeMediaSource != null
                ? TranscodeMediaSource
                : (PttDvdMediaSource)(_jobViewModel.MediaSource as PttDvdMediaSource);
            this._transcoder = mediaSource.Transcoder;
            pttRootConfigurator = mediaSource.PttConfigurator;

            return mediaSource.MediaTitles(true).
                Where<PttItem>(a => a.Enabled);
        }
    }
}
