/*
 * Code-behind for the output settings panel, which holds a target-size combo, a split-size combo
 * and a rip target list. Selecting an item, typing a digit or pressing Return in either editable
 * combo switches on the matching option of the JobListVMBase DataContext (IsFitToTarget or
 * IsSplitFile); the one exception is a target-size item whose ID casts to -2, which switches
 * fitting off. When the DataContext is a RipDvdJobListVM, Loaded subscribes to its job view model,
 * so that a change of IsBurnToDiscAvailable re-applies the target list's item container style;
 * Unloaded removes that subscription. When focus leaves the split-size combo, the view model
 * checks the entered split size.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ellemex.Recode.JobManager;
using Ellemex.Recode.CommonContracts.Encoding;
using System.Text.RegularExpressions;
using Ellemex.Recode.ViewModels;

namespace Ellemex.Recode.Controls
{
    public partial class GlobalOutputSettingsControl
    {
        /// <summary>
        /// Defaults to false.
        /// </summary>
        public static readonly DependencyProperty IsDiscRippingPageProperty =
            DependencyProperty.Register("IsDiscRippingPage", typeof(bool), typeof(GlobalOutputSettingsControl),
                new UIPropertyMetadata(false));

        /// <summary>
        /// Set only while the control is loaded, and only when the DataContext is a RipDvdJobListVM
        /// whose JobViewModel is a RipDvdJobVM; it is kept so that Unloaded unsubscribes from the
        /// same instance.
        /// </summary>
        private RipDvdJobVM _jobVM = null;

        public bool IsDiscRippingPage
        {
            get { return (bool)GetValue(IsDiscRippingPageProperty); }
            set { SetValue(IsDiscRippingPageProperty, value); }
        }

        public GlobalOutputSettingsControl()
        {
            InitializeComponent();

            // The editable text part exists only once the template has been applied, so it is
            // looked up on focus; MaxLength 5 caps typed entries at five characters, such as
            // "99999".
            foreach (var cb in new ComboBox[] { cmbFitQualityToTarget })
            {
                cb.GotFocus += (sender, e) =>
                {
                    ComboBox cmb = sender as ComboBox;
                    if (cmb != null)
                    {
                        TextBox txtBox = cmb.Template.FindName("PART_EditableTextBox", cmb) as TextBox;
                        if (txtBox != null)
                        {
                            txtBox.MaxLength = 5;
                        }
                    }
                };
            }

            this.Loaded += new RoutedEventHandler(self_Loaded);
            this.Unloaded += new RoutedEventHandler(self_Unloaded);
        }

        private void self_Loaded(object sender, RoutedEventArgs e)
        {
            // The DataContext is read only at load time; a DataContext assigned later is not
            // watched.
            if (this.DataContext is RipDvdJobListVM)
            {
                this._jobVM = (this.DataContext as RipDvdJobListVM).JobViewModel as RipDvdJobVM;
                if (this._jobVM != null)
                {
                    this._jobVM.PropertyChanged += OnViewModelPropertyChanged;
                }
            }
        }

        private void self_Unloaded(object sender, RoutedEventArgs e)
        {
            if (this._jobVM != null)
            {
                this._jobVM.PropertyChanged -= OnViewModelPropertyChanged;
            }
            this._jobVM = null;
        }

        private void OnViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsBurnToDiscAvailable")
            {
                // Clearing the style and assigning it again makes WPF re-apply it to every item
                // container, so the values it sets are evaluated afresh. The style is looked up
                // only in this control's own Resources.
                this.Ripping_ComboBox_Target.ItemContainerStyle = null; // trigger re-binding
                this.Ripping_ComboBox_Target.ItemContainerStyle = this.Resources["TargetListContainerStyle"] as Style;
            }
        }

        private void cmbFitQualityToTarget_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            JobListVMBase vm = this.DataContext as JobListVMBase;

            ProfileAttributeItem<OutputFitToTargetSize> item = cmbFitQualityToTarget.SelectedItem as ProfileAttributeItem<OutputFitToTargetSize>;
            // A genuine selection of any other item turns fitting on; SelectionReallyChanged
            // screens out events in which the items match the text already shown.
            if (vm != null && item != null && (int)item.ID == -2)
            {
                vm.IsFitToTarget = false;
            }
            else if (vm != null && this.SelectionReallyChanged(sender as ComboBox, e))
            {
                vm.IsFitToTarget = true;
            }
        }

        private void cmbFitQualityToTarget_TextInput(object sender, TextCompositionEventArgs e)
        {
            // The pattern is unanchored, so IsMatch succeeds when the input holds at least one
            // digit: "7" passes and enables fitting, while "x" is marked handled and dropped.
            Regex regex = new Regex("[0-9]+");
            if (regex.IsMatch(e.Text) == false)
            {
                e.Handled = true;
            }
            else
            {
                this.UpdateFitToTarget();
            }
        }

        private void cmbSplitFileSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            JobListVMBase vm = this.DataContext as JobListVMBase;
            if (vm != null && this.SelectionReallyChanged(sender as ComboBox, e))
            {
                vm.IsSplitFile = true;
            }
        }

        private void cmbSplitFileSize_TextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[0-9]+");
            if (regex.IsMatch(e.Text) == false)
            {
                e.Handled = true;
            }
            else
            {
                this.UpdateIsSplitFile();
            }
        }

        private void cmbSplitFileSize_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Return enables splitting even when the typed value raises no selection event.
            if (e.Key == Key.Return)
            {
                this.UpdateIsSplitFile();
            }
        }

        private void cmbFitQualityToTarget_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.UpdateFitToTarget();
            }
        }

        private bool SelectionReallyChanged(ComboBox combo, SelectionChangedEventArgs e)
        {
            // Compares the ToString of the removed and added items with the trimmed combo text.
            // For a switch from "700" to "4000" with Text already "4000", the removed item
            // differs, so the result is true; when every item equals the text, or the combo is
            // null, it is false.
            return combo != null &&
                    ((e.RemovedItems.Count > 0 && e.RemovedItems[0].ToString() != combo.Text.Trim()) ||
                    (e.AddedItems.Count > 0 && e.AddedItems[0].ToString() != combo.Text.Trim()));
        }

        private void UpdateFitToTarget()
        {
            JobListVMBase vm = this.DataContext as JobListVMBase;
            // The property is set only when it is currently false, so setting it again when it is
            // already true is skipped.
            if (vm != null && !vm.IsFitToTarget)
            {
                vm.IsFitToTarget = true;
            }
        }

        private void UpdateIsSplitFile()
        {
            JobListVMBase vm = this.DataContext as JobListVMBase;
            if (vm != null && !vm.IsSplitFile)
            {
                vm.IsSplitFile = true;
            }
        }

        private void cmbSplitFileSize_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // if combobox is losing focus
            if (!(bool)e.NewValue)
            {
                // Runs only when keyboard focus leaves the combo, and validates only while
                // splitting is enabled.
                JobListVMBase vm = this.DataContext as JobListVMBase;
                if (vm != null && vm.IsSplitFile)
                {
                    vm.CheckOutputSplitSizeIsRight();
                }
            }
        }
    }
}
