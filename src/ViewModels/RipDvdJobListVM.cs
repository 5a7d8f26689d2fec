/*
 * View model for the job list that rips DVDs, extending the shared disc job list with target
 * selection and DVD import. ImportViewModel starts a DVDImportTask for a job that has no media
 * source yet. OnImporterPropertyChange turns the task's state, analysis and progress notifications
 * into overlay, message and navigation changes, pushing UI work onto the dispatcher. The targets
 * offered come from the master profile's supported target types. The selected target is kept in
 * three places: the current base profile, the last-used options, and the CurrentTarget item. A
 * profile change rebuilds the targets, refreshes the job's media sources and makes sure some video
 * is enabled.
 */
using Ellemex.License;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.CommonContracts.Encoding;
using Ellemex.Recode.Dialogs;
using Ellemex.Recode.Encoding;
using Ellemex.Recode.Helper;
using Ellemex.Recode.Helper.JobProcessing;
using Ellemex.Recode.JobManager;
using Ellemex.Recode.Resources;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Ellemex.Recode.ViewModels
{
    /// <summary>
    /// Job List ViewModel for DISC jobs
    /// </summary>
    public sealed class RipDvdJobListVM : RipDiscJobListVM
    {
#region Construction

        /// <summary>
        /// Registers this list for disc sources, disc ripping jobs and the disc ripping view mode.
        /// </summary>
        public RipDvdJobListVM()
            : base(MediaSourceType.Disc, RecodeJobType.DiscRippingJob, "MainViewMode.DiscRippingJobs")
        {
            Title = StringLoader.Load("idsCreateDiscJobTitle");
        }
#endregion



        public override OutputSizeTypes CurrentQuality
        {
            get
            {
                return base.CurrentQuality;
            }
            set
            {
                // The base value is set first. The advanced quality section is asked to expand
                // only when the profile's resulting output size type is DVD high quality and a job
                // is loaded.
                base.CurrentQuality = value;

                if (JobViewModel != null && CurrentBaseProfileInfo.OutputSizeTypeID.ID == OutputSizeTypes.OsDVDHighQuality)
                {
                    (JobViewModel as RipDvdJobVM).FireExpandAdvancedQualitySettingsEvent();
                }
            }
        }

        /// <summary>
        /// Initialize the job settings.
        /// </summary>
        /// <param name="jobViewModel"></param>
        /// <param name="isNewJob"></param>
        protected override void Initialize(MediaContentJobVM jobViewModel, bool isNewJob)
        {
            // For a new rip job, the copy count, recorder speed, recorder and target type are
            // seeded from the last-used disc ripping options. For an existing job, its target is
            // copied into this list, which also stores it as the last-used target. The base
            // initialization runs only after these settings are in place.
            var ripDvdVM = jobViewModel as RipDvdJobVM;

            if (ripDvdVM != null)
            {
                if (isNewJob)
                {
                    // Initialize job-specific settings
                    jobViewModel.Job.Copies = 1;
                    jobViewModel.Job.RecorderSpeed = (int)Locator.Options.DiscRipping.LastSelectedBurnSpeed;
                    jobViewModel.Job.RecoderID = Locator.Options.DiscRipping.LastSelectedRecorder;
                    jobViewModel.Job.BaseProfile.TargetTypeID.ID = Locator.Options.DiscRipping.LastSelectedTargetType;
                }
                else
                {
                    CurrentTargetID = ripDvdVM.CurrentTargetID;
                }
            }

            base.Initialize(jobViewModel, isNewJob);
        }

        /// <summary>
        /// Starts the Import of a disc
        /// </summary>
        /// <param name="paths"></param>
        /// <param name="insertIndex"></param>
        public override void StartImport(string[] paths, int insertIndex)
        {
            // Disc imports are counted against the DVD/BD burn license limitation.
            ImportMedia(paths, LicenseLimitationId.MMO_JOB_MANAGER_DVD_BD_BURN, MediaSourceType.Disc, insertIndex);
        }

        /// <summary>
        /// The progress text is reset before the base import so the view never shows stale
        /// progress. A DVDImportTask is started only when the job has no media source yet. The
        /// handler is attached before Start so that no early state change is missed.
        /// </summary>
        public override void ImportViewModel(MediaContentJobVM jobViewModel)
        {
            // Reset the UI
            ImportProgress = 0;
            ImportFilesText = StringLoader.Load("idsImportingTask");

            // Make sure the job is what we think it is
            base.ImportViewModel(jobViewModel);
            JobViewModel = jobViewModel as RipDvdJobVM;
            // And then show
            ShowView();

            // Start the task
            if (jobViewModel != null && jobViewModel.MediaSource == null)
            {
                _importer = new DVDImportTask(1, JobViewModel as RipDvdJobVM);
                _importer.PropertyChanged += OnImporterPropertyChange;
                _importer.Start();

            }
        }

        /// <summary>
        /// Terminal task states queue their cleanup on the dispatcher, but IsImporting is cleared
        /// at once on the thread that raised the event, before the queued work runs.
        /// IsAnalysisRunning toggles the overlay, and TaskProgress is copied straight into
        /// ImportProgress.
        /// </summary>
        private void OnImporterPropertyChange(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var dvdImporter = sender as DVDImportTask;
            if (dvdImporter != null)
            {

                if (e.PropertyName == "TaskState")
                {
                    switch (dvdImporter.TaskState)
                    {
                        case TaskState.Done:
                        case TaskState.Failed:
                        case TaskState.Aborted:
                        case TaskState.DoneWithUnkwownAudioFormat:
                        case TaskState.DoneWithUnsupportAudioFormat:

                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                OverlayIsActive = false;
                                OverlayType = string.Empty;

                                // Cleanup and messages run only while _importer is still set. A
                                // queued run that finds it already cleared does nothing more. The
                                // handler is detached before the field is cleared under the lock.
                                if (_importer != null)
                                {
                                    _importer.PropertyChanged -= OnImporterPropertyChange;
                                    lock (_importerLockObject)
                                    {
                                        _importer = null;
                                    }

                                    // Both audio-format outcomes show an error with the source
                                    // path, delete the job and return to Home. A plain Done leaves
                                    // the job in place and stays on this view.
                                    if (dvdImporter.TaskState == TaskState.DoneWithUnsupportAudioFormat)
                                    {
                                        RecodeMessageBox.Show(StringLoader.Load("idsUnsupportedAudioFormat") + "      \n" + dvdImporter.SourcePath, StringLoader.Load("idsDlgCaptionError"), null);

                                        JobStack.DeleteStackItem(dvdImporter.JobViewModel, false, true);
                                        OverlayIsActive = false;
                                        Locator.Instance.MasterVM.TrySelectView("MainViewMode.Home");
                                    }
                                    else if (dvdImporter.TaskState == TaskState.DoneWithUnkwownAudioFormat)
                                    {
                                        RecodeMessageBox.Show(StringLoader.Load("idsUnknownAudioFormat") + "      \n" + dvdImporter.SourcePath, StringLoader.Load("idsDlgCaptionError"), null);
    
                                        JobStack.DeleteStackItem(dvdImporter.JobViewModel, false, true);
                                        OverlayIsActive = false;
                                        Locator.Instance.MasterVM.TrySelectView("MainViewMode.Home");
                                    }
                                    else if (dvdImporter.TaskState != TaskState.Done)
                                    {
                                        // An aborted import deletes the job without a message. A
                                        // failed import shows the task's own error message, or a
                                        // generic one when that is empty, before deleting.
                                        if (dvdImporter.TaskState == TaskState.Aborted)
                                        {
                                            JobStack.DeleteStackItem(dvdImporter.JobViewModel, false, true);
                                        }
                                        else
                                        {
                                            if (!string.IsNullOrEmpty(dvdImporter.ErrorMessage))
                                            {
                                                RecodeMessageBox.ShowLocalized(dvdImporter.ErrorMessage, "idsDlgCaptionError", null);
                                            }
                                            else
                                            {
                                                RecodeMessageBox.ShowLocalized("idsDlgMessageDVDImportFailed", "idsDlgCaptionError", null);
                                            }
                                            JobStack.DeleteStackItem(dvdImporter.JobViewModel, false, true);
                                        }
                                        OverlayIsActive = false;
                                        Locator.Instance.MasterVM.TrySelectView("MainViewMode.Home");
                                    }
                                }
                            }));

                            IsImporting = false;
                            break;

                    }
                }
                else if(e.PropertyName == "IsAnalysisRunning")
                {
                    // The overlay is shown for as long as the analysis runs. IsImporting is
                    // re-announced so that bindings re-read it.
                    Dispatcher.BeginInvoke(new Action(() =>
                        {
                            if (dvdImporter.IsAnalysisRunning)
                            {
                                OverlayIsActive = true;
                                var discPath = dvdImporter.JobViewModel.Job.MediaSourcePath;
                                // The trailing folder name and its separator are cut off:
                                // "D:\VIDEO_TS" is 11 characters, and Remove(11 - 8 - 1) leaves
                                // "D:".
                                if (discPath.EndsWith("VIDEO_TS"))
                                {
                                    discPath = discPath.Remove(discPath.Length - "VIDEO_TS".Length - 1);
                                }
                                ReportPropertyChanged("IsImporting");
                            }
                            else
                            {
                                OverlayIsActive = false;
                            }
                        }
                    ));
                }
                else if (e.PropertyName == "TaskProgress" && dvdImporter != null)
                {
                    ImportProgress = dvdImporter.TaskProgress;
                }
            }
        }


        /// <summary>
        /// Method called when application is about to be closed.
        /// </summary>
        public override void OnAppClosing()
        {
            // The base closing logic runs first. A running import is then cancelled through
            // Cancel.
            base.OnAppClosing();

            if (IsImporting)
            {
                Cancel();
            }
        }

        public override bool CanClose()
        {
            // Closing is never blocked by this list.
            return true;
        }

