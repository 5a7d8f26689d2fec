// Fails a job before its output is written when the drive of the target path has less free space than
// the estimated output size of the job and the jobs merged into it, times a factor (2 when the output
// is split afterwards, since then the parts and the whole file exist at the same time).
using System;
using System.IO;
using System.Linq;
using Ellemex.Recode.Resources;
using Ellemex.Recode.ViewModels;

namespace Ellemex.Recode.Helper.JobProcessing
{
    public class CheckFreeSpaceTask : RecodeTask
    {
        private readonly MediaContentJobVM _jobViewModel;
        private readonly string _targetPath;
        private readonly double _factor;

        public CheckFreeSpaceTask(MediaContentJobVM jobViewModel, string targetPath, double factor)
            : base(0)
        {
            _jobViewModel = jobViewModel;
            _targetPath = targetPath;
            _factor = factor;
        }

        public override void Start()
        {
            TaskState = TaskState.Running;

            long needed = (long)(_jobViewModel.GetLinkedJobs(true).OfType<MediaContentJobVM>()
                .Where(j => j.MediaSource != null).Sum(j => j.MediaSource.CompressedSize) * _factor);
            long available = GetAvailableSpace(_targetPath);
            if (needed > 0 && available >= 0 && available < needed)
            {
                Locator.Instance.SimpleLogger.WriteLine(string.Format("    Not enough space on the target drive: {0} bytes needed, {1} bytes free", needed, available), true);
                ErrorMessage = StringLoader.Load("idsNMT_Error_NotEnoughSpace") + '\n' + StringLoader.Load("idsNMT_Error_NotEnoughSpace_Supplement");
                TaskState = TaskState.Failed;
                return;
            }
            TaskState = TaskState.Done;
        }

        /// <summary>
        /// Free bytes on the drive of the path, or -1 when the drive cannot be asked (e.g. a network share).
        /// </summary>
        private static long GetAvailableSpace(string path)
        {
            try
            {
                string root = Path.GetPathRoot(Path.GetFullPath(path));
                if (string.IsNullOrEmpty(root) || root.StartsWith(@"\\"))
                {
                    return -1;
                }
                var drive = new DriveInfo(root);
                return drive.IsReady ? drive.AvailableFreeSpace : -1;
            }
            catch (Exception)
            {
                return -1;
            }
        }
    }
}
