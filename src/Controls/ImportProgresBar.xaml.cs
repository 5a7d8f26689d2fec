/*
 * Shows or hides this overlay with a short fade whenever IsImporting changes. The property
 * callback calls ImportProgressStateChanged, which looks up one of two Storyboard resources and
 * runs it against the control's own Opacity. The control starts collapsed, becomes visible before
 * the fade-in starts, and collapses only after the fade-out completes. Separately, while it is
 * loaded, the control listens to PropertyChanged on a JobListVMBase data context and removes that
 * listener when it is unloaded.
 */
#region Using directives

using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using Ellemex.Recode.Helper;
using Ellemex.Recode.ViewModels;

#endregion

namespace Ellemex.Recode.Controls {
    /// <summary>
    /// Interaction logic for ImportProgresBar.
    /// </summary>
    public partial class ImportProgresBar : UserControl {
        /// <summary>
        /// The dependency property to set a value that indicates whether the app is importing.
        /// </summary>
        public static readonly DependencyProperty IsImportingProperty = DependencyProperty.Register(
            "IsImporting", typeof(bool), typeof(ImportProgresBar), new UIPropertyMetadata(false, (d, e) => ((ImportProgresBar)d).ImportProgressStateChanged()));

        private JobListVMBase subscribedVm;

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportProgresBar"/> class.
        /// </summary>
        public ImportProgresBar() {
            InitializeComponent();
            // Stays collapsed until IsImporting first becomes true, so an idle overlay takes no
            // layout space; the default false never raises the callback that would hide it.
            this.Visibility = Visibility.Collapsed;
            this.Loaded += ImportProgresBar_Loaded;
            this.Unloaded += ImportProgresBar_Unloaded;
        }

        #region Event handlers

        /// <summary>
        /// Handles the Unloaded event of the ImportProgresBar control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void ImportProgresBar_Unloaded(object sender, RoutedEventArgs e) {
            // The handler is removed from the view model that was subscribed at load time.
            var vm = this.subscribedVm;
            this.subscribedVm = null;
            if (vm != null) {
                vm.PropertyChanged -= vm_PropertyChanged;
            }
        }

        /// <summary>
        /// Handles the Loaded event of the ImportProgresBar control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void ImportProgresBar_Loaded(object sender, RoutedEventArgs e) {
            // Subscribes only if the data context is already a JobListVMBase when the control
            // loads; a data context set later is not picked up until the next Loaded.
            var vm = this.DataContext as JobListVMBase;
            if (vm != null) {
                vm.PropertyChanged += vm_PropertyChanged;
                this.subscribedVm = vm;
            }
        }

        /// <summary>
        /// Handles the PropertyChanged event of the vm control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void vm_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == "IsImporting") {
            }
        }

        private void FadeOut_Completed(object sender, EventArgs e) {
            this.Visibility = Visibility.Collapsed;
        }

        #endregion Event handlers

        #region Methods

        /// <summary>
        /// Importing progress changed.
        /// </summary>
        private void ImportProgressStateChanged() {
            // Both branches run inside the action that is handed to DispatcherHelper together with
            // this control's Dispatcher, because they set Visibility and start storyboards on the
            // control.
            DispatcherHelper.InvokeAccessAction(
                this.Dispatcher,
                () => {
                    if (IsImporting) {
                        var storyboard = this.FindResource("ImportProgressGridFadeIn") as Storyboard;
                        if (storyboard == null) {
                            return;
                        }
                        // Made visible before the fade starts; otherwise the 0-to-1 Opacity
                        // animation would run on a collapsed element and nothing would be seen.
                        this.Visibility = Visibility.Visible;
                        this.BeginStoryboard(storyboard);
                    } else {
                        var storyboard = this.FindResource("ImportProgressGridFadeOut") as Storyboard;
                        if (storyboard == null) {
                            return;
                        }
                        // Collapsing waits for Completed so the 0.3-second fade to zero opacity
                        // can be seen; collapsing first would hide the overlay at once.
                        storyboard.Completed -= FadeOut_Completed;
                        storyboard.Completed += FadeOut_Completed;
                        this.BeginStoryboard(storyboard);
                    }
                });
        }

        #endregion Methods

        #region Properties

        /// <summary>
        /// Is importing files.
        /// </summary>
        public bool IsImporting {
            get { return (bool)GetValue(IsImportingProperty); }
            set { SetValue(IsImportingProperty, value); }
        }

        #endregion Properties
    }
}
