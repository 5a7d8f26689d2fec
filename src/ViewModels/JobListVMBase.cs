/*
 * Holds the device, profile, target folder, quality, split, fit-to-target and hardware
 * acceleration choices that every active job in the list shares, and pushes them into each
 * MediaContentJobVM in JobStack.ActiveJobs. Jobs arrive through ImportMedia, whose threaded path
 * scan hands its results back on the dispatcher to the abstract ImportItems, or through
 * ImportViewModel; the first job imported runs Initialize to seed the shared settings, and later
 * jobs only receive them. State gates the flow: CustomUpdateJobViewModels touches jobs only once
 * State is Initialized and a profile is selected, and the CurrentProfile setter copies profile
 * values only while Initialized or ImportingNewJob. Changes are grouped in NestedUpdater scopes,
 * and the UpdateReferenceCounter setter runs OnProfileReset, which reapplies everything to all
 * jobs, whenever the counter is set to zero.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using System.Windows.Shell;
using System.Windows.Threading;
using Ellemex.License;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.CommonContracts.Encoding;
using Ellemex.Recode.Dialogs;
using Ellemex.Recode.Encoding;
using Ellemex.Recode.Encoding.PTT;
using Ellemex.Recode.Encoding.PTT.Helpers;
using Ellemex.Recode.Helper;
using Ellemex.Recode.Helper.JobProcessing;
using Ellemex.Recode.JobManager;
using Ellemex.Recode.Resources;

namespace Ellemex.Recode.ViewModels
{

    /// <summary>
    /// Abstract jobList base class used as a base class for a jobs list
    /// </summary>
    public abstract class JobListVMBase : MainVMBase, INestedUpdate, IDataErrorInfo
    {
        #region construction

        /// <summary>
        /// Builds the device list right away for the given media type, using the job manager shared
        /// through JobStack, so AllDevices is ready before the first import.
        /// </summary>
        public JobListVMBase(MediaSourceType mediaType, string viewModeName)
        {
            MediaType = mediaType;
            JobManager = JobStack.JobManager;
            _viewModeName = viewModeName;
            AllDevices = RecodeDeviceSelector.CreateDeviceListForMediaType(MediaType, JobManager);
            ReportPropertyChanged("AllDevices");
        }

        /// <summary>
        /// Seeds the shared settings from the first imported job. A nonzero _overallVideoQuality
        /// wins over the job's profile; zero means "not set yet", so the profile's value is taken
        /// instead. For example, with _overallVideoQuality 0 and a profile quality of 75,
        /// OverallVideoQuality becomes 75.
        /// </summary>
        protected virtual void Initialize(MediaContentJobVM jobViewModel, bool isNewJob)
        {
            CurrentBaseProfileInfo.CopyFrom(jobViewModel.CurrentBaseProfileInfo, true, false);
            CurrentMasterProfileInfo = RecodeJobManager.GetMasterProfile(jobViewModel.CurrentBaseProfileInfo);
            if (_overallVideoQuality != 0)
            {
                CurrentBaseProfileInfo.VideoQuality = _overallVideoQuality;
            }
            else
            {
                _overallVideoQuality = CurrentBaseProfileInfo.VideoQuality;
                ReportPropertyChanged("OverallVideoQuality");
            }

            // A new job gets the media type's default device and the output folder from the
            // options. A loaded job gets the device whose GUID matches its saved device and the
            // folder of its saved target file. FirstOrDefault leaves CurrentDevice null when no
            // device matches.
            if (isNewJob)
            {
                CurrentDevice = AllDevices.Where(i => i.RecodeDevice.GUID == RecodeDeviceSelector.GetDefaultDevice(JobManager, jobViewModel.Job.MediaType).GUID).FirstOrDefault();
                CurrentTargetPath = DefaultPaths.AddTrailingSlash(Locator.Options.Pathes.OutputPath);
            }
            else
            {
                CurrentDevice = AllDevices.Where(i => i.RecodeDevice.GUID == jobViewModel.CurrentDevice.GUID).FirstOrDefault();
                CurrentTargetPath = DefaultPaths.AddTrailingSlash(Path.GetDirectoryName(jobViewModel.CurrentTargetPath));
                // Marking the loaded profile as available keeps ResetProfiles from adding an extra
                // "Unavailable" copy of it to the device's profile list.
                if (!CurrentBaseProfileInfo.IsAvailable)
                    CurrentBaseProfileInfo.IsAvailable = true;
            }

            // HWA settings are normalized before ResetProfiles picks a profile. While State is
            // ImportingNewJob, the CurrentProfile setter reached from ResetProfiles copies the
            // chosen profile into CurrentBaseProfileInfo; while LoadingExistingJob it leaves the
            // loaded settings untouched.
            UpdateHWAProperties();
            
            ResetProfiles();
            // Any output size type other than FitToTarget falls back to NotSet, which
            // IsManualSetQuality reads as manual quality.
            if (CurrentBaseProfileInfo.OutputSizeTypeID.ID != OutputSizeTypes.FitToTarget)
            {
                CurrentBaseProfileInfo.OutputSizeTypeID.ID = OutputSizeTypes.NotSet;
            }
            // When reached from ImportViewModel, State is not Initialized yet, so this call does
            // not loop over the jobs; ImportViewModel updates the job afterwards.
            UpdateJobViewModels(false);
        }

        /// <summary>
        /// Returns the list to its pre-import state so that the next ImportViewModel runs
        /// Initialize again. Zeroing the quality lets that Initialize adopt the profile's value.
        /// Device is cleared directly, so the CurrentDevice setter's selection and option side
        /// effects do not run.
        /// </summary>
        protected virtual void Uninitialize()
        {
            State = JobListState.Uninitialized;

            Device = null;
            OverlayIsActive = false;
            _currentProfile = null;

            _overallVideoQuality = 0;
        }

        #endregion construction

        #region fields

        // Members of viewmodel interface  ////////////////////////////////////////

        private JobListState _state;
        /// <summary>
        /// Holds the import progress in percent; see the ImportProgress setter.
        /// </summary>
        private double _importProgress;
        private string _importFilesText;

        // Local members /////////////////////////////////////////////////////////
        protected double _overallVideoQuality;
        /// <summary>
        /// Shared manager taken from JobStack, used to build device lists and to look up default
        /// devices.
        /// </summary>
        protected RecodeJobManager JobManager;

        /// <summary>
        /// Insertion index handed from ImportMedia to the scan-finished callback. -1 is the value
        /// passed by the overloads that take no index. A second import started before the first
        /// scan finishes overwrites it.
        /// </summary>
        private int _importInsertIndex = -1;
        
        // For some tricky mode-switching code
        protected DevicePresenter Device;
        /// <summary>
        /// Device that was selected before the last CurrentDevice change; RefreshJobViewModel falls
        /// back to it.
        /// </summary>
        private DevicePresenter _oldDevice;
        /// <summary>
        /// Snapshot of the job that CloseOverlay restores when the overlay is dismissed with false;
        /// it is cleared after every close and on deactivation.
        /// </summary>
        private RecodeJob _cachedJob;
        /// <summary>
        /// Last profile assigned through the CurrentProfile setter; kept so that its CustomMode can
        /// be cleared when another profile replaces it.
        /// </summary>
        private ProfilePresenter _currentProfile;

        protected bool _isImporting = false;
        protected MediaContentJobVM _jobViewModel;

        #endregion fields

        #region IJobListVM members

        /// <summary>
        /// View name passed to MasterVM.TrySelectView by ShowView.
        /// </summary>
        private string _viewModeName;

        /// <summary>
        /// Update method of views, force the view to reread all data and update UI
        /// </summary>
        public virtual void RefreshJobViewModel()
        {
            // Remembers which device is selected, rebuilds AllDevices only when it is null, and
            // reselects the device by GUID. If nothing is selected afterwards, the previously
            // selected device is used again if the list still contains it. ResetProfiles(false)
            // then leaves the profile empty rather than taking the first one when no known profile
            // GUID matches.
            string selectedDeviceGUID = String.Empty;

            if (AllDevices != null)
            {
                var selectedDevice = AllDevices.Where(i => i.IsSelected).FirstOrDefault();
                if (selectedDevice != null)
                {
                    selectedDeviceGUID = selectedDevice.GUID;
                }
            }
            if (AllDevices == null)
            {
                AllDevices = RecodeDeviceSelector.CreateDeviceListForMediaType(MediaType, JobManager);
            }
            if (!String.IsNullOrEmpty(selectedDeviceGUID))
            {
                CurrentDevice = AllDevices.Where(i => i.GUID == selectedDeviceGUID).FirstOrDefault();
            }
            // Contains uses DevicePresenter's equality, so a rebuilt list only matches _oldDevice
            // if that equality recognizes it.
            if (CurrentDevice == null && AllDevices.Contains(_oldDevice))
            {
                CurrentDevice = _oldDevice;
            }
            ResetProfiles(false);
        }

        public abstract void ImportItems(PathScanFinishedArgs e, int insertIndex);

        /// <summary>
        /// Passes -1 as the insertion index.
        /// </summary>
        public void ImportItems(PathScanFinishedArgs e)
        {
            ImportItems(e, -1);
        }

        public abstract void StartImport(string[] paths, int insertIndex);

        public abstract long TotalEstimatedOutputSize
        {
            get;
        }

        /// <summary>
        /// Passes -1 as the insertion index.
        /// </summary>
        public void StartImport(string[] paths)
        {
            StartImport(paths, -1);
        }

        /// <summary>
        /// Consumes the given license limitation first and does nothing if it is refused. The scan
        /// runs through ThreadedPathScanner with this view model's Dispatcher and reports back
        /// through OnImportScanFinished. The insertion index is kept in a field because the finish
        /// event does not carry it.
        /// </summary>
        protected void ImportMedia(string[] sourcePaths, LicenseLimitationId limitationToCheck, MediaSourceType mediaTypesToSearch, int insertIndex = -1)
        {
            if (!LicenseHelper.ConsumeLicenseLimitation(limitationToCheck))
                return;

            _importInsertIndex = insertIndex;
            var scanner = new ThreadedPathScanner();
            scanner.OnFinish += OnImportScanFinished;
            scanner.Scan(mediaTypesToSearch, sourcePaths, this.Dispatcher, AddingStrategy.Replace, false);
        }

        /// <summary>
        /// Unhooking the handler stops the finished scanner from holding this view model through
        /// its event. A scan that found nothing imports nothing. ImportItems is queued with
        /// BeginInvoke, so it runs later on the dispatcher thread and reads _importInsertIndex at
        /// that time.
        /// </summary>
        private void OnImportScanFinished(object sender, PathScanFinishedArgs e)
        {
            var scanner = sender as ThreadedPathScanner;
            if (scanner != null)
            {
                scanner.OnFinish -= OnImportScanFinished;
            }

            if (e.FoundPaths.Length > 0)
            {
                Dispatcher.BeginInvoke(new Action(() => ImportItems(e, _importInsertIndex)));
            }
        }

        public virtual void ImportContainer(IRunnableJobContainer jobContainer)
        {
            // Only the container's first job is imported. An empty container yields null, which
            // ImportViewModel dereferences at once, so the container must hold at least one job.
            ImportViewModel((MediaContentJobVM)jobContainer.Jobs.FirstOrDefault());
        }

        /// <summary>
        /// A job without a MediaSource turns on IsImporting. A job with an empty UniqueMediaID
        /// counts as new. The first job imported while State is not Initialized runs Initialize
        /// under an intermediate state, which decides whether the CurrentProfile setter copies
        /// profile values. Every job, the first included, then takes over the shared settings
        /// through a forced update.
        /// </summary>
        public virtual void ImportViewModel(MediaContentJobVM jobViewModel)
        {
            if (jobViewModel.MediaSource == null)
            {
                IsImporting = true;
            }

            bool isNewJob = String.IsNullOrEmpty(jobViewModel.Job.UniqueMediaID);
            if (State != JobListState.Initialized)
            {
                State = isNewJob ? JobListState.ImportingNewJob : JobListState.LoadingExistingJob;
                Initialize(jobViewModel, isNewJob);
                State = JobListState.Initialized;
            }
            UpdateJobViewModel(jobViewModel, true);
            UpdateJobViewModelQuality(jobViewModel, _overallVideoQuality);
            ReportPropertyChanged("CurrentQuality");
            ReportPropertyChanged("IsFitToTarget");
            ReportPropertyChanged("IsTargetGroupVisible");
            ReportPropertyChanged("OverallVideoQuality");
        }

        /// <summary>
        /// Reapplies the shared settings to every active job; forceStateUpdate also reapplies the
        /// overall quality inside a nested update on each job.
        /// </summary>
        public void UpdateJobViewModels(bool forceStateUpdate = false)
        {
            CustomUpdateJobViewModels(item => UpdateJobViewModel(item, forceStateUpdate));
        }

        /// <summary>
        /// Does nothing until the list is initialized and a profile is selected. Every item in
        /// ActiveJobs is cast to MediaContentJobVM, so any other item type throws
        /// InvalidCastException.
        /// </summary>
        protected void CustomUpdateJobViewModels(Action<MediaContentJobVM> method)
        {
            if (State == JobListState.Initialized && CurrentProfile != null)
            {
                foreach(var j in JobStack.ActiveJobs.Items)
                    method((MediaContentJobVM)j);
            }
        }

        /// <summary>
        /// CurrentDevice must not be null here. Through CustomUpdateJobViewModels this holds,
        /// because CurrentProfile is null whenever CurrentDevice is null.
        /// </summary>
        protected virtual void SetJobViewModelProperties(MediaContentJobVM jobViewModel)
        {
            jobViewModel.CurrentDevice = CurrentDevice.RecodeDevice;
            // Keeps the job's file name and replaces its folder: with CurrentTargetPath "D:\out\"
            // and a job path "C:\old\clip.mp4", the job gets "D:\out\clip.mp4".
            jobViewModel.CurrentTargetPath = Path.Combine(CurrentTargetPath, Path.GetFileName(jobViewModel.CurrentTargetPath));
            jobViewModel.CurrentBaseProfileInfo = CurrentBaseProfileInfo;
            // Jobs with their own video quality keep their own quality mode flags.
            if (!jobViewModel.HasCustomVideoQuality)
            {
                jobViewModel.IsManualSetQuality = IsManualSetQuality;
                jobViewModel.IsFitToTarget = IsFitToTarget;
            }
        }

        /// <summary>
        /// The forced path wraps the property copy and the quality update in a NestedUpdater on the
        /// job itself, not on this list.
        /// </summary>
        protected void UpdateJobViewModel(MediaContentJobVM jobViewModel, bool forceStateUpdate)
        {
            if (forceStateUpdate)
            {
                using (new NestedUpdater(jobViewModel))
                {
                    SetJobViewModelProperties(jobViewModel);
                    UpdateJobViewModelQuality(jobViewModel, _overallVideoQuality);
                }
            }
            else
            {
                SetJobViewModelProperties(jobViewModel);
            }
        }


        /// <summary>
        /// Raises a change notification only when the state actually changes.
        /// </summary>
        public JobListState State
        {
            get
            {
                return _state;
            }
            set
            {
                if (_state != value)
                {
                    _state = value;
                    ReportPropertyChanged("State");
                }
            }
        }

        public double ImportProgress
        {
            get
            {
                return _importProgress;
            }
            set
            {
                // The stored value is a percentage, while the taskbar receives the raw fraction: a
                // value of 0.25 stores 25 and sets the taskbar to 0.25, and 1.0 or more clears the
                // taskbar indicator. The taskbar update is posted to the dispatcher, and
                // IsImporting is checked when that posted action runs.
                _importProgress = value * 100;
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (IsImporting)
                    {
                        if (Singleton<Taskbar>.Instance.ProgressState == TaskbarItemProgressState.None)
                            Singleton<Taskbar>.Instance.ProgressState = TaskbarItemProgressState.Normal;
                        Singleton<Taskbar>.Instance.Progress = value;
                        if (value >= 1.0f) Singleton<Taskbar>.Instance.ProgressState = TaskbarItemProgressState.None;
                    }
                }));
                
                ReportPropertyChanged("ImportProgress");
            }
        }

        public string ImportFilesText
        {
            get
            {
                return _importFilesText;
            }
            set
            {
                _importFilesText = value;
                ReportPropertyChanged("ImportFilesText");
            }
        }

        /// <summary>
        /// Determine state of the export to EllemexVision button.
        /// </summary>
        public virtual bool IsExportToNVEnabled
        {
            get
            {
                return false;
            }
        }

        public virtual bool IsAddingJobsAdvertised
        {
            get
            {
                // True once the stack holds more than one job while the multiple-jobs feature is
                // not fully allowed by the license.
                return (JobStack.Items.Count > 1 && LicenseHelper.CheckLimitationState(LicenseLimitationId.RecodeStandard_AddMultipleJobsSupport) != RecodeLimitationState.Allowed);
            }
        }

        /// <summary>
        /// Indicates whether recode currently imports a media file or not. Used mainly to indicate for UI refresh.
        /// </summary>
        public virtual bool IsImporting
        {
            get
            {
                return _isImporting;
            }
            set
            {
                // Turning importing off also clears the taskbar progress. IsStartJobsButtonEnabled
                // is notified because it depends on this flag.
                if (_isImporting != value)
                {
                    if (!value)
                    {
                        Dispatcher.BeginInvoke(new Action(() => Singleton<Taskbar>.Instance.ProgressState = TaskbarItemProgressState.None));
                    }
                    _isImporting = value;
                    ReportPropertyChanged("IsImporting");
                    ReportPropertyChanged("IsStartJobsButtonEnabled");
                }
            }
        }

        /// <summary>
        /// Indicates whether the user can start the whole job
        /// </summary>
        public bool IsStartJobsButtonEnabled
        {
            get
            {
                // Requires at least one active job, no import running, a device with a GUID, and a
                // selected profile that is available and allowed by the license.
                return (JobStack.ActiveJobs.Items.Any() && !IsImporting && CurrentDevice != null && !String.IsNullOrEmpty(CurrentDevice.GUID)
                    && CurrentProfile != null && CurrentProfile.ProfileInfo.IsAvailable && CurrentProfile.AllowedByLicense);
            }
        }

        private string _currentTargetPath;
        public virtual string CurrentTargetPath
        {
            // An empty folder is replaced by the configured output path on every read, so the
            // getter never returns an empty value.
            get
            {
                if (String.IsNullOrEmpty(_currentTargetPath))
                {
                    _currentTargetPath = DefaultPaths.AddTrailingSlash(Locator.Options.Pathes.OutputPath);
                }
                return _currentTargetPath;
            }
            set
            {
                // An empty value is stored as it is and is replaced by the getter. A non-empty
                // value that fails PreCheckPathValid is replaced by the configured output path and
                // an error message is shown. A valid value becomes the new configured output path.
                // While an existing job is loading, the jobs are not updated; otherwise each job
                // receives the folder itself, not combined with its file name.
                _currentTargetPath = value;
                if (!String.IsNullOrEmpty(_currentTargetPath))
                {
                    _currentTargetPath = DefaultPaths.AddTrailingSlash(_currentTargetPath);
                    if (!DefaultPaths.PreCheckPathValid(_currentTargetPath))
                    {
                        _currentTargetPath = DefaultPaths.AddTrailingSlash(Locator.Options.Pathes.OutputPath);
                        RecodeMessageBox.ShowLocalized("idsDlgMessageTargetPatIsInvalid", "idsDlgCaptionError", null);
                    }
                    else
                    {
                         Locator.Options.Pathes.OutputPath = _currentTargetPath;
                    }
                   
                }
                ReportPropertyChanged("CurrentTargetPath");
                if (State != JobListState.LoadingExistingJob) CustomUpdateJobViewModels(item =>
                {
                        item.CurrentTargetPath = _currentTargetPath;
                });
            }
        }

        /// <summary>
        /// Delegates to the job's own IsSelectionOK check.
        /// </summary>
        public bool ConfirmSelection(MediaContentJobVM item)
        {
            return item.IsSelectionOK();
        }
        /// <summary>
        /// An empty job list fails without a message. Missing device, profile or target folder
        /// fails with a message. Otherwise the result of the incompatibility warning decides.
        /// StartCommand discards the returned value.
        /// </summary>
        public virtual bool StartJob()
        {
            if (!JobStack.ActiveJobs.Items.Any())
            {
                return false;
            }

            if (CurrentDevice == null || String.IsNullOrEmpty(CurrentDevice.GUID)
                || CurrentProfile == null || !CurrentProfile.ProfileInfo.IsAvailable || String.IsNullOrEmpty(CurrentTargetPath))
            {
                RecodeMessageBox.ShowLocalized("idsDlgMessageNotAllFieldsSet", "idsDlgCaptionError", null);
                return false;
            }

            return WarnAboutIncompatibleSettings();
        }

        /// <summary>
        /// Returns false only when the user answers No to the warning. Flags accumulate over every
        /// descendant item of every active job, and the dialog appears as soon as chapters or
        /// enabled subtitles coexist with a rotated item or with file merging. For example, a clip
        /// rotated by 90 in one job and an enabled subtitle stream in another trigger the dialog on
        /// reaching the subtitle. Only one dialog is shown, and its answer is returned at once.
        /// </summary>
        protected bool WarnAboutIncompatibleSettings()
        {
            if (!Locator.Options.Warnings.QuietIncompatibleSettings)
            {
                bool containerNotSuportsSubs = false;
                bool containerNotSuportsChapters = false;
                bool containerNotSuportsRotation = false;
                bool containerNotSuportsConcatenation = false;
                // Merging counts only for the file transcoding list and only with more than one
                // active job.
                if (this is TranscodeFileJobListVM && ((TranscodeFileJobListVM)this).IsMergingFiles && JobStack.ActiveJobs.Items.Count > 1)
                    containerNotSuportsConcatenation = true;

                foreach (var viewModel in JobStack.ActiveJobs.Items)
                {
                    foreach (IItem d in IEnumerableItem.Descendants(((MediaContentJobVM)viewModel).MediaSource))
                    {
                        // Rotate % 360 treats 360 or -360 as unrotated; 90 or 270 count as
                        // rotation.
                        if (d is IMediaItem && ((IMediaItem)d).Rotate % 360 != 0) containerNotSuportsRotation = true;
                        if (d is PttItem && ((PttItem)d).GetChapters().Any())
                        {
                            ChaptersHelper.Chapter[] chapters = ((PttItem)d).GetChapters().ToArray();
                            if (chapters != null)
                            {
                                // A single chapter starting at 0 covers the whole item and is
                                // ignored; two or more chapters, or one starting later, count.
                                if (chapters.Length > 1 || (chapters.Length == 1 && chapters.First().Start > 0))
                                    containerNotSuportsChapters = true;
                            }
                        }
                        if (d is ISubtitleStream && d.Enabled) containerNotSuportsSubs = true;

                        if ((containerNotSuportsChapters || containerNotSuportsSubs)
                            && (containerNotSuportsRotation || containerNotSuportsConcatenation))
                        {
                            // The option field is passed by reference so that the dialog can
                            // update the setting that silences this warning.
                            bool selectedResult = RecodeMessageBox.ShowYesNo(StringLoader.Load("idsNoChaptersOrSubtitlesMessage"), StringLoader.Load("idsNoChaptersOrSubtitlesCaption"), ref Locator.Options.Warnings.QuietIncompatibleSettings);
                            
                            //return "user selected a NO"
                            if (!selectedResult)
                            {
                                return false;
                            }
                            return true;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// With more than one job and no multiple-jobs license, only the multiple-jobs limitation
        /// is consumed and decides the result; otherwise the given limitation is consumed.
        /// </summary>
        protected bool RespectMultipleJobsLimitation(LicenseLimitationId limitation)
        {
            if (JobStack.Items.Count > 1 && !LicenseHelper.CheckLimitation(LicenseLimitationId.RecodeStandard_AddMultipleJobsSupport))
            {
                return LicenseHelper.ConsumeLicenseLimitation(LicenseLimitationId.RecodeStandard_AddMultipleJobsSupport);
            }
            else
            {
                return LicenseHelper.ConsumeLicenseLimitation(limitation);
            }
        }

        #endregion

        #region view commands

        /// <summary>
        /// Closing with true keeps the edits, but the overlay stays open if the job's selection
        /// check fails. Closing with false copies the cached job back, rereads the media source
        /// tree from it and refreshes every binding on the job. The cache is dropped in both cases.
        /// </summary>
        private void CloseOverlay(bool value)
        {
            if (value)
            {
                if (ConfirmSelection(JobViewModel))
                {
                    OverlayIsActive = false;
                }
            }
            else
            {
                JobViewModel.Job.CopyFrom(_cachedJob);
                Helper.Serializer.MediaSourceItemSerializer.Read(JobViewModel.MediaSource, JobViewModel.Job);
                JobViewModel.ReportAllPropertiesChanged();
                OverlayIsActive = false;
            }
            _cachedJob = null;
        }

        public void ShowView()
        {
            Locator.Instance.MasterVM.TrySelectView(this._viewModeName);
        }

        #region profile

        /// <summary>
        /// A handle to the currently selected profile
        /// </summary>
        public ProfilePresenter CurrentProfile
        {
            // The selected profile lives on the current device, so switching devices switches the
            // returned profile, and there is none without a device.
            get
            {
                if (CurrentDevice == null)
                    return null;
                return CurrentDevice.CurrentProfile;
            }
            set
            {
                // The previous profile's CustomMode is cleared before the new profile is stored on
                // the device and the device is marked selected. Profile values are copied into
                // CurrentBaseProfileInfo only while Initialized or ImportingNewJob and only for a
                // profile not in custom mode, so loaded or user-edited settings survive. A copied
                // profile with HWA NotSet gets the global default mode. Only an available profile
                // is remembered as the user's and the media type's preselection, and only then
                // does OnProfileChanged run. All of this happens inside one NestedUpdater scope on
                // this list.
                if (value != null) value.CheckIfProfileIsSelectable(Dispatcher);

                using (new NestedUpdater(this))
                {
                    if ((State == JobListState.Initialized || State == JobListState.ImportingNewJob) && value != null && value.ProfileInfo != null && !value.CustomMode)
                    {
                        CurrentBaseProfileInfo.CopyFrom(value.Select(), false, false);
                        if (CurrentBaseProfileInfo.HardwareAcceleration == HardwareAccelerationMode.NotSet)
                        {
                            CurrentBaseProfileInfo.HardwareAcceleration = EncoderGlobalSettings.DefaultHwaMode;
                        }
                        CurrentMasterProfileInfo = RecodeJobManager.GetMasterProfile(CurrentBaseProfileInfo);
                        ReportPropertyChanged("CurrentBaseProfileInfo");
                        UpdateHWAProperties();
                    }

                    if (_currentProfile != null)
                    {
                        _currentProfile.CustomMode = false;
                    }
                    _currentProfile = value;
                    if (CurrentDevice != null)
                    {
                        CurrentDevice.CurrentProfile = _currentProfile;
                        CurrentDevice.IsSelected = true;
                    }

                    ReportPropertyChanged("IsStartJobsButtonEnabled");
                    ReportPropertyChanged("ProfileInformationAvailable");
                    ((RelayCommand)EditProfileCommand).RaiseCanExecuteChanged();

                    if (_currentProfile != null && _currentProfile.ProfileInfo.IsAvailable && CurrentDevice != null)
                    {
                        CurrentDevice.RecodeDevice.UserSelectedProfileGUID = _currentProfile.ProfileInfo.GUID;
                        RecodeDeviceSelector.SetPreselectedProfileGUID(MediaType, _currentProfile.ProfileInfo.GUID);
                        OnProfileChanged();
                    }
                }
            }
        }

        public bool IsSplitFileAvailable
        {
            // Splitting is offered only for M2TS containers with MPEG2 or AVC video.
            get { return CurrentBaseProfileInfo.ContainerID.ID == ContainerFormats.M2TS &&
                (CurrentBaseProfileInfo.VideoFormatID.ID == VideoEncoding.MPEG2 || CurrentBaseProfileInfo.VideoFormatID.ID == VideoEncoding.AVC); }
        }

        public bool ProfileInformationAvailable
        {
            get
            {
                return ((CurrentDevice != null) && CurrentBaseProfileInfo != null);
            }
        }

        /// <summary>
        /// Called when the profile of this device (or a peer device if {<see cref="DeviceListVM"/>} is enabled) is changed
        /// </summary>
        protected virtual void OnProfileChanged()
        {
            // Besides notifying, the three cached option views are dropped, so their getters
            // rebuild them from the new master profile on the next read.
            ReportPropertyChanged("CurrentProfile");

            ReportPropertyChanged("CurrentQuality");
            RefreshDependantProperty(ref _outputQualityModes, "OutputQualityModes");
            RefreshDependantProperty(ref _outputFitToTargetSizes, "OutputFitToTargetSizes");
            RefreshDependantProperty(ref _outputSplitSizes, "OutputSplitSizes");
            ReportPropertyChanged("IsManualSetQuality");
            ReportPropertyChanged("IsFitToTarget");
            ReportPropertyChanged("IsAudioOnlyProfile");
            ReportPropertyChanged("IsTargetGroupVisible");
            ReportPropertyChanged("IsSplitFileAvailable");
            ReportPropertyChanged("OverallVideoQuality");
        }

        /// <summary>
        /// Takes the cache field by reference so that clearing it and announcing the property
        /// happen together.
        /// </summary>
        private void RefreshDependantProperty(ref ICollectionView view, string propertyName)
        {
            view = null;
            ReportPropertyChanged(propertyName);
        }

        /// <summary>
        /// Within this class the shared profile is only changed in place, through CopyFrom and
        /// property sets, never replaced, so bindings and jobs that hold it keep seeing changes.
        /// </summary>
        protected RecodeBaseProfile _currentBaseProfileInfo = new RecodeBaseProfile();
        public RecodeBaseProfile CurrentBaseProfileInfo
        {
            get { return _currentBaseProfileInfo; }
        }

        RecodeBaseProfile _currentMasterProfileInfo;

        public virtual RecodeBaseProfile CurrentMasterProfileInfo
        {
            get { return _currentMasterProfileInfo; }
            // Announces OutputQualityModes as well, but its cached view is cleared only by
            // OnProfileChanged.
            protected set
            {
                _currentMasterProfileInfo = value;
                ReportPropertyChanged("CurrentMasterProfileInfo");
                ReportPropertyChanged("OutputQualityModes");
            }
        }

        ICollectionView _outputQualityModes;
        public ICollectionView OutputQualityModes
        {
            // Builds the view from the master profile on first read and aligns it with the current
            // quality, so reading the property can set CurrentQuality and raise notifications.
            get
            {
                if (CurrentMasterProfileInfo == null) return null;
                if (_outputQualityModes == null)
                {
                    _outputQualityModes = ViewFactory.EncoderIndependantView(CurrentMasterProfileInfo.OutputSizeTypeID, ViewFactory.ViewSortingMode.DontCare);
                    CurrentQuality = ViewFactory.UpdateCurrentSelection<OutputSizeTypes>(_outputQualityModes, CurrentQuality);
                }
                return _outputQualityModes;
            }
        }

        public virtual OutputSizeTypes CurrentQuality
        {
            get
            {
                return CurrentBaseProfileInfo.OutputSizeTypeID.ID;
            }
            set
            {
                // A changed quality type also takes the master profile's bitrate mode, and
                // CurrentMasterProfileInfo must not be null in that case. The empty NestedUpdater
                // scope does nothing itself; its effect comes from opening and closing an updater
                // on this list. The mode flags are announced even when the value did not change.
                if (value != CurrentBaseProfileInfo.OutputSizeTypeID.ID)
                {
                    CurrentBaseProfileInfo.OutputSizeTypeID.ID = value;
                    CurrentBaseProfileInfo.VideoBitRateModeID.ID = CurrentMasterProfileInfo.VideoBitRateModeID.ID;
                    ReportPropertyChanged("CurrentQuality");
                    using (new NestedUpdater(this))
                    {
                    }
                }
                ReportPropertyChanged("IsManualSetQuality");
                ReportPropertyChanged("IsFitToTarget");
                ReportPropertyChanged("IsTargetGroupVisible");
            }
        }

        /// <summary>
        /// NotSet output size type is the manual-quality mode.
        /// </summary>
        public bool IsManualSetQuality
        {
            get
            {
                return (CurrentBaseProfileInfo.OutputSizeTypeID.ID == OutputSizeTypes.NotSet);
            }
        }

        public bool IsFitToTarget
        {
            get
            {
                return (CurrentBaseProfileInfo.OutputSizeTypeID.ID == OutputSizeTypes.FitToTarget);
            }
            set
            {
                // Setting true selects FitToTarget, and false selects manual NotSet, without
                // checking whether the value changed.
                CurrentBaseProfileInfo.OutputSizeTypeID.ID = value ? OutputSizeTypes.FitToTarget : OutputSizeTypes.NotSet;

                using (new NestedUpdater(this))
                {
                }

                ReportPropertyChanged("IsManualSetQuality");
                ReportPropertyChanged("IsFitToTarget");
            }
        }

        public virtual bool IsTargetGroupVisible
        {
            get { return !IsAudioOnlyProfile; }
        }

        public bool IsAudioOnlyProfile
        {
            get { return (CurrentBaseProfileInfo != null && CurrentBaseProfileInfo.VideoFormatID.ID == VideoEncoding.NoVideo); }
        }

        private bool isChangeBySelectProfile = false;
        /// <summary>
        /// Consumed and cleared by the next rebuild of OutputFitToTargetSizes.
        /// </summary>
        public bool IsChangeBySelectProfile
        {
            get { return isChangeBySelectProfile; }
            set { isChangeBySelectProfile = value; }
        }

        ICollectionView _outputFitToTargetSizes;
        /// <summary>
        /// Flat list shown in the UI: a "None" entry for NotSet followed by the view's items.
        /// </summary>
        private List<object> _listOutputFitToTargetSizes;

        public List<object> OutputFitToTargetSizes
        {
            get
            {
                // Returns null without a master profile or for audio-only profiles. The list is
                // rebuilt only after OnProfileChanged clears the cached view. If the view has no
                // current item, the list stays empty.
                if (CurrentMasterProfileInfo == null
                    || IsAudioOnlyProfile)
                    return null;
                if (_outputFitToTargetSizes == null)
                {
                    _outputFitToTargetSizes = ViewFactory.EncoderIndependantView(CurrentMasterProfileInfo.OutputFitToTargetSizeID, ViewFactory.ViewSortingMode.Descending);
                    OutputFitToTargetSize id = CurrentBaseProfileInfo.OutputFitToTargetSizeID.ID;
                    // A known size is realigned with the rebuilt view; Unknown, which stands for a
                    // custom value, is left as it is.
                    if (id != OutputFitToTargetSize.Unknown)
                        CurrentBaseProfileInfo.OutputFitToTargetSizeID.ID = ViewFactory.UpdateCurrentSelection<OutputFitToTargetSize>(_outputFitToTargetSizes, id);

                    _listOutputFitToTargetSizes = new List<object> { };
                    if (_outputFitToTargetSizes.CurrentItem != null)
                    {
                        var noneFTTSizeItem = ProfileAttributeItem<OutputFitToTargetSize>.Create(OutputFitToTargetSize.NotSet);
                        noneFTTSizeItem.Caption = StringLoader.Load("idsNone");
                        _listOutputFitToTargetSizes.Add(noneFTTSizeItem);

                        _outputFitToTargetSizes.MoveCurrentToFirst();
                        // Walks the view from its first item until MoveCurrentToNext returns false
                        // or the current item becomes null.
                        for (bool ret = true; ret && _outputFitToTargetSizes.CurrentItem != null; ret = _outputFitToTargetSizes.MoveCurrentToNext())
                        {
                            _listOutputFitToTargetSizes.Add(_outputFitToTargetSizes.CurrentItem);
                        }
                        if (CurrentBaseProfileInfo != null && CurrentBaseProfileInfo.OutputFitToTargetSizeID != null && CurrentBaseProfileInfo.OutputFitToTargetSizeID.ID != OutputFitToTargetSize.Unknown)
                        {
                            // Right after a profile selection, the profile named "DVD" is set to
                            // FitToTarget with F44DL401, and every other profile has fit-to-target
                            // cleared. Otherwise a size is cleared only when the output size type
                            // is not FitToTarget.
                            if (IsChangeBySelectProfile)
                            {
                                IsChangeBySelectProfile = false;
                                if (CurrentBaseProfileInfo.ProfileName == "DVD")
                                {
                                    CurrentBaseProfileInfo.OutputFitToTargetSizeID.ID = OutputFitToTargetSize.F44DL401;
                                    CurrentBaseProfileInfo.OutputSizeTypeID.ID = OutputSizeTypes.FitToTarget;
                                }
                                else
                                {
                                    CurrentBaseProfileInfo.OutputFitToTargetSizeID.ID = OutputFitToTargetSize.NotSet;
                                    CurrentBaseProfileInfo.OutputSizeTypeID.ID = OutputSizeTypes.NotSet;
                                }
                                ReportPropertyChanged("IsFitToTarget");
                            }
                            else
                            {
                                if (CurrentBaseProfileInfo.OutputSizeTypeID.ID != OutputSizeTypes.FitToTarget)
                                {
                                    CurrentBaseProfileInfo.OutputFitToTargetSizeID.ID = OutputFitToTargetSize.NotSet;
                                    CurrentBaseProfileInfo.OutputSizeTypeID.ID = OutputSizeTypes.NotSet;
                                    ReportPropertyChanged("IsFitToTarget");
                                }
                            }
                        }

                    }
                }

                // Runs on every read: the text of the NotSet option is remembered as the "none"
                // text, and assigning the text property restarts the debounce timer.
                string fttSize = GetOutputFitToTargetSizeText();
                if (CurrentBaseProfileInfo.OutputFitToTargetSizeID.ID == OutputFitToTargetSize.NotSet)
                {
                    _noneOutputFitToTargetSizeID = fttSize;
                }
                 
                OutputFitToTargetSizeText = fttSize;
                    
                return _listOutputFitToTargetSizes;
            }
        }

        /// <summary>
        /// A known size returns its localized description; Unknown returns the custom number, so a
        /// NumValue of 4000 gives "4000".
        /// </summary>
        private string GetOutputFitToTargetSizeText()
        {
            if (CurrentBaseProfileInfo == null) return String.Empty;
            ProfileEnumAttribute<OutputFitToTargetSize> outputFitToTargetSizeID = CurrentBaseProfileInfo.OutputFitToTargetSizeID;
            if (outputFitToTargetSizeID.ID != OutputFitToTargetSize.Unknown)
            {
                return outputFitToTargetSizeID.ID.GetLocalizedDescription();
            }
            return outputFitToTargetSizeID.NumValue.ToString();
        }

        /// <summary>
        /// Text last entered by the user, waiting for the timer to apply it.
        /// </summary>
        string _outputFitToTargetSizeValue;

        /// <summary>
        /// Text of the NotSet option; entered text equal to it, ignoring case, means "none".
        /// </summary>
        private string _noneOutputFitToTargetSizeID = String.Empty;

        /// <summary>
        /// The timer is created on the first set with a 200 ms interval and is reused afterwards.
        /// </summary>
        private System.Timers.Timer _timerUpdateOutputFitToTargetSize;
        public string OutputFitToTargetSizeText
        {
            get
            {
                // Always reports the attribute's applied value, not the text still waiting for the
                // timer.
                return GetOutputFitToTargetSizeText(); 

            }
            set
            {
                if (_timerUpdateOutputFitToTargetSize == null)
                {
                    _timerUpdateOutputFitToTargetSize = new System.Timers.Timer(200);
                    // Elapsed runs on a pool thread, so the timer disables itself and moves the
                    // work to the application dispatcher. The entered text is parsed into the
                    // attribute; text equal to the "none" text, or an Unknown value whose number
                    // equals NotSet's, turns into NotSet and switches FitToTarget off.
                    _timerUpdateOutputFitToTargetSize.Elapsed += (source, e) =>
                    {
                        _timerUpdateOutputFitToTargetSize.Enabled = false;
                        System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                        ViewFactory.SetAttributeItem(_outputFitToTargetSizes, _outputFitToTargetSizeValue, CurrentBaseProfileInfo.OutputFitToTargetSizeID);

                        if ((String.Compare(_outputFitToTargetSizeValue, _noneOutputFitToTargetSizeID, StringComparison.CurrentCultureIgnoreCase)) == 0
                            || (CurrentBaseProfileInfo.OutputFitToTargetSizeID.ID == OutputFitToTargetSize.Unknown && CurrentBaseProfileInfo.OutputFitToTargetSizeID.NumValue == (int)OutputFitToTargetSize.NotSet))
                        {
                            _outputFitToTargetSizeValue = _noneOutputFitToTargetSizeID;
                            CurrentBaseProfileInfo.OutputFitToTargetSizeID.ID = OutputFitToTargetSize.NotSet;
                            if (CurrentBaseProfileInfo.OutputSizeTypeID.ID != OutputSizeTypes.NotSet)
                            {
                                CurrentBaseProfileInfo.OutputSizeTypeID.ID = OutputSizeTypes.NotSet;
                                ReportPropertyChanged("IsFitToTarget");
                            }
                        }
                        
                        System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            using (new NestedUpdater(this))
                            {
                            }
                        }));
                        ReportPropertyChanged("OutputFitToTargetSizeText");
                        }));
                    };
                    ReportPropertyChanged("OutputFitToTargetSizeText");
                }

                if (CurrentBaseProfileInfo != null)
                {
                    // Disabling and re-enabling restarts the 200 ms countdown, so only the last
                    // text typed within 200 ms gets applied. Without a base profile, the value is
                    // dropped and the timer is not started.
                    _outputFitToTargetSizeValue = value;
                    _timerUpdateOutputFitToTargetSize.Enabled = false;
                    ReportPropertyChanged("OutputFitToTargetSizeText");
                    _timerUpdateOutputFitToTargetSize.Enabled = true;
                }
            }
        }

        ICollectionView _outputSplitSizes;
        public ICollectionView OutputSplitSizes
        {
            get
            {
                // Returns null without a master profile. On the first build it assigns the current
                // text to OutputSplitSizeText, and since the text is unchanged, that only raises
                // notifications.
                if (CurrentMasterProfileInfo == null)
                    return null;
                if (_outputSplitSizes == null)
                {
                    _outputSplitSizes = ViewFactory.EncoderIndependantView(CurrentMasterProfileInfo.OutputSplitSizeID, ViewFactory.ViewSortingMode.Descending);
                    OutputSplitSizeText = GetOutputSplitSizeText();
                    ReportPropertyChanged("IsSplitFile");
                }
                return _outputSplitSizes;
            }
        }

        /// <summary>
        /// Custom megabyte value remembered when splitting is switched off, restored when it is
        /// switched back on.
        /// </summary>
        private int _previousValue = 0;

        public void CheckOutputSplitSizeIsRight()
        {

            // A custom size of 0 MB is replaced by the remembered option, for example B700M,
            // together with its remembered custom value if that option is MBRangeLimited. The jobs
            // are not updated here.
            if (CurrentBaseProfileInfo != null && CurrentBaseProfileInfo.OutputSplitSizeID != null 
                && CurrentBaseProfileInfo.OutputSplitSizeID.ID == OutputSplitSize.MBRangeLimited
                && CurrentBaseProfileInfo.OutputSplitSizeID.NumValue == 0)
            {
                CurrentBaseProfileInfo.OutputSplitSizeID.ID = _previous;
                if (_previous == OutputSplitSize.MBRangeLimited) CurrentBaseProfileInfo.OutputSplitSizeID.NumValue = _previousValue;
                ReportPropertyChanged("OutputSplitSizeText");
            }
        }

        /// <summary>
        /// Option restored when splitting is switched on; B700M until the user switches splitting
        /// off once.
        /// </summary>
        private OutputSplitSize _previous = OutputSplitSize.B700M;

        public bool IsSplitFile
        {
            get
            {
                return CurrentBaseProfileInfo != null && CurrentBaseProfileInfo.OutputSplitSizeID.ID != OutputSplitSize.NotSet; 
            }
            set
            {
                // Switching off remembers the current option, and its value when custom, then sets
                // NotSet; switching on restores them. A custom 1500 MB split turned off and on
                // again comes back as MBRangeLimited with 1500. Only the option ID is then copied
                // to the jobs.
                if (value != IsSplitFile)
                {
                    if (value)
                    {
                        CurrentBaseProfileInfo.OutputSplitSizeID.ID = _previous;
                        if (_previous == OutputSplitSize.MBRangeLimited) CurrentBaseProfileInfo.OutputSplitSizeID.NumValue = _previousValue;
                    }
                    else
                    {
                        _previous = CurrentBaseProfileInfo.OutputSplitSizeID.ID;
                        if (_previous == OutputSplitSize.MBRangeLimited) _previousValue = CurrentBaseProfileInfo.OutputSplitSizeID.NumValue;
                        CurrentBaseProfileInfo.OutputSplitSizeID.ID = OutputSplitSize.NotSet;
                    }

                    CustomUpdateJobViewModels(item =>
                    {
                        item.CurrentBaseProfileInfo.OutputSplitSizeID.ID = CurrentBaseProfileInfo.OutputSplitSizeID.ID;
                    });

                    ReportPropertyChanged("IsSplitFile");
                    ReportPropertyChanged("OutputSplitSizeText");
                }
            }
        }

        /// <summary>
        /// A custom size shows its number. While splitting is off, the remembered option's
        /// description is shown, so the box displays what switching on would restore.
        /// </summary>
        private string GetOutputSplitSizeText()
        {
            if (CurrentBaseProfileInfo == null) return String.Empty;
            ProfileEnumAttribute<OutputSplitSize> outputSplitSizeID = CurrentBaseProfileInfo.OutputSplitSizeID;
            if (outputSplitSizeID.ID == OutputSplitSize.MBRangeLimited)
                return outputSplitSizeID.NumValue.ToString();
            if (outputSplitSizeID.ID == OutputSplitSize.NotSet)
                return _previous.GetLocalizedDescription();
            return outputSplitSizeID.ID.GetLocalizedDescription();
        }

        public string OutputSplitSizeText
        {
            get
            {
                return GetOutputSplitSizeText();
            }
            set
            {
                // Parses the text into the split attribute through the OutputSplitSizes getter,
                // which may build the view first, and copies the whole attribute, custom value
                // included, to every job. Unchanged text only raises the notification.
                if (CurrentBaseProfileInfo != null && value != OutputSplitSizeText)
                {
                    ViewFactory.SetAttributeItem(OutputSplitSizes, value, CurrentBaseProfileInfo.OutputSplitSizeID);
                    CustomUpdateJobViewModels(item =>
                    {
                        item.CurrentBaseProfileInfo.OutputSplitSizeID.CopyFrom(CurrentBaseProfileInfo.OutputSplitSizeID);
                    });
                }
                ReportPropertyChanged("OutputSplitSizeText");
            }
        }

        /// <summary>
        /// Runs whenever the nested update counter is set to zero: forces the shared settings onto
        /// every job and then lets each job fire its reset-complete event.
        /// </summary>
        public virtual void OnProfileReset()
        {
            UpdateJobViewModels(true);
            ReportPropertyChanged("OverallVideoQuality");

            foreach (var item in JobStack.ActiveJobs.Items)
                item.FireProfileResetCompleteEvent();
        }

        #endregion

        public MediaSourceType MediaType
        {
            get;
            private set;
        }

        public virtual ObservableCollection<DevicePresenter> AllDevices
        {
            get;
            protected set;
        }


        /// <summary>
        /// Static, so the expanded state is shared by every job list and persists between them.
        /// </summary>
        private static bool _isHWAModesListExpanded;

        /// <summary>
        /// Update the HWA_only state. These properties depend on certain settings which can be changed after the engine is initialised.
        /// This method is called when necessary.
        /// </summary>
        private void UpdateHWAProperties()
        {
            // A codec that cannot use HWA forces NoneOnly; otherwise a mode the system no longer
            // supports falls back to the default mode. A mode change through HWAMode also updates
            // every job.
            if (!HWAIsSupportedByCodec)
            {
                HWAMode = HardwareAccelerationMode.NoneOnly;
            }
            else
            {
                if (HWAMode != HardwareAccelerationMode.NoneOnly && !EncoderGlobalSettings.SupportedHWA.Contains(HWAMode))
                {
                    HWAMode = EncoderGlobalSettings.DefaultHwaMode;
                }
            }

            ReportPropertyChanged("HWAMode");
            ReportPropertyChanged("HardwareAcceleration");
            ReportPropertyChanged("HWAIsSupportedByCodec");
            ReportPropertyChanged("HWAIsAvailable");
            ReportPropertyChanged("HardwareAccelerationTitle");
        }

        /// <summary>
        /// Toggle HWA modes list to extended on simple mode
        /// </summary>
        public ICommand ExpandHWAModesCommand
        {
            get
            {
                // A new RelayCommand is created on each read; it just flips the expanded flag.
                return new RelayCommand(a => IsHWAModesListExpanded = !IsHWAModesListExpanded);
            }
        }

        public bool IsHWAModesListExpanded
        {
            get
            {
                return _isHWAModesListExpanded;
            }
            set
            {
                if (_isHWAModesListExpanded != value)
                {
                    _isHWAModesListExpanded = value;
                    // The title depends on the expanded flag, so it is notified too.
                    ReportPropertyChanged("IsHWAModesListExpanded");
                    ReportPropertyChanged("HardwareAccelerationTitle");
                }
            }
        }

        public string HardwareAccelerationTitle
        {
            // Reading the title has side effects: in Universal mode it replaces the AVXSmart
            // deinterlacer with AVSoft unless TranscodeHelper's interlacing flag allows it, and it
            // forces the shared settings onto every job.
            get
            {
                // disable interlaced if using Advanced HWA
                if (HWAMode == HardwareAccelerationMode.Universal && !TranscodeHelper.IsInterlacedForATI && CurrentBaseProfileInfo.DeinterlaceID.ID == Deinterlacing.AVXSmart)
                {
                    CurrentBaseProfileInfo.DeinterlaceID.ID = Deinterlacing.AVSoft;
                }

                UpdateJobViewModels(true);

                if (HWAMode == HardwareAccelerationMode.NoneOnly)
                {
                    return StringLoader.Load("idsHardwareAccelerationSimple");
                }

                // The named title appears unless several HWA modes exist and the list is expanded.
                if (!(EncoderGlobalSettings.MultipleHWAModes && IsHWAModesListExpanded))
                {
                    return String.Format(StringLoader.Load("idsHardwareAccelerationNamed"), HWAMode.GetLocalizedDescription());
                }

                return StringLoader.Load("idsHardwareAcceleration");
            }
        }

        /// <summary>
        /// HVWA mode selector
        /// </summary>
        public HardwareAccelerationMode HWAMode
        {
            get
            {
                return CurrentBaseProfileInfo.HardwareAcceleration;
            }
            set
            {
                // Stored in the shared profile; a change is pushed to every job at once.
                if (HWAMode != value)
                {
                    CurrentBaseProfileInfo.HardwareAcceleration = value;
                    UpdateJobViewModels(true);

                    ReportPropertyChanged("HWAMode");
                    ReportPropertyChanged("HardwareAccelerationTitle");
                }
            }
        }

        /// <summary>
        /// HWA enabled
        /// </summary>
        public bool HardwareAcceleration
        {
            get
            {
                return CurrentBaseProfileInfo.HardwareAcceleration != HardwareAccelerationMode.NoneOnly;
            }
            set
            {
                // Switching on selects the global default mode, so if that default is NoneOnly,
                // acceleration stays off.
                if (value != HardwareAcceleration)
                {
                    HWAMode = value ? EncoderGlobalSettings.DefaultHwaMode : HardwareAccelerationMode.NoneOnly;
                    ReportPropertyChanged("HardwareAcceleration");
                }
            }
        }

        public bool HWAIsSupportedByCodec
        {
            get
            {
                // && binds tighter than ||: MP4 qualifies with any video format, and M2TS only
                // with AVC.
                return CurrentBaseProfileInfo.ContainerID.ID == ContainerFormats.MP4
                    || CurrentBaseProfileInfo.ContainerID.ID == ContainerFormats.M2TS && CurrentBaseProfileInfo.VideoFormatID.ID == VideoEncoding.AVC;
            }
        }
        public bool HWAIsAvailable
        {
            get
            {
                // Needs a default HWA mode other than NoneOnly and a video format that is neither
                // AVI nor audio-only.
                return EncoderGlobalSettings.DefaultHwaMode != HardwareAccelerationMode.NoneOnly
                    && CurrentBaseProfileInfo.VideoFormatID.ID != VideoEncoding.AVI
                    && CurrentBaseProfileInfo.VideoFormatID.ID != VideoEncoding.NoVideo
                    ;
            }
        }

        /// <summary>
        /// Job currently shown in the overlay; CloseOverlay confirms or restores it.
        /// </summary>
        public MediaContentJobVM JobViewModel
        {
            get
            {
                return _jobViewModel;
            }
            set
            {
                if (_jobViewModel != value)
                {
                    _jobViewModel = value;
                    ReportPropertyChanged("JobViewModel");
                }
            }
        }

        public virtual DevicePresenter CurrentDevice
        {
            get
            {
                return Device;
            }
            set
            {
                // Within one nested update, the previous device is remembered for
                // RefreshJobViewModel and deselected, the new device is selected, and its name is
                // stored in the media type's options. Setting null only deselects.
                if (Device != value)
                {
                    using (new NestedUpdater(this))
                    {
                        _oldDevice = Device;
                        if (_oldDevice != null)
                            _oldDevice.IsSelected = false;
                        Device = value;
                        if (Device != null)
                            Device.IsSelected = true;
                        ReportPropertyChanged("CurrentDevice");

                        if (value != null)
                        {
                            var options = RecodeDeviceSelector.GetOptionsInstance(MediaType);
                            if (options != null)
                            {
                                options.LastSelectedDeviceName = value.Name;
                            }
                        }
                    }
                }
            }
        }

        public virtual String PreselectedProfileGUID
        {
            get
            {
                // Profile GUID stored per media type; the CurrentProfile setter writes it.
                return RecodeDeviceSelector.GetPreselectedProfileGUID(MediaType);
            }
        }

        /// <summary>
        /// Deselects every device except the current one and resets each device's profiles. The
        /// profile is picked by the current GUID, then the media type's preselected GUID, then the
        /// device's own preselected GUID; failing all three, the first profile is taken if
        /// takeanyprofile is true, else none. With no device or no base profiles, the profile is
        /// cleared.
        /// </summary>
        public void ResetProfiles(bool takeanyprofile=true)
        {
            string deviceGUID = CurrentDevice != null ? CurrentDevice.GUID : String.Empty;

            foreach (var device in AllDevices)
            {
                if (device.GUID != deviceGUID)
                {
                    device.IsSelected = false;
                }

                device.ResetProfiles();
            }

            if (CurrentDevice != null && CurrentDevice.RecodeDevice.BaseProfiles != null)
            {
                string currentGUID = CurrentBaseProfileInfo.GUID;

                // A named profile that is not available is added to the device as a copy labelled
                // with the "Unavailable" string, so the current settings still have an entry to
                // show.
                if (!CurrentBaseProfileInfo.IsAvailable && !String.IsNullOrEmpty(CurrentBaseProfileInfo.ProfileName))
                {
                    var settingProfile = new RecodeBaseProfile();
                    settingProfile.CopyFrom(CurrentBaseProfileInfo, true, false);
                    settingProfile.ProfileName = StringLoader.Load("Unavailable");
                    CurrentDevice.Profiles.Add(new ProfilePresenter(settingProfile, CurrentMasterProfileInfo, false));
                }

                if (CurrentDevice.Profiles.Count > 0)
                {
                    ProfilePresenter profile = RecodeDeviceSelector.GetProfilePresenterByGUID(CurrentDevice.Profiles, currentGUID);

                    if (profile == null)
                    {
                        profile = RecodeDeviceSelector.GetProfilePresenterByGUID(CurrentDevice.Profiles, PreselectedProfileGUID);
                    }

                    if (profile == null)
                    {
                        profile = RecodeDeviceSelector.GetProfilePresenterByGUID(CurrentDevice.Profiles, CurrentDevice.RecodeDevice.PreselectedProfileGUID);
                    }

                    CurrentProfile = profile != null
                        ? profile : (takeanyprofile ? CurrentDevice.Profiles[0] : null);
                }
                else
                {
                    CurrentProfile = null;
                }
            }
            else
            {
                CurrentProfile = null;
            }
            ReportPropertyChanged("AllDevices");
        }

        /// <summary>
        /// The active jobs are restored from their cache only when the base cancel succeeds.
        /// </summary>
        public override bool Cancel()
        {
            if (base.Cancel())
            {
                JobStack.ActiveJobs.RestoreFromCache(true);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Open the target path picker dialog
        /// </summary>
        public virtual void BrowseForTargetPath()
        {
            // An empty result from the folder picker leaves the target folder unchanged.
            string selectedPath = RecodePickerDialog.SelectFolder(CurrentTargetPath);
            if (!String.IsNullOrEmpty(selectedPath))
            {
                CurrentTargetPath = DefaultPaths.AddTrailingSlash(selectedPath);
            }
        }

        public override void OnAppClosing()
        {
            base.OnAppClosing();
        }

        /// <summary>
        /// Dropping the cached job means a later CloseOverlay(false) has no snapshot from before
        /// deactivation.
        /// </summary>
        protected override void OnDeactivated()
        {
            base.OnDeactivated();
            _cachedJob = null;
        }

        #region commands

        private RelayCommand _closeOverlayCommand;
        private RelayCommand _startJobCommand;
        private RelayCommand _cancelJobCommand;

        public ICommand CloseOverlayCommand
        {
            get
            {
                // The parameter must be a bool, or the cast throws.
                return _closeOverlayCommand ?? (_closeOverlayCommand = new RelayCommand(param => CloseOverlay((bool)param)));
            }
        }

        public ICommand StartCommand
        {
            get
            {
                // The result of StartJob is discarded.
                return _startJobCommand ?? (_startJobCommand = new RelayCommand(param => StartJob()));
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return _cancelJobCommand ?? (_cancelJobCommand = new RelayCommand(param => Cancel()));
            }
        }

        #region  command edit profile
        
        private RelayCommand _editProfileCommand;
        /// <summary>
        /// launch the custom coding dialog
        /// </summary>
        public ICommand EditProfileCommand
        {
            get
            {
                // Created once. Executing consumes the profile customization limitation and stops
                // if it is refused. If the dialog created a profile, its device is selected by
                // GUID, and that device must be in AllDevices, since the loop reads its Profiles;
                // then the first profile with the same name is selected. Otherwise the current
                // profile is flagged custom whenever the shared settings differ from its stored
                // ones, and the views are refreshed inside a nested update. The can-execute check
                // matches the inner guard.
                if (_editProfileCommand == null)
                {
                    _editProfileCommand = new RelayCommand(a =>
                    {
                        if (!LicenseHelper.ConsumeLicenseLimitation(LicenseLimitationId.RecodeStandard_AllowProfileCustomization))
                            return;

                        if (CurrentProfile != null && CurrentProfile.AllowedByLicense)
                        {
                            EditProfileDlg dlg = CreateEditProfileDialog();
                            if (dlg == null)
                                return;

                            dlg.ShowDialog();
                            if (dlg.DeviceForCreatedProfile != null && dlg.CreatedProfile != null)
                            {
                                CurrentDevice = AllDevices.Where(i => i.GUID == dlg.DeviceForCreatedProfile.GUID).FirstOrDefault();
                                foreach (var p in CurrentDevice.Profiles)
                                {
                                    if (p.ProfileInfo.ProfileName == dlg.CreatedProfile.ProfileName)
                                    {
                                        CurrentProfile = p;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                CurrentProfile.CustomMode = !CurrentBaseProfileInfo.IsEqualTo(CurrentProfile.ProfileInfo);
                                using (new NestedUpdater(this))
                                {
                                    OnProfileChanged();
                                }
                            }
                            ReportPropertyChanged("CurrentBaseProfileInfo");
                            UpdateHWAProperties();
                        }
                    },
                    a => (CurrentProfile != null && CurrentProfile.AllowedByLicense));
                }
                return _editProfileCommand;
            }
        }

        /// <summary>
        /// Returning null cancels the edit.
        /// </summary>
        protected abstract EditProfileDlg CreateEditProfileDialog();

        RelayCommand _browsePathCommand;
        public ICommand BrowsePathCommand
        {
            get
            {
                if (_browsePathCommand == null)
                {
                    _browsePathCommand = new RelayCommand(a => BrowseForTargetPath());
                }
                return _browsePathCommand;
            }
        }

        public RecodeLimitationState IsEditProfilesLicensed
        {
            get
            {
                return LicenseHelper.CheckLimitationState(LicenseLimitationId.RecodeStandard_AllowProfileCustomization);
            }
        }

        public bool IsEditProfilesAdvertised
        {
            get
            {
                // True only when the license state asks for an advertisement rather than plain
                // denial.
                return LicenseHelper.CheckLimitationState(LicenseLimitationId.RecodeStandard_AllowProfileCustomization) == RecodeLimitationState.DisabledAdvertisement;
            }
        }

        #endregion command edit profile

        #endregion

        #region INestedUpdate

        int _updateReferenceCounter;

        public int UpdateReferenceCounter
        {
            get
            {
                return _updateReferenceCounter;
            }
            set
            {
                // Negative values are ignored. Every assignment of zero, even when the counter is
                // already zero, runs OnProfileReset.
                if (value >= 0)
                {
                    _updateReferenceCounter = value;

                    if (_updateReferenceCounter == 0)
                    {
                        OnProfileReset();
                    }
                }
            }
        }
        #endregion

        #region overall changing metters
        public double OverallVideoQuality
        {
            get
            {
                return _overallVideoQuality;
            }
            set
            {
                // Choosing an overall quality switches the shared mode to manual first. Jobs with
                // their own quality are left unchanged; for example, 60 sets each of the other
                // jobs to quality 60 with manual mode.
                CurrentQuality = OutputSizeTypes.NotSet;
                _overallVideoQuality = value;
                foreach (var jobViewModel in JobStack.ActiveJobs.Items)
                {
                    UpdateJobViewModelQuality((MediaContentJobVM)jobViewModel, value);
                }
                ReportPropertyChanged("OverallVideoQuality");
            }
        }

        protected void UpdateJobViewModelQuality(MediaContentJobVM item, double value)
        {
            // Recomputes the bitrate of every encoder only when the job has a default encoder,
            // then refreshes the job's estimated output size when it has a media source.
            if (!item.HasCustomVideoQuality)
            {
                item.CurrentVideoQuality = value;
                item.IsManualSetQuality = true;

                //to update value of video encoder
                if (item.Encoder != null &&
                    item.Encoder.Default != null)
                {
                    foreach (IEncoder encoder in item.Encoder.Encoders)
                    {
                        EncoderFactory.SetVideoBitrate(encoder, item.CurrentBaseProfileInfo);
                    }
                }
                item.ReportPropertyChanged("VideoBitRate");

                if (item.MediaSource != null)
                    item.MediaSource.UpdateEstimatedSize();
            }
        }

        #endregion

        public string Error
        {
            // Object-level validation never reports an error.
            get { return string.Empty; }
        }

        public virtual string this[string propertyName]
        {
            get
            {
                // Only the target folder is validated; an empty or invalid folder returns the
                // non-empty marker "err".
                if ((propertyName == "CurrentTargetPath") && (string.IsNullOrEmpty(this.CurrentTargetPath) || !DefaultPaths.PreCheckPathValid(this.CurrentTargetPath)))
                {
                    return "err";
                }
                return string.Empty;
            }
        }
        #endregion IJobListVM members
    }
}
