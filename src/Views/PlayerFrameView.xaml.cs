/*
 * The picture frame of a job in a job list (JobViewControl): the job's thumbnail, or a placeholder
 * while it has none, on a button that starts the full-screen preview (PreviewVideoCommand of the
 * job view model it inherits as DataContext).
 */
namespace Ellemex.Recode.Views
{
    public partial class PlayerFrameView
    {
        public PlayerFrameView()
        {
            InitializeComponent();
        }
    }
}
