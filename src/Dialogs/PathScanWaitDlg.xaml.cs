/*
 * Shown by ThreadedPathScanner while a scan for media takes long: an endless progress bar and a
 * Cancel button bound to the scanner's AbortScannerCommand. The scanner closes it when the scan
 * ends or is aborted.
 */
namespace Ellemex.Recode.Dialogs
{
    public partial class PathScanWaitDlg
    {
        public PathScanWaitDlg()
        {
            InitializeComponent();
        }
    }
}
