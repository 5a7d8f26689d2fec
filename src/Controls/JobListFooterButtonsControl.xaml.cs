/*
 * The Start and Cancel buttons under a job list; they bind to StartCommand and CancelCommand of
 * the job list view model (JobListVMBase) they inherit as DataContext. JobListViewBase moves the
 * focus to btnStartRippingJobs when its view model asks for the default button.
 */
namespace Ellemex.Recode.Controls
{
    public partial class JobListFooterButtonsControl
    {
        public JobListFooterButtonsControl()
        {
            InitializeComponent();
        }
    }
}
