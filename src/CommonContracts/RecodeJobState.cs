// States of a job and of a job container in the job stack. The job stack sets Running, Suspended and
// Completed; the displays read the same states under the names InProgress/Encoding and Done/Finished.
// The job lists queue a finished editing under their own names: Scheduled (file jobs) and Waiting (disc
// jobs) while the stack runs, which is the NotInitialized that the stack picks its next job from, and
// Stopped (file jobs) while it is idle, which is the NotAddedToStack that waits for its own Start. A disc
// job queued while the stack is idle is Paused: it waits for its own Start as well, and has not run.
namespace Ellemex.Recode.CommonContracts
{
    public enum RecodeJobState
    {
        NotInitialized = 0,
        Scheduled = NotInitialized,
        Waiting = NotInitialized,
        NotAddedToStack,
        Stopped = NotAddedToStack,
        Idle,
        Draft,
        Draft2,
        General,
        Importing,
        Running,
        InProgress = Running,
        Encoding = Running,
        Suspended,
        Paused,
        Cancelled,
        Failed,
        Completed,
        Done = Completed,
        Finished = Completed,
        Copied,
    }
}
