/*
 * Reports a job whose source cannot be found. It shows a header formatted with the job's title and
 * offers a single Browse task, with Cancel passed to the base constructor.
 */
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Helper;
using Ellemex.Recode.JobManager;
using Ellemex.Recode.Resources;

namespace Ellemex.Recode.Dialogs
{
    internal class SourceNotFoundDlg : CustomTaskListDlg<InteractionResult>
    {
        public SourceNotFoundDlg(RecodeJob job)
            : base(InteractionResult.Cancel)
        {
            // Message will be shown in header area.
            this.txtHeader.Text = string.Format(StringLoader.Load("idsSourceNotFoundDlgMessage"), job.Title);
            // Unlike the header, the title is not formatted with the job's title.
            this.Title = StringLoader.Load("idsSourceNotFoundDlgTitle");

            this.AddTaskLocalized("idsSourceNotFoundDlgBrowseBtn", "idsSourceNotFoundDlgBrowseBtnMsg", InteractionResult.Browse, "/RecodeCore;component/Resources/Icons/icon_command_link_32.png");
        }
    }
}
