/*
 * Creates an OptionsDialogVM for this window and routes the buttons to it: OK saves and closes,
 * Reset resets, Cancel only closes. While loaded, the window listens to the view model's focus
 * event so the view model can move focus to the OK button. DialogClosed applies permanent changes
 * through the view model.
 */
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.ViewModels;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace Ellemex.Recode.Dialogs
{
    /// <summary>
    /// Interaction logic for OptionsDlg.xaml
    /// </summary>
    public partial class OptionsDlg
    {

        public OptionsDialogVM OptionsDialogViewModel { get; private set; }

        public OptionsDlg()
        {
            InitializeComponent();
            // The view model receives this window as a constructor argument.
            OptionsDialogViewModel = new OptionsDialogVM(this);
            DataContext = OptionsDialogViewModel;

            // Subscribing on Loaded and removing on Unloaded keeps the view model from holding
            // this handler after the window is unloaded.
            Loaded += self_Loaded;
            Unloaded += self_Unloaded;
        }

        private void self_Loaded(object sender, RoutedEventArgs e)
        {
            OptionsDialogViewModel.MoveFocusToDefaultButtonEvent += MovedFocusToDefaultButton;
        }

        private void self_Unloaded(object sender, RoutedEventArgs e)
        {
            OptionsDialogViewModel.MoveFocusToDefaultButtonEvent -= MovedFocusToDefaultButton;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            OptionsDialogViewModel.SaveOptions();
            Close();
        }

        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            OptionsDialogViewModel.ResetOptions();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Does not check which button closed the dialog, so it calls ApplyPermanentChanges the
        /// same way after OK or Cancel.
        /// </summary>
        private void DialogClosed(object sender, EventArgs e)
        {
            OptionsDialogViewModel.ApplyPermanentChanges();
        }

        private void MovedFocusToDefaultButton(object sender, EventArgs args)
        {
            btnOk.Focus();
        }
    }
}
