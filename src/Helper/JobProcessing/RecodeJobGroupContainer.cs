// The stored form of a group entry of the job stack: jobs that are queued, edited and run together.
using System.Collections.Generic;
using Ellemex.Recode.JobManager;
using Ellemex.Recode.ViewModels;

namespace Ellemex.Recode.Helper.JobProcessing
{
    public class RecodeJobGroupContainer : RecodeSingleJobContainer
    {
        public RecodeJobGroupContainer(IEnumerable<RecodeJob> jobs)
            : base(null, jobs)
        {
        }

        public RecodeJobGroupContainer(IEnumerable<JobVMBase> jobs)
            : base(null, jobs)
        {
        }
    }
}
