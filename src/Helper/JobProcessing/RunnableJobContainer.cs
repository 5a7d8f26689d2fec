// A group entry of the job stack: several job view models that are queued, edited, stopped and deleted
// together. Its state follows from the states of its jobs (a group that has finished some jobs and
// still has queued ones counts as running, so the stack goes on with it first); setting the state hands
// it to the jobs that are not completed. Its commands act through the job stack.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.ViewModels;

namespace Ellemex.Recode.Helper.JobProcessing
{
    /// <summary>
    /// The group keeps each of its jobs' PropertyChanged subscribed through OnJobsChanged. Any
    /// State or CanPause change of a job is raised again as the group's own. State is worked out
    /// anew from the job states on each read, in a fixed order of priority. The stored _state
    /// counts only when the group is empty or no rule settles it. Commands and Stop go through the
    /// job stack found via Locator, and Dispose undoes the subscriptions.
    /// </summary>
    public class RunnableJobContainer : NotifyPropertyBase, IRunnableJobContainer
    {
        /// <summary>
        /// Last state set on the group, read back only when there are no jobs or the job states fit
        /// none of the getter's rules.
        /// </summary>
        private RecodeJobState _state = RecodeJobState.NotInitialized;
        private string _description = string.Empty;
        private string _extraDescription = string.Empty;
        private double _globalVideoQuality;
        private bool _isDisposed;

        public RunnableJobContainer()
        {
            Jobs = new ObservableCollection<JobVMBase>();
            Jobs.CollectionChanged += OnJobsChanged;

            // Start is offered while any job still waits for its start.
            StartCommand = new RelayCommand(p => Start(), p => Jobs.Any(j => j.WaitsForStart));
            StopCommand = new RelayCommand(p => Stop(), p => State == RecodeJobState.Running || State == RecodeJobState.Suspended);
            // Restart is offered for a group that failed, was cancelled or is still only queued.
            RestartCommand = new RelayCommand(p => JobStack.RestartContainer(this),
                p => State == RecodeJobState.Failed || State == RecodeJobState.NotInitialized || State == RecodeJobState.Cancelled);
            DeleteCommand = new RelayCommand(p => JobStack.DeleteContainer(this));
            PauseCommand = new RelayCommand(p => Pause(), p => CanPause);
            ResumeCommand = new RelayCommand(p => Resume(), p => State == RecodeJobState.Suspended);
            PlayCommand = new RelayCommand(p => JobVMBase.OpenProducedFile(ProducedFile, false), p => ProducedFile != null);
            BrowseCommand = new RelayCommand(p => JobVMBase.OpenProducedFile(ProducedFile, true), p => ProducedFile != null);
            // Editing needs at least one job, and none of them may be running or paused.
            EditCommand = new RelayCommand(p => JobStack.EditContainer(this),
                p => Jobs.Any() && State != RecodeJobState.Running && State != RecodeJobState.Suspended);
        }

        public ICommand StartCommand { get; private set; }
        public ICommand StopCommand { get; private set; }
        public ICommand RestartCommand { get; private set; }
        public ICommand DeleteCommand { get; private set; }
        public ICommand PauseCommand { get; private set; }
        public ICommand ResumeCommand { get; private set; }
        public ICommand PlayCommand { get; private set; }
        public ICommand BrowseCommand { get; private set; }
        public ICommand EditCommand { get; private set; }

        public ObservableCollection<JobVMBase> Jobs { get; private set; }

        /// <summary>
        /// The jobs of the group (the stack stores a group by them).
        /// </summary>
        public List<JobVMBase> EmbeddedJobs
        {
            // A copy, so changing the returned list leaves the group alone.
            get { return Jobs.ToList(); }
            set
            {
                Jobs.Clear();
                // Each Add raises CollectionChanged, which subscribes that job; null leaves the
                // group empty.
                foreach (var job in value ?? new List<JobVMBase>())
                {
                    Jobs.Add(job);
                }
            }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                // Reported on every set, even when the value has not changed.
                _description = value;
                ReportPropertyChanged("Description");
            }
        }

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

