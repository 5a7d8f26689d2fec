/*
 * Keeps the job queue behind the UI and runs it one job at a time. Items holds the top-level
 * entries: a job view model that acts as its own container, or a group of jobs. Every job's
 * PropertyChanged goes to JobPropertyChanged. When the job in RunningJob completes or fails,
 * DoneOrFailedAction saves the queue and calls StartNextJob, which uses GetNextJobToRun to pick
 * the next job. When no job is left, the queue goes idle and PerformPostJobsAction may shut down
 * or hibernate the computer. CurrentMode gates the loop: StartNextJob only acts in Running, and
 * Terminating turns off saving and taskbar updates. Many calls come from worker threads, so UI
 * work goes through the Dispatcher and Save runs under a lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Input;
using System.Windows.Shell;
using System.Windows.Threading;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Dialogs;
using Ellemex.Recode.Encoding;
using Ellemex.Recode.Helper.Logs;
using Ellemex.Recode.JobManager;
using Ellemex.Recode.Resources;
using Ellemex.Recode.Utilities;
using Ellemex.Recode.ViewModels;
using Ellemex.Framework.Toolkit;
using Ellemex.Recode.ViewModels.Services.LicenseValidity;
using Ellemex.Framework.UXLibrary.Dialogs;

namespace Ellemex.Recode.Helper.JobProcessing
{
    /// <summary>
    /// Stack of jobs. Implements INotifyPropertyChanged.
    /// </summary>
    public class RecodeJobStack : DispatcherObject, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for RunningJob. The State handler only reacts to Suspended, Cancelled,
        /// Completed and Failed when they come from the job stored here, so clearing it first makes
        /// later state changes of that job inert.
        /// </summary>
        JobVMBase _runningJob;

        /// <summary>
        /// handles all disc (re)insertion handling.
        /// </summary>
        private OpticalDiscJobWatcher _opticalDiscJobWatcher;


        /// <summary>
        /// Gets or sets the running job.
        /// </summary>
        /// <value>The running job.</value>
        public JobVMBase RunningJob
        {
            get
            {
                return _runningJob;
            }

            // Every assignment raises both PropertyChanged and RunningJobHasChanged, even when the
            // value is unchanged. The event starts with an empty delegate, so it needs no null
            // check.
            private set
            {
                _runningJob = value;
                ReportPropertyChanged(@"RunningJob");
                RunningJobHasChanged(this, new RunningJobHasChangedArgs(_runningJob));
            }
        }

        /// <summary>
        /// Event arg for RunningJobHasChanged.
        /// </summary>
        public delegate void OnRunningJobHasChangedHandler(object sender, RunningJobHasChangedArgs e);

        /// <summary>
        /// Event to track if the running job has been changed. Is never null.
        /// </summary>
        public event OnRunningJobHasChangedHandler RunningJobHasChanged = delegate { };

        /// <summary>
        /// Top-level queue entries. A single job is its own container and the entry itself, while a
        /// group is a RunnableJobContainer that owns several job view models. Changes here refresh
        /// HasJobs, HasJobsToStart and FinishedJobs.
        /// </summary>
        public ObservableCollection<IRunnableJobContainer> Items
        {
            get; private set;
        }

        /// <summary>
        /// Gets the job manager.
        /// </summary>
        /// <value>The job manager.</value>
        public RecodeJobManager JobManager
        {
            get;
            private set;
        }

        /// <summary>
        /// This property can be accessed by any thread.
        /// </summary>
        private bool TaskbarVisible
        {
            // During Terminating this reports false without touching the taskbar. Otherwise it
            // counts both Normal and Paused progress states as visible.
            get
            {                
                // Flickering in taskbar while removing job
                if (CurrentMode == JobStackMode.Terminating)                
                    return false;

                return Singleton<Taskbar>.Instance.ProgressState == TaskbarItemProgressState.Normal
                    || Singleton<Taskbar>.Instance.ProgressState == TaskbarItemProgressState.Paused;                
            }
            // The write is posted with BeginInvoke, so callers on any thread return before the
            // taskbar changes. In Terminating mode the write is dropped completely.
            set
            {                
                if (CurrentMode != JobStackMode.Terminating)
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Singleton<Taskbar>.Instance.ProgressState = value ? TaskbarItemProgressState.Normal : TaskbarItemProgressState.None;                        
                    }));                    
                }
            }
        }

        /// <summary>
        /// JobManager must exist before LocalizeProfileAndDeviceNames, because that method walks
        /// the manager's devices and profiles. The collection handlers are attached before Load
        /// fills Items, so loading already raises the summary notifications.
        /// </summary>
        public RecodeJobStack()
        {
            this.ActiveJobs = new EditableJobs();
            this.JobManager = new RecodeJobManager();
            this.LocalizeProfileAndDeviceNames();

            this.Items = new ObservableCollection<IRunnableJobContainer>();
            this.Items.CollectionChanged += this.HandleCollectionChanged;
            this.ActiveJobs.Items.CollectionChanged += this.HandleActiveJobsCollectionChanged;
            this._opticalDiscJobWatcher = new OpticalDiscJobWatcher(5000, ShowD2DAdvertisementDialog);
        }

        /// <summary>
        /// Static, so the dialog appears at most once per process, whichever instance triggers it.
        /// </summary>
        private static bool _d2dDialogAlreadyShown = false;
        
        /// <summary>
        /// Callback handed to the optical disc watcher. It may run off the UI thread, so the modal
        /// dialog is shown through Dispatcher.Invoke, which blocks the caller until the dialog
        /// closes. The flag is set before showing, so a second call during the dialog does nothing.
        /// </summary>
        private void ShowD2DAdvertisementDialog()
        {
            if (!Locator.Options.Warnings.DoNotShowProductAdvertisement && !_d2dDialogAlreadyShown)
            {
                _d2dDialogAlreadyShown = true;
                Dispatcher.Invoke(new Action(() => (new D2DAdvertisementDlg()).ShowDialog()));
            }
        }
        
        /// <summary>
        /// Recomputes the first and last flags of every edited job on each change, because an
        /// insert or removal can move either end. When the collection is empty the loop body never
        /// runs, so Last() is not reached.
        /// </summary>
        private void HandleActiveJobsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var job in this.ActiveJobs.Items)
            {
                job.IsFirstActiveJob = job == this.ActiveJobs.Items.FirstOrDefault();
                job.IsLastActiveJob = job == this.ActiveJobs.Items.Last();
            }
        }

        /// <summary>
        /// These three properties are computed from Items, so they are re-announced whenever the
        /// collection changes.
        /// </summary>
        private void HandleCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.ReportPropertyChanged("HasJobs");
            this.ReportPropertyChanged("HasJobsToStart");
            this.ReportPropertyChanged("FinishedJobs");
        }

        /// <summary>
        /// Old (saved) jobs might have a different display name after a language switch.
        /// </summary>
        private void LocalizeProfileAndDeviceNames()
        {
            // Rewrites the display names of all devices and base profiles from the resource
            // strings of the current language. Names with no resource keep their stored name.
            foreach (var device in this.JobManager.AllDevices)
                device.LocalizedName = GetLocalizedProfileOrDeviceName(@"Device_", device.Name);

            foreach (var profile in this.JobManager.AllBaseProfiles)
                profile.LocalizedProfileName = GetLocalizedProfileOrDeviceName(@"Profile_", profile.ProfileName);
        }

        /// <summary>
        /// Builds a resource key from the prefix and the name with every run of characters other
        /// than letters, digits and underscores removed. For example, prefix "Device_" with name
        /// "My Phone 5" gives the key "idsDevice_MyPhone5". If StringLoader.Load returns the key
        /// itself, this is taken as "not found" and the raw name is returned.
        /// </summary>
        public static string GetLocalizedProfileOrDeviceName(string prefix, string profileOrDeviceName)
        {
            var resIDName = @"ids" + prefix + Regex.Replace(profileOrDeviceName, @"[^a-zA-Z0-9_]+", "");
            var resName = StringLoader.Load(resIDName);
            return resName != resIDName ? resName : profileOrDeviceName;
        }

        /// <summary>
        /// Writes one log line per job of every loaded container, or one line saying nothing was
        /// loaded, then flushes. It reflects Items at call time, so it is meant to run after Load.
        /// </summary>
        public void InitLogging()
        {
            if (this.Items.Count > 0)
            {
                Locator.Instance.SimpleLogger.WriteLine(@"Jobs loaded on app start:", false);
                //List jobs
                var allJobs = this.Items.SelectMany(i => i.Jobs);
                foreach (var job in allJobs)
                {
                    Locator.Instance.SimpleLogger.WriteLine(@"  - " + EncodingJobsLog.GetJobInfo(job.Job), false);
                }
            }
            else
            {
                Locator.Instance.SimpleLogger.WriteLine(@"No jobs loaded on app start.", false);
            }

            Locator.Instance.SimpleLogger.Flush();
        }
        
        public EditableJobs ActiveJobs
        {
            get;
            private set;
        }

        // return true, if adding folder to index was successfull
        public bool AddPathToDbIndex(RecodeJob job)
        {
            // Returns false when the option is off or the job is null. The folder comes from the
            // first produced file when there is one, otherwise from TargetPath. If that path is an
            // existing file, its directory is used. The folder is only added when the path is
            // non-empty and Utils.IsHddPath returns non-null.
            if (Locator.Options.GeneralOptions.AddTargetFolderToList && job != null)
            {
                string path = job.TargetPath;
                if (job.ProducedFiles != null && job.ProducedFiles.Length > 0)
                    path = job.ProducedFiles[0];

                if (File.Exists(path))
                    path = Path.GetDirectoryName(path);

                if (!string.IsNullOrEmpty(path) && Utils.IsHddPath(path) != null)
                {
                    if (MediaFileExporter.AddFolderToIndex(path))                    
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Load jobs from profiles.
        /// </summary>
        public void Load()
        {
            // Profile attributes get localized and licensed before the jobs that reference them
            // are loaded.
            AttributeLocalizer.LocalizeAllProfileAttributes();
            EncoderLicenseHandling.GetLicenseForAllProfileAttributes();

            // Get loaded jobs, don't load the already processed or copied jobs
            var loadedJobContainers = this.JobManager.LoadJobs()                
                .Where(i =>
                       (i is RecodeJobGroupContainer && i.EmbeddedJobs.Any(job => job.JobState != RecodeJobState.Completed))
                    || (i.Job != null && i.Job.JobState != RecodeJobState.Completed && i.Job.JobState != RecodeJobState.Copied));

            // The filter keeps a group container only if at least one embedded job is not
            // Completed. It keeps a single container only if its job is neither Completed nor
            // Copied. Each kept entry becomes a view-model container in Items.
            foreach (var jobContainer in loadedJobContainers)
            {
                this.Items.Add(this.CreateJobContainer(jobContainer));
            }
        }

        /// <summary>
        /// Every group container made here is subscribed to JobPropertyChanged. Its state changes
        /// therefore refresh the queue summaries like those of single jobs.
        /// </summary>
        public RunnableJobContainer CreateRunnableJobContainer()
        {
            RunnableJobContainer newGroup = new RunnableJobContainer();
            newGroup.PropertyChanged += this.JobPropertyChanged;
            return newGroup;
        }

        /// <summary>
        /// Reverse of CreateJobContainer, used when saving. An entry that is an IJob becomes a
        /// single container holding its job and embedded jobs, and anything else becomes a group
        /// container. The global video quality is carried over in both cases.
        /// </summary>
        private static RecodeSingleJobContainer CreateContainerFromJob(IRunnableJobContainer job)
        {
            RecodeSingleJobContainer jobContainer = job is IJob ? new RecodeSingleJobContainer(((IJob)job).Job, job.EmbeddedJobs) : (RecodeSingleJobContainer)new RecodeJobGroupContainer(job.EmbeddedJobs);
            jobContainer.GlobalVideoQuality = job.GlobalVideoQuality;
            return jobContainer;
        }

        /// <summary>
        /// A group entry becomes a RunnableJobContainer whose Jobs list receives the view models. A
        /// single entry becomes the view model of its main job, whose new EmbeddedJobs list
        /// receives them. Either way each embedded view model points back to the entry through
        /// JobContainer.
        /// </summary>
        private IRunnableJobContainer CreateJobContainer(RecodeSingleJobContainer jobContainer)
        {
            IRunnableJobContainer runnableContainer = null;
            ICollection<JobVMBase> runnableContainerJobVMs = null;
            if (jobContainer is RecodeJobGroupContainer)
            {
                runnableContainer = this.CreateRunnableJobContainer();
                runnableContainerJobVMs = runnableContainer.Jobs;
            }
            else
            {
                JobVMBase viewModel = this.CreateJobViewModel(jobContainer.Job);
                runnableContainerJobVMs = viewModel.EmbeddedJobs = new List<JobVMBase>();
                runnableContainer = viewModel;
            }
            runnableContainer.GlobalVideoQuality = jobContainer.GlobalVideoQuality;
            // NotAddedToStack keeps loaded jobs out of GetNextJobToRun, which only picks
            // NotInitialized jobs. They wait until the queue is started or the job is restarted.
            runnableContainer.State = RecodeJobState.NotAddedToStack;

            foreach (RecodeJob job in jobContainer.EmbeddedJobs)
            {
                JobVMBase viewModel = this.CreateJobViewModel(job);
                viewModel.State = RecodeJobState.NotAddedToStack;
                viewModel.JobContainer = runnableContainer;
                runnableContainerJobVMs.Add(viewModel);
            }
            return runnableContainer;
        }

        public bool HasJobsToStart
        {
            get
            {
                // Counts top-level entries only; anything other than Completed or Failed,
                // including NotAddedToStack and Cancelled, still counts as startable.
                return this.Items.Where(o => o.State != RecodeJobState.Completed && o.State != RecodeJobState.Failed).Any();
            }
        }

        public bool HasJobs
        {
            get
            {
                return this.Items.Count > 0;
            }
        }

        public int FinishedJobs
        {
            get
            {
                // Counts completed top-level entries, so a group of five finished jobs counts as
                // one.
                return this.Items.Where(a => a.State == RecodeJobState.Completed).Count();
            }
        }

        JobStackMode _currentMode;
        /// <summary>
        /// Gets the current mode. The application that reads this shouldn't need state
        /// for which an enum is required.
        /// </summary>
        /// <value>The current mode.</value>
        public JobStackMode CurrentMode
        {
            get
            {
                return _currentMode;
            }
            private set
            {
                // The log lines and HasJobs and HasJobsToStart notifications happen only on a real
                // change of mode. CurrentMode itself is re-announced on every assignment,
                // including repeats.
                if (_currentMode != value)
                {
                    _currentMode = value;                    
                    if (value == JobStackMode.Running)                    
                        Locator.Instance.SimpleLogger.WriteLine(@"Started job list processing.", true);
                    else if (value == JobStackMode.Idle)
                        Locator.Instance.SimpleLogger.WriteLine(@"Pausing/Finishing job list processing.", true);
                    this.ReportPropertyChanged(@"HasJobs");
                    this.ReportPropertyChanged(@"HasJobsToStart");
                }                
                this.ReportPropertyChanged(@"CurrentMode");
            }
        }

        private void SetModeThreadSafe(JobStackMode mode)
        {
            // The mode change is queued to the UI thread and applied later. Code that reads
            // CurrentMode right after this call can still see the old mode.
            this.Dispatcher.BeginInvoke(new Action(() => { this.CurrentMode = mode; } ));
        }

        RelayCommand _startPauseAllJobsCommand;
        public ICommand StartPauseAllJobsCommand
        {
            get
            {
                if (_startPauseAllJobsCommand == null)
                {
                    // Created on first access and reused after that, so bindings always get the
                    // same command instance.
                    _startPauseAllJobsCommand = new RelayCommand(param => this.StartPauseAllJobs());
                }
                return _startPauseAllJobsCommand;
            }
        }

        RelayCommand _deleteAllCommand;
        public ICommand DeleteAllCommand
        {
            get
            {
                if (_deleteAllCommand == null)
                {
                    _deleteAllCommand = new RelayCommand(param => this.DeleteAllJobs());
                }
                return _deleteAllCommand;
            }
        }

        /// <summary>
        /// Stores the shut down value specified in the option dialog (if enabled) or the value from the 
        /// run at batch context menu. In order to disable this initial action but preserve this value for 
        /// future use the _shutDownIndex varaible is used.
        /// see ShutDownEnabled for further behavior
        /// </summary>
        private int _shutDownIndex = 0;

        public int ShutDownIndex
        {
            get
            {
                // Ensure the greenplus menu reflects the correct shutdown index
                _shutDownIndex = this.JobManager.ShutDown == (int)RecodeShutDown.Hibernate ? 1 : (this.JobManager.ShutDown == (int)RecodeShutDown.Shutdown ? 0 : _shutDownIndex);
                return _shutDownIndex;
            }
            set
            {
                _shutDownIndex = value;
                // 1 selects Hibernate and any other value selects Shutdown. Setting the index also
                // enables the post-queue action, since ShutDown is no longer NoAction.
                this.JobManager.ShutDown = value == 1 ? (int)RecodeShutDown.Hibernate : (int)RecodeShutDown.Shutdown;
                ReportPropertyChanged("ShutDownIndex");
            }
        }

        public bool ShutDownEnabled
        {
            get
            {
                return this.JobManager.ShutDown != (int)RecodeShutDown.NoAction;
            }
            set
            {
                // Enabling uses the remembered index to choose between Hibernate and Shutdown, and
                // disabling stores NoAction.
                if (value)
                    this.JobManager.ShutDown = _shutDownIndex == 1 ? (int)RecodeShutDown.Hibernate : (int)RecodeShutDown.Shutdown;
                else
                    this.JobManager.ShutDown = (int)RecodeShutDown.NoAction;

                this.ReportPropertyChanged(@"ShutDownEnabled");
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has initialized or not.
        /// </summary>
        /// <value><c>true</c> if this instance is init ok; otherwise, <c>false</c>.</value>
        public bool IsInitOk
        {
            get
            {
                // Reports true only when the job manager exists and has finished loading.
                return (this.JobManager != null
                    && this.JobManager.IsLoaded);
            }
        }

        /// <summary>
        /// Shared by all instances. DoFinalize disposes it and sets it to null, so callers check
        /// for null afterwards.
        /// </summary>
        private static RecodeSysTrayNotifier _sSysTrayNotifier = new RecodeSysTrayNotifier();
        /// <summary>
        /// System tray notifier available from anywhere without naming the actual class
        /// </summary>
        public static RecodeSysTrayNotifier SysTrayNotifier
        {
            get
            {
                return _sSysTrayNotifier;
            }
        }

        private void DoneOrFailedAction(JobVMBase item)
        {
            // Clearing RunningJob comes first, because StartNextJob at the end returns early while
            // a job is still set.
            this.RunningJob = null;
            this.Save();

            int failedJobs = 0;
            int finishedJobs = 0;
            // A job without a container counts as one job on its own. Inside a container, the
            // failed and completed jobs are counted separately.
            int jobCount = 1;
            if (item.JobContainer != null)
            {
				jobCount = item.JobContainer.Jobs.Count;
                failedJobs = item.JobContainer.Jobs.Where(i => i.State == RecodeJobState.Failed).Count();
                finishedJobs = item.JobContainer.Jobs.Where(i => i.State == RecodeJobState.Completed).Count();
            }

            // The note and taskbar reset only happen once every job of the container is done. For
            // example, 3 jobs with 1 Failed and 2 Completed give 3 == 3, and the note uses the
            // failed text because failedJobs > 0.
            if (failedJobs + finishedJobs == jobCount)
            {
                // show job done balloon tip
                if (Locator.Options.GeneralOptions.ShowBalloonTipInSystemTray)
                {
                    if (this.CurrentMode != JobStackMode.Terminating && _sSysTrayNotifier != null)
                        _sSysTrayNotifier.ShowBalloonTip(App.Current.Name, StringLoader.Load((failedJobs > 0) ? @"idsJobFailedTooltip" : @"idsJobFinishedTooltip"), 1000);
                }

                // Hides the taskbar progress once the whole container is done; jobs still left in
                // that container keep it showing.
                this.TaskbarVisible = false;
                this.ReportPropertyChanged(@"FinishedJobs");
            }

            // Continues the queue. StartNextJob returns at once unless the mode is still Running.
            this.StartNextJob(null);
        }

        private void JobPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Handles State and Progress changes of both job view models and group containers. Job
            // view models are also containers, so they take part in both branches below.
            if (e.PropertyName == @"State")
            {
                JobVMBase viewModel = sender as JobVMBase;
                if (viewModel != null)
                {
                    if (this._opticalDiscJobWatcher != null)
                    {
                        this._opticalDiscJobWatcher.JobStateHasChanged(viewModel);
                    }
                    Locator.Instance.SimpleLogger.WriteLine(String.Format(@"  Job state changed to {0}: ", viewModel.State) + EncodingJobsLog.GetJobBriefInfo(viewModel.Job), true);

                    Ellemex.Framework.Toolkit.Logger.Debug(EncodingJobsLog.GetJobStateInfo(viewModel));

                    // Only Running acts on any job. The other cases check that the job is the
                    // current RunningJob, so a state set on a waiting job by a restart, stop or
                    // failure check does not advance the queue.
                    switch (viewModel.State)
                    {
                        case RecodeJobState.Running:

                            // A job that starts running becomes RunningJob, makes the taskbar
                            // visible and puts the queue in Running mode, even when it was started
                            // directly.
                            this.RunningJob = viewModel;
                            this.TaskbarVisible = true;
                            this.SetModeThreadSafe(JobStackMode.Running);
                            break;
                        case RecodeJobState.Suspended:
                            // A suspended running job frees RunningJob while the taskbar shows
                            // Paused. The mode stays as it is.
                            if (this.RunningJob == viewModel)
                            {
                                this.RunningJob = null;
                                Singleton<Taskbar>.Instance.ProgressState = TaskbarItemProgressState.Paused;
                            }
                            break;
                        case RecodeJobState.Cancelled:
                            // Cancelling the running job cleans it up, resets the taskbar, clears
                            // RunningJob and sets Idle mode. A waiting job cancelled while idle
                            // only resets the taskbar and re-announces CurrentMode.
                            if (this.RunningJob == viewModel)
                            {
                                viewModel.CleanUp(true);
                                this.TaskbarVisible = false;
                                Singleton<Taskbar>.Instance.Progress = 0.0;
                                this.RunningJob = null;
                                this.SetModeThreadSafe(JobStackMode.Idle);
                            }
                            else if (this.CurrentMode == JobStackMode.Idle)
                            {
                                this.TaskbarVisible = false;
                                Singleton<Taskbar>.Instance.Progress = 0.0;
                                this.ReportPropertyChanged(@"CurrentMode");
                            }
                            break;
                        case RecodeJobState.Completed:
                            // A completed running job first has its output folder added to the
                            // index, then DoneOrFailedAction saves the queue and moves on.
                            if (this.RunningJob == viewModel)
                            {
                                this.AddPathToDbIndex(viewModel.Job);
                                this.DoneOrFailedAction(viewModel);
                            }
                            break;
                        case RecodeJobState.Failed:
                            if (this.RunningJob == viewModel)
                            {
                                if (!string.IsNullOrEmpty(viewModel.ErrorMessage))
                                {
                                    Locator.Instance.SimpleLogger.WriteLine("    Error message: " + viewModel.ErrorMessage, true);
                                }
                                this.DoneOrFailedAction(viewModel);
                            }
                            break;
                    }

                    // Runs for every state change, including those ignored above, so the shown
                    // description always follows the state.
                    viewModel.UpdateDescription(viewModel.State);
                }
                // Refreshes the summary properties that bindings read from Items.
                if (sender is IRunnableJobContainer)
                {
                    this.ReportPropertyChanged(@"HasJobs");
                    this.ReportPropertyChanged(@"HasJobsToStart");
                    this.ReportPropertyChanged(@"FinishedJobs");
                }
            }
            else if (e.PropertyName == @"Progress")
            {
                JobVMBase viewModel = sender as JobVMBase;
                if (viewModel != null)
                {
                    // Inside a container, the taskbar shows overall progress: finished jobs count
                    // as whole units plus the running job's share, divided by the job count. For
                    // example, 2 of 4 jobs done and the current one at 0.5 give (0.5 + 2) / 4 =
                    // 0.625.
                    var progress = viewModel.Progress;
                    if (viewModel.JobContainer != null)
                    {
                        int finishedJobs = viewModel.JobContainer.Jobs.Where(i => i.State == RecodeJobState.Completed || i.State == RecodeJobState.Failed).Count();
                        progress = (progress + finishedJobs) / viewModel.JobContainer.Jobs.Count;
                    }

                    // Runs synchronously on the UI thread. A None progress state is switched to
                    // Normal so the value becomes visible.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        if (Singleton<Taskbar>.Instance.ProgressState == TaskbarItemProgressState.None)
                        {
                            Singleton<Taskbar>.Instance.ProgressState = TaskbarItemProgressState.Normal;
                        }
                        Singleton<Taskbar>.Instance.Progress = progress;
                    }));
                }
            }
        }

        private bool ItemIsBeingEdited(IRunnableJobContainer item)
        {
            bool result = false;
            // Reads ActiveJobs on the UI thread and waits for the result. A container counts as
            // being edited when any of its jobs is in the edit list.
            Dispatcher.Invoke(new Action(() => result = this.ActiveJobs.Items.Any(item.Jobs.Contains)));
            return result;
        }

        private bool ItemIsBeingEdited(JobVMBase item)
        {
            bool result = false;
            // Same check for a single job, also run synchronously on the UI thread.
            Dispatcher.Invoke(new Action(() => result = this.ActiveJobs.Contains(item)));
            return result;
        }

        /// <summary>
        /// Tries to run the next job in the queue (secondary: jobs that arn't).
        /// If a job is running, this function does nothing.
        /// </summary>
        private void StartNextJob(JobVMBase jobItem)
        {
            // Nothing starts unless the queue is in Running mode. This makes every call after an
            // Idle or Terminating switch a no-op.
            if (this.CurrentMode != JobStackMode.Running)
            {
                return;
            }

            // Only one job runs at a time, so a set RunningJob ends the call.
            if (this.RunningJob != null)
            {
                // already running
                return;
            }

            if (jobItem == null)
            {
                // Without an explicit job, the next one comes from the queue order in
                // GetNextJobToRun. A job passed in by a restart or start call skips this
                // selection.
                jobItem = this.GetNextJobToRun();

                var encJob = jobItem as MediaContentJobVM;
                if (encJob != null)
                {
                    // Set failed state if the profile or device is not available - otherwise we would run into an endless loop
                    if (!encJob.CurrentBaseProfileInfo.IsAvailable || encJob.CurrentDevice == null)
                    {
                        // Marking the job Failed takes it out of GetNextJobToRun, which only picks
                        // paused or NotInitialized jobs. RunningJob is not this job, so the state
                        // handler does not advance the queue for it.
                        jobItem.State = RecodeJobState.Failed;
                        this.StartNextJob(null);
                        return;
                    }
                }
            }

            if (jobItem != null)
            {
                // A job whose task is paused is resumed rather than restarted. A job marked Failed
                // just above is not started at all.
                if (jobItem.CurrentTask != null && jobItem.CurrentTask.TaskState == TaskState.Paused)
                {
                    jobItem.Resume();
                }
                else if (jobItem.State != RecodeJobState.Failed)
                {
                    Ellemex.Framework.Toolkit.Logger.Debug(EncodingJobsLog.GetJobStateInfo(jobItem));
                    jobItem.Start();
                }
            }
            else
            {
                // With nothing left to run, the queue goes Idle. The post-queue action only runs
                // when the list is not empty, so clearing the list never triggers a shutdown.
                this.SetModeThreadSafe(JobStackMode.Idle);

                if (this.Items.Count > 0)
                {
                    this.PerformPostJobsAction();
                }
            }
        }

        private JobVMBase GetNextJobToRun()
        {
            //find first paused job
            JobVMBase jobItem = (from i in this.Items where !this.ItemIsBeingEdited(i) from j in i.Jobs where (j.CurrentTask != null && j.CurrentTask.TaskState == TaskState.Paused) select j).FirstOrDefault();
            // Selection order: first, a job with a paused task in a container that is not being
            // edited. Next, a NotInitialized job in a container already in Running state, without
            // the edit check. Last, the first non-edited container that holds a NotInitialized
            // job. For example, containers A (being edited, NotInitialized jobs) and B
            // (NotInitialized jobs) give B's first NotInitialized job.
            if (jobItem == null)
            {
                //find running job first as there should be only one anyway, otherwise take first non running
                IRunnableJobContainer jobContainer = this.Items.FirstOrDefault(i => (i.State == RecodeJobState.Running && i.Jobs.Any(j => j.State == RecodeJobState.NotInitialized))) ?? this.Items.FirstOrDefault(i => !this.ItemIsBeingEdited(i) && i.Jobs.Any(j => j.State == RecodeJobState.NotInitialized));

                if (jobContainer != null)
                {
                    //now find first not processed job
                    jobItem = jobContainer.Jobs.FirstOrDefault(i => i.State == RecodeJobState.NotInitialized);
                }
            }
            return jobItem;
        }

        private void PerformPostJobsAction()
        {
            // The window is flashed on every pass, before any decision about the shutdown action.
            App.FlashWindow();

            // If any top-level entry is Cancelled, the shutdown action is skipped entirely and
            // left configured.
            if (this.Items.Where(i => i.State == RecodeJobState.Cancelled).FirstOrDefault() == null) // If not jobs had been cancelled...
            {
                // save state before we start cleaning up, so that we don't
                // automatically retry
                RecodeShutDown currentState = (RecodeShutDown)this.JobManager.ShutDown;
                // The action is cleared and saved before it runs, so the saved queue does not
                // carry a pending shutdown into the next start.
                this.JobManager.ShutDown = (int)RecodeShutDown.NoAction;
                this.Save();

                if (Locator.Instance.IsAutomatedRun)
                {
                    // Exit the application in automated run.
                    System.Windows.Application.Current.Shutdown();
                    // In an automated run the application shuts down instead of the computer. The
                    // stored action only serves to decide the non-automated path below.
                    this.ShutDownEnabled = false;
                    return;
                }

                // Only Shutdown and Hibernate show the countdown. Any other stored value skips
                // straight to disabling.
                if (currentState == RecodeShutDown.Shutdown || currentState == RecodeShutDown.Hibernate)
                {
                    bool cancel = false;
                    // The countdown dialog runs synchronously on the UI thread. The String.Format
                    // call passes "{0}" as its first argument, so the result still holds a {0}
                    // placeholder next to the chosen action text.
                    Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        bool? dialogResult = new CountdownDialog
                        {
                            Owner = System.Windows.Application.Current.MainWindow,
                            MessageFormat = String.Format(StringLoader.Load(@"idsDlgCountdownCaption"), @"{0}", (currentState == RecodeShutDown.Shutdown) ? StringLoader.Load(@"idsDlgCountdownActionShutdown") : StringLoader.Load(@"idsDlgCountdownActionHibernate")),
                            Title = StringLoader.Load(@"idsDlgCountdownTitle"),
                            Countdown = 15,
                            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen
                        }.ShowDialog();

                        // Only an explicit false result counts as a cancel. A null result goes on
                        // with the power action.
                        if (dialogResult.HasValue && dialogResult.Value == false)                        
                            cancel = true;                        
                    }));

                    if (cancel)
                    {
                        // After a cancel the option is switched off, so a later queue run does not
                        // shut down without being enabled again.
                        this.ShutDownEnabled = false;
                        return; //user canceled shutdown
                    }

                    // The stored action decides between shutting down and hibernating the
                    // computer.
                    switch (currentState)
                    {
                        case RecodeShutDown.Shutdown:
                            PowerStateManager.ShutDownComputer();
                            break;
                        case RecodeShutDown.Hibernate:
                            PowerStateManager.HibernateComputer();
                            break;
                    }
                }

                // Turns the option off after the action has run, or when no power action was
                // stored.
                this.ShutDownEnabled = false;
            }
        }

        private JobVMBase CreateJobViewModel(RecodeJob job)
        {
            JobVMBase result = null;

            // Maps the stored job type to its view model class. Any other type returns null and
            // gets no subscription.
            switch ((RecodeJobType)job.JobType)
            {
                case RecodeJobType.BDDiscRippingJob:
                    result = new RipBDJobVM(job);
                    break;
                case RecodeJobType.DiscRippingJob:
                    result = new RipDvdJobVM(job);
                    break;
                case RecodeJobType.VideoFileTranscodingJob:
                    result = new TranscodeVideoJobVM(job);
                    break;
                case RecodeJobType.AudioFileTranscodingJob:
                    result = new TranscodeAudioJobVM(job);
                    break;
            }

            // Every job view model is wired to JobPropertyChanged, which is what lets its state
            // changes drive the queue.
            if (result != null)
            {
                result.PropertyChanged += this.JobPropertyChanged;
            }

            return result;
        }

        private readonly object _saveSyncObject = new object();

        public void Save(bool forceSave = false)
        {
            // Saves can come from the UI thread and from the delete thread, so they are serialized
            // on a private lock.
            lock (_saveSyncObject)
            {
                // Normal saves are skipped once the mode is Terminating. DoFinalize passes
                // forceSave to write the final state after stopping the jobs.
                if (this.JobManager != null && (forceSave || this._currentMode != JobStackMode.Terminating))
                {
                    this.JobManager.SaveProfiles();
                    this.JobManager.SaveJobs(this.Items.Select(i => CreateContainerFromJob(i)));                    
                }
            }
        }

        public void DoFinalize()
        {
            Locator.Instance.SimpleLogger.WriteLine(@"Exiting Recode.", true);
            // The Terminating switch is queued to the UI thread, and then every container is
            // stopped.
            this.SetModeThreadSafe(JobStackMode.Terminating);
            foreach (IRunnableJobContainer jobContainer in this.Items)
                jobContainer.Stop();

            // Forced save, so the stopped state is written even if Terminating is already in
            // effect.
            Save(true);

            // The arrays are copies, because removal takes jobs out of their containers and empty
            // containers out of Items. The true flag means a temporary source is deleted only for
            // completed jobs.
            foreach (var container in this.Items.ToArray())
            {
                foreach (var job in container.Jobs.ToArray())                                                                    
                    this.RemoveAndDisposeStackItem(job, true);
            }

            // Disposed once and set to null. Later calls to DoneOrFailedAction or DoFinalize skip
            // it.
            if (_sSysTrayNotifier != null)
            {
                _sSysTrayNotifier.Dispose();
                _sSysTrayNotifier = null;
            }
        }

        /// <summary>
        /// Starts the jobs.
        /// </summary>
        /// <param name="item">Item.</param>
        public void StartQueuedJobs(JobVMBase item)
        {
            // Sets Running mode synchronously before selecting, because StartNextJob returns at
            // once in any other mode.
            this.CurrentMode = JobStackMode.Running;
            this.StartNextJob(item);
        }

        public void StartPauseAllJobs()
        {
            // In Running mode this pauses every running entry. Idle or Terminating mode leads to
            // the other branch or to nothing at all.
            if (this.CurrentMode == JobStackMode.Running)
            {
                foreach (IRunnableJobContainer item in this.Items)
                {
                    if (item.State == RecodeJobState.Running)
                        item.Pause();
                }

                // Set to idle after we notified the jobs to pause - otherwise we set the progress bar to progress normal again
                this.CurrentMode = JobStackMode.Idle;
            }
            else if (this.CurrentMode == JobStackMode.Idle)
            {
                // Only set unprocessed jobs to NotInitialized
                foreach (var item in this.Items)
                {
                    // Moves every entry that is not Failed or Completed to NotInitialized so
                    // GetNextJobToRun can pick it. This includes NotAddedToStack, Cancelled and
                    // Suspended entries.
                    if (item.State != RecodeJobState.Failed && item.State != RecodeJobState.Completed)
                        item.State = RecodeJobState.NotInitialized;
                }

                // The start is queued to the UI thread rather than run inline.
                Dispatcher.BeginInvoke(new Action(() => this.StartQueuedJobs(null)));
            }
        }

        /// <summary>
        /// Deletes all jobs with askConfirmation==false
        /// </summary>
        public void DeleteAllJobs()
        {
            JobVMBase itemToKeep = null;

            // A running job needs the three-way dialog. Otherwise one confirmation is shown whose
            // checkbox can silence it through the referenced option.
            if (this.RunningJob != null)
            {
                var dlg = new DeleteRunningJobDlg();
                dlg.ShowDialog();

                switch (dlg.Result)
                {
                    // RunningJob is cleared and the mode set to Idle before deleting, so the
                    // running job's state changes during deletion do not start another job.
                    case DeleteRunningJobSelection.DeleteAll:
                        this.RunningJob = null;
                        this.CurrentMode = JobStackMode.Idle;
                        break;
                    // Only the container that holds the running job is spared. Every other
                    // container is deleted.
                    case DeleteRunningJobSelection.DeleteAllButRunning:
                        itemToKeep = this.RunningJob;
                        break;
                    // Any other dialog result cancels the whole operation.
                    default:
                        return;
                }
            }
            else if (!RecodeMessageBox.ShowOkCancelWithCheckbox(StringLoader.Load(@"idsClearingJobListMessage"), StringLoader.Load(@"idsClearingJobListTitle"), ref Locator.Options.Warnings.QuietClearJobList))
            {
                return;
            }

            // Deletion runs on a background thread. The methods it calls go to the UI thread
            // themselves through the Dispatcher.
            var thread = new Thread(new ThreadStart(() =>
                {
                    lock(this)
                    {
                        // Both loops run backwards, because each deletion removes the job from its
                        // container and may remove the container from Items.
                        for (int j = this.Items.Count - 1; j >= 0; j--)
                        {
                            // When itemToKeep is null, Contains is false for every container, so
                            // all are deleted.
                            if (!this.Items[j].Jobs.Contains(itemToKeep))
                            {
                                for (int i = this.Items[j].Jobs.Count - 1; i >= 0; i--)
                                {
                                    // Each job is deleted without confirmation and without its own
                                    // save. A single save follows once all are gone.
                                    DeleteStackItem(this.Items[j].Jobs[i], false, false);
                                }
                            }
                        }
                        this.Save();
                    }
                })
            );
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Restarts the item.
        /// </summary>
        /// <param name="item">Item.</param>
        public void RestartContainer(IRunnableJobContainer item)
        {
            if (item != null)
            {
                // Only Failed, NotInitialized or Cancelled containers restart. Every job in the
                // container goes back to NotInitialized, including completed ones.
                if (item.State == RecodeJobState.Failed || item.State == RecodeJobState.NotInitialized || item.State == RecodeJobState.Cancelled)
                {
                    // Starts with the container's first job. The state handler then carries on to
                    // the rest through the normal queue order.
                    item.Jobs.ToList().ForEach((JobVMBase i) => i.State = RecodeJobState.NotInitialized);
                    this.StartQueuedJobs(item.Jobs.FirstOrDefault());
                }
            }
        }

        /// <summary>
        /// Restarts the stack item.
        /// </summary>
        /// <param name="item">Item.</param>
        public void RestartStackItem(JobVMBase item)
        {
            if (item != null)
            {
                // Same state rule as RestartContainer, but for one job, which is passed to
                // StartQueuedJobs so it runs before the queue order is used.
                if (item.State == RecodeJobState.Failed || item.State == RecodeJobState.NotInitialized || item.State == RecodeJobState.Cancelled)
                {
                    item.State = RecodeJobState.NotInitialized;
                    this.StartQueuedJobs(item);
                }
            }
        }

        /// <summary>
        /// Starts the job.
        /// </summary>
        /// <param name="item">Item.</param>
        public void StartStackItem(JobVMBase item)
        {
            if (item != null)
            {
                // Only a job still NotAddedToStack is queued and started. A job in any other state
                // is ignored.
                if (item.State == RecodeJobState.NotAddedToStack)
                {
                    item.State = RecodeJobState.NotInitialized;
                    this.StartQueuedJobs(item);
                }
            }
            else
            {
                // A null item starts the queue in its normal order.
                this.StartQueuedJobs(null);
            }
        }

        /// <summary>
        /// Removes the stack item.
        /// </summary>
        /// <param name="item">Item.</param>
        public void RemoveAndDisposeStackItem(JobVMBase item, bool appIsClosing = false)
        {
            // The whole removal runs on the UI thread through the helper, because it changes bound
            // collections.
            DispatcherHelper.InvokeAccessAction(this.Dispatcher, () =>
                {
                    // Unsubscribing first keeps the removal and disposal from feeding state
                    // changes back into the queue logic.
                    item.PropertyChanged -= this.JobPropertyChanged;
                    this.ActiveJobs.Remove(item);
                    
                    // During normal removal a temporary source is always deleted. While the
                    // application is closing, it is deleted only for completed jobs.
                    if (item.Job.DeleteSource)
                    {
                        if (!appIsClosing || item.Job.JobState == RecodeJobState.Completed)
                        {
                            this.DeleteTemporarySource(item.Job);
                        }
                    }
                    
                    // Once its last job is gone, a container leaves Items. A job that is its own
                    // container gets false for dispose, because item.Dispose below handles it.
                    if (item.JobContainer != null)
                    {
                        item.JobContainer.Jobs.Remove(item);
                        if (!item.JobContainer.Jobs.Any())
                            this.RemoveContainer(item.JobContainer, item.JobContainer != item);
                    }                    

                    item.Dispose();
                });
        }

        /// <summary>
        /// Delete a job from the stack.
        /// </summary>
        /// <param name="item">Item.</param>
        public void DeleteStackItem(JobVMBase item, bool askConfirmation = true, bool save = true)
        {
            if (!askConfirmation || this.ConfirmJobDeletion(item))
            {
                Locator.Instance.SimpleLogger.WriteLine(@"Deleting a job: " + EncodingJobsLog.GetJobBriefInfo(item.Job), true);

                // Only Suspended and Cancelled jobs are passed to CleanUp as finished.
                bool wasFinished = item.State == RecodeJobState.Suspended || item.State == RecodeJobState.Cancelled;
                // Deleting a running or suspended job hides the taskbar progress and queues the
                // Idle switch.
                if (item.State == RecodeJobState.Suspended || item.State == RecodeJobState.Running)
                {
                    this.TaskbarVisible = false;
                    this.SetModeThreadSafe(JobStackMode.Idle);
                }

                // RunningJob is cleared before Stop, so whatever state Stop produces is ignored by
                // the state handler and starts nothing.
                if (this.RunningJob == item)
                {
                    this.RunningJob = null;
                }

                item.Stop();
                item.CleanUp(wasFinished);

                // A disc thumbnail is shared by all jobs with the same UniqueMediaID. It is only
                // removed when no other job in the queue uses that ID.
                if (item.Job.MediaType == MediaSourceType.AudioDisc || item.Job.MediaType == MediaSourceType.VideoDisc)
                {
                    if (!this.Items.SelectMany(i => i.Jobs).Any(j => j != item && j.Job.UniqueMediaID == item.Job.UniqueMediaID))
                        ThumbnailCache.RemoveThumb((MediaContentJobVM)item);
                }

                // Embedded jobs are removed and disposed before the job itself.
                if (item.EmbeddedJobs != null)
                {
                    foreach (var embeddedJob in item.EmbeddedJobs)
                        this.RemoveAndDisposeStackItem(embeddedJob);
                }

                this.RemoveAndDisposeStackItem(item);
                if (save)
                    this.Save();

                // The current view model is read on the UI thread. If the transcode list is on
                // screen, its size totals are refreshed afterwards.
                TranscodeVideoJobListVM tvm = null;
                DispatcherHelper.InvokeAccessAction(this.Dispatcher, () =>
                    {
                        tvm = Locator.Instance.MasterVM.CurrentViewModel as TranscodeVideoJobListVM;

                    });
                if (tvm != null)
                {
                    tvm.UpdateTotalSizes();
                }
            }
        }

        public void DeleteContainer(IRunnableJobContainer item, bool askConfirmation = true, bool save = true)
        {
            if (!askConfirmation || this.ConfirmJobDeletion(item))
            {
                Locator.Instance.SimpleLogger.WriteLine(@"Deleting a job container", true);
                // Copied to an array, because each deletion removes the job from item.Jobs. The
                // container asks once, then no single job asks again.
                foreach (var singleJob in item.Jobs.ToArray())
                    this.DeleteStackItem(singleJob, false, save);
            }
        }

        public void RemoveContainer(IRunnableJobContainer item, bool dispose)
        {
            this.Items.Remove(item);
            // The container leaves Items either way. Only group containers are unsubscribed and
            // disposed here, because job view models are disposed by RemoveAndDisposeStackItem.
            if (dispose && !(item is JobVMBase))
            {
                item.PropertyChanged -= this.JobPropertyChanged;
                item.Dispose();
            }
        }

        public void StopContainer(IRunnableJobContainer item, bool askConfirmation = true)
        {
            // Only running or suspended containers are stopped, after an optional confirmation
            // whose checkbox can silence it.
            if (item.State == RecodeJobState.Running || item.State == RecodeJobState.Suspended)
            {
                if (!askConfirmation || this.ConfirmSilentStopJob())
                {
                    Locator.Instance.SimpleLogger.WriteLine("Stopping a job container", true);                    
                    foreach (JobVMBase singleJob in item.Jobs)
                    {
                        singleJob.Stop();
                        // Completed jobs keep their state. The rest become Cancelled, and for the
                        // running job this takes the cleanup path in JobPropertyChanged.
                        if (singleJob.State != RecodeJobState.Completed)
                            singleJob.State = RecodeJobState.Cancelled;
                    }
                }
            }
        }

        /// <summary>
        /// Checks if it is appropriate the RecodeJob stack can close
        /// (e.g. no job is running), and gives the user the opportunity
        /// to abort (e.g. by disabling a and denying a stop confirmation dialoque)
        /// </summary>
        /// <returns></returns>
        public bool CanClose()
        {
            bool result = true;
            // Asks for confirmation when a job is running or any entry is suspended. Otherwise
            // closing needs no confirmation, and the answer given is the result.
            if (this.RunningJob != null)
            {
                result = this.ConfirmSilentStopJob();
            }
            else if (this.Items.Any(o => o.State == RecodeJobState.Suspended))
            {
                result = this.ConfirmSilentStopJob();
            }
            return result;
        }

        public bool ConfirmSilentStopJob()
        {
            return RecodeMessageBox.ShowYesNo(StringLoader.Load(@"idsStopJobMessage1") + "\n" + StringLoader.Load(@"idsStopJobMessage2"), StringLoader.Load(@"idsStopJob"), ref Locator.Options.Warnings.QuietStopJob, null);
        }

        #region confirm deletion

        private bool ConfirmJobDeletion(IRunnableJobContainer job)
        {
            bool result;
            // The message depends on the entry's state: queued, running, or anything else. Each
            // has its own option that can silence it.
            switch (job.State)
            {
                case RecodeJobState.NotInitialized:
                    {
                        result = ConfirmSilentDeleteJobInQueue();
                    }
                    break;
                case RecodeJobState.Running:
                    {
                        result = ConfirmSilentDeleteJobInProgress();
                    }
                    break;
                default:
                    {
                        result = ConfirmSilentDeleteJob();
                    }
                    break;
            }
            return result;
        }

        private bool ConfirmSilentDeleteJob()
        {
            // The option is passed by reference, so the dialog's checkbox can change it.
            return RecodeMessageBox.ShowOkCancelWithCheckbox(StringLoader.Load(@"idsDlgMessageDeleteTheJob"), StringLoader.Load(@"idsDeleteJobDlgTitle"), ref Locator.Options.Warnings.QuietDeleteJob);
        }

        public bool ConfirmSilentDeleteJobInQueue()
        {
            return RecodeMessageBox.ShowYesNo(StringLoader.Load(@"idsJobIsInQueue1") + "\n" + StringLoader.Load(@"idsJobIsInQueue2"), StringLoader.Load(@"idsRemoveJob"), ref Locator.Options.Warnings.QuietRemoveJobInQueue, null);
        }

        public bool ConfirmSilentDeleteJobInProgress()
        {
            return RecodeMessageBox.ShowYesNo(StringLoader.Load(@"idsStopJobMessage1") + "\n" + StringLoader.Load(@"idsJobIsInQueue2"), StringLoader.Load(@"idsRemoveJob"), ref Locator.Options.Warnings.QuietRemoveJobInProgress, null);
        }

        #endregion

        #region edit method

        /// <summary>
        /// Edits a whole job container.
        /// </summary>
        /// <param name="item"></param>
        public void EditContainer(IRunnableJobContainer item)
        {
            // The first job becomes the current job view model.
            Locator.Instance.MasterVM.CurrentJobViewModel = item.Jobs.FirstOrDefault();
            Locator.Instance.SimpleLogger.WriteLine("Start editing a job container: ", true);

            foreach (JobVMBase viewModel in item.Jobs)
            {
                // Adding the jobs to ActiveJobs marks the container as being edited, so
                // GetNextJobToRun skips it while editing.
                this.ActiveJobs.Add(viewModel);
                EncodingJobsLog.GetJobBriefInfo(viewModel.Job);
            }
            Locator.Instance.GetJobListViewModel(item.Jobs.FirstOrDefault().JobType).ImportContainer(item);
        }

        /// <summary>
        ///  Called when the user edits a job.
        /// </summary>
        /// <param name="item">Item.</param>
        public void EditStackItem(JobVMBase item, int insertIndex = -1)
        {
            Locator.Instance.MasterVM.CurrentJobViewModel = item;
            Locator.Instance.SimpleLogger.WriteLine("Start editing a job: " + EncodingJobsLog.GetJobBriefInfo(item.Job), true);
            // The job and its linked jobs are added to ActiveJobs at insertIndex. The job is then
            // handed to the list view model for its type.
            foreach (JobVMBase viewModel in item.GetLinkedJobs(true))
            {
                this.ActiveJobs.Add(viewModel, insertIndex);
            }
            Locator.Instance.GetJobListViewModel(item.JobType).ImportViewModel((MediaContentJobVM)item);
        }

        #endregion

        public JobVMBase AddStackItem(RecodeJobType jobType, MediaSourceType mediaType, bool deleteSourceWhenNotNeeded)
        {
            RecodeJob view = new RecodeJob();
            if (view != null)
            {
                // Each new job gets a fresh upper-case GUID.
                view.GUID = Guid.NewGuid().ToString().ToUpper();
                view.JobType = (int)jobType;
                view.MediaType = mediaType;
                view.DeleteSource = deleteSourceWhenNotNeeded;

                JobVMBase newJob = this.CreateJobViewModel(view);
                // While jobs are being edited, the new job joins the container of the first edited
                // job. It is not added as a new top-level entry.
                if (this.ActiveJobs.Items.Any())
                {
                    JobVMBase referenceItem = this.ActiveJobs.Items.FirstOrDefault();
                    // A single job is its own container. It is first wrapped in a new group
                    // container, which takes its place in Items. For example, editing job A and
                    // adding B turns entry A into a group holding A and B.
                    if (referenceItem == referenceItem.JobContainer)
                    {
                        referenceItem.JobContainer = this.CreateRunnableJobContainer();
                        referenceItem.JobContainer.Jobs.Add(referenceItem);
                        this.Items.Remove(referenceItem);
                        this.Items.Add(referenceItem.JobContainer);
                    }

                    // The new job is linked both ways: added to the container's Jobs and pointed
                    // back through JobContainer.
                    referenceItem.JobContainer.Jobs.Add(newJob);
                    newJob.JobContainer = referenceItem.JobContainer;
                }
                else
                {
                    // With nothing being edited, the new job becomes its own top-level entry.
                    this.Items.Add(newJob);
                }

                return newJob;
            }

            return null;
        }

        /// <summary>
        /// Deletes the temporary source.
        /// </summary>
        /// <param name="job">Job.</param>
        private void DeleteTemporarySource(RecodeJob job)
        {
            // Only runs when the job asks for its source to be deleted.
            if (job.DeleteSource)
            {
                try
                {
                    // Only existing files are deleted. Any exception during the check or deletion
                    // is swallowed, so removing a job never fails because of the source file.
                    string mediaSourcePath = job.MediaSourcePath;
                    // Only delete on hard disks as we don't know which resource the media source is on
                    if (System.IO.File.Exists(mediaSourcePath))
                        File.Delete(mediaSourcePath);                    
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Checks if the specified profile is referenced by a job in the stack.
        /// </summary>
        /// <param name="profile">Profile.</param>
        /// <returns>True if it is, false otherwise.</returns>
        public bool IsProfileInUse(RecodeBaseProfile profile)
        {
            // Compares base profiles by GUID across every job of every entry.
            return this.Items.Any(o => o.Jobs.Any(a => a.Job.BaseProfile.GUID == profile.GUID));
        }

        /// <summary>
        /// Determines if a device with the spepcified name is in use
        /// </summary>
        /// <param name="name">Device name</param>
        /// <returns>
        /// True if in use, false if not
        /// </returns>
        public bool IsDeviceInUse(string name)
        {
            // Compares devices by name across every job of every entry.
            return this.Items.Any(o => o.Jobs.Any(a => a.Job.Device.Name == name));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// This should be the only place that directly raises the NotifyPropertyChanged event,
        /// except for collection item change notifications.
        /// </summary>
        /// <param name="info">The member name of the property to report.</param>
        public void ReportPropertyChanged(string info)
        {
            // Raises the event only when there is at least one handler.
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
