// Copies the selected content of a DVD into a DVD-Video folder (VIDEO_TS) below the intermediate path,
// shrunk to the target size by the DvdToDvd transcoder of the job's shrinking source. While it
// runs, the job's target path is the intermediate folder, which is also what the task produces.
using System.Collections.Generic;
using System.Linq;
using Ellemex.Recode.Encoding;
using Ellemex.Recode.ViewModels;
using NMTTranscoderLib;

namespace Ellemex.Recode.Helper.JobProcessing
{
    public class DVDShrinkTask : PttTranscodingBase
    {
        private readonly string _intermediatePath;

        public DVDShrinkTask(double progress, DualMediaContentJobVM job, string intermediatePath)
            : base(progress, job)
        {
            _intermediatePath = DefaultPaths.AddTrailingSlash(intermediatePath);
        }

        protected override string GetTargetPath()
        {
            _jobViewModel.Job.TargetPath = _intermediatePath;
            return _intermediatePath;
        }

        protected override void PrepareItemsForTranscoding(IEnumerable<IPttConfigurableItem> items, string path)
        {
            _addedFiles.Add(DefaultPaths.RemoveTrailingSlash(path));
        }

        protected override IEnumerable<IPttConfigurableItem> GetItemsForTranscoding(out INMTranscoderItemConfigurator pttRootConfigurator)
        {
            var job = (DualMediaContentJobVM)_jobViewModel;
            PttDvdMediaSource mediaSource = job.ShrinkingMediaSource ?? (PttDvdMediaSource)job.MediaSource;
            _transcoder = mediaSource.Transcoder;
            pttRootConfigurator = mediaSource.PttConfigurator;
            return mediaSource.MediaTitles(true).Where(title => title.Enabled).ToList();
        }
    }
}
