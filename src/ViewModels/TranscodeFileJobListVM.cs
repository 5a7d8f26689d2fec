/*
 * View model base for a transcoding job list: it turns scanned file paths or existing job view
 * models into job stack entries, imports their media on background threads, and on start packages
 * the active jobs for running. ImportItems resets or extends the shared import counters, marks the
 * list as importing on a worker thread and hands the paths to StartImport, which creates one job
 * stack item per path on the dispatcher. ImportViewModel and ImportContainer register job view
 * models and queue ThreadedImportOfMediaFiles, which runs a FileImportTask for every job still
 * lacking a media source. OnImporterPropertyChange moves each task's state and progress events
 * onto the dispatcher, where the counters, failure lists and progress are updated and the end of
 * the import is detected. Cancel aborts the running tasks and resets the same shared state, and
 * StartJob builds either a runnable container or a merged host job.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Ellemex.Framework.UXLibrary.Dialogs;
using Ellemex.License;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.CommonContracts.Encoding;
using Ellemex.Recode.Converters;
using Ellemex.Recode.Dialogs;
using Ellemex.Recode.Encoding;
using Ellemex.Recode.Helper;
using Ellemex.Recode.Helper.JobProcessing;
using Ellemex.Recode.Helper.Logs;
using Ellemex.Recode.Resources;
using MessageBox = Ellemex.Framework.UXLibrary.MessageBox;

namespace Ellemex.Recode.ViewModels
{
    /// <summary>
    /// Abstract class of the view model, to add files to recode. 
    /// </summary>
    public abstract class TranscodeFileJobListVM : JobListVMBase
    {
        #region Fields

        /// <summary>
        /// List of tasks for importing
        /// </summary>
        private List<FileImportTask> _listOfTasks;

        /// <summary>
        /// String for media with failed status while importing
        /// </summary>
        private string _failedTasks;

        /// <summary>
        /// String for media with unsupportedAudioFormat status while importing
        /// </summary>
        private string _unsupportAudioFormatTasks;

        /// <summary>
        /// String for media with unknownAudioFormat status while importing
        /// </summary>
        private string _unknownAudioFormatTasks;

        /// <summary>
        /// Amount of imported tasks
        /// </summary>
        private int _finishedTasksCounter;

        /// <summary>
        /// count of all import tasks
        /// </summary>
        private int _countOfTasks;

        /// <summary>
        /// Dictionary to cache the progress of all import tasks
        /// </summary>
        private Dictionary<string, double> _individualTaskProgressDictionary;

        /// <summary>
        /// List of all currently running import tasks
        /// </summary>
        private List<FileImportTask> _currentlyRunningImportTasks;

        /// <summary>
        /// True when new media is imported
        /// </summary>
        private bool _newMediaImported;

        /// <summary>
        /// Makes Dispose release the import semaphore only on its first call.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Backing field for IsMergingFiles; when true, StartJob nests all active jobs under the
        /// first one instead of putting them side by side in a container.
        /// </summary>
        private bool _isMergingFiles;

        /// <summary>
        /// True when import canceled
        /// </summary>
        private volatile bool _cancelImport;

        /// <summary>
        /// Synchronization-object for _currentlyRunningImportTasks
        /// </summary>
        private static readonly object _runningImportTasksSyncObject = new object();

        /// <summary>
        /// Synchronization-object for ImportProgress and IsImportProgressVisible
        /// </summary>
        private static readonly object _importProgressVisibleSyncObject = new object();

        /// <summary>
        /// semaphore for multi-thread importing
        /// </summary>
        private Semaphore _importSemaphore = new Semaphore(10, 10);

        #endregion

        /// <summary>
        /// Command to add a file to Transcode
        /// </summary>
        public abstract ICommand AddFilesCommand { get; }

        /// <summary>
        /// Switching merge mode on also switches IsFitToTarget off, so the two are never both on
        /// after this setter runs; switching merging off leaves IsFitToTarget as it is.
        /// </summary>
        public bool IsMergingFiles
        {
            get { return _isMergingFiles; }
            set
            {
                // Only a real change raises notifications, so setting the same value twice does
                // nothing.
                if (_isMergingFiles != value)
                {
                    _isMergingFiles = value;

                    if (value && IsFitToTarget)
                    {
                        IsFitToTarget = false;
                    }

                    // The target group visibility and the estimated output size are computed from
                    // IsMergingFiles, so their bindings must be told to read them again.
                    ReportPropertyChanged("IsMergingFiles");
                    ReportPropertyChanged("IsTargetGroupVisible");
                    ReportPropertyChanged("TotalEstimatedOutputSize");
                }
            }
        }

        public override bool IsTargetGroupVisible
        {
            // The target group stays hidden for as long as files are merged, whatever the base
            // class decides.
            get { return !IsMergingFiles && base.IsTargetGroupVisible; }
        }

        #region Commands

        public ICommand NVLaunchCommand
        {
            get
            {
                // Each read of the property builds a new RelayCommand around the current
                // ActiveJobsList.
                return new RelayCommand(o =>
                {
                    // A parameter that is not a TargetMediaType, null included, falls back to
                    // DVD_Video.
                    TargetMediaType targetType = o is TargetMediaType ? (TargetMediaType)o : TargetMediaType.DVD_Video;
                    // Passes the live active job collection and the chosen target type to the
                    // project builder's Launch.
                    EllemexVideoProjectBuilder.Launch(ActiveJobsList, targetType);
                });
            }
        }

        #endregion

        #region Dependency Properties

        public static readonly DependencyProperty JobTemplateProperty = DependencyProperty.Register(
            "JobTemplate",
            typeof(DataTemplate),
            typeof(TranscodeFileJobListVM));

        public DataTemplate JobTemplate
        {
            get { return (DataTemplate)GetValue(JobTemplateProperty); }
            set { SetValue(JobTemplateProperty, value); }
        }
        #endregion

        /// <summary>
        /// Media or text files to recode.
        /// </summary>
        public ObservableCollection<JobVMBase> ActiveJobsList
        {
            get
            {
                // Returns the job stack's own active job collection, so items added or removed
                // here show up in the stack and the other way round.
                return JobStack.ActiveJobs.Items;
            }
        }

        /// <summary>
        /// total size of all active jobs in byte
        /// </summary>
        public long TotalSize
        {
            get
            {
                // Only jobs whose media source is a PttFileMediaSource are summed; every other job
                // adds nothing to the byte count.
                return ActiveJobsList.Where(a => a is MediaContentJobVM && (a as MediaContentJobVM).MediaSource is PttFileMediaSource).Select(a => (a as MediaContentJobVM).MediaSource as PttFileMediaSource).Sum(a => a.Size);
            }
        }

        /// <summary>
        /// Estimated size of the output in the unit of CompressedSize; merge mode estimates from
        /// the first file's data rate instead of adding up each file's own estimate.
        /// </summary>
        public override long TotalEstimatedOutputSize
        {
            get
            {
                var mediaSources = ActiveJobsList
                                        .Where(a => a is MediaContentJobVM && (a as MediaContentJobVM).MediaSource != null)
                                        .Select(a => (a as MediaContentJobVM).MediaSource);

                // Without merging, each file keeps its own compressed size estimate and the result
                // is their plain sum.
                if (!IsMergingFiles)
                {
                    return mediaSources.Sum(a => a.CompressedSize);
                }

                var firstMedia = mediaSources.FirstOrDefault();
                if (firstMedia != null && firstMedia.Duration != 0L)
                {
                    // Compressed bytes per unit of duration of the first file; for example
                    // 50,000,000 bytes over a duration of 100,000 gives 500, and a total duration
                    // of 300,000 then gives 150,000,000.
                    double bpm = (double)firstMedia.CompressedSize / firstMedia.Duration;

                    return (long)(mediaSources.Sum(a => a.Duration) * bpm);
                }

                // With no media or a first file of zero duration, the rate cannot be computed, so
                // the plain sum is used to avoid dividing by zero.
                return mediaSources.Sum(a => a.CompressedSize);
            }
        }

        /// <summary>
        /// The totals are computed anew on every read and have no change events of their own, so
        /// callers must run this after the job list or the media sources change.
        /// </summary>
        public void UpdateTotalSizes()
        {
            ReportPropertyChanged("TotalSize");
            ReportPropertyChanged("TotalEstimatedOutputSize");
            ReportPropertyChanged("TotalDescription");
            ReportPropertyChanged("IsAddingJobsAdvertised");
        }

        /// <summary>
        /// After the base class sets up the job, merge mode is taken from the first active job:
        /// StartJob gives only the host job of a merge a non-null EmbeddedJobs list.
        /// </summary>
        protected override void Initialize(MediaContentJobVM jobViewModel, bool isNewJob)
        {
            base.Initialize(jobViewModel, isNewJob);

            var firstJob = ActiveJobsList.Select(a => a).FirstOrDefault();
            // An empty list or a first job without embedded jobs turns merging off.
            IsMergingFiles = firstJob != null && firstJob.EmbeddedJobs != null;

            UpdateTotalSizes();
        }
        /// <summary>
        /// Total number of files and Duration of all jobs 
        /// </summary>
        public string TotalDescription
        {
            get
            {
                // Fills the localized template with the job count, the total duration and the
                // total size, each formatted by its converter in the current culture.
                return string.Format(StringLoader.Load("idsTotalDescription"),
                    ActiveJobsList.Count,
                    new DurationToStringConverter().Convert(TotalDuration, typeof(string), null, CultureInfo.CurrentCulture), // Duration of all Jobs
                    new FileSizeToStringConverter().Convert(TotalSize, typeof(string), null, CultureInfo.CurrentCulture));
            }
        }  

        /// <summary>
        /// Total duration of all jobs
        /// </summary>
        public TimeSpan TotalDuration
        {
            get
            {
                // Only jobs with a media source are counted, and each source is read as a
                // PttFileItem for its Duration.
                var mediaSources =
                    ActiveJobsList.Where(a => a is MediaContentJobVM && (a as MediaContentJobVM).MediaSource != null)
                        .Select(a => (a as MediaContentJobVM).MediaSource as PttFileItem);

                // Duration is treated as milliseconds, since one millisecond is 10,000 TimeSpan
                // ticks; a total of 90,000 becomes 900,000,000 ticks, which is 90 seconds.
                return new TimeSpan(10000 * mediaSources.Sum(a => a.Duration));
            }
        }

        /// <summary>
        /// Type of recode job
        /// </summary>
        public RecodeJobType JobType
        {
            get;
            private set;
        }

        #region ctor

        /// <summary>
        /// Default ctor.
        /// </summary>
        /// <param name="jobType">Corresponding job type.</param>
        /// <param name="mediaType">MediaSourceType for <see cref="JobVMBase"/>-jobs.</param>
        /// <param name="viewModeName">resource string name which identifies the viewmode</param>
        public TranscodeFileJobListVM(RecodeJobType jobType, MediaSourceType mediaType, string viewModeName)
            : base(mediaType, viewModeName)
        {
            // The job type decides which stack items are created during import and which active
            // jobs StartJob checks.
            JobType = jobType;
        }

        #endregion

        /// <summary>
        /// function to import a file
        /// </summary>
        /// <param name="e">list of paths to recode</param>
        /// <param name="insertIndex">position to insert</param>
        public override void ImportItems(PathScanFinishedArgs e, int insertIndex)
        {
            // Clears the import limitations recorded by FileImportTask before a new batch starts;
            // the same call runs again once all tasks have finished.
            FileImportTask.ClearBlockedLimitations();
            ShowView();
            // Tells ThreadedImportOfMediaFiles that this batch already set its counters, so it
            // must not reset them.
            _newMediaImported = true;
            // A new import overrides an earlier Cancel.
            _cancelImport = false;

            if (_listOfTasks == null)
            {
                _listOfTasks = new List<FileImportTask>();
            }

            // If an import is still running, the new paths are added to the expected total, so
            // completion waits for both batches; for example 3 running plus 2 new paths gives 5.
            if (IsImporting)
            {
                _countOfTasks += e.FoundPaths.Length;
            }
            else
            {
                // Otherwise a fresh batch starts: the expected count is the new path count and the
                // finished tasks and failure lists from the last batch are dropped.
                _countOfTasks = e.FoundPaths.Length;
                _listOfTasks.Clear();
                _failedTasks = null;
                _unsupportAudioFormatTasks = null;
                _unknownAudioFormatTasks = null;
            }

            // The rest runs on a pool thread so the calling thread is not held by the sleep below.
            Task.Factory.StartNew(() =>
            {
                // Only the first batch of an import resets the progress state; a batch added while
                // importing joins the running count instead.
                if (!IsImporting)
                {
                    // This lock is shared by every instance, because the sync object is static.
                    lock (_importProgressVisibleSyncObject)
                    {
                        IsImporting = true;
                        ImportProgress = 0;
                        _finishedTasksCounter = 0;
                        // Progress text shows the number of the file being worked on and the
                        // total; with 4 tasks and none finished it reads 1 of 4, and with a count
                        // of 0 the total is shown as 1 to avoid showing 0 files.
                        var tasksCountInLog = _countOfTasks > 0 ? _countOfTasks : 1;
                        var finishedCounterInLog = _finishedTasksCounter < _countOfTasks ? _finishedTasksCounter + 1 : _countOfTasks;
                        ImportFilesText = string.Format(StringLoader.Load("idsImportingProgress"), finishedCounterInLog, tasksCountInLog);

                        if (_individualTaskProgressDictionary == null)
                        {
                            _individualTaskProgressDictionary = new Dictionary<string, double>();
                        }
                    }

                    // The worker waits one second before StartImport, but only on the first batch.
                    Thread.Sleep(1000);
                }

                // Job items are created for every batch, whether or not it was the first.
                StartImport(e, insertIndex);
            });
        }
        /// <summary>
        /// start import
        /// </summary>
        /// <param name="e">list of paths to recode</param>
        /// <param name="insertIndex">position to insert</param>
        private void StartImport(PathScanFinishedArgs e, int insertIndex)
        {
            // Job stack items are created on the dispatcher thread, through the helper.
            DispatcherHelper.BeginInvokeAccessAction(Dispatcher, () =>
            {
                //Check Importing Limitation
                int countofPath = e.FoundPaths.Length;
                // The limit only applies when it is switched on in the import options and the scan
                // found more paths than the allowed amount.
                if (Locator.Options.ImportOptions.LimitAmountOfImportingMediaFiles &&
                    e.FoundPaths.Length > Locator.Options.ImportOptions.AmountOfImportingFiles)
                {
                    bool bCancel = false;
                    // The user is asked synchronously on the dispatcher; any answer other than Yes
                    // sets bCancel, and Cancel is the default button.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        var str = string.Format(StringLoader.Load("idsLimitImportingFiles"),
                            e.FoundPaths.Length, Locator.Options.ImportOptions.AmountOfImportingFiles);
                        bCancel = !RecodeMessageBox.ShowYesNo(str,
                            StringLoader.Load("idsImportingMediaFiles"),
                            PredefinedButtonId.Cancel);
                    }));
                    // Declining keeps all paths beyond the limit out of this import; agreeing
                    // imports every path.
                    if (bCancel)
                    {
                        // Example: 50 paths with a limit of 20 imports 20, and the expected task
                        // count drops by 30 so the completion check can still be reached.
                        countofPath = Locator.Options.ImportOptions.AmountOfImportingFiles;
                        _countOfTasks -= e.FoundPaths.Length - countofPath;

                        // The progress text is rebuilt at once so it shows the reduced total.
                        var tasksCountInLog = _countOfTasks > 0 ? _countOfTasks : 1;
                        var finishedCounterInLog = _finishedTasksCounter < _countOfTasks ? _finishedTasksCounter + 1 : _countOfTasks;
                        ImportFilesText = string.Format(StringLoader.Load("idsImportingProgress"), finishedCounterInLog, tasksCountInLog);
                    }
                }

                int importedCount = 0;
                foreach (var p in e.FoundPaths)
                {
                    // Returning here ends the whole dispatcher action, so no path past the limit
                    // gets a stack item.
                    if (importedCount >= countofPath)//Cannot import more than limited count
                    {
                        return;
                    }
                    // A path counts toward the limit even when AddStackItem returns no job for it.
                    importedCount++;

                    Locator.Instance.SimpleLogger.WriteLine("Importing a file: " + p, true);

                    // A null job means no stack item was created for this path; it is skipped
                    // without any message.
                    var job = JobStack.AddStackItem(JobType, e.MediaType, e.DeleteSourceWhenNotNeeded);
                    if (job != null)
                    {
                        // Items start in the Importing state and take the path as their media
                        // source before the stack places them.
                        job.State = RecodeJobState.Importing;
                        job.Job.MediaSourcePath = p;
                        JobStack.EditStackItem(job, insertIndex);

                        // A real insert position moves forward after each item, so the paths land
                        // one after another in scan order; -1 is passed on unchanged for every
                        // path.
                        if (insertIndex != -1)
                        {
                            insertIndex++;
                        }
                    }
                }
            });
        }

        public override void ImportContainer(IRunnableJobContainer jobContainer)
        {
            // The container's global video quality becomes the list's overall quality before its
            // jobs are imported.
            _overallVideoQuality = jobContainer.GlobalVideoQuality;
            // Each container job is cast with as, so a job that is not a MediaContentJobVM is
            // passed on as null.
            ImportViewModels(jobContainer.Jobs.Select(o => o as MediaContentJobVM));
        }

        /// <summary>
        /// Registers each job with the base class on the calling thread, then starts media import
        /// for the same jobs on the thread pool.
        /// </summary>
        private void ImportViewModels(IEnumerable<MediaContentJobVM> jobViewModels)
        {
            // A fresh import overrides an earlier Cancel, so the worker does not stop at its
            // cancel check.
            _cancelImport = false;
            foreach (var vm in jobViewModels)
            {
                base.ImportViewModel(vm);
            }
            // The advertising flag depends on the job count, which has just changed.
            ReportPropertyChanged("IsAddingJobsAdvertised");

            ShowView();

            // The jobs are passed as the thread context; when they come from a deferred LINQ
            // query, that query runs again on the pool thread.
            ThreadPool.QueueUserWorkItem(ThreadedImportOfMediaFiles, jobViewModels);
        }

        public override void ImportViewModel(MediaContentJobVM jobViewModel)
        {
            // The job is imported together with the jobs GetLinkedJobs(true) returns for it.
            var jobViewModels = jobViewModel.GetLinkedJobs(true).Select(i => i as MediaContentJobVM);
            ImportViewModels(jobViewModels);
        }

        /// <summary>
        /// Pool thread body: imports media for each given job that has none yet, one FileImportTask
        /// per job.
        /// </summary>
        private void ThreadedImportOfMediaFiles(object threadContext)
        {
                var jobViewModels = threadContext as IEnumerable<MediaContentJobVM>;
                // A null context or an empty sequence ends the work without touching the
                // semaphore.
                if (jobViewModels == null || !jobViewModels.Any())
                {
                    return;
                }

                // Jobs that already have a media source need no import and are left out of the
                // task count.
                var importingJobs = jobViewModels
                        .Where(a => a.MediaSource == null)
                        .ToArray();
                if (importingJobs.Any())
                {
                    // The semaphore has ten slots, so at most ten of these workers run their
                    // import loop at once while the rest wait; the finally block returns the slot
                    // even on the early cancel return.
                    try
                    {
                        //Implement multi-thread importing
                        _importSemaphore.WaitOne();

                        // Workers that were waiting for a slot when Cancel ran stop here without
                        // creating tasks.
                        if (_cancelImport)
                        {
                            return;
                        }
                        // When ImportItems did not start this batch, the worker starts its own:
                        // the finished list and failure texts are cleared and the expected count
                        // becomes the number of jobs needing import.
                        if (!_newMediaImported)
                        {
                            if (_listOfTasks == null)
                            {
                                _listOfTasks = new List<FileImportTask>();
                            }
                            _listOfTasks.Clear();

                            _countOfTasks = importingJobs.Count();
                            _failedTasks = null;
                            _unsupportAudioFormatTasks = null;
                            _unknownAudioFormatTasks = null;
                        }

                        // If no count was set, the number of jobs in this call is shown as the
                        // total.
                        var tasksCountInLog = _countOfTasks > 0 ? _countOfTasks : importingJobs.Count();
                        var finishedCounterInLog = _finishedTasksCounter<_countOfTasks ? _finishedTasksCounter + 1 : _countOfTasks;
                        ImportFilesText = string.Format(StringLoader.Load("idsImportingProgress"), finishedCounterInLog, tasksCountInLog);

                        foreach (var job in importingJobs)
                        {
                            // Jobs are cast to TranscodeFileJobVM for the task; a job of another
                            // type is passed as null.
                            var task = new FileImportTask(1, job as TranscodeFileJobVM);

                            lock (_runningImportTasksSyncObject)
                            {
                                if (_currentlyRunningImportTasks == null)
                                {
                                    _currentlyRunningImportTasks = new List<FileImportTask>();
                                }

                                // The task goes into the running list before its handler is
                                // attached, because the handler drops events from tasks it cannot
                                // find there.
                                _currentlyRunningImportTasks.Add(task);
                            }
                            task.PropertyChanged += OnImporterPropertyChange;
                            // Tasks are started one after another from this loop while the
                            // semaphore slot is held.
                            task.StartBlocking();
                        }
                    }
                    finally
                    {
                        _importSemaphore.Release();
                    }
            }
        }        

        /// <summary>
        /// Handles task state and progress events, which may arrive on any thread; every change to
        /// the list's own state is posted to the dispatcher.
        /// </summary>
        private void OnImporterPropertyChange(object sender, PropertyChangedEventArgs e)
        {
            var task = sender as FileImportTask;

            lock (_runningImportTasksSyncObject)
            {
                // A task missing from the running list, for example after Cancel emptied it, is
                // unsubscribed and its event is ignored.
                if (!_currentlyRunningImportTasks.Contains(task))
                {
                    task.PropertyChanged -= OnImporterPropertyChange;
                    return;
                }
            }

            if (task != null)
            {
                if (e.PropertyName == "TaskState")
                {
                    // The five states below are the only ones that finish a task; other state
                    // changes are ignored.
                    switch (task.TaskState)
                    {
                        case TaskState.Done:
                        case TaskState.Failed:
                        case TaskState.Aborted:
                        case TaskState.DoneWithUnkwownAudioFormat:
                        case TaskState.DoneWithUnsupportAudioFormat:
                            this.Dispatcher.BeginInvoke(
                                new Action(
                                    () =>
                                    {
                                        // The finished counter goes up before the text is built,
                                        // so the text shows the number of the next file.
                                        _finishedTasksCounter++;
                                        var tasksCountInLog = _countOfTasks > 0 ? _countOfTasks : 1;
                                        var finishedCounterInLog = _finishedTasksCounter < _countOfTasks ? _finishedTasksCounter + 1 : _countOfTasks;
                                        ImportFilesText = string.Format(StringLoader.Load("idsImportingProgress"),
                                            finishedCounterInLog, tasksCountInLog);
                                        // The finished list never grows past the expected count,
                                        // and its size reaching that count is what marks the
                                        // import as complete.
                                        if (_listOfTasks != null && _listOfTasks.Count < _countOfTasks)
                                        {
                                            _listOfTasks.Add(task);
                                        }

                                        // A finished task sends no more events to this list.
                                        task.PropertyChanged -= OnImporterPropertyChange;

                                        lock (_runningImportTasksSyncObject)
                                        {
                                            if (_currentlyRunningImportTasks.Contains(task))
                                                _currentlyRunningImportTasks.Remove(task);
                                        }
                                        // A file whose audio format is unsupported is removed from
                                        // the job stack and its path is added to a
                                        // newline-separated list for the final message.
                                        if (task.TaskState == TaskState.DoneWithUnsupportAudioFormat)
                                        {
                                            JobStack.DeleteStackItem(task.JobViewModel, false, true);                                            
                                            _unsupportAudioFormatTasks = _unsupportAudioFormatTasks + "\n" + task.JobViewModel.Job.MediaSourcePath;
                                        }
                                        else if (task.TaskState == TaskState.DoneWithUnkwownAudioFormat)
                                        {
                                            JobStack.DeleteStackItem(task.JobViewModel, false, true);
                                            _unknownAudioFormatTasks = _unknownAudioFormatTasks + "\n" + task.JobViewModel.Job.MediaSourcePath;
                                        }
                                        else if (task.TaskState != TaskState.Done)
                                        {
                                            JobStack.DeleteStackItem(task.JobViewModel, false, true);
                                            _failedTasks = _failedTasks + "\n" + task.JobViewModel.Job.MediaSourcePath;

                                            if (task.JobViewModel != null && string.IsNullOrEmpty(task.JobViewModel.Job.UniqueMediaID))
                                            {
                                                JobStack.DeleteStackItem(task.JobViewModel, false, true);
                                            }
                                        }

                                        // When every expected task has finished, each non-empty
                                        // failure list is shown in its own message box, so one
                                        // batch shows at most three boxes.
                                        if (_listOfTasks != null && _listOfTasks.Count == _countOfTasks)
                                        {
                                            if (!string.IsNullOrEmpty(_failedTasks))
                                            {
                                                Ellemex.Framework.UXLibrary.MessageBox.Show(string.Format(StringLoader.Load("idsDlgFileImportFailedContent"), _failedTasks),
                                                StringLoader.Load("idsDlgCaptionFilesNotImported"));
                                            }

                                            if (!string.IsNullOrEmpty(_unsupportAudioFormatTasks))
                                            {
                                                Ellemex.Framework.UXLibrary.MessageBox.Show(StringLoader.Load("idsUnsupportedAudioFormat") + "      \n" + _unsupportAudioFormatTasks,
                                                StringLoader.Load("idsDlgCaptionFilesNotImported"));
                                            }

                                            if (!string.IsNullOrEmpty(_unknownAudioFormatTasks))
                                            {
                                                Ellemex.Framework.UXLibrary.MessageBox.Show(StringLoader.Load("idsUnknownAudioFormat") + "      \n" + _unknownAudioFormatTasks,
                                                StringLoader.Load("idsDlgCaptionFilesNotImported"));
                                            }
                                        }

                                        // All tasks done: clears the importing flag and per-batch
                                        // state so the next ImportItems starts a fresh batch; the
                                        // second test covers a null list with nothing expected.
                                        if ((_listOfTasks != null && _listOfTasks.Count == _countOfTasks) || ((_listOfTasks == null) && (_countOfTasks == 0)))//All tasks done
                                        {
                                            IsImporting = false;

                                            _finishedTasksCounter = 0;
                                            _newMediaImported = false;
                                            _individualTaskProgressDictionary = null;
                                            _listOfTasks = null;

                                            FileImportTask.ClearBlockedLimitations();
                                        }
                                        // Finished or removed jobs change the totals, so their
                                        // bindings are refreshed after every finished task.
                                        ReportPropertyChanged("TotalEstimatedOutputSize");
                                        ReportPropertyChanged("TotalDuration");
                                        ReportPropertyChanged("TotalDescription");
                                    }
                                    ));
                            break;
                    }
                }
                else if (e.PropertyName == "TaskProgress")
                {
                    // Overall progress: each task's progress is divided by the expected task
                    // count, stored under its TaskID and summed; with 4 tasks at 0.5 and 1.0, the
                    // total is 0.125 + 0.25 = 0.375.
                    this.Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        // The dictionary is recreated when it was dropped at the end of an import
                        // or by Cancel.
                        if (_individualTaskProgressDictionary == null)
                        {
                            _individualTaskProgressDictionary = new Dictionary<string, double>();
                        }
                        // A count of 0 or less is treated as 1 so the division never divides by
                        // zero.
                        var tasksCountInLog = _countOfTasks > 0 ? _countOfTasks : 1;//If _countOfTasks is error
                        // Each task keeps one entry, so repeated updates replace its share instead
                        // of adding up.
                        if (!_individualTaskProgressDictionary.ContainsKey(task.TaskID))
                        {
                            _individualTaskProgressDictionary.Add(task.TaskID, task.TaskProgress / tasksCountInLog);
                        }
                        else
                        {
                            _individualTaskProgressDictionary[task.TaskID] = task.TaskProgress / tasksCountInLog;
                        }
                        double totalProgress = 0;
                        foreach (var progress in _individualTaskProgressDictionary)
                        {
                            totalProgress += progress.Value;
                        }

                        // Stored shares keep the divisor in force when they were written, so after
                        // the expected count changes their sum can pass 1; the clamp keeps
                        // ImportProgress at 1 at most.
                        if (totalProgress > 1)
                        {
                            totalProgress = 1;
                        }

                        ImportProgress = totalProgress;
                    }));
                }
            }
        }

        #region Overrides

        /// <summary>
        /// Cancels editing and any running import; nothing is reset when the base class refuses to
        /// cancel.
        /// </summary>
        public override bool Cancel()
        {
            if (base.Cancel())
            {
                Uninitialize();
                OverlayIsActive = false;

                lock (_runningImportTasksSyncObject)
                {
                    // The flag is set under the same lock as the running list, so a task started
                    // afterwards cannot slip past the cancel.
                    _cancelImport = true;
                    if (_currentlyRunningImportTasks != null)
                    {
                        foreach (FileImportTask t in _currentlyRunningImportTasks)
                        {
                            // Each running task is aborted; clearing the list afterwards makes the
                            // handler ignore their later events.
                            t.Abort();
                        }

                        _currentlyRunningImportTasks.Clear();
                    }
                }

                // Every counter, list and failure text is reset, so no dialogs or progress from
                // the cancelled import carry over.
                ImportProgress = 0;
                IsImporting = false;
                _finishedTasksCounter = 0;
                _newMediaImported = false;
                _individualTaskProgressDictionary = null;
                _countOfTasks = 0;
                if (_listOfTasks != null)
                {
                    _listOfTasks.Clear();
                }
                _listOfTasks = null;

                _failedTasks = null;
                _unsupportAudioFormatTasks = null;
                _unknownAudioFormatTasks = null;
                
                // After a cancel, the home view is shown.
                Locator.Instance.MasterVM.TrySelectView("MainViewMode.Home");

                return true;
            }

            return false;
        }

        public override bool StartJob()
        {
            if (!base.StartJob())
            {
                return false;
            }

            // The license's limit on active transcode jobs is checked before any job is touched.
            if (!RespectMultipleJobsLimitation(LicenseLimitationId.TranscodeJobMaxActive))
            {
                return false;
            }

            // is there any job that cannot be started? Then go quit!
            foreach (MediaContentJobVM job in ActiveJobsList)
            {
                // Only jobs of this list's job type are checked; each must pass the codec license
                // check and CanStart, otherwise nothing is started.
                if (job.JobType.Equals(JobType))
                {
                    if (!job.CodecsAcceptedByLicense(true))
                    {
                        return false;
                    }

                    switch (job.CanStart())
                    {
                        // No shows a message about fields not set; Cancel returns without a
                        // message.
                        case RecodeCanStart.No:
                            RecodeMessageBox.ShowLocalized("idsDlgMessageNotAllFieldsSet", "idsDlgCaptionError");
                            return false;

                        case RecodeCanStart.Cancel:
                            return false;
                    }
                }
            }

            // Merging needs at least two jobs, so a single job runs unmerged.
            if (IsMergingFiles && ActiveJobsList.Count < 2)
            {
                IsMergingFiles = false;
            }

            // The first active job becomes the host when merging.
            var hostJob = ActiveJobsList.FirstOrDefault();

            // If the jobs already belonged to a container, that container is removed and its
            // position remembered so the new one takes its place.
            var prevJobContainer = ActiveJobsList.Where(i => i.JobContainer != null).Select(i => i.JobContainer).FirstOrDefault();
            int jobContainerIndex = -1;

            if (prevJobContainer != null)
            {
                jobContainerIndex = JobStack.Items.IndexOf(prevJobContainer);
                JobStack.RemoveContainer(prevJobContainer, true);
            }

            // When merging, the host job itself acts as the container; otherwise the stack creates
            // a new runnable container.
            IRunnableJobContainer jobContainer = IsMergingFiles ? hostJob : JobStack.CreateRunnableJobContainer();
            jobContainer.GlobalVideoQuality = OverallVideoQuality;

            foreach (JobVMBase job in ActiveJobsList)
            {
                Locator.Instance.SimpleLogger.WriteLine("Finish editing a job: " + EncodingJobsLog.GetJobInfo(job.Job), true);

                // Jobs are queued as Scheduled when the stack is running and as Stopped otherwise.
                job.State = JobStack.CurrentMode == JobStackMode.Running ? RecodeJobState.Scheduled : RecodeJobState.Stopped;
                // Earlier nesting is cleared first so each job's place is rebuilt from scratch.
                job.EmbeddedJobs = null;
                job.JobContainer = jobContainer;
                (job as MediaContentJobVM).SaveMediaSourceSelectionToJob();

                if (IsMergingFiles)
                {
                    // The host is the first job in the loop, so its new EmbeddedJobs list exists
                    // before the other jobs are added to it.
                    if (job == hostJob)
                    {
                        job.EmbeddedJobs = new List<JobVMBase>();
                    }
                    else
                    {
                        job.ParentJob = hostJob;
                        hostJob.EmbeddedJobs.Add(job);
                    }
                }
                else
                {
                    jobContainer.Jobs.Add(job);
                }
            }

            // The container goes back to the removed container's position, or to the end if there
            // was none.
            if (jobContainerIndex != -1)
            {
                JobStack.Items.Insert(jobContainerIndex, jobContainer);
            }
            else
            {
                JobStack.Items.Add(jobContainer);
            }

            // Without merging and with several jobs, every stack slot holding an active job
            // receives the next active job in list order, so the stack follows the list; slots 0,
            // 2 and 3 holding C, A and B become A, B and C.
            if (!IsMergingFiles && ActiveJobsList.Count > 1)
            {
                var jobViewModelEnumerator = ActiveJobsList.GetEnumerator();
                if (jobViewModelEnumerator != null)
                {
                    for (int i = 0; i < JobStack.Items.Count; i++)
                    {
                        if (ActiveJobsList.Contains(JobStack.Items[i]) && jobViewModelEnumerator.MoveNext())
                        {
                            JobStack.Items[i] = jobViewModelEnumerator.Current;
                        }
                    }
                }
            }

            // After the jobs are handed over, the editing state is torn down and the home view is
            // shown.
            Uninitialize();
            Locator.Instance.MasterVM.TrySelectView("MainViewMode.Home");

            return true;
        }
        #endregion

        protected override void Dispose(bool releaseManagedResources)
        {
            // The semaphore is disposed only once and only when managed resources are released,
            // but the base Dispose runs on every call.
            if (!_disposed)
            {
                if (releaseManagedResources)
                {
                    _importSemaphore.Dispose();
                }
            }

            _disposed = true;

            base.Dispose(releaseManagedResources);
        }

        protected override EditProfileDlg CreateEditProfileDialog()
        {
            // Builds an encoder for the current base profile; if none can be made, no dialog is
            // returned.
            IEncoder encoder = EncoderFactory.CreateEncoder(CurrentBaseProfileInfo, 1);

            if (encoder != null)
            {
                // The encoder gets the profile's properties before the dialog is created with the
                // profile, the current device and the media type.
                EncoderFactory.SetEncoderProperties(encoder, CurrentBaseProfileInfo, null, false);
                return new EditProfileDlg(
                    CurrentBaseProfileInfo,
                    CurrentDevice.RecodeDevice,
                    encoder,
                    MediaType,
                    null,
                    true);
            }

            return null;
        }
    }


}
