/*
 * Builds a task-list dialog for one recode job: the header and window title are localized strings
 * formatted with the job's title, and two localized tasks with command-link icons are each tied to
 * an InteractionResult.
 */
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Helper;
using Ellemex.Recode.JobManager;
using Ellemex.Recode.Resources;

namespace Ellemex.Recode.Dialogs
{
    internal class DiscNotEmptyDlg : CustomTaskListDlg<InteractionResult>
    {
        /// <summary>
        /// InteractionResult.Cancel is handed to the base dialog before any task exists.
        /// </summary>
        public DiscNotEmptyDlg(RecodeJob job)
            : base(InteractionResult.Cancel)
        {
            // Message will be shown in header area.
            this.txtHeader.Text = string.Format(StringLoader.Load("idsDiscNotEmptyDlgMessage"), job.Title);
            // string.Format ignores unused arguments, so a format string without {0} just omits
            // the job title.
            this.Title = string.Format(StringLoader.Load("idsDiscNotEmptyDlgTitle"), job.Title);

            this.AddTaskLocalized("idsDiscNotEmptyOkBtn", "idsDiscNotEmptyOkBtnBtnMsg", InteractionResult.OK, "/RecodeCore;component/Resources/Icons/icon_command_link_32.png");
            this.AddTaskLocalized("idsDiscNotEmptyCancelBtn", "idsDiscNotEmptyCancelBtnMsg", InteractionResult.cancel, "/RecodeCore;component/Resources/Icons/icon_command_link_32.png");
        }
    }
}
