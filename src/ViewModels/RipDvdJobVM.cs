/*
 * View model for a disc-ripping job. Depending on OutputIsDVD, it either shrinks the DVD into a
 * DVD structure (a folder, an ISO image or a burned disc) or rips it to a file. OnImportDone
 * installs the imported DVD source on the UI dispatcher, then applies either audio and subtitle
 * preferences or the job's stored selection. UpdateState and UpdateEncoder keep the encoder
 * profile, the shrinking flags and the estimated sizes in step with the current base profile.
 * GenerateTasksList yields the job's tasks in order and adjusts Job.TargetPath between yields.
 * CleanUp removes the temporary and target output those tasks can leave behind.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.IO;
using System;
using System.Collections.Generic;

using Ellemex.Oops;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.CommonContracts.Encoding;
using Ellemex.Recode.JobManager;
using Ellemex.Recode.Encoding;
using Ellemex.Recode.Encoding.PTT.MediaSource;
using Ellemex.Recode.Helper;
using Ellemex.Recode.Resources;
using Ellemex.Recode.Encoding.Dvd;
using Ellemex.Recode.MediaInfo;
using Ellemex.Recode.Helper.JobProcessing;
using Ellemex.Recode.Helper.Serializer;
using Ellemex.Policy;
using Ellemex.License;

namespace Ellemex.Recode.ViewModels
{
    public sealed class RipDvdJobVM : DualMediaContentJobVM
    {
        private bool _isTargetDVD;

        /// <summary>
        /// Starting with an empty delegate means the event can be raised without a null check even
        /// when nobody has subscribed.
        /// </summary>
        public event ExpandAdvancedQualitySettings ExpandAdvancedQualitySettingsEvent = delegate { };

        #region Constructors and destructor

        public RipDvdJobVM(RecodeJob job)
            : base(job)
        {
            // IsTargetDVD starts out matching the profile's output type; UpdateState keeps it
            // synchronized afterwards.
            this.JobType = RecodeJobType.DiscRippingJob;
            this.IsTargetDVD = this.OutputIsDVD;
        }
        #endregion

        public void FireExpandAdvancedQualitySettingsEvent()
        {
            this.ExpandAdvancedQualitySettingsEvent(this, EventArgs.Empty);
        }

        public bool IsTargetDVD
        {
            get { return _isTargetDVD; }
            set
            {
                // Change notification is raised only on a real change, so repeated UpdateState
                // calls do not flood bindings.
                if (_isTargetDVD != value)
                {
                    _isTargetDVD = value;
                    ReportPropertyChanged("IsTargetDVD");
                }
            }
        }

        protected override void OnQualityChanged() //handler //used for ripping
        {
            base.OnQualityChanged();

            // The quality change is forwarded only when the rip job list is the view currently
            // shown; otherwise only the base handling runs.
            RipDvdJobListVM jobListVM = Locator.Instance.MasterVM.CurrentViewModel as RipDvdJobListVM;
            if (jobListVM != null)
            {
                jobListVM.OnQualityChanged(this);
            }
        }

        private void UpdateMediaInfo()
        {
            ReportPropertyChanged("EntireDiscModeDescription");

            ReportPropertyChanged("ExceedsTargetSize");
        }

        protected override void PreviewOrEditVideo(bool edit)
        {
            PreviewOrEditVideo("MainViewMode.DiscPlayback", edit);
        }

        public override MasterPlaybackVM PlaybackVM
        {
            get
            {
                return Locator.Instance.DVDPlaybackVM;
            }
        }

        /// <summary>
        /// Installs the imported DVD source and subscribes to its item changes before any UI-bound
        /// state is touched. Dispose removes that subscription again.
        /// </summary>
        public void OnImportDone(PttDvdMediaSource dvdMediaSource, string mediaId)
        {
            // Collects any failure from the dispatcher delegate so it can be rethrown on the
            // calling thread after Invoke returns.
            Exception ex = null;
            SetMediaSource(dvdMediaSource);

            // hookup callback for item selection changes inside the source
            ((PttDvdShrinkingMediaSource)ShrinkingMediaSource).OnItemChanged += new PttDvdShrinkingMediaSource.OnItemChangedEvent(Handle_ShrinkingMediaSource_ItemChanged);

            // Dispatcher.Invoke runs the delegate synchronously on the UI thread, so all state
            // below is set before this method continues.
            Dispatcher.Invoke(new Action(delegate
            {
                try
                {
                    // The encoder is cleared before the state refresh below. That refresh calls
                    // UpdateEncoder because IsMediaImported is set true just before it.
                    Encoder = null;

                    if (ImportedForTheFirstTime())
                    {
                        // On first import, the media ID is recorded and an empty name falls back
                        // to the default disc label. That name then also becomes the title and the
                        // disc name.
                        Job.UniqueMediaID = mediaId;

                        if (string.IsNullOrEmpty(Name))
                        {
                            Name = Locator.Options.DiscOptions.DefaultDiscLabel;
                        }

                        this.Title = Name;
                        this.CurrentTargetPath = CurrentTargetPath;
                        this.CurrentDiscName = Name;
                    }

                    try
                    {
                        // initial setup, after we have a valid dvd media source
                        IsMediaImported = true;

                        UpdateState();

                        // On a first import, or when the job has no stored item selection,
                        // language preferences are applied. Otherwise the selection saved in the
                        // job is restored, after the shrinking flags are aligned with the profile.
                        if (ImportedForTheFirstTime() || Job.JobMediaSourceItemCount == 0)
                        {
                            // apply preferences mainly to avoid cut off selectors
                            SubtitlePreferences.Apply(MediaSource as PttDvdMediaSource);
                            AudioPreferences.Apply(MediaSource as PttDvdMediaSource,
                                (item) => item is IDvdTitle || item is IDvdMenu);
                        }
                        else
                        {
                            // the profile was changed and we have to make the dvd shrink to sure to match the container if it's a dvd profile.
                            DvdShrinking = OutputIsDVD;
                            IsTargetDVD = OutputIsDVD;
                            LoadMediaSourceSelectionFromJob();
                        }

                        ((PttDvdItem)MediaSource).Update(recursive: true, silent: false);

                        UpdateMediaInfo();
                        UpdateState();
                        ReportPropertyChanged("VideoBitRateModes");

                        RipDvdJobListVM vm = Locator.Instance.RipDvdJobListVM;
                        if (vm != null)
                        {
                            // The job takes the quality mode (manual or fit-to-target) currently
                            // chosen on the rip job list.
                            IsManualSetQuality = vm.IsManualSetQuality;
                            IsFitToTarget = vm.IsFitToTarget;
                        }

                        //install the thumb
                        ThumbnailCache.SetThumb(this);
                    }
                    catch (Exception inner)
                    {
                        // A failure in setup marks the media as not imported, so the error indexer
                        // and UpdateEncoder treat the job as unready. The exception is then
                        // wrapped for the outer catch.
                        IsMediaImported = false;
                        throw new Exception("Import done exception", inner);
                    }
                }
                catch (Exception e)
                {
                    ex = e;
                }
            }));
            // The final UpdateState runs only if the dispatcher work succeeded.
            if (ex != null)
            {
                throw ex;
            }
            UpdateState();
        }

        /// <summary>
        /// Both DVD flags follow OutputIsDVD. The encoder is rebuilt from the current profile only
        /// once media has been imported, because UpdateEncoder feeds the media source.
        /// </summary>
        public override void UpdateState()
        {
            base.UpdateState();

            DvdShrinking = OutputIsDVD;
            IsTargetDVD = OutputIsDVD;

            if (IsMediaImported)
            {
                UpdateEncoder(CurrentBaseProfileInfo);
            }
        }

        /// <summary>
        /// This is an iterator, so each line after a yield runs only when the consumer asks for the
        /// next task. That is why reading ImportProgressRange, FolderName or RenamedTo from a task
        /// that was just yielded sees whatever the consumer did with that task in between.
        /// </summary>
        public override IEnumerable<RecodeTask> GenerateTasksList()
        {
            if (OutputIsDVD)
            {
                // The DVD branch stages output in a per-job folder under the temp path, named by
                // the job GUID and normalized with a trailing slash.
                string intermediatePath = Path.Combine(Locator.Options.Pathes.TempPath, Job.GUID);
                intermediatePath = DefaultPaths.AddTrailingSlash(DefaultPaths.MakePathValid(intermediatePath, 9));

                // The splitter divides the overall progress into import, shrink, ISO-writing and
                // burn shares, based on the target type.
                DiscRippingProgressSplitter evenSplitter = new DiscRippingProgressSplitter(CurrentTargetID);
                double importTaskProgress = 0;
                string sourcePath = this.MediaSource == null ? "" : this.MediaSource.Uri.LocalPath;

                // If the source is missing or its folder no longer exists, an import task is
                // queued first. It starts with a small range, and its analysis share is taken from
                // the splitter.
                if (this.MediaSource == null || !Directory.Exists(sourcePath))
                {
                    IsMediaImported = false;

                    // Added a "small" import range due to initial read operations of the source directory
                    var importDVDTask = new DVDImportTask(0.01, this);
                    importDVDTask.AnalysisProgressRange = evenSplitter.Import;

                    yield return importDVDTask;

                    importTaskProgress = importDVDTask.ProgressRange;
                }

                // The splitter's import share is replaced by the range the import task ended with,
                // or set to 0 when no import was needed.
                evenSplitter.Import = importTaskProgress;

                // For a local-drive target, the created folder itself becomes the shrink
                // destination, so no separate temporary copy is needed. The job's target path is
                // also updated to that folder.
                if (Job.BaseProfile.TargetTypeID.ID == TargetType.LocalDrive)
                {
                    //CreateFolderTask is only for the LocalDrive TargetType
                    var createFolderTask = new CreateFolderTask(Job.TargetPath);
                    yield return createFolderTask;

                    intermediatePath = createFolderTask.FolderName;

                    Job.TargetPath = createFolderTask.FolderName;
                }

                yield return new CheckFreeSpaceTask(this, intermediatePath, 1);
                yield return new JobLoggingTask(this);

                IDvdMediaSource dvdMediaSource = this.MediaSource as IDvdMediaSource;
                string originalTargetPath = Job.TargetPath;

                // A null task is yielded when the source is not an IDvdMediaSource; consumers of
                // this list must tolerate null entries.
                yield return dvdMediaSource == null ? null : new DVDShrinkTask(
                    progress: evenSplitter.Shrink,
                    job: this,
                    intermediatePath: intermediatePath
                    );

                // The target path captured before the shrink is restored because the shrink task
                // changes Job.TargetPath. The ISO and burn steps below need the original path.
                Job.TargetPath = originalTargetPath; // shrink task overrides this

                if (this.CurrentTargetID == TargetType.ISO)
                {
                    // Creating the ISO target folder is best effort; failures are ignored here and
                    // surface later when the ISO is written.
                    if (!Directory.Exists(Job.TargetPath))
                    {
                        try
                        {
                            Directory.CreateDirectory(Job.TargetPath);
                        }
                        catch (Exception) { }
                    }

                    // The ISO is written as TargetPath plus DiscName plus ".iso"; for example,
                    // folder "D:\Out" and disc "MOVIE" give "D:\Out\MOVIE.iso". If the save task
                    // reports a rename, the job's target path becomes that renamed path.
                    RenameTargetArgs args = new RenameTargetArgs();
                    yield return new DVDSaveISOTask(
                        progressRange: evenSplitter.WriteISO,
                        sourcePath: intermediatePath,
                        targetPath: DefaultPaths.AddTrailingSlash(Job.TargetPath) + Job.DiscName + ".iso",
                        discName: Job.DiscName,
                        args: args
                        );

                    if (!string.IsNullOrEmpty(args.RenamedTo))
                    {
                        Job.TargetPath = args.RenamedTo;
                    }
                }
                else if (this.CurrentTargetID == TargetType.DISC)
                {
                    yield return new DVDBurnTask(this, evenSplitter.Burn, intermediatePath, 1, Job);
                }

                // The staging folder is removed unless it was the local-drive target itself.
                // IOExceptions are swallowed so that a locked file does not abort the sequence.
                if (this.CurrentTargetID != TargetType.LocalDrive)
                {
                    try
                    {
                        Directory.Delete(intermediatePath, true);
                    }
                    catch (IOException)
                    {
                    }
                }
            }
            else
            {
                // The file-rip branch keeps 5% of the progress for splitting when that is enabled,
                // and gives the rest to ripping.
                bool splitFile = IsSplittingEnabled;

                // Reserve .05 for splitFile, so the rest 95 % are for ripping and compression.
                double remainingProgress = splitFile ? 0.95 : 1.0;
                string sourcePath = this.MediaSource == null ? "" : this.MediaSource.Uri.LocalPath;

                if (this.MediaSource == null || !Directory.Exists(sourcePath))
                {
                    IsMediaImported = false;

                    // Added a "small" import range due to initial read operations of the source directory
                    var importDVDTask = new DVDImportTask(0.005, this);
                    importDVDTask.AnalysisProgressRange = 0.01;

                    yield return importDVDTask;

                    // The import's reported range is subtracted from the rip share. For example,
                    // with splitting enabled and an import range of 0.005, the rip task gets 0.95
                    // − 0.005 = 0.945.
                    remainingProgress -= importDVDTask.ProgressRange;
                }
                yield return new CheckFreeSpaceTask(this, this.Job.TargetPath, 1);
                yield return new JobLoggingTask(this);

                // The rip task receives whatever share is left, so the shares of all queued tasks
                // add up to 1.0.
                yield return new DVDRipTask(remainingProgress, this);

                if (splitFile)
                {
                    yield return new FileSplittingTask(0.05, this);
                }
            }
        }

        /// <summary>
        /// Only DVD-structure output leaves anything to clean up here; file rips are left
        /// untouched.
        /// </summary>
        public override void CleanUp(bool removeTargetOutput)
        {
            if (OutputIsDVD)
            {
                try
                {
                    // The Import-Dir was already deleted
                    if (CurrentTargetID == TargetType.LocalDrive) // IsLocalDrive { CurrentTargetID == TargetType.LocalDrive }
                    {
                        // For a local drive, the target folder held the shrink output directly, so
                        // it is deleted only when the caller asks for the target output to be
                        // removed.
                        if (removeTargetOutput)
                            Directory.Delete(this.Job.TargetPath, true);
                    }
                    else
                    {
                        // For other targets, the temp staging folder named by the job GUID is
                        // removed in every case. The ISO file is also removed on request, unless
                        // the target is a burned disc.
                        if (Directory.Exists(Path.Combine(Locator.Options.Pathes.TempPath, Job.GUID)))
                            Directory.Delete(Path.Combine(Locator.Options.Pathes.TempPath, Job.GUID), true);

                        // When TargetPath is a directory, the ISO is DiscName.iso inside it.
                        // Otherwise TargetPath is taken to be the ISO file itself, as after a
                        // rename. IOException and UnauthorizedAccessException are swallowed so
                        // cleanup never throws them.
                        if (removeTargetOutput && CurrentTargetID != TargetType.DISC)
                        {
                            // remove the ISO image target if exists
                            string isoPath = Directory.Exists(Job.TargetPath)
                                ? Path.Combine(Job.TargetPath, Job.DiscName + ".iso")
                                : Job.TargetPath;
                            File.Delete(isoPath);
                        }
                    }
                }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            }
        }

        /// <summary>
        /// Before import, every property reports an empty string.
        /// </summary>
        public override string this[string propertyName]
        {
            get
            {
                if (!IsMediaImported)
                    return string.Empty;

                // A property counts as clean when the base indexer returns nothing. The exception
                // is "CurrentTarget" on a DVD-video-folder target, which returns "err" even when
                // the base has no message.
                if (string.IsNullOrEmpty(base[propertyName]) && !(propertyName == "CurrentTarget" && CurrentTargetID == TargetType.DVDVideoFolder))
                    return string.Empty;

                return "err";
            }
        }

        public RecodeLimitationState IsCustomModeLicensed
        {
            get
            {
                // The license limitation state for custom rip mode is queried on every read, so
                // its value is never cached.
                return LicenseHelper.CheckLimitationState(LicenseLimitationId.Recode_RipDVD_CustomMode, true);
            }
        }

        public bool IsCustomModeAdvertised
        {
            get
            {
                // True only when the same limitation check reports the Advertise state.
                return LicenseHelper.CheckLimitationState(LicenseLimitationId.Recode_RipDVD_CustomMode, true) == RecodeLimitationState.Advertise;
            }
        }

        /// <summary>
        /// CurrentBaseProfileInfo also changes the mediasourceselection and thus changes the target size and the ui of
        /// media selection. Therefore we need a special auto applying mechanism for profiles: the job properties are
        /// required when setting the new media source for the new selection of audio and subtitles.
        /// </summary>
        public override RecodeBaseProfile CurrentBaseProfileInfo
        {
            get
            {
                return base.CurrentBaseProfileInfo;
            }

            set
            {
                // TargetSizeDescription depends on the profile's output size settings, so it is
                // re-announced after every profile change.
                base.CurrentBaseProfileInfo = value;

                ReportPropertyChanged("TargetSizeDescription");
            }
        }

        /// <summary>
        /// updateEncoder creates a new Encoder from actualBaseProfile and passes it to mediaSource.SetEncoderProfile, which creates a copy internally.
        /// </summary>
        public override void UpdateEncoder(RecodeBaseProfile baseProfile)
        {
            // After the base update, both the shrinking source and the ripping source are told
            // whether the profile is audio-only, and the new encoder is pushed to the DVD source.
            base.UpdateEncoder(baseProfile);

            var mediaSource = this.MediaSource as PttDvdMediaSource;
            if (mediaSource != null)
            {
                ShrinkingMediaSource.IsAudioOnly = IsAudioOnlyProfile;
                RippingMediaSource.IsAudioOnly = IsAudioOnlyProfile;

                mediaSource.SetEncoderProfile(Encoder);

                // The forced target-size refresh has to happen before the size estimate is
                // recalculated, so the estimate uses up-to-date per-item targets.
                ForceUpdateTargetSize();

                mediaSource.UpdateEstimatedSize();

                ReportPropertyChanged("EstimatedResolution");
                ReportPropertyChanged("CurrentBaseProfileInfo");
            }
        }

        /// <summary>
        /// Applies only in fit-to-target mode for DVD output, and only when both an encoder and a
        /// source exist.
        /// </summary>
        private void ForceUpdateTargetSize()
        {
            // we need to force and update of the selected target size for items in the media source
            // otherwise they dont effect the target size to set correctly
            if ((IsFitToTarget) && (this.OutputIsDVD) && (Encoder != null) && (MediaSource != null))
            {
                // The target size is lowered by 2048 and then restored, and the profile is pushed
                // to the source after each step. With an original 4,700,000,000, the source first
                // sees 4,699,997,952 and then 4,700,000,000 again, so it registers a change even
                // though the final value is the same.
                long oldValue = Encoder.Default.TargetSize.Value;
                Encoder.Default.TargetSize.SetValueIfSupported(oldValue - 2048);
                MediaSource.SetEncoderProfile(Encoder);

                Encoder.Default.TargetSize.SetValueIfSupported(oldValue);
                MediaSource.SetEncoderProfile(Encoder);
            }
        }

        public TargetType CurrentTargetID
        {
            get
            {
                // Always read from the job's base profile, so a profile change takes effect
                // immediately in the task and cleanup branches.
                return Job.BaseProfile.TargetTypeID.ID;
            }
        }

        public double MediaSourceQuality
        {
            get
            {
                // When the source does not expose compression quality, the getter returns 0 and
                // the setter does nothing.
                var compressableItem = MediaSource as ICompressableItem;
                if (compressableItem == null)
                    return 0;

                return compressableItem.Quality;
            }
            set
            {
                var compressableItem = MediaSource as ICompressableItem;
                if (compressableItem != null)
                {
                    compressableItem.Quality = value;
                    ReportPropertyChanged("MediaSourceQuality");
                }
            }
        }

        public override RecodeCanStart CanStart()
        {
            // Any non-Yes result from the base check is returned unchanged.
            RecodeCanStart r = base.CanStart();
            if (r != RecodeCanStart.Yes)
            {
                return r;
            }

            OutputSizeTypes sizeType = CurrentBaseProfileInfo.OutputSizeTypeID.ID;
            var m = false;

            // A missing target path blocks the start only for non-disc targets; a disc burn needs
            // no path.
            if (CurrentTargetID != TargetType.DISC)
            {
                m |= string.IsNullOrEmpty(CurrentTargetPath);
            }
            else
            {
                m = false; // for real target
            }

            // The target size is checked only when the path requirement is met; its failure result
            // is returned as is.
            if (!m) // if we we will going into the backend
            {
                r = CheckTargetSize();
                if (r != RecodeCanStart.Yes)
                {
                    return r;
                }
            }

            if (!m)
                return RecodeCanStart.Yes;
            else
                return RecodeCanStart.No;

        }
        #region From MediaInfoDVDView.xaml
        public string EntireDiscModeDescription
        {
            get
            {
                // Returns an empty string when no media info exists yet. When media info is
                // present, it must be a MediaInfoDvd.
                return ModeDescription(this.MediaInfo != null ? (this.MediaInfo as MediaInfoDvd).EntireDVD : null);
            }
        }

        /// <summary>
        /// Subtitles read "none" when AllSubtitles is null, and otherwise "all" or "custom".
        /// Languages are always "all" or "custom". The language text is passed as the first format
        /// argument and the subtitle text as the second.
        /// </summary>
        private string ModeDescription(SelectedSettings media)
        {
            if (media == null)
                return string.Empty;

            string subtitlesSelection = StringLoader.Load("idsNoneMode");
            if (media.AllSubtitles != null)
            {
                subtitlesSelection = StringLoader.Load(media.AllSubtitles.Value ? "idsUserSelectionAll" : "idsUserSelectionCustom");
            }

            string languageSelection = StringLoader.Load(media.AllLanguages ? "idsUserSelectionAll" : "idsUserSelectionCustom");

            return string.Format(StringLoader.Load("idsModeDescription"), languageSelection, subtitlesSelection);
        }

        public string TargetSizeDescription
        {
            get
            {
                // A custom size type is shown as the fit-quality label followed by the chosen
                // fit-to-target size. Any other size type shows its own localized description.
                if (CurrentBaseProfileInfo.OutputSizeTypeID.ID == OutputSizeTypes.Custom)
                {
                    return string.Format("{0} {1}", StringLoader.Load("idsFitQualityToTarget"),
                        ((OutputFitToTargetSize)CurrentBaseProfileInfo.OutputFitToTargetSizeID.ID).GetLocalizedDescription());
                }

                return ((OutputSizeTypes)CurrentBaseProfileInfo.OutputSizeTypeID.ID).GetLocalizedDescription();
            }
        }

        public SelectedSettings ActiveSettings
        {
            get
            {
                // Requires media info to be a MediaInfoDvd; no null check is made here.
                return (this.MediaInfo as MediaInfoDvd).EntireDVD;
            }
        }
        #endregion

        /// <summary>
        /// Undoes the item-change subscription made in OnImportDone. If the job list shown has its
        /// overlay open, the overlay is closed and its job view model is cleared.
        /// </summary>
        protected override void Dispose(bool releaseManagedResources)
        {
            if (IsDisposed) return;

            if (releaseManagedResources)
            {
                var pttDvdShrinkingMediaSource = ShrinkingMediaSource as PttDvdShrinkingMediaSource;
                if (pttDvdShrinkingMediaSource != null)
                {
                    pttDvdShrinkingMediaSource.OnItemChanged -= Handle_ShrinkingMediaSource_ItemChanged;
                }

                var jobListVM = Locator.Instance.MasterVM.CurrentViewModel as RipDvdJobListVM;
                if (jobListVM != null)
                {
                    if (jobListVM.OverlayIsActive)
                    {
                        jobListVM.OverlayIsActive = false;
                        jobListVM.JobViewModel = null;
                    }
                }
            }

            base.Dispose(releaseManagedResources);
        }

        /// <summary>
        /// Item changes inside the shrinking source matter only in fit-to-target mode, where the
        /// per-item target sizes must be recalculated.
        /// </summary>
        private void Handle_ShrinkingMediaSource_ItemChanged(PttDvdItem item)
        {
            if (IsFitToTarget) //only when fitToTarget is selected do we want to update the current selection
            {
                // BeginInvoke queues the work on the UI thread without blocking the source that
                // raised the change.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // The forced size refresh and the silent recursive update run inside the
                    // helper's scope, created with false. The refresh comes first so the update
                    // works from the refreshed target sizes.
                    using (new PttDvdShrinkingMediaSource.EnableSendChangeEventsHelper(
                        (PttDvdShrinkingMediaSource)ShrinkingMediaSource, false))
                    {
                        ForceUpdateTargetSize(); //force udpdate before item update!
                        ShrinkingMediaSource.Update(recursive: true, silent: true); /*gets the size and select named items like main*/
                    }
                }));
            }
        }
    }
}
