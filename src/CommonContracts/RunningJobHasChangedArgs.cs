// Event data of the job stack's RunningJobHasChanged event: the job now running (or null).
using System;

namespace Ellemex.Recode.CommonContracts
{
    public class RunningJobHasChangedArgs : EventArgs
    {
        public RunningJobHasChangedArgs(object runningJob)
        {
            RunningJob = runningJob;
        }

        public object RunningJob { get; private set; }
    }
}
