// Transcodes a job and the jobs merged into it (or a rotated file) into one output file: a timeline of
// their sources (PttTimelineMediaSource, crop and rotation as effects) is run by the timeline transcoder.
using System.Collections.Generic;
using Ellemex.Recode.Encoding;
using Ellemex.Recode.Encoding.PTT.MediaSource;
using Ellemex.Recode.ViewModels;
using NMTTranscoderLib;

namespace Ellemex.Recode.Helper.JobProcessing
{
    public class MergedFileTranscoding : PttTranscodingBase
    {
        private PttTimelineMediaSource _timelineSource;

        public MergedFileTranscoding(double progressRange, MediaContentJobVM jobViewModel)
            : base(progressRange, jobViewModel)
        {
        }

        protected override void StartTranscoding()
        {
            TaskState = TaskState.Running;
            if (_timelineSource == null)
            {
                _timelineSource = PttTimelineMediaSource.Create(_jobViewModel);
            }
            base.StartTranscoding();
        }

        protected override IEnumerable<IPttConfigurableItem> GetItemsForTranscoding(out INMTranscoderItemConfigurator pttRootConfigurator)
        {
            _transcoder = _timelineSource.Transcoder;
            pttRootConfigurator = _timelineSource.PttConfigurator;
            return new IPttConfigurableItem[] { _timelineSource };
        }

        protected override void Dispose(bool releaseManagedResources)
        {
            if (_isDisposed)
            {
                return;
            }

            base.Dispose(releaseManagedResources);
            if (releaseManagedResources && _timelineSource != null)
            {
                _timelineSource.Dispose();
                _timelineSource = null;
            }
            _isDisposed = true;
        }
    }
}
