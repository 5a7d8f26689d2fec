// An entry of the job stack that holds further jobs: the jobs merged into a job, or the jobs of a group.
using System.Collections.Generic;
using Ellemex.Recode.ViewModels;

namespace Ellemex.Recode.Helper.JobProcessing
{
    public interface IEmbeddedJobs
    {
        List<JobVMBase> EmbeddedJobs { get; set; }
    }
}