        public RecodeJobState State
        {
            get
            {
                // Running beats everything and Suspended comes next. Then: [Completed, Failed]
                // gives Failed, [Completed, Cancelled] gives Cancelled, and [Completed,
                // NotInitialized] gives Running, so the stack carries on with this group.
                // [NotInitialized, NotInitialized] stays NotInitialized.
                var states = Jobs.Select(j => j.State).ToList();
                if (states.Count == 0)
                {
                    return _state;
                }
                if (states.Contains(RecodeJobState.Running))
                {
                    return RecodeJobState.Running;
                }
                if (states.Contains(RecodeJobState.Suspended))
                {
                    return RecodeJobState.Suspended;
                }
                if (states.All(s => s == RecodeJobState.Completed))
                {
                    return RecodeJobState.Completed;
                }
                if (states.All(s => s == RecodeJobState.Completed || s == RecodeJobState.Failed))
                {
                    return RecodeJobState.Failed;
                }
                if (states.Contains(RecodeJobState.Cancelled))
                {
                    return RecodeJobState.Cancelled;
                }
                if (states.Contains(RecodeJobState.NotInitialized))
                {
                    return states.Any(s => s == RecodeJobState.Completed || s == RecodeJobState.Failed) ? RecodeJobState.Running : RecodeJobState.NotInitialized;
                }
                // Any mix not caught above gives the shared state when all jobs agree, otherwise
                // the last state set on the group.
                return states.All(s => s == states[0]) ? states[0] : _state;
            }
            set
            {
                _state = value;
                // Completed jobs keep their state, so setting NotInitialized for a restart
                // requeues only the unfinished ones. The list is taken before any job changes.
                foreach (var job in Jobs.Where(j => j.State != RecodeJobState.Completed).ToList())
                {
                    job.State = value;
                }
                // Each job's own change already reports through OnJobPropertyChanged; this call
                // also covers an empty group.
                OnStateChanged();
            }
        }

        public bool CanPause
        {
            // True only while some running job can pause itself.
            get { return Jobs.Any(j => j.State == RecodeJobState.Running && j.CanPause); }
        }

        public void Pause()
        {
            // Only running jobs are paused; queued or finished ones stay as they are.
            foreach (var job in Jobs.Where(j => j.State == RecodeJobState.Running).ToList())
            {
                job.Pause();
            }
        }

        /// <summary>
        /// Asks (unless told not to, or the program is closing) and stops the jobs through the stack.
        /// </summary>
        public void Stop(bool askConfirmation = true)
        {
            // No confirmation is asked while the application is closing.
            JobStack.StopContainer(this, askConfirmation && !Locator.Instance.MasterVM.IsAppClosing);
        }

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            // Detaching the handlers stops the jobs from calling back into this container; a
            // second Dispose does nothing.
            Jobs.CollectionChanged -= OnJobsChanged;
            foreach (var job in Jobs)
            {
                job.PropertyChanged -= OnJobPropertyChanged;
            }
            _isDisposed = true;
        }

        private static RecodeJobStack JobStack
        {
            get { return Locator.Instance.MasterVM.JobStack; }
        }

        /// <summary>
        /// Queues the jobs that wait for their Start and starts the first of them.
        /// </summary>
        private void Start()
        {
            // With three waiting jobs, the second and third are set to NotInitialized so they stay
            // queued, and only the first is started through the stack.
            var jobs = Jobs.Where(j => j.WaitsForStart).ToList();
            if (jobs.Count == 0)
            {
                return;
            }
            foreach (var job in jobs.Skip(1))
            {
                job.State = RecodeJobState.NotInitialized;
            }
            jobs[0].StartThroughStack();
        }

        /// <summary>
        /// Resumes the paused job of the group through the stack, which also restarts the queue.
        /// </summary>
        private void Resume()
        {
            // Only the first paused job is handed to the stack.
            var job = Jobs.FirstOrDefault(j => j.State == RecodeJobState.Suspended);
            if (job != null)
            {
                JobStack.StartQueuedJobs(job);
            }
        }

        /// <summary>
        /// The first existing file produced by a completed job of the group.
        /// </summary>
        private string ProducedFile
        {
            get { return Jobs.Select(j => j.ProducedFile).FirstOrDefault(f => f != null); }
        }

        private void OnJobsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Handlers follow the collection: removed jobs are unsubscribed and added ones
            // subscribed, then the derived state is reported.
            if (e.OldItems != null)
            {
                foreach (JobVMBase job in e.OldItems)
                {
                    job.PropertyChanged -= OnJobPropertyChanged;
                }
            }
            if (e.NewItems != null)
            {
                foreach (JobVMBase job in e.NewItems)
                {
                    job.PropertyChanged += OnJobPropertyChanged;
                }
            }
            OnStateChanged();
        }

        private void OnJobPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A job's state change can change the group's state and CanPause, so both are reported
            // again through OnStateChanged.
            if (e.PropertyName == "State")
            {
                OnStateChanged();
            }
            else if (e.PropertyName == "CanPause")
            {
                ReportPropertyChanged("CanPause");
            }
        }

        private void OnStateChanged()
        {
            // The description is refreshed from the derived state. CanPause is reported together
            // with State because it also depends on the job states.
            this.UpdateDescription(State);
            ReportPropertyChanged("State");
            ReportPropertyChanged("CanPause");
        }
    }
}
