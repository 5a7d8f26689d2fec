using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Helper;
using Ellemex.Recode.JobManager;
using Ellemex.Recode.Resources;

namespace Ellemex.Recode.Dialogs
{
    /// <summary>
    /// This dialog will be shown in case the user switches from menu mode to mainmovie only mode
    /// and has already selected a menu. If previously selected menus wouldn't be deselected, the burn
    /// process would contain menu items, which would not be available in the ui anymore.
    /// </summary>
    internal class SwitchToMainMovieDlg : CustomTaskListDlg<ModeChangeSelection>
    {
        public SwitchToMainMovieDlg()
            : base(ModeChangeSelection.Cancel)
        {
            this.AbortButtonKind = ButtonKind.Cancel;

            this.txtHeader.Text = StringLoader.Load("idsDlgMessageNoMenuesSelected");
            this.Title = StringLoader.Load("idsDlgCaptionNoMenuesSelected");

            this.AddTaskLocalized("idsCaptionSwitchToMainMovie", "idsDescSwitchToMainMovie", ModeChangeSelection.SwitchToMainMovie, "/RecodeCore;component/Resources/Icons/icon_command_link_32.png");
            this.AddTaskLocalized("idsCaptionReselectMenues", "idsDescReselectMenues", ModeChangeSelection.ReselectMenues, "/RecodeCore;component/Resources/Icons/icon_command_link_32.png");
            this.AddTaskLocalized("idsCaptionKeepTheCurrentMode", "idsDescKeepTheCurrentMode", ModeChangeSelection.ContinueAsItIs, "/RecodeCore;component/Resources/Icons/icon_command_link_32.png");
        }
    }
}
