/*
 * Job list states: Uninitialized, ImportingNewJob, LoadingExistingJob and Initialized.
 */
namespace Ellemex.Recode.ViewModels
{
    public enum JobListState
    {
        Uninitialized,
        ImportingNewJob,
        LoadingExistingJob,
        Initialized
    }
}
