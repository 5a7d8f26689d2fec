// The stored form of a job stack entry: a job with the jobs merged into it, and the overall video
// quality the entry was set up with. RecodeJobManager saves and loads these.
using System.Collections.Generic;
using System.Linq;
using Ellemex.Recode.JobManager;
using Ellemex.Recode.ViewModels;

namespace Ellemex.Recode.Helper.JobProcessing
{
    public class RecodeSingleJobContainer : IJob
    {
        public RecodeSingleJobContainer(RecodeJob job, IEnumerable<RecodeJob> embeddedJobs)
        {
            Job = job;
            EmbeddedJobs = embeddedJobs == null ? new List<RecodeJob>() : embeddedJobs.Where(j => j != null).ToList();
        }

        /// <summary>
        /// Takes the stored jobs of the given job view models.
        /// </summary>
        public RecodeSingleJobContainer(RecodeJob job, IEnumerable<JobVMBase> embeddedJobs)
            : this(job, embeddedJobs == null ? null : embeddedJobs.Where(j => j != null).Select(j => j.Job))
        {
        }

        public RecodeJob Job { get; private set; }

        public List<RecodeJob> EmbeddedJobs { get; private set; }

        public double GlobalVideoQuality { get; set; }
    }
}
