/*
 * Three modes of a job stack: idle, running or terminating.
 */
namespace Ellemex.Recode.Helper.JobProcessing
{
    public enum JobStackMode
    {
        Idle,
        Running,
        Terminating
    }
}
