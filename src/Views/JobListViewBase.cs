/*
 * Provides a generic WPF user control base for job list views backed by a JobListVMBase view
 * model. On Loaded it finds the list's ScrollViewer, takes the view model from DataContext,
 * watches the view model's OverlayIsActive dependency property and subscribes to its focus request
 * event. Unloaded detaches both again, so it relies on a preceding Loaded. When the overlay
 * becomes inactive the view model's OverlayType is cleared, and a focus request moves keyboard
 * focus to the start button.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Helper;
using Ellemex.Recode.ViewModels;

namespace Ellemex.Recode.Views
{
    public class JobListViewBase<T> : UserControl, INotifyPropertyChanged where T : JobListVMBase
    {
        /// <summary>
        /// Created on each Loaded and set back to null on Unloaded; Unloaded uses it without a
        /// check, so it needs Loaded to have run first.
        /// </summary>
        private DependencyPropertyDescriptor _dpdOverlayIsActive;
        private ScrollViewer _scrollViewer;
        private T _viewModel;
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        /// <summary>
        /// In design mode no Loaded or Unloaded handlers are attached, so none of the view model
        /// wiring runs there.
        /// </summary>
        public JobListViewBase()
        {
            // Avoid Load Event fires in Blend Studio/VS
            if (DesignerProperties.GetIsInDesignMode(this))
                return;
            Loaded += View_Loaded;
            Unloaded += View_Unloaded;
        }

        public ScrollViewer JobListScrollViewer
        {
            get { return _scrollViewer; }
            set
            {
                // Only a different reference raises PropertyChanged; assigning the same
                // ScrollViewer again is silent.
                if (value != _scrollViewer)
                {
                    _scrollViewer = value;
                    ReportPropertyChanged("JobListScrollViewer");
                }
            }
        }

        public T ViewModel
        {
            get { return _viewModel; }
            set
            {
                if (value != _viewModel)
                {
                    _viewModel = value;
                    ReportPropertyChanged("ViewModel");
                }
            }
        }

        private void OnOverlayVisibilityChanged(object sender, EventArgs e)
        {
            if (!ViewModel.OverlayIsActive)
            {
                ViewModel.OverlayType = string.Empty;
            }
        }

        private void OnFocusDefaultButton(object sender, EventArgs args)
        {
            // Move focus to Start procesing
            MoveFocusToDefaultButton("btnStartRippingJobs");
        }

        /// <summary>
        /// Looks the name up through this control first; if that fails and no parent was given, it
        /// retries once inside the JobListFooterButtons element. The retry passes a parent, so the
        /// recursion stops after one level, and nothing happens if the button is found in neither
        /// place.
        /// </summary>
        private void MoveFocusToDefaultButton(string name, FrameworkElement parent = null)
        {
            var target = parent != null ? parent.FindName(name) as IInputElement : FindName(name) as IInputElement;

            if (target == null && parent == null)
            {
                //search in buttons part
                var buttonGrid = FindName("JobListFooterButtons") as FrameworkElement;
                if (buttonGrid != null)
                {
                    MoveFocusToDefaultButton(name, buttonGrid);
                }
            }

            if (target != null)
                target.Focus();
        }

        public void ReportPropertyChanged(string propertyName)
        {
            // PropertyChanged starts with an empty delegate, so it is never null and can be
            // invoked without a check.
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private void View_Loaded(object sender, RoutedEventArgs args)
        {
            // Falls back to searching the whole control when no element named JobsList exists.
            var visual = FindName("JobsList") as Visual ?? this;
            JobListScrollViewer = Helper.UIHelper.Utils.FindChild<ScrollViewer>(visual);

            // The lines below use the view model without a check, so DataContext must already be a
            // T when Loaded fires.
            ViewModel = DataContext as T;

            // attach a dependency property watcher (this is the easiest way to react on changes e.g. on viewmodel side)
            _dpdOverlayIsActive = DependencyPropertyDescriptor.FromProperty(MainVMBase.OverlayIsActiveProperty, typeof(JobListVMBase));
            _dpdOverlayIsActive.AddValueChanged(ViewModel, OnOverlayVisibilityChanged);

            // watch for change focus notifications
            ViewModel.MoveFocusToDefaultButtonEvent += OnFocusDefaultButton;
        }

        private void View_Unloaded(object sender, RoutedEventArgs args)
        {
            _dpdOverlayIsActive.RemoveValueChanged(ViewModel, OnOverlayVisibilityChanged);
            _dpdOverlayIsActive = null;

            ViewModel.MoveFocusToDefaultButtonEvent -= OnFocusDefaultButton;
        }
    }
}
