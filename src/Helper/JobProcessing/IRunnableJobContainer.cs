/*
 * Contract for a disposable, change-notifying container of jobs: ICommand objects for start, stop,
 * restart, delete, pause, resume, play, browse and edit, direct Pause and Stop calls, and settable
 * description, state and global video quality over an observable Jobs collection.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.JobManager;
using Ellemex.Recode.ViewModels;

namespace Ellemex.Recode.Helper.JobProcessing
{
    public interface IRunnableJobContainer : IEmbeddedJobs, IDisposable, INotifyPropertyChanged
    {
        ICommand StartCommand { get; }
        ICommand StopCommand { get; }
        ICommand RestartCommand { get; }
        ICommand DeleteCommand { get; }
        ICommand PauseCommand { get; }
        ICommand ResumeCommand { get; }
        ICommand PlayCommand { get; }
        ICommand BrowseCommand { get; }
        ICommand EditCommand { get; }

        void Pause();
        /// <summary>
        /// Callers that omit the argument pass askConfirmation as true; passing false selects the
        /// path without confirmation.
        /// </summary>
        void Stop(bool askConfirmation = true);

        string Description { get; set; }
        string ExtraDescription { get; set; }
        RecodeJobState State { get; set; }
        bool CanPause { get; }
        ObservableCollection<JobVMBase> Jobs { get; }
        double GlobalVideoQuality { get; set; }
    }
}
