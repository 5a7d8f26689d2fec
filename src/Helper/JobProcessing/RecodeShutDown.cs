// What happens to the computer once the job list is done (stored as an int in RecodeJobManager.ShutDown).
namespace Ellemex.Recode.Helper.JobProcessing
{
    public enum RecodeShutDown
    {
        NoAction = 0,
        Shutdown = 1,
        Hibernate = 2,
    }
}
