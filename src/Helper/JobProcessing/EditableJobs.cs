// The jobs currently open in a job list view for editing (RecodeJobStack.ActiveJobs); the stack does not
// run them meanwhile. A job leaves the list when its editing is finished (the list view sets it to
// Scheduled or Stopped, the disc lists Waiting or Paused; a job that already was in one of these states
// is Idle while edited) or when the editing is cancelled: RestoreFromCache then removes the jobs that
// were new and gives the others back their stored settings and their state from before the editing.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.ViewModels;

namespace Ellemex.Recode.Helper.JobProcessing
{
    public class EditableJobs
    {
        private class EditEntry
        {
            public bool WasNew;
            public RecodeJobState State;
        }

        private readonly Dictionary<JobVMBase, EditEntry> _entries = new Dictionary<JobVMBase, EditEntry>();

        public EditableJobs()
        {
            Items = new ObservableCollection<JobVMBase>();
        }

        public ObservableCollection<JobVMBase> Items { get; private set; }

        /// <summary>
        /// Adds a job at the given position (at the end for -1 or a position out of range).
        /// </summary>
        public void Add(JobVMBase job, int insertIndex = -1)
        {
            if (job == null || Items.Contains(job))
            {
                return;
            }

            _entries[job] = new EditEntry { WasNew = string.IsNullOrEmpty(job.Job.UniqueMediaID), State = job.State };
            if (job.IsQueued)
            {
                // Under editing, as the disc lists put their new jobs, so that queueing it again is a change.
                job.State = RecodeJobState.Idle;
            }
            job.PropertyChanged += OnJobPropertyChanged;
            if (insertIndex >= 0 && insertIndex <= Items.Count)
            {
                Items.Insert(insertIndex, job);
            }
            else
            {
                Items.Add(job);
            }
        }

        public void Remove(JobVMBase job)
        {
            if (job != null && Items.Remove(job))
            {
                job.PropertyChanged -= OnJobPropertyChanged;
                _entries.Remove(job);
            }
        }

        public bool Contains(JobVMBase job)
        {
            return Items.Contains(job);
        }

        /// <summary>
        /// Ends the editing without keeping it: new jobs leave the job stack, edited jobs are restored.
        /// </summary>
        public void RestoreFromCache(bool reportPropertiesChange)
        {
            var jobStack = Locator.Instance.MasterVM.JobStack;
            foreach (var job in Items.ToList())
            {
                EditEntry entry = _entries[job];
                Remove(job);
                if (entry.WasNew)
                {
                    jobStack.DeleteStackItem(job, false, false);
                }
                else
                {
                    job.RestoreFromCache(reportPropertiesChange);
                    job.State = entry.State;
                }
            }
            jobStack.Save();
        }

        private void OnJobPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var job = sender as JobVMBase;
            if (e.PropertyName == "State" && job != null && job.IsQueued)
            {
                // Queued: the list view sets the states while it walks through Items.
                job.Dispatcher.BeginInvoke(new Action(() => Remove(job)));
            }
        }
    }
}
