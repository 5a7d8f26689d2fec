/*
 * View model for the job list that transcodes video files. It routes imports through the general
 * job manager license limit and offers an add-files command that calls the shared video import
 * helper.
 */
using Ellemex.License;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Encoding;
using Ellemex.Recode.Helper;
using Ellemex.Recode.JobManager;
using Ellemex.Recode.Resources;

using System.Windows.Input;

namespace Ellemex.Recode.ViewModels
{

    /// <summary>
    /// Job List view model for file transcoding jobs
    /// </summary>
    public sealed class TranscodeVideoJobListVM : TranscodeFileJobListVM
    {
        public TranscodeVideoJobListVM()
            : base(RecodeJobType.VideoFileTranscodingJob, MediaSourceType.VideoFile, "MainViewMode.VideoTranscodingJobs")
        {
            Title = StringLoader.Load("idsCreateFileJobTitle");
        }

        /// <summary>
        /// Inserting at the default index of -1 adds at the end.
        /// </summary>
        public override void StartImport(string[] paths, int insertIndex = -1)
        {
            ImportMedia(paths, LicenseLimitationId.MMO_JOB_MANAGER, MediaSourceType.VideoFile, insertIndex);
        }

        public override bool IsExportToNVEnabled
        {
            get
            {
                // Export to NV is always enabled for video transcoding.
                return true;
            }
        }

        public override ICommand AddFilesCommand
        {
            get
            {
                // The command is created on first access and then cached. Its action imports
                // videos with the Add strategy, and it can always execute.
                if (_addFilesCommand == null)
                {
                    _addFilesCommand = new RelayCommand(
                        a =>
                        {
                            ImportHelper.ImportVideo(AddingStrategy.Add);
                        },
                        a => true);
                }
                return _addFilesCommand;
            }
        }

        private RelayCommand _addFilesCommand;
    }
}
