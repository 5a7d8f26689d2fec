/*
 * The job runner under every job view model. Start runs the tasks that GenerateTasksList yields one after
 * the other on a thread of its own: each task is started and awaited until it reports a final TaskState (a
 * task still Idle when its Start returns did its work inside Start). Progress is the sum of the ranges of
 * the finished tasks plus the running task's share. A failed task ends the job as Failed (with the task's
 * ErrorMessage), an aborted task or Stop as Cancelled, and the end of the list as Completed. RecodeJobStack
 * follows State and Progress through PropertyChanged to run its queue. A single job is also its own entry
 * of the stack (Jobs holds just this job) and can carry the jobs merged into it (EmbeddedJobs).
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Helper;
using Ellemex.Recode.Helper.JobProcessing;
using Ellemex.Recode.JobManager;

namespace Ellemex.Recode.ViewModels
{
    public abstract class JobVMBase : ViewModelBase, IRunnableJobContainer, IJob
    {
        /// <summary>
        /// One run of the task list; a run that was stopped or replaced by a newer one changes nothing any more.
        /// </summary>
        private sealed class Run
        {
            public volatile bool Stopped;
        }

        private readonly object _sync = new object();
        private Run _run;
        private RecodeJob _cachedJob;
        private RecodeJobState _state;
        private double _progress;
        private RecodeTask _currentTask;
        private string _errorMessage = string.Empty;
        private string _description = string.Empty;
        private string _extraDescription = string.Empty;
        private double _globalVideoQuality;
        private bool _isFirstActiveJob;
        private bool _isLastActiveJob;
        private ICommand _startCommand, _stopCommand, _restartCommand, _deleteCommand, _pauseCommand,
            _resumeCommand, _playCommand, _browseCommand, _editCommand;

        protected JobVMBase(RecodeJob job)
        {
            Job = job;
            _state = job.JobState;
            Jobs = new ObservableCollection<JobVMBase> { this };
            JobContainer = this;
            CacheJob();
        }

        public event Action ProfileHasChanged = delegate { };
        public event Action ProfileResetComplete = delegate { };

        public RecodeJob Job { get; private set; }

        public RecodeJobType JobType
        {
            get { return (RecodeJobType)Job.JobType; }
            protected set
            {
                Job.JobType = (int)value;
                ReportPropertyChanged("JobType");
            }
        }

        /// <summary>
        /// Also stored in the job. The job's settings are remembered for RestoreFromCache whenever the job is
        /// queued (Scheduled, Stopped, Waiting, Paused: on leaving the editor, or by the stack) or starts running.
        /// </summary>
        public RecodeJobState State
        {
            get { return _state; }
            set
            {
                if (_state == value)
                {
                    return;
                }
                _state = value;
                Job.JobState = value;
                if (IsQueued || value == RecodeJobState.Running)
                {
                    CacheJob();
                }
                ReportPropertyChanged("State");
                ReportPropertyChanged("CanPause");
            }
        }

        public double Progress
        {
            get { return _progress; }
            private set
            {
                if (_progress != value)
                {
                    _progress = value;
                    ReportPropertyChanged("Progress");
                }
            }
        }

        public RecodeTask CurrentTask
        {
            get { return _currentTask; }
            private set
            {
                _currentTask = value;
                ReportPropertyChanged("CurrentTask");
                ReportPropertyChanged("CanPause");
            }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            protected set
            {
                _errorMessage = value ?? string.Empty;
                ReportPropertyChanged("ErrorMessage");
            }
        }

        public bool IsDisposed { get; private set; }

        #region Job stack entry

        public ObservableCollection<JobVMBase> Jobs { get; private set; }

        /// <summary>
        /// The stack entry this job belongs to: the job itself, a group, or the job it is merged into.
        /// </summary>
        public IRunnableJobContainer JobContainer { get; set; }

        /// <summary>
        /// The jobs merged into this one (null when none); an embedded job points back through ParentJob.
        /// </summary>
        public List<JobVMBase> EmbeddedJobs { get; set; }

        public JobVMBase ParentJob { get; set; }

        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                ReportPropertyChanged("Description");
            }
        }

        /// <summary>
        /// The description of the task that is running.
        /// </summary>
        public string ExtraDescription
        {
            get { return _extraDescription; }
            set
            {
                _extraDescription = value;
                ReportPropertyChanged("ExtraDescription");
            }
        }

        public double GlobalVideoQuality
        {
            get { return _globalVideoQuality; }
            set
            {
                _globalVideoQuality = value;
                ReportPropertyChanged("GlobalVideoQuality");
            }
        }

        public bool IsFirstActiveJob
        {
            get { return _isFirstActiveJob; }
            set
            {
                _isFirstActiveJob = value;
                ReportPropertyChanged("IsFirstActiveJob");
            }
        }

        public bool IsLastActiveJob
        {
            get { return _isLastActiveJob; }
            set
            {
                _isLastActiveJob = value;
                ReportPropertyChanged("IsLastActiveJob");
            }
        }

        public bool CanPause
        {
            get
            {
                RecodeTask task = CurrentTask;
                return State == RecodeJobState.Running && task != null && task.CanPause;
            }
        }

        public ICommand StartCommand
        {
            get { return _startCommand ?? (_startCommand = new RelayCommand(p => StartThroughStack(), p => WaitsForStart)); }
        }

        /// <summary>
        /// Queued by a job list on leaving the editor (Scheduled, Stopped, Waiting, Paused), or by the stack.
        /// </summary>
        internal bool IsQueued
        {
            get
            {
                return State == RecodeJobState.Scheduled || State == RecodeJobState.Stopped || State == RecodeJobState.Waiting
                    || State == RecodeJobState.Paused;
            }
        }

        /// <summary>
        /// Waits for its own Start: not added to the stack (loaded, or a file job queued while the stack was
        /// idle) or a disc job queued while the stack was idle (Paused, never run).
        /// </summary>
        internal bool WaitsForStart
        {
            get { return State == RecodeJobState.NotAddedToStack || State == RecodeJobState.Paused; }
        }

        /// <summary>
        /// Starts the job through the stack, which starts a job that is not added to it.
        /// </summary>
        internal void StartThroughStack()
        {
            if (State == RecodeJobState.Paused)
            {
                State = RecodeJobState.NotAddedToStack;
            }
            JobStack.StartStackItem(this);
        }

        public ICommand StopCommand
        {
            get { return _stopCommand ?? (_stopCommand = new RelayCommand(p => Stop(true), p => State == RecodeJobState.Running || State == RecodeJobState.Suspended)); }
        }

        public ICommand RestartCommand
        {
            get
            {
                return _restartCommand ?? (_restartCommand = new RelayCommand(p => JobStack.RestartStackItem(this),
                    p => State == RecodeJobState.Failed || State == RecodeJobState.NotInitialized || State == RecodeJobState.Cancelled));
            }
        }

        public ICommand DeleteCommand
        {
            get { return _deleteCommand ?? (_deleteCommand = new RelayCommand(p => JobStack.DeleteStackItem(this))); }
        }

        public ICommand PauseCommand
        {
            get { return _pauseCommand ?? (_pauseCommand = new RelayCommand(p => Pause(), p => CanPause)); }
        }

        /// <summary>
        /// Resumes through the stack, which restarts the queue and resumes the paused task.
        /// </summary>
        public ICommand ResumeCommand
        {
            get { return _resumeCommand ?? (_resumeCommand = new RelayCommand(p => JobStack.StartQueuedJobs(this), p => State == RecodeJobState.Suspended)); }
        }

        public ICommand PlayCommand
        {
            get { return _playCommand ?? (_playCommand = new RelayCommand(p => OpenProducedFile(ProducedFile, false), p => ProducedFile != null)); }
        }

        public ICommand BrowseCommand
        {
            get { return _browseCommand ?? (_browseCommand = new RelayCommand(p => OpenProducedFile(ProducedFile, true), p => ProducedFile != null)); }
        }

        public ICommand EditCommand
        {
            get
            {
                return _editCommand ?? (_editCommand = new RelayCommand(p => JobStack.EditStackItem(this),
                    p => State != RecodeJobState.Running && State != RecodeJobState.Suspended));
            }
        }

        /// <summary>
        /// Asks (unless told not to, or the program is closing) and stops the job through the stack.
        /// </summary>
        public void Stop(bool askConfirmation)
        {
            JobStack.StopContainer(this, askConfirmation && !Locator.Instance.MasterVM.IsAppClosing);
        }

        /// <summary>
        /// The first existing file the completed job produced (null when none).
        /// </summary>
        internal string ProducedFile
        {
            get
            {
                return State != RecodeJobState.Completed || Job.ProducedFiles == null ? null
                    : Job.ProducedFiles.FirstOrDefault(f => File.Exists(f) || Directory.Exists(f));
            }
        }

        internal static void OpenProducedFile(string file, bool showInFolder)
        {
            if (file == null)
            {
                return;
            }
            if (showInFolder)
            {
                Process.Start("explorer.exe", string.Format("/select,\"{0}\"", file));
            }
            else
            {
                Process.Start(file);
            }
        }

        /// <summary>
        /// This job followed by the jobs merged into it (without this job when includeSelf is false).
        /// </summary>
        public IEnumerable<JobVMBase> GetLinkedJobs(bool includeSelf)
        {
            var jobs = new List<JobVMBase>();
            if (includeSelf)
            {
                jobs.Add(this);
            }
            if (EmbeddedJobs != null)
            {
                jobs.AddRange(EmbeddedJobs.Where(j => j != null && j != this));
            }
            return jobs;
        }

        #endregion

        #region Running

        /// <summary>
        /// The tasks that carry out the job, made one by one while the job runs; a null entry is skipped.
        /// </summary>
        public abstract IEnumerable<RecodeTask> GenerateTasksList();

        public virtual RecodeCanStart CanStart()
        {
            return IsDisposed ? RecodeCanStart.No : RecodeCanStart.Yes;
        }

        /// <summary>
        /// Sets the job Running and runs its tasks on a new thread; does nothing while a run is going on.
        /// </summary>
        public void Start()
        {
            Run run;
            lock (_sync)
            {
                if (IsDisposed || (_run != null && !_run.Stopped))
                {
                    return;
                }
                run = _run = new Run();
            }

            ErrorMessage = string.Empty;
            Progress = 0;
            State = RecodeJobState.Running;
            new Thread(() => RunTasks(run)) { IsBackground = true, Name = "Recode job" }.Start();
        }

        /// <summary>
        /// Stops the running task; the job then ends as Cancelled.
        /// </summary>
        public void Stop()
        {
            lock (_sync)
            {
                if (_run == null)
                {
                    return;
                }
                _run.Stopped = true;
            }
            RecodeTask task = CurrentTask;
            if (task != null)
            {
                task.Stop();
            }
        }

        /// <summary>
        /// Pauses the running task if it can pause; the job is then Suspended.
        /// </summary>
        public void Pause()
        {
            RecodeTask task = CurrentTask;
            if (State == RecodeJobState.Running && task != null && task.CanPause)
            {
                task.Pause();
                if (task.TaskState == TaskState.Paused)
                {
                    State = RecodeJobState.Suspended;
                }
            }
        }

        public void Resume()
        {
            RecodeTask task = CurrentTask;
            if (task != null && task.TaskState == TaskState.Paused)
            {
                task.Resume();
                State = RecodeJobState.Running;
            }
        }

        private bool IsCurrent(Run run)
        {
            lock (_sync)
            {
                return _run == run;
            }
        }

        private void RunTasks(Run run)
        {
            RecodeJobState result = RecodeJobState.Completed;
            string error = string.Empty;
            var done = new List<RecodeTask>();
            double finished = 0;
            IEnumerator<RecodeTask> tasks = null;
            try
            {
                tasks = GenerateTasksList().GetEnumerator();
                while (!run.Stopped && tasks.MoveNext())
                {
                    RecodeTask task = tasks.Current;
                    if (task == null)
                    {
                        continue;
                    }
                    done.Add(task);
                    TaskState outcome = RunTask(run, task, finished);
                    finished += task.ProgressRange;
                    if (outcome == TaskState.Failed)
                    {
                        result = RecodeJobState.Failed;
                        error = task.ErrorMessage;
                        break;
                    }
                    if (outcome == TaskState.Aborted)
                    {
                        result = RecodeJobState.Cancelled;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                result = RecodeJobState.Failed;
                error = ex.Message;
            }
            finally
            {
                if (tasks != null)
                {
                    tasks.Dispose();
                }
            }

            foreach (var task in done)
            {
                task.Dispose();
            }

            lock (_sync)
            {
                if (_run != run)
                {
                    return;
                }
                _run = null;
            }

            if (run.Stopped)
            {
                result = RecodeJobState.Cancelled;
            }
            CurrentTask = null;
            ExtraDescription = string.Empty;
            if (result == RecodeJobState.Completed)
            {
                Progress = 1;
            }
            ErrorMessage = error;
            State = result;
        }

        /// <summary>
        /// Starts the task and waits for its first final state.
        /// </summary>
        private TaskState RunTask(Run run, RecodeTask task, double finishedBefore)
        {
            var gate = new object();
            TaskState? outcome = null;
            Action<TaskState> finish = state =>
            {
                lock (gate)
                {
                    if (outcome == null)
                    {
                        outcome = state;
                        Monitor.PulseAll(gate);
                    }
                }
            };
            PropertyChangedEventHandler handler = (sender, e) =>
            {
                switch (e.PropertyName)
                {
                    case "TaskState":
                        TaskState state = task.TaskState;
                        if (IsFinal(state))
                        {
                            finish(state);
                        }
                        break;
                    case "TaskProgress":
                        if (IsCurrent(run))
                        {
                            Progress = Math.Min(1, finishedBefore + Math.Max(0, Math.Min(1, task.TaskProgress)) * task.ProgressRange);
                        }
                        break;
                    case "CanPause":
                        ReportPropertyChanged("CanPause");
                        break;
                }
            };

            task.PropertyChanged += handler;
            try
            {
                if (IsCurrent(run))
                {
                    CurrentTask = task;
                    ExtraDescription = task.Description;
                }
                task.Start();
                TaskState now = task.TaskState;
                if (now == TaskState.Idle)
                {
                    finish(TaskState.Done);
                }
                else if (IsFinal(now))
                {
                    finish(now);
                }
                lock (gate)
                {
                    while (outcome == null)
                    {
                        Monitor.Wait(gate);
                    }
                }
            }
            catch (Exception ex)
            {
                if (string.IsNullOrEmpty(task.ErrorMessage))
                {
                    task.ErrorMessage = ex.Message;
                }
                finish(TaskState.Failed);
            }
            finally
            {
                task.PropertyChanged -= handler;
            }
            return outcome.Value;
        }

        private static bool IsFinal(TaskState state)
        {
            return state == TaskState.Done || state == TaskState.Failed || state == TaskState.Aborted
                || state == TaskState.DoneWithUnkwownAudioFormat || state == TaskState.DoneWithUnsupportAudioFormat;
        }

        /// <summary>
        /// Removes what a stopped or failed run left behind: the output the job marked for clean-up.
        /// </summary>
        public virtual void CleanUp(bool removeTargetOutput)
        {
            string path = Job.CleanUpTargetPath;
            if (removeTargetOutput && !string.IsNullOrEmpty(path))
            {
                try
                {
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
                Job.CleanUpTargetPath = string.Empty;
            }
        }

        #endregion

        #region Settings cache and profile events

        private void CacheJob()
        {
            var copy = new RecodeJob();
            copy.CopyFrom(Job);
            _cachedJob = copy;
        }

        /// <summary>
        /// Gives the job back the settings it had when it last left the editor (or was loaded or created).
        /// </summary>
        public virtual void RestoreFromCache(bool reportPropertiesChange)
        {
            if (_cachedJob != null)
            {
                Job.CopyFrom(_cachedJob);
                Job.JobState = _state;
            }
            if (reportPropertiesChange)
            {
                ReportAllPropertiesChanged();
            }
        }

        protected virtual void OnCurrentProfileHasChanged()
        {
            ProfileHasChanged();
        }

        public void FireProfileResetCompleteEvent()
        {
            ProfileResetComplete();
        }

        /// <summary>
        /// Stores the thumbnail of the imported medium for the job list.
        /// </summary>
        protected void SetThumb()
        {
            var job = this as MediaContentJobVM;
            if (job != null && job.MediaSource != null)
            {
                ThumbnailCache.SetThumb(job);
            }
        }

        #endregion

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool releaseManagedResources)
        {
            if (IsDisposed)
            {
                return;
            }
            if (releaseManagedResources)
            {
                Stop();
            }
            IsDisposed = true;
        }
    }
}
