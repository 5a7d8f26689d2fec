/*
 * Hosts an ImportOnlineMediaVM as DataContext. It reloads the view model's cache once on load and
 * then every 20 seconds. On unload it stops the timer and the view model's threads. Cancel and Add
 * both stop those threads before setting DialogResult, and Add also saves the selected files under
 * a wait cursor. The hyperlink opens a localized info box, and the text block hover handlers set
 * an application-wide cursor override.
 */
using Ellemex.Recode.ViewModels;
using System.Windows;
using System.Windows.Input;
using System.Timers;
using Ellemex.Recode.Helper;
using System.Diagnostics.CodeAnalysis;

namespace Ellemex.Recode.Dialogs
{
    /// <summary>
    /// Interaction logic for ImportOnlineVideoDlg.xaml
    /// </summary>
    public partial class ImportOnlineVideoDlg
    {
        #region Private Members

        /// <summary>
        /// Created in the constructor with a 20000 ms interval; AutoReset defaults to true, so
        /// Elapsed repeats until Stop.
        /// </summary>
        private Timer _timer;

        #endregion

        public ImportOnlineVideoDlg(ImportOnlineMediaVM importOnlineMediaVM)
        {
            // Must run before Owner and DataContext are set, because it builds the window's
            // content from the XAML.
            InitializeComponent();
            // With this you can get a better view scaling behavior of this window
            Owner = Application.Current.MainWindow;

            this.DataContext = importOnlineMediaVM;

            //If this thing hangs up a bit, because of congested networking or other cpu resource consuming stuff 
            //in the background, one option would be an timer elapsed time increase. 
            _timer = new Timer(20 * 1000);
            // System.Timers.Timer raises Elapsed on a thread-pool thread when no
            // SynchronizingObject is set, so ReloadCache runs off the UI thread here.
            _timer.Elapsed += (sender, e) => 
                {
                    importOnlineMediaVM.ReloadCache();
                };

            // The immediate reload fills the list at once instead of waiting for the first
            // 20-second tick.
            this.Loaded += (sender, e) =>
                               {
                                   importOnlineMediaVM.ReloadCache();
                                   _timer.Start();
                               };
            // Stopping the timer first keeps a late tick from reloading after the view model's
            // threads are stopped.
            this.Unloaded += (sender, e) =>
                                 {
                                     _timer.Stop();
                                     importOnlineMediaVM.StopThreads();
                                 };
        }

        #region Event handling and class methodes

        /// <summary>
        /// The as-cast yields null if DataContext was replaced, and then only the dialog result is
        /// set.
        /// </summary>
        void btCancel_Click(object sender, RoutedEventArgs e)
        {
            var importVm = this.DataContext as ImportOnlineMediaVM;
            if (importVm != null)
            {
                importVm.StopThreads();
            }
            // Setting DialogResult closes a window opened with ShowDialog.
            this.DialogResult = false;
        }

        private void btAdd_Click(object sender, RoutedEventArgs e)
        {
            // The cursor is restored below only after StopThreads and SaveSelectedFiles return.
            this.Cursor = Cursors.Wait;
            
            var importVm = this.DataContext as ImportOnlineMediaVM;
            if (importVm != null)
            {
                importVm.StopThreads();
                importVm.SaveSelectedFiles();
            }
            
            this.Cursor = Cursors.Arrow;
            this.DialogResult = true;
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            RecodeMessageBox.ShowLocalized(
                "idsImportOnlineVideoInfo",
                "idsImportOnlineVideo");
        }

        private void TextBlock_MouseEnter(object sender, MouseEventArgs e)
        {
            // Mouse.OverrideCursor applies to the whole application, not just this text block.
            Mouse.OverrideCursor = Cursors.Hand;
        }

        private void TextBlock_MouseLeave(object sender, MouseEventArgs e)
        {
            // Null removes the override, so the normal per-element cursors apply again.
            Mouse.OverrideCursor = null;
        }

        #endregion
    }
}
