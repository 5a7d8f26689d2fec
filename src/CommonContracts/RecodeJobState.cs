// States of a job and of a job container in the job stack.
namespace Ellemex.Recode.CommonContracts
{
    public enum RecodeJobState
    {
        NotInitialized = 0,
        NotAddedToStack,
        Idle,
        Draft,
        Draft2,
        General,
        Importing,
        Scheduled,
        Waiting,
        Running,
        InProgress,
        Encoding,
        Paused,
        Suspended,
        Stopped,
        Cancelled,
        Failed,
        Completed,
        Done,
        Finished,
        Copied,
    }
}
