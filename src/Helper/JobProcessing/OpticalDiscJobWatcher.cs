// Watches for a disc being inserted into a drive that a DVD job has just been completed from: the user
// then copies discs one after another. Some time after such an insertion the given action is called
// (the stack shows its disc-to-disc advertisement from it).
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Utilities;
using Ellemex.Recode.ViewModels;

namespace Ellemex.Recode.Helper.JobProcessing
{
    public class OpticalDiscJobWatcher
    {
        private readonly int _delay;
        private readonly Action _onDiscReinserted;
        private readonly HashSet<string> _drives = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private Timer _timer;

        /// <param name="delay">Milliseconds to wait after the insertion before the action is called.</param>
        public OpticalDiscJobWatcher(int delay, Action onDiscReinserted)
        {
            _delay = delay;
            _onDiscReinserted = onDiscReinserted;
            DeviceDetector.DeviceArrived += OnDeviceArrived;
        }

        public void JobStateHasChanged(JobVMBase job)
        {
            if (job == null || job.Job == null || job.State != RecodeJobState.Completed
                || (RecodeJobType)job.Job.JobType != RecodeJobType.DiscRippingJob)
            {
                return;
            }

            string path = job.Job.MediaSourcePath;
            if (!string.IsNullOrEmpty(path) && Utils.IsOpticalDrive(path))
            {
                lock (_drives)
                {
                    _drives.Add(Path.GetPathRoot(path));
                }
            }
        }

        private void OnDeviceArrived(object sender, DeviceDetectorEventArgs e)
        {
            lock (_drives)
            {
                if (!_drives.Contains(e.Path))
                {
                    return;
                }
                if (_timer != null)
                {
                    _timer.Dispose();
                }
                _timer = new Timer(state => _onDiscReinserted(), null, _delay, Timeout.Infinite);
            }
        }
    }
}
