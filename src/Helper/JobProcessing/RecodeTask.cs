/*
 * Base of the steps a job runs one after the other (JobVMBase runs the list its GenerateTasksList gives).
 * A task owns a share of the job's progress (ProgressRange) and reports its own progress (TaskProgress,
 * 0..1) and its state: Start sets it going, and it ends in Done (or a DoneWith... result), Failed (with
 * ErrorMessage) or Aborted, either inside Start or later from a thread of its own (such a task is Running
 * when Start returns; one still Idle then counts as done).
 */
using System;

namespace Ellemex.Recode.Helper.JobProcessing
{
    public abstract class RecodeTask : NotifyPropertyBase, IDisposable
    {
        protected bool _isDisposed;
        private TaskState _taskState = TaskState.Idle;
        private double _taskProgress;
        private double _progressRange;
        private string _errorMessage = string.Empty;
        private string _description = string.Empty;

        protected RecodeTask(double progressRange)
        {
            _progressRange = progressRange;
        }

        public double ProgressRange
        {
            get { return _progressRange; }
            protected set { UpdateNotifyableProperty(ref _progressRange, value, "ProgressRange"); }
        }

        public TaskState TaskState
        {
            get { return _taskState; }
            set { UpdateNotifyableProperty(ref _taskState, value, "TaskState"); }
        }

        public double TaskProgress
        {
            get { return _taskProgress; }
            set { UpdateNotifyableProperty(ref _taskProgress, value, "TaskProgress"); }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { UpdateNotifyableProperty(ref _errorMessage, value, "ErrorMessage"); }
        }

        public string Description
        {
            get { return _description; }
            set { UpdateNotifyableProperty(ref _description, value, "Description"); }
        }

        public virtual bool CanPause
        {
            get { return false; }
        }

        /// <summary>
        /// A task with nothing to do is done at once.
        /// </summary>
        public virtual void Start()
        {
            TaskState = TaskState.Done;
        }

        public virtual void Stop()
        {
        }

        public virtual void Pause()
        {
        }

        public virtual void Resume()
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool releaseManagedResources)
        {
            _isDisposed = true;
        }
    }
}
