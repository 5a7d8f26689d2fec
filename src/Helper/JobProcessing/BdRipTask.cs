/*
 * Runs a BD-rip transcoding job out of process on top of PttTranscodingBase. StartTranscoding
 * creates the BD media source once and records which NMDllHost process appeared while doing so.
 * GetItemsForTranscoding then takes the transcoder, root configurator and enabled titles from that
 * source. Dispose disposes the source and kills the recorded host process.
 */
using Ellemex.Recode.Encoding.PTT.MediaSource;
using Ellemex.Recode.Resources;
using Ellemex.Recode.JobManager;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.ViewModels;
using System.Collections.Generic;
using NMTTranscoderLib;
using Ellemex.Recode.Encoding;
using System.Linq;

namespace Ellemex.Recode.Helper.JobProcessing
{
    class BdRipTask: PttTranscodingBase
    {
        public PttBdMediaSource TranscodeMediaSource { get; private set; }
        /// <summary>
        /// Process id of the NMDllHost that appeared during PttBdMediaSource.Create; 0 means none
        /// is recorded, so Dispose has nothing to kill.
        /// </summary>
        public int NewCreateNMDllHostId { get; private set; }
        public BdRipTask(double progressRange, MediaContentJobVM jobViewModel) : base(progressRange, jobViewModel)
        {
            _oop = true; // always OOP for BD-Rip jobs
        }
        protected override void Dispose(bool releaseManagedResources)
        {
            if (_isDisposed)
            {
                return;
            }
            base.Dispose(releaseManagedResources);
            if (releaseManagedResources && null != TranscodeMediaSource)
            {
                TranscodeMediaSource.Dispose();
                TranscodeMediaSource = null;
                // The host is killed only while a media source is still held, and only after that
                // source has been disposed.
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
            if (null == TranscodeMediaSource)
            {
                NewCreateNMDllHostId = 0;
                // Host PIDs are captured before Create so NewCreateNMDllHost can tell the process
                // spawned by Create from ones already running.
                IList<int> oldNMDllHostPIDs = ProcessExtensions.CurrentNMDllhost();
                TranscodeMediaSource = PttBdMediaSource.Create(_jobViewModel);
                NewCreateNMDllHostId = ProcessExtensions.NewCreateNMDllHost(oldNMDllHostPIDs);
            }
            base.StartTranscoding();
        }
        protected override IEnumerable<IPttConfigurableItem> GetItemsForTranscoding(out INMTranscoderItemConfigurator pttRootConfigurator)
        {            
            // Falls back to the view model's media source when StartTranscoding has not created
            // one; only enabled titles are returned.
            PttBdMediaSource bdMediaSource = (TranscodeMediaSource != null) ? TranscodeMediaSource : _jobViewModel.MediaSource as PttBdMediaSource;
            _transcoder = bdMediaSource.Transcoder;
            pttRootConfigurator = bdMediaSource.PttConfigurator;
            return from title in bdMediaSource.MediaTitles(true)
                   where title.Enabled
                   select title;
        }
    }
}
