// Transcodes the selected titles of an imported file (PttFileMediaSource) with the file transcoder the
// import opened; one output file per title.
using System.Collections.Generic;
using System.Linq;
using Ellemex.Recode.Encoding;
using Ellemex.Recode.ViewModels;
using NMTTranscoderLib;

namespace Ellemex.Recode.Helper.JobProcessing
{
    public class FileTranscodingTask : PttTranscodingBase
    {
        public FileTranscodingTask(double progressRange, MediaContentJobVM jobViewModel)
            : base(progressRange, jobViewModel)
        {
        }

        protected override IEnumerable<IPttConfigurableItem> GetItemsForTranscoding(out INMTranscoderItemConfigurator pttRootConfigurator)
        {
            var mediaSource = (PttFileMediaSource)_jobViewModel.MediaSource;
            _transcoder = mediaSource.Transcoder;
            pttRootConfigurator = mediaSource.PttConfigurator;
            return mediaSource.MediaTitles(true).Where(title => title.Enabled).ToList();
        }
    }
}
