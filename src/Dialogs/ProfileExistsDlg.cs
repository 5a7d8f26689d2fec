/*
 * Asks how to handle an existing profile with two localized tasks. Overwriting maps to OK, and
 * choosing another name or device maps to Browse. Cancel is passed to the base constructor.
 */
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Helper;
using Ellemex.Recode.JobManager;
using Ellemex.Recode.Resources;

namespace Ellemex.Recode.Dialogs
{
    internal class ProfileExistsDlg : CustomTaskListDlg<InteractionResult>
    {
        public ProfileExistsDlg()
            : base(InteractionResult.Cancel)
        {
            this.Title = StringLoader.Load("idsProfileAlreadyExistsCaption");
            this.txtHeader.Text = StringLoader.Load("idsProfileAlreadyExistsMessage");

            this.AddTaskLocalized("idsOverwrite", "idsProfileOverwrite", InteractionResult.OK, "/RecodeCore;component/Resources/Icons/icon_command_link_32.png");
            // Browse is reused as the result that sends the user back to change the name or
            // device.
            this.AddTaskLocalized("idsChangeNameOrDevice", "idsChooseOtherProfileOrDevice", InteractionResult.Browse, "/RecodeCore;component/Resources/Icons/icon_command_link_32.png");
        }
    }
}
