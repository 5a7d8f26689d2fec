/*
 * Job view model for one video file transcoding job. It keeps the media source's audio-only flag
 * in step with the profile and resets the video quality when custom quality is turned off.
 */
using Ellemex.Recode.Helper;
using Ellemex.Recode.Helper.JobProcessing;
using Ellemex.Recode.JobManager;

namespace Ellemex.Recode.ViewModels
{
    /// <summary>
    /// Job view model for file transcoding jobs
    /// </summary>
    public sealed class TranscodeVideoJobVM : TranscodeFileJobVM
    {
        public TranscodeVideoJobVM(RecodeJob job)
            : base(RecodeJobType.VideoFileTranscodingJob, job)
        {
        }

        public override void UpdateEncoder(RecodeBaseProfile baseProfile)
        {
            base.UpdateEncoder(baseProfile);
            // This runs after the base update so it reads IsAudioOnlyProfile for the new profile.
            // MediaSource must be set at this point.
            MediaSource.IsAudioOnly = IsAudioOnlyProfile;
        }

#region Additional Properties

        public override bool HasCustomVideoQuality
        {
            get
            {
                return base.HasCustomVideoQuality;
            }

            set
            {
                base.HasCustomVideoQuality = value;

                // When custom quality is turned off, the job's quality reverts to the overall
                // quality of the current list view. This happens only when the current view model
                // is a JobListVMBase.
                if (!value)
                {
                    var listVM = Locator.Instance.MasterVM.CurrentViewModel as JobListVMBase;
                    if (listVM != null)
                    {
                        CurrentVideoQuality = listVM.OverallVideoQuality;
                    }
                }
            }
        }

#endregion
    }
}
