/*
 * The navigation shell of the main window. TrySelectView("MainViewMode.X") takes the view model and the view
 * of that mode from the Locator, deactivates the view model shown so far, puts the view into the main
 * window's content area and activates the new view model. Entering a player from a job list remembers the
 * list, so that cancelling in the player cancels the list's editing. On start it loads the job list and shows
 * Home; on closing it lets the shown view models finish. The window part only runs when the main window
 * exists, so the switching itself works without one.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ellemex.Recode.Helper;

namespace Ellemex.Recode.ViewModels
{
    public class MasterVM : ViewModelBase
    {
        private const string HomeViewMode = "MainViewMode.Home";

        public static readonly DependencyProperty CurrentViewModelProperty = DependencyProperty.Register(
            "CurrentViewModel", typeof(MainVMBase), typeof(MasterVM), new PropertyMetadata(null));

        private MainVMBase _currentViewModel;
        private JobVMBase _currentJobViewModel;
        private string _viewMode = "MainViewMode.Undefined";
        private bool _enableMainView = true;
        private bool _showWaitIndicator;

        /// <summary>
        /// The view model shown; readable from any thread (the dependency property serves change watchers).
        /// </summary>
        public MainVMBase CurrentViewModel
        {
            get { return _currentViewModel; }
            private set
            {
                _currentViewModel = value;
                SetValue(CurrentViewModelProperty, value);
                ReportPropertyChanged("CurrentViewModel");
            }
        }

        /// <summary>
        /// The job being edited or played.
        /// </summary>
        public JobVMBase CurrentJobViewModel
        {
            get { return _currentJobViewModel; }
            set
            {
                _currentJobViewModel = value;
                ReportPropertyChanged("CurrentJobViewModel");
            }
        }

        /// <summary>
        /// The mode shown, as passed to TrySelectView (e.g. "MainViewMode.Home").
        /// </summary>
        public string ViewMode
        {
            get { return _viewMode; }
            private set
            {
                _viewMode = value;
                ReportPropertyChanged("ViewMode");
            }
        }

        /// <summary>
        /// The job list that was shown before a player; its Cancel ends the editing from within the player.
        /// </summary>
        public JobListVMBase PreviousJobListVMToCancel { get; private set; }

        public bool IsAppClosing { get; private set; }

        /// <summary>
        /// False while a background task wants the main view locked.
        /// </summary>
        public bool EnableMainView
        {
            get { return _enableMainView; }
            set
            {
                _enableMainView = value;
                ReportPropertyChanged("EnableMainView");
                var content = MainContent;
                if (content != null)
                {
                    content.IsEnabled = value;
                }
            }
        }

        /// <summary>
        /// Shows the wait cursor over the program while set.
        /// </summary>
        public bool ShowWaitIndicator
        {
            get { return _showWaitIndicator; }
            set
            {
                _showWaitIndicator = value;
                ReportPropertyChanged("ShowWaitIndicator");
                if (MainContent != null)
                {
                    Mouse.OverrideCursor = value ? Cursors.Wait : null;
                }
            }
        }

        public bool TrySelectView(string mode)
        {
            MainVMBase viewModel = Locator.Instance.GetViewModel(mode);
            if (viewModel == null)
            {
                return false;
            }

            MainVMBase previous = CurrentViewModel;
            if (viewModel == previous && mode == ViewMode)
            {
                return true;
            }

            if (viewModel is MasterPlaybackVM)
            {
                if (previous is JobListVMBase)
                {
                    PreviousJobListVMToCancel = (JobListVMBase)previous;
                }
            }
            else
            {
                PreviousJobListVMToCancel = null;
            }

            // The player view models are switched on and off by their player views once these are loaded.
            if (previous != null && !(previous is MasterPlaybackVM))
            {
                previous.IsActive = false;
            }

            ViewMode = mode;
            CurrentViewModel = viewModel;
            ShowView(mode, viewModel);

            if (!(viewModel is MasterPlaybackVM))
            {
                viewModel.IsActive = true;
            }
            return true;
        }

        /// <summary>
        /// Called when the main window has loaded: loads the stored jobs and shows Home.
        /// </summary>
        public void OnAppLoaded()
        {
            JobStack.Load();
            if (App.Current != null && App.Current.JobLoggingIsEnabled)
            {
                JobStack.InitLogging();
            }
            TrySelectView(HomeViewMode);
        }

        public void OnAppClosing()
        {
            IsAppClosing = true;
            if (CurrentViewModel != null)
            {
                CurrentViewModel.OnAppClosing();
            }
            if (PreviousJobListVMToCancel != null && PreviousJobListVMToCancel != CurrentViewModel)
            {
                PreviousJobListVMToCancel.OnAppClosing();
            }
        }

        /// <summary>
        /// The devices or profiles changed: the job lists re-read them.
        /// </summary>
        public void RefreshJobPresenter()
        {
            Locator.Instance.RefreshJobListViewModels();
        }

        private static Panel MainContent
        {
            get
            {
                var window = Application.Current == null ? null : Application.Current.MainWindow as MainWindow;
                return window == null ? null : window.MainContentGrid as Panel;
            }
        }

        private static void ShowView(string mode, MainVMBase viewModel)
        {
            Panel content = MainContent;
            if (content == null)
            {
                return;
            }

            FrameworkElement view = Locator.Instance.GetView(mode);
            if (view == null)
            {
                return;
            }
            if (view.DataContext == null)
            {
                view.DataContext = viewModel;
            }

            content.Children.Clear();
            var parent = view.Parent as Panel;
            if (parent != null)
            {
                parent.Children.Remove(view);
            }
            content.Children.Add(view);
        }
    }
}
