// A long operation that a wait dialog runs on a worker thread and can abort (root namespace CommonContracts,
// as Dialogs/GenericProgressWaitDlg and Encoding/PTT/Helpers/FileAnalysis name it).
namespace CommonContracts
{
    public interface IProgressedOperation
    {
        void Start();

        void Abort();
    }

    public enum ProgressedOperationResult
    {
        ProgressedOperationResult_NotYetStarted = 0,
        ProgressedOperationResult_Succeeded,
        ProgressedOperationResult_Failed,
        ProgressedOperationResult_Aborted,
    }
}
