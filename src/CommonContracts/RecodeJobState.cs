// States of a job and of a job container in the job stack. The job stack sets Running, Suspended and
// Completed; the displays read the same states under the names InProgress/Encoding, Paused and Done/Finished.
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
        InProgress = Running,
        Encoding = Running,
        Suspended,
        Paused = Suspended,
        Stopped,
        Cancelled,
        Failed,
        Completed,
        Done = Completed,
        Finished = Completed,
        Copied,
    }
}
