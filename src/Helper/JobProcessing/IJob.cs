// An entry of the job stack that stands for one job of its own (as opposed to a group of jobs).
using Ellemex.Recode.JobManager;

namespace Ellemex.Recode.Helper.JobProcessing
{
    public interface IJob
    {
        RecodeJob Job { get; }
    }
}
