// The job log of the "/log" command line switch: when job logging is on, writes what a job is about to
// do (source and target, device and profile, encoder settings, selected titles) to a log file of its own
// in the user's log folder; AppendInfo adds further text to it. The task never fails its job.
using System;
using System.IO;
using Ellemex.Recode.Encoding;
using Ellemex.Recode.Helper.Logs;
using Ellemex.Recode.Utilities;
using Ellemex.Recode.ViewModels;

namespace Ellemex.Recode.Helper.JobProcessing
{
    public class JobLoggingTask : RecodeTask
    {
        private static readonly object _fileLock = new object();
        private readonly MediaContentJobVM _jobViewModel;

        public JobLoggingTask(MediaContentJobVM jobViewModel)
            : base(0)
        {
            _jobViewModel = jobViewModel;
        }

        /// <summary>
        /// The log file of the job: one per job GUID.
        /// </summary>
        public string LogFilePath
        {
            get { return Path.Combine(Utils.GetUserLogFolderPath(), "Job_" + _jobViewModel.Job.GUID + ".log"); }
        }

        public override void Start()
        {
            TaskState = TaskState.Running;
            try
            {
                if (IsLoggingEnabled)
                {
                    AppendInfo(string.Format("\n=== Job started {0} ============================", DateTime.Now));
                    AppendInfo(EncodingJobsLog.GetJobInfo(_jobViewModel.Job));
                    AppendInfo(EncodingJobsLog.GetJobTargetAndSourceInfo(_jobViewModel));
                    AppendInfo(EncodingJobsLog.GetJobDeviceAndProfileInfo(_jobViewModel));
                    if (_jobViewModel.Encoder != null)
                    {
                        AppendInfo("Encoder settings:\n" + _jobViewModel.Encoder.DumpSettings());
                    }
                    AppendInfo("Selected titles:");
                    _jobViewModel.MediaSource.LogTitleSelection(AppendInfo);
                }
            }
            catch (Exception ex)
            {
                Locator.Instance.SimpleLogger.WriteLine("Job log could not be written: " + ex.Message, true);
            }
            TaskState = TaskState.Done;
        }

        /// <summary>
        /// Adds a line to the job log; does nothing while job logging is off.
        /// </summary>
        public void AppendInfo(string info)
        {
            if (!IsLoggingEnabled)
            {
                return;
            }

            lock (_fileLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath));
                File.AppendAllText(LogFilePath, info + Environment.NewLine);
            }
        }

        private static bool IsLoggingEnabled
        {
            get
            {
                App app = System.Windows.Application.Current as App;
                return app != null && app.JobLoggingIsEnabled;
            }
        }
    }
}