#region Job List commands

        /// <summary>
        /// This method is activated if the user clicks on the cancel button while the job is being edited.
        /// </summary>
        /// <returns></returns>
        public override bool Cancel()
        {
            // Nothing is torn down unless the base cancel succeeds; the base result is what gets
            // returned. When it does, the importer is stopped, state is uninitialized, the overlay
            // is hidden and the view returns to Home. The last step is skipped while the job stack
            // is terminating.
            if (base.Cancel())
            {
                if (_importer != null)
                {
                    _importer.Stop();
                }
                Uninitialize();
                OverlayIsActive = false;
                if (JobStack.CurrentMode != JobStackMode.Terminating)
                {
                    // no need to switch view if we are in terminating mode
                    Locator.Instance.MasterVM.TrySelectView("MainViewMode.Home");
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Starts execution of current rip-to-disc job
        /// </summary>
        /// <returns></returns>
        public override bool StartJob()
        {
            // The job is refused when the license limit on concurrent DVD/BD burn jobs would be
            // exceeded.
            if (RespectMultipleJobsLimitation(LicenseLimitationId.MMO_JOB_MANAGER_DVD_BD_BURN) == false)
            {
                return false;
            }

            return base.StartJob();
        }
#endregion

#region RipDvd-specific properties exposed in View

        private List<Target> _allTargets = new List<Target>();
        /// <summary>
        /// List of targets supported by given profile and its Master profile (which is set to max possible capability)
        /// </summary>
        public System.Collections.Generic.ICollection<Target> AllTargets
        {
            get { return _allTargets; }
        }

        /// <summary>
        /// A new list is built from the master profile's supported target IDs and replaces the old
        /// one before AllTargets is raised. The last-used target type is selected when it is
        /// supported; otherwise the first target is chosen, or null when the list is empty.
        /// </summary>
        private void ResetTargetsAndModes()
        {
            // Fill up targets (but do not refill QualitySettings, because it is set according to target's imposed restrictions)
            List<Target> allTargets = new List<Target>();

            foreach (var targetID in CurrentMasterProfileInfo.TargetTypeID.SupportedIDs)
            {
                allTargets.Add(new Target(targetID));
            }

            _allTargets = allTargets;

            // choose similar targeType as previous profile or first one if previous profile do not support the target type
            var targetType = Locator.Options.DiscRipping.LastSelectedTargetType;
            if (CurrentMasterProfileInfo.TargetTypeID.SupportedIDs.Contains(targetType))
            {
                // This search always finds a match, because the list was built from the same IDs
                // that Contains just checked.
                foreach (var item in _allTargets)
                {
                    if (item.ID == targetType)
                    {
                        CurrentTarget = item;
                        break;
                    }
                }
            }
            else if (_allTargets.Count > 0)
            {
                CurrentTarget = _allTargets[0];
            }
            else
            {
                CurrentTarget = null;
            }
            ReportPropertyChanged("AllTargets");
        }

        private Target _currentTarget = null;
        /// <summary>
        /// Current target for disc job
        /// </summary>
        public Target CurrentTarget
        {
            get { return _currentTarget; }
            set
            {
                // Only a real change does anything. A non-null target whose ID differs from the
                // profile's writes that ID inside a NestedUpdater. A null target leaves the
                // profile's target type unchanged.
                if (value != _currentTarget)
                {
                    _currentTarget = value;
                    if (value != null && CurrentTargetID != value.ID)
                    {
                        using (new NestedUpdater(this))
                        {
                            CurrentTargetID = value.ID;
                        }
                    }
                    ReportPropertyChanged("CurrentTarget");
                    ReportPropertyChanged("CurrentTargetID");
                }
            }
        }

        /// <summary>
        /// Current target type for disc job
        /// </summary>
        public Ellemex.Recode.CommonContracts.Encoding.TargetType CurrentTargetID
        {
            get
            {
                return CurrentBaseProfileInfo.TargetTypeID.ID;
            }
            // The value is written to the current base profile and saved as the last-used target
            // type; _currentTarget is not changed here. For DISC, when burning is available but no
            // recorder is, the burn-rights dialog is queued to open modally over the main window.
            set
            {
                RipDvdJobVM jobVM = JobViewModel as RipDvdJobVM;
                CurrentBaseProfileInfo.TargetTypeID.ID = value;
                Locator.Options.DiscRipping.LastSelectedTargetType = value;
                if (value == TargetType.DISC)
                {
                    // handle BD-ROM only pc case
                    if (jobVM != null && jobVM.IsBurnToDiscAvailable && !jobVM.IsRecorderAvailable)
                        this.Dispatcher.BeginInvoke(new Action(() => {

                          Window dlg = new BurnRightsAccessDlg();
                          dlg.Owner = Application.Current.MainWindow;
                          dlg.ShowDialog();  
                        }));
                }
                ReportPropertyChanged("CurrentTargetID");
                ReportPropertyChanged("CurrentTargetPath");
                ReportPropertyChanged("CurrentTarget");

                using (new NestedUpdater(this))
                {
                }
            }
            
        }

        /// <summary>
        /// Report whether the encoding output target format is DVD.
        /// </summary>
        public bool OutputIsDVD
        {
            // This is false when no profile is set.
            get { return CurrentBaseProfileInfo != null && CurrentBaseProfileInfo.VideoFormatID.ID == VideoEncoding.AvCodecDVD; }
        }

#endregion

        /// <summary>
        /// Targets are rebuilt before the job view models are updated, so the encoders see the new
        /// target. The ripping and shrinking sources are then refreshed recursively, each only when
        /// present.
        /// </summary>
        protected override void OnProfileChanged()
        {
            base.OnProfileChanged();

            ResetTargetsAndModes();

            if (JobViewModel != null)
            {
                // Update underlying encoders and update ripping media source structure after profile change
                UpdateJobViewModels(true);
                var ripDvdJobVM = (RipDvdJobVM)JobViewModel;
                if (ripDvdJobVM.RippingMediaSource != null)
                {
                    ripDvdJobVM.RippingMediaSource.Update(recursive: true);
                }
                if (ripDvdJobVM.ShrinkingMediaSource != null)
                {
                    ripDvdJobVM.ShrinkingMediaSource.Update(recursive: true);
                }

                // If no video streams are present, enable main movies
                if ((ripDvdJobVM.MediaSource != null) && !ripDvdJobVM.IsAudioOnlyProfile)
                {
                    // This looks at every descendant of the media source, not only its direct
                    // children, and counts only enabled video streams.
                    var anyVideoStreamPresent =
                        (from i in ripDvdJobVM.MediaSource.Descendants()
                        where i is IVideoStream
                        where i.Enabled
                        select i).Any();

                    if (anyVideoStreamPresent == false)
                    {
                        // Nothing found: enable main movies
                        var ptt = (PttDvdMediaSource)ripDvdJobVM.MediaSource;
                        ptt.MainMovies.Enabled = true;
                        ptt.Update(recursive: true);
                    }
                }
            }

            // OutputIsDVD depends on the profile's video format, so it is re-announced after every
            // profile change.
            ReportPropertyChanged("OutputIsDVD");
        }

        public bool DisablePreviewChecked
        {
            // The value lives in the shared view preferences, not on this view model, and no
            // change notification is raised from here.
            get { return Locator.Options.ViewPrefs.DisablePreviewChecked; }
            set
            {
                Locator.Options.ViewPrefs.DisablePreviewChecked = value;
            }
        }

#region IQualityEstimator

        public void OnQualityChanged(RipDvdJobVM jobVM)
        {
            // The overall quality follows the job's current video quality only when the output is
            // not DVD.
            if (jobVM != null && !OutputIsDVD)
            {
                _overallVideoQuality = jobVM.CurrentVideoQuality;
                ReportPropertyChanged("OverallVideoQuality");
            }
        }
#endregion

        /// <summary>
        /// Set by ImportViewModel and cleared by the queued cleanup; the lock object below guards
        /// that clearing.
        /// </summary>
        private DVDImportTask _importer;
        private object _importerLockObject = new object();
    }
}
