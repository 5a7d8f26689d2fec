/*
 * Shown when the disc target is chosen on a computer whose only optical drives cannot burn (for
 * example a BD-ROM drive) or cannot be accessed: a message and an OK button that closes it.
 */
namespace Ellemex.Recode.Dialogs
{
    public partial class BurnRightsAccessDlg
    {
        public BurnRightsAccessDlg()
        {
            InitializeComponent();
        }
    }
}
