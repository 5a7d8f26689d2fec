namespace Ellemex.Recode.Dialogs
{
    /// <summary>
    /// User choice when deleting while a job is running.
    /// </summary>
    public enum DeleteRunningJobSelection
    {
        DeleteAll = 0,
        DeleteAllButRunning = 1,
        Cancel = 2,
    }
}
