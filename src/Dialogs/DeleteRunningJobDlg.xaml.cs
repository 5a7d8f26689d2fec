/*
 * Asks what to do with running jobs when the job list is cleared: remove everything including
 * running jobs, or everything except them. Closing without a choice yields Cancel.
 */
using static Ellemex.Recode.ViewModels.TaskListVM;
using Ellemex.Recode.Resources;
using Ellemex.Recode.CommonContracts;
namespace Ellemex.Recode.Dialogs
{
    public class DeleteRunningJobDlg : CustomTaskListDlg<DeleteRunningJobSelection>
    {
        public DeleteRunningJobDlg() : base(DeleteRunningJobSelection.Cancel)
        {
            this.txtHeader.Text = StringLoader.Load("idsClearingJobListMessage2");
            this.Title = StringLoader.Load("idsClearingJobListTitle");

            this.AddTaskLocalized("idsRemoveAllPlusRunningTitle", "idsRemoveAllPlusRunningText", DeleteRunningJobSelection.DeleteAll);
            this.AddTaskLocalized("idsRemoveAllButRunningTitle", "idsRemoveAllButRunningText", DeleteRunningJobSelection.DeleteAllButRunning);
        }
    }
}
