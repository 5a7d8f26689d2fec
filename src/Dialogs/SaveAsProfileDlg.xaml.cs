/*
 * Hosts a ProfileSaveAsDialogVM as DataContext. IsCancel starts true and is cleared only when OK
 * closes the window, so callers can read it after the window closes.
 */
using Ellemex.Recode.ViewModels;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace Ellemex.Recode.Dialogs
{
    /// <summary>
    /// Interaction logic for SaveAsProfile.xaml
    /// </summary>
    public partial class SaveAsProfileDlg
    {
        public bool IsCancel { get; set; }

        public SaveAsProfileDlg(ProfileSaveAsDialogVM newProfileVM)
        {
            InitializeComponent();
            // With this you can get a better view scaling behavior of this window
            Owner = Application.Current.MainWindow;

            this.DataContext = newProfileVM;
            this.IsCancel = true;
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as ProfileSaveAsDialogVM;
            // A false result from the view model keeps the dialog open with IsCancel still true.
            // When DataContext is not this view model, OK closes as a success.
            if (viewModel != null && viewModel.OnOK() == false)
            {
                return;
            }

            this.IsCancel = false;
            this.Close();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void ToolWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Focusing and selecting the whole name lets the first keystrokes replace it.
            this.txtProfileName.Focus();
            this.txtProfileName.SelectAll();
        }
    }
}
