/*
 * Hosts the job list with HomeVM from the locator as its data context, and sends file drops and
 * command-line paths to the view model's import. While loaded, it listens for launch-info
 * requests, running-job changes and the end of job-list drags, and it removes each of these
 * handlers on unload. The first load also reads the command line, but only if no other view has
 * done so, because the flag that guards this is static and RipDvdJobListView checks and sets it
 * too. A double-click on a job runs that job's edit command.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Controls;
using Ellemex.Recode.Helper;
using Ellemex.Recode.Helper.DragDrop;
using Ellemex.Recode.Helper.JobProcessing;
using Ellemex.Recode.Helper.Logs;
using Ellemex.Recode.Resources;
using Ellemex.Recode.ViewModels;

namespace Ellemex.Recode.Views
{
    public partial class HomeView : UserControl
    {
        /// <summary>
        /// This is null until a HomeVM is set as DataContext, which the constructor does before
        /// anything else reads it.
        /// </summary>
        private HomeVM ViewModel { get { return DataContext as HomeVM; } }
        private FileDropManager _fileDropManager = null;

        /// <summary>
        /// This is shared across views and set before parsing, so the command line is read at most
        /// once per process, by whichever view loads first.
        /// </summary>
        public static bool _CommandLineArgsProcessed = false;

        static HomeView()
        {
            DesignerSupport.Initialize();
        } // of constructor

        public HomeView()
        {
            InitializeComponent();

            DataContext = Locator.Instance.HomeVM;
            _fileDropManager = new FileDropManager(this, OnDragDrop);
        }

        /// <summary>
        /// When raised off the UI thread, the scroll is queued on the dispatcher, because the list
        /// can only be touched on its own thread.
        /// </summary>
        private void OnRunningJobHasChanged(object sender, RunningJobHasChangedArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate()
                {
                    this.jobsList.ScrollIntoView(e.RunningJob);
                }));
                return;
            }
            this.jobsList.ScrollIntoView(e.RunningJob);
        }

        private void StartImport(MediaSourceType sourceTypes, string path)
        {
            StartImport(sourceTypes, new[] {path});
        }

        private void StartImport(MediaSourceType sourceTypes, string[] paths)
        {
            ViewModel.ImportMedia(sourceTypes, paths, AddingStrategy.Replace, false);
        }

        /// <summary>
        /// The main window is activated first, so it comes to the front after a drop from another
        /// application.
        /// </summary>
        private void OnDragDrop(string[] dropSources)
        {
            Application.Current.MainWindow.Activate();
            this.StartImport(MediaSourceType.Audio | MediaSourceType.Movie | MediaSourceType.Folder, dropSources);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            LaunchInfoManager.Instance.LaunchInfoAdding += Instance_LaunchInfoAdding;
            ViewModel.JobStack.RunningJobHasChanged += new RecodeJobStack.OnRunningJobHasChangedHandler(OnRunningJobHasChanged);

            #region "Commandline"
            // A single argument ending in .launchinfo.xml, matched without regard to case, is
            // loaded as a launch-info file. Any other argument list is read as switches and paths.
            if (!_CommandLineArgsProcessed)
            {
                _CommandLineArgsProcessed = true;
                var commandLineArgs = (System.Windows.Application.Current as App).CommandLineArgs;
                if(commandLineArgs != null)
                {
                    if ((commandLineArgs.Length == 1) &&
                        (!String.IsNullOrEmpty(commandLineArgs[0])) &&
                        (commandLineArgs[0].EndsWith(".launchinfo.xml", StringComparison.CurrentCultureIgnoreCase)))
                    {
                        LaunchInfoManager.Instance.LoadD2DXml(commandLineArgs[0]);
                    }
                    else
                    {
                        var content = new System.Collections.Generic.List<String>();
                        bool commandLineOn = false;
                        bool kwikPopupInvalid = false;
                        foreach (var data in commandLineArgs)
                        {
                            // The switches are compared in lower case, so /LOG matches /log.
                            switch (data.ToLower())
                            {
                                case "/log":
                                {
                                   ((Ellemex.Recode.App)System.Windows.Application.Current).JobLoggingIsEnabled = true;
                                   Locator.Instance.MasterVM.JobStack.InitLogging();
                                   break;
                                }
                                // This and /nerolaunchimportfile only set a flag. The next
                                // argument that is not a switch is consumed as their payload, and
                                // a switch in between leaves the flag set.
                                case "/importmedialist":
                                {
                                    commandLineOn = true;
                                    break;
                                }
                                case "/nerolaunchimportfile":
                                {
                                    kwikPopupInvalid = true;
                                    break;
                                }
                                case "/automation":
                                {
                                    Locator.Instance.IsAutomatedRun = true;
                                    AutomaticTestingToolLog.Instanse.CreateLogFile();
                                    break;
                                }
                                default:
                                {
                                    // The argument after /importmedialist is parsed as a list file
                                    // only if it contains ".xml". Otherwise it is dropped, and it
                                    // is not added to the import paths.
                                    if (commandLineOn == true)
                                    {
                                        commandLineOn = false;
                                        if (data.ToLower().Contains(".xml"))
                                        {
                                            LaunchInfoManager.Instance.ParseKwikFileList(data);
                                        }
                                    }
                                    else
                                    {
                                        if (kwikPopupInvalid == true)
                                        {
                                            kwikPopupInvalid = false;

                                            // After /nerolaunchimportfile, one argument holds
                                            // several paths joined by "|". For example,
                                            // "a.mp3||b.avi" adds a.mp3 and b.avi, because empty
                                            // entries are removed.
                                            string[] filepaths = data.Split(new[] {"|"}, StringSplitOptions.RemoveEmptyEntries);
                                            if (filepaths != null)
                                            {
                                                foreach (var path in filepaths)
                                                {
                                                    content.Add(path);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            content.Add(data);
                                        }
                                    }

                                    break;
                                }
                            }
                        }
                        // An import runs only when at least one path was gathered and the license
                        // check for the application id succeeds.
                        if (content.Count > 0 && App.Current.License.IsApplicationStartable(App.EllemexAppId))
                        {
                            StartImport(MediaSourceType.Audio | MediaSourceType.Movie | MediaSourceType.Folder, content.ToArray());
                        }
                    }
                }
            }
            #endregion

            // EndDragDrop is a static event, so it fires for drags in any element.
            // OnJobListEndDragDrop filters by sender.
            DragDropHelper.EndDragDrop += OnJobListEndDragDrop;

            // In an automated run, all queued jobs are started once loading is done, after any
            // command-line import has been requested.
            if (Locator.Instance.IsAutomatedRun)
            {
                Locator.Instance.MasterVM.JobStack.StartPauseAllJobs();
            }
        }

        /// <summary>
        /// Always queued on the dispatcher, so the view switch and the loading run on the UI thread
        /// whatever thread raises the event.
        /// </summary>
        void Instance_LaunchInfoAdding(object sender, LaunchInfoArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(delegate
            {
                if (e != null)
                {
                    string mode = "MainViewMode.VideoTranscodingJobs";
                    // Launches from the app and Kwik lists have fixed views. Any other source
                    // reads the view from the file, and "MainViewMode.Undefined" is the fallback.
                    if (e.SourceType == Helper.SourceType.FromEllemexLaunch)
                    {
                        mode = "MainViewMode.AudioTranscodingJobs";
                    }
                    else if (e.SourceType == Helper.SourceType.FromKwik)
                    {
                        mode = "MainViewMode.VideoTranscodingJobs";
                    }
                    else
                    {
                        mode = LaunchInfoManager.Instance.GetViewModeFromXml(e.FilePath, "MainViewMode.Undefined");
                    }

                    // When no view can be found, the request is ignored. Otherwise, open dialogs
                    // are closed and the view is selected before the file is loaded.
                    if (mode != "MainViewMode.Undefined")
                    {
                        LaunchInfoManager.CloseAllDialogs(Application.Current.MainWindow);                              
                        Locator.Instance.MasterVM.TrySelectView(mode);

                        // Source types not listed here only switch the view.
                        switch (e.SourceType)
                        {
                            case Helper.SourceType.FromD2D:
                            {
                                LaunchInfoManager.Instance.LoadD2DXml(e.FilePath.Trim());
                                break;
                            }

                            case Helper.SourceType.FromKwik:
                            {
                                LaunchInfoManager.Instance.ParseKwikFileList(e.FilePath.Trim());
                                break;
                            }

                            case Helper.SourceType.FromEllemexLaunch:
                            {
                                LaunchInfoManager.Instance.LoadFromEllemexLaunch(e.FilePath.Trim());
                                break;
                            }
                        }
                    }                    
                }
            }));
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            LaunchInfoManager.Instance.LaunchInfoAdding -= Instance_LaunchInfoAdding;
            // A new delegate built from the same target and method compares equal, so this removes
            // the handler that OnLoaded added.
            ViewModel.JobStack.RunningJobHasChanged -= new RecodeJobStack.OnRunningJobHasChangedHandler(OnRunningJobHasChanged);
            DragDropHelper.EndDragDrop -= OnJobListEndDragDrop;
        }

        private void OnJobListEndDragDrop(object sender, EventArgs e)
        {
            // save job list if something happened in job list
            if (sender is FrameworkElement && (sender as FrameworkElement).Name == "jobsList")
            {
                // This saves only for drags that ended in the element named jobsList, so drags
                // elsewhere do not save the job stack.
                ViewModel.JobStack.Save(false);
            }
        }

        private void jobsList_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var originSource = e.OriginalSource as System.Windows.Media.Visual;
            if (originSource != null)
            {
                // The click target can be a visual deep inside the item template, so the code
                // walks up to an element that carries the item's DataContext.
                var containingItem = Helper.UIHelper.Utils.FindAncestor<FrameworkElement>(originSource);
                if (containingItem != null)
                {
                    var jobContainer = containingItem.DataContext as IRunnableJobContainer;
                    // if its a job vm get the container
                    if (jobContainer is JobVMBase)
                    {
                        // A job view model is replaced by its container, so a double-click on
                        // either opens the same editor.
                        jobContainer = (jobContainer as JobVMBase).JobContainer;
                    }

                    // The edit command runs only when it allows execution right now.
                    if (jobContainer != null && jobContainer.EditCommand.CanExecute(null))
                    {
                        jobContainer.EditCommand.Execute(null);
                    }
                }
            }
        }
    }
}
