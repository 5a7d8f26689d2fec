/*
 * A view model for one media transcoding job: it exposes the job's profile, encoder, media source
 * and output path to bindings, and validates the job before it starts. Changing the profile copies
 * values into the job's own profile object, clears the cached bitrate-mode list and refreshes
 * subtitle locks. UpdateEncoder rebuilds or reconfigures the per-title encoders and then resets
 * quality and size estimates. CanStart runs its checks in order: base checks, stream selection
 * (which may show dialogs and remove extra streams), encoder presence, then the MP3 length limit.
 * Preview, edit and removal go through lazily created commands that check the license or update
 * the job lists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Ellemex.License;
using Ellemex.Framework.Toolkit;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.CommonContracts.Encoding;
using Ellemex.Recode.CommonDialogs;
using Ellemex.Recode.Encoding;
using Ellemex.Recode.Encoding.PTT;
using Ellemex.Recode.Encoding.PTT.Helpers;
using Ellemex.Recode.Encoding.PTT.MediaSource;
using Ellemex.Recode.Helper;
using Ellemex.Recode.Helper.Localization;
using Ellemex.Recode.Helper.Serializer;
using Ellemex.Recode.JobManager;
using Ellemex.Recode.MediaInfo;
using Ellemex.Recode.Resources;

namespace Ellemex.Recode.ViewModels
{
    public abstract class MediaContentJobVM : JobVMBase, IDataErrorInfo, INestedUpdate
    {
        private readonly object _syncObject = new object();

        #region Private Fields

        /// <summary>
        /// Master profile looked up from the job's base profile; it is refreshed whenever the base
        /// profile is replaced through CurrentBaseProfileInfo.
        /// </summary>
        private RecodeBaseProfile _currentMasterProfileInfo;
        private TargetAudioAttributes _targetAudioAttributes;
        private bool _isSourceInfoExpanded;
        private bool _isManualSetQuality;
        private bool _isFitToTarget;
        private IItem _selectedItem;
        private IMediaInfo _mediaInfo;
        private bool _isMediaImported;
        private EncoderContainer _encoder;
        private IMediaSource _mediaSource;
        /// <summary>
        /// Cache for VideoBitRateModes; set to null whenever the profile or encoder changes so that
        /// the next read rebuilds it.
        /// </summary>
        private ListPropertyPresenter<BitrateMode> _videoBitRateModes;
        /// <summary>
        /// Protected so that derived view models can supply their own command instances in place of
        /// the lazily created ones.
        /// </summary>
        protected RelayCommand _editVideoCommand, _previewVideoCommand;
        private RelayCommand _removeJobCommand;
        /// <summary>
        /// Nesting depth used by INestedUpdate; see UpdateReferenceCounter for what happens when it
        /// returns to zero.
        /// </summary>
        private int _updateReferenceCounter;

        #endregion Private Fields

        public abstract MasterPlaybackVM PlaybackVM { get; }

        #region Constructor

        public MediaContentJobVM(RecodeJob job)
            : base(job)
        {
            // The profile is marked unavailable first and only switched back on when its GUID
            // matches a known base profile, compared case-insensitively. The early return is
            // harmless because nothing follows the loop.
            CurrentMasterProfileInfo = RecodeJobManager.GetMasterProfile(Job.BaseProfile);
            var profileId = Job.BaseProfile.GUID;
            Job.BaseProfile.IsAvailable = false;
            foreach (var availableProfile in JobStack.JobManager.AllBaseProfiles)
            {
                if (availableProfile.GUID.Equals(profileId, StringComparison.InvariantCultureIgnoreCase))
                {
                    Job.BaseProfile.IsAvailable = true;
                    return;
                }
            }
        }

        #endregion Constructor

        //helper used by check that calculates the needed codecs
        public IEnumerable<LicenseLimitationId> GetCodecLimitations()
        {
            // This is a lazy iterator, so nothing runs until the caller enumerates it. With no
            // encoder it yields nothing.
            if (Encoder != null)
            {
                // For each title it yields one video codec limitation when that title's encoder
                // has a video part, followed by one limitation per enabled audio stream.
                foreach (PttItem title in MediaSource.MediaTitles())
                {
                    PttEncoder encoder = Encoder[title] as PttEncoder;
                    if (encoder != null && encoder.Profile != null)
                    {
                        if (encoder.Video != null)
                        {
                            yield return EncoderLicenseHandling.GetVideoCodecLimitationID(encoder.Video.Encoding.Value);
                        }

                        // Enabled audio streams are matched to encoder audio slots by position
                        // after sorting by Index. For example, enabled streams with indexes 3 and
                        // 1 map to Audio(0) for index 1 and Audio(1) for index 3.
                        int audioIndex = 0;
                        foreach (var audioStream in title.Descendants().Where(a => a is IAudioStream && a.Enabled).
                            OrderBy(a => a.Index).Select(a => a as IAudioStream))
                        {
                            var audioEncoder = encoder.Audio(audioIndex++);
                            if (audioEncoder != null)
                            {
                                yield return EncoderLicenseHandling.GetAudioCodecLimitationID(
                                    audioEncoder.Encoding.Value, (int)audioEncoder.Channels.Value);
                            }
                        }
                    }
                }
            }
        }

        #region Public Properties

        public TargetAudioAttributes TargetAudioAttributes
        {
            // When no value has been assigned, each read builds a fresh instance from the current
            // media source and does not store it.
            get { return _targetAudioAttributes ?? new TargetAudioAttributes(MediaSource); }
            set
            {
                if (value != _targetAudioAttributes)
                {
                    _targetAudioAttributes = value;
                    ReportPropertyChanged("TargetAudioAttributes");
                }
            }
        }

        public bool IsSourceInfoExpanded
        {
            get { return _isSourceInfoExpanded; }
            set
            {
                if (_isSourceInfoExpanded != value)
                {
                    _isSourceInfoExpanded = value;
                    ReportPropertyChanged("IsSourceInfoExpanded");
                }
            }
        }

        public override string ToString()
        {
            if (Job == null)
            {
                return base.ToString();
            }
            // Produces "ListItem" followed by the job GUID. The base ToString is used only when
            // there is no job.
            return "ListItem" + Job.GUID;
        }

        public bool IsManualSetQuality
        {
            get { return _isManualSetQuality; }
            set
            {
                // Unlike the setters above, this one raises change notification even when the
                // value is unchanged, and so does IsFitToTarget.
                _isManualSetQuality = value;
                ReportPropertyChanged("IsManualSetQuality");
            }
        }

        public bool IsFitToTarget
        {
            get { return _isFitToTarget; }
            set
            {
                _isFitToTarget = value;
                ReportPropertyChanged("IsFitToTarget");
            }
        }

        public IItem SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                if (_selectedItem != value)
                {
                    _selectedItem = value;

                    if (Encoder != null)
                    {
                        // The encoder is reinitialised for the newly selected item before
                        // listeners hear of the change, so bindings that read encoder values get
                        // the new item's settings.
                        Encoder.InitEncoderForItem(value);
                    }

                    ReportPropertyChanged("SelectedItem");
                }
            }
        }

        public IMediaInfo MediaInfo
        {
            get { return _mediaInfo; }
            set
            {
                _mediaInfo = value;
                ReportPropertyChanged("MediaInfo");
            }
        }

        public bool IsMediaImported
        {
            get { return _isMediaImported; }
            set
            {
                _isMediaImported = value;
                ReportPropertyChanged("IsMediaImported");
            }
        }

        //default implementation of 'Encoder' - the default encoder
        public virtual EncoderContainer Encoder
        {
            get
            {
                return _encoder;
            }
            set
            {
                _encoder = value;
                ReportPropertyChanged("Encoder");
            }
        }

        public long VideoBitRate
        {
            // Falls back to 0 when there is no encoder, no default encoder, or the default video
            // encoder does not support a bitrate.
            get { return Encoder != null && Encoder.Default != null && Encoder.Default.Video.Bitrate.IsSupported ? Encoder.Default.Video.Bitrate.Value : 0; }
        }

        public IMediaSource MediaSource
        {
            get
            {
                return _mediaSource;
            }
            set
            {
                _mediaSource = value;
                ReportPropertyChanged("MediaSource");
                if (value != null)
                {
                    // Subtitle locks depend on the profile's container, so a newly assigned media
                    // source has them recalculated right away. This reads CurrentBaseProfileInfo,
                    // so a profile must be present.
                    EnableDisableSubtitles();
                }
            }
        }

        public Ellemex.Recode.CommonContracts.Resolution DesiredResolution
        {
            get
            {
                // With an unknown resolution ID, the size comes from the default video encoder's
                // width and height.
                if (CurrentBaseProfileInfo.ResolutionID.ID == Ellemex.Recode.CommonContracts.Encoding.Resolution.Unknown)
                {
                    return new Ellemex.Recode.CommonContracts.Resolution(Encoder.Default.Video.Width.Value,
                        Encoder.Default.Video.Height.Value);
                }

                // Otherwise the ID's NumValue packs width times 10000 plus height. For example,
                // 19201080 gives 19201080 / 10000 = 1920 and 19201080 % 10000 = 1080.
                return new Ellemex.Recode.CommonContracts.Resolution(CurrentBaseProfileInfo.ResolutionID.NumValue / 10000,
                    CurrentBaseProfileInfo.ResolutionID.NumValue % 10000);
            }
        }
        public string EstimatedResolution
        {
            get
            {
                var notAvailable = StringLoader.Load("idsNotAvailable");
                if (CurrentBaseProfileInfo != null && Encoder != null)
                {
                    string output;
                    // When the packed resolution disagrees with the profile's own ResolutionX and
                    // ResolutionY, the text is labelled as corrected and shows the profile's
                    // values.
                    if (DesiredResolution.Horizontal != CurrentBaseProfileInfo.ResolutionX ||
                        DesiredResolution.Vertical != CurrentBaseProfileInfo.ResolutionY)
                    {
                        output = string.Format("{0} {1} x {2}",
                            StringLoader.Load("idsCorrectedResolutionForCurrentMedia"),
                            CurrentBaseProfileInfo.ResolutionX, CurrentBaseProfileInfo.ResolutionY);
                    }
                    else if(CurrentBaseProfileInfo.ResolutionID.ID == Ellemex.Recode.CommonContracts.Encoding.Resolution.Unknown && CurrentBaseProfileInfo.ResolutionX == 0 && CurrentBaseProfileInfo.ResolutionY == 0)
                    {
                        // An unknown resolution ID together with zero X and Y shows the localized
                        // "unknown" description instead of "0 x 0".
                        output = Ellemex.Recode.CommonContracts.Encoding.Resolution.Unknown.GetLocalizedDescription();
                    }
                    else
                    {
                        output = DesiredResolution.ToString();
                    }

                    // A non-empty crop on the main title adds a "cropped" marker after the
                    // resolution text.
                    if (MediaSource.MainTitle == null || MediaSource.MainTitle.Crop == null || MediaSource.MainTitle.Crop.IsEmpty)
                    {
                        return output;
                    }

                    return string.Format("{0} [{1}]", output, StringLoader.Load("idsCropped"));
                }
                return notAvailable;
            }
        }

        public RecodeDevice CurrentDevice
        {
            get { return Job.Device; }
            set
            {
                Job.Device = value;
                ReportPropertyChanged("CurrentDevice");
            }
        }

        public virtual RecodeBaseProfile CurrentBaseProfileInfo
        {
            get
            {
                return Job.BaseProfile;
            }
            set
            {
                if (value != null)
                {
                    // The new profile's values are copied into the existing Job.BaseProfile object
                    // instead of replacing the reference, so the job keeps the same instance. A
                    // null value skips the copy but still raises every notification below.
                    Job.BaseProfile.CopyFrom(value, true, true);
                    CurrentMasterProfileInfo = RecodeJobManager.GetMasterProfile(Job.BaseProfile);
                    OnCurrentProfileHasChanged();
                }
                // Name, description, DVD flag and extension all derive from the base profile, so
                // each of them is re-announced.
                ReportPropertyChanged("CurrentBaseProfileInfo");
                ReportPropertyChanged("CurrentBaseProfileName");
                ReportPropertyChanged("JobDescription");
                ReportPropertyChanged("OutputIsDVD");
                ReportPropertyChanged("JobExtension");
            }
        }

        public string CurrentBaseProfileName
        {
            get
            {
                if (!CurrentBaseProfileInfo.IsAvailable)
                {
                    return StringLoader.Load("idsUnavailable");
                }
                return CurrentBaseProfileInfo.ProfileName;
            }
        }

        public virtual RecodeBaseProfile CurrentMasterProfileInfo
        {
            get
            {
                return _currentMasterProfileInfo;
            }
            protected set
            {
                _currentMasterProfileInfo = value;
                ReportPropertyChanged("CurrentMasterProfileInfo");
            }
        }

        public virtual bool HasCustomVideoQuality
        {
            get
            {
                if (CurrentBaseProfileInfo == null)
                {
                    return false;
                }
                return CurrentBaseProfileInfo.HasCustomVideoQuality;
            }
            set
            {
                if (value != HasCustomVideoQuality)
                {
                    // Turning custom quality on or off also forces the output size type to
                    // BestQuality. After that, every job view model in the current job list is
                    // refreshed, but only when the current view is a JobListVMBase.
                    CurrentBaseProfileInfo.HasCustomVideoQuality = value;
                    CurrentBaseProfileInfo.OutputSizeTypeID.ID = OutputSizeTypes.BestQuality;
                    ReportPropertyChanged("HasCustomVideoQuality");
                    JobListVMBase jobListVMBase = Locator.Instance.MasterVM.CurrentViewModel as JobListVMBase;
                    if (jobListVMBase != null)
                    {
                        jobListVMBase.UpdateJobViewModels();
                    }
                }
            }
        }

        public double CurrentVideoQuality
        {
            get
            {
                if (CurrentBaseProfileInfo != null)
                {
                    return CurrentBaseProfileInfo.VideoQuality;
                }
                return 0.0;
            }
            set
            {
                if (CurrentBaseProfileInfo.VideoQuality != value)
                {
                    CurrentBaseProfileInfo.VideoQuality = value;
                    ReportPropertyChanged("CurrentVideoQuality");
                    // OnQualityChanged is a hook for derived classes; it is called only when the
                    // stored value actually changes.
                    OnQualityChanged();
                }
            }
        }

        public double CurrentVBRVideoQuality
        {
            get
            {
                if (CurrentBaseProfileInfo != null)
                {
                    return CurrentBaseProfileInfo.VBRVideoQuality;
                }
                return 0.0;
            }
            set
            {
                if (CurrentBaseProfileInfo.VBRVideoQuality != value)
                {
                    CurrentBaseProfileInfo.VBRVideoQuality = value;
                    ReportPropertyChanged("CurrentVBRVideoQuality");
                    OnQualityChanged();
                }
            }
        }

        public bool IsAudioOnlyProfile
        {
            get
            {
                // A profile counts as audio-only only when it has a non-empty GUID and no video
                // format.
                return CurrentBaseProfileInfo != null && !String.IsNullOrEmpty(CurrentBaseProfileInfo.GUID) &&
                       CurrentBaseProfileInfo.VideoFormatID.ID == VideoEncoding.None;
            }
        }

        public virtual bool IsEditAvailable
        {
            get
            {
                // Editing is offered whenever the edit license state is anything other than
                // Disabled, so the Advertise state also shows the edit option. The DVD output
                // format never allows editing.
                return (!OutputIsDVD &&
                        LicenseHelper.CheckLimitationState(LicenseLimitationId.EditVideoBasic) != RecodeLimitationState.Disabled);
            }
        }

        public bool IsEditAdvertised
        {
            get
            {
                return LicenseHelper.CheckLimitationState(LicenseLimitationId.EditVideoBasic) == RecodeLimitationState.Advertise;
            }
        }

        protected bool IsSplittingEnabled
        {
            get
            {
                // Splitting needs all of these: a split size above zero, an M2TS container, and
                // MPEG2 or AVC video.
                return CurrentBaseProfileInfo != null &&
                        CurrentBaseProfileInfo.OutputSplitSizeID.NumValue > 0 &&
                        CurrentBaseProfileInfo.ContainerID.ID == ContainerFormats.M2TS &&
                        (CurrentBaseProfileInfo.VideoFormatID.ID == VideoEncoding.MPEG2 ||
                        CurrentBaseProfileInfo.VideoFormatID.ID == VideoEncoding.AVC);
            }
        }

        protected override void OnCurrentProfileHasChanged()
        {
            // The bitrate-mode list was built from the previous profile, so it is dropped here and
            // rebuilt on the next read.
            _videoBitRateModes = null;
            ReportPropertyChanged("VideoBitRateModes");
            ReportPropertyChanged("IsAudioOnlyProfile");
            ReportPropertyChanged("IsEditAvailable");

            EnableDisableSubtitles();
            base.OnCurrentProfileHasChanged();
        }

        protected virtual void OnQualityChanged()
        {
        }

        public virtual void OnVideoEdited()
        {
            if (MediaSource != null && Encoder != null)
            {
                // The estimated output size is recalculated only when both a media source and an
                // encoder exist.
                MediaSource.UpdateEstimatedSize();
            }
        }

        public ListPropertyPresenter<BitrateMode> VideoBitRateModes
        {
            get
            {
                try
                {
                    if (_videoBitRateModes == null && Encoder != null)
                    {
                        // The presenter combines the master profile's mode, the job profile's mode
                        // and the default encoder's bitrate mode.
                        _videoBitRateModes = ListPropertyPresenter<BitrateMode>.Create(
                            CurrentMasterProfileInfo.VideoBitRateModeID,
                            CurrentBaseProfileInfo.VideoBitRateModeID,
                            Encoder.Default.Video.BitrateMode,
                            a =>
                            {
                                // The block is empty, so a mode change here has effect only
                                // through constructing and disposing a NestedUpdater for this view
                                // model.
                                using (new NestedUpdater(this))
                                {
                                }
                            });
                    }
                    return _videoBitRateModes;
                }
                catch (Exception)
                {
                    // Any failure while building the list returns null to the binding. The cache
                    // stays empty, so the next read tries again.
                    return null;
                }
            }
        }

        public bool IsPlaybackButtonShown
        {
            get
            {
                return LicenseHelper.CheckLimitationState(LicenseLimitationId.PlaybackVideo) !=
                       RecodeLimitationState.Disabled;
            }
        }

        public string JobDescription
        {
            get
            {
                // The target file name is used, or the job title when the path has no file name.
                // The profile name is appended when there is a profile, for example "clip.mp4 - "
                // followed by the profile name.
                string desc = Path.GetFileName(Job.TargetPath);
                if (string.IsNullOrEmpty(desc))
                {
                    desc = Job.Title;
                }

                if (CurrentBaseProfileInfo != null)
                {
                    return desc + " - " + CurrentBaseProfileName;
                }
                return desc;
            }
        }

        public bool OutputIsDVD
        {
            get
            {
                return CurrentBaseProfileInfo != null &&
                    CurrentBaseProfileInfo.VideoFormatID.ID == VideoEncoding.MPEG2_DVD;
            }
        }

        /// <summary>
        /// The base implementation does nothing; the overload that takes a view mode does the
        /// actual switch to the playback view.
        /// </summary>
        protected virtual void PreviewOrEditVideo(bool edit)
        {
        }

        protected void PreviewOrEditVideo(string mode, bool edit)
        {
            // This local variable hides the PlaybackVM property, and it reads the abstract
            // property once.
            MasterPlaybackVM PlaybackVM = this.PlaybackVM;
            if (MediaSource == null || PlaybackVM == null)
            {
                return;
            }
            // The playback view model receives the media source and this job becomes the current
            // job before the view switch; edit mode is set only afterwards.
            PlaybackVM.MediaSource = MediaSource;
            Locator.Instance.MasterVM.CurrentJobViewModel = this;
            Locator.Instance.MasterVM.TrySelectView(mode);
            PlaybackVM.IsEditMode = edit;
        }

        private void StartPreviewOrEditVideo(bool edit)
        {
            // Preview needs the playback license in the Enabled state. Edit needs the playback
            // license and the basic edit license both Enabled, so an Advertise state blocks here
            // even though IsEditAvailable shows the option.
            if (EncoderLicenseHandling.CheckLimitationID(LicenseLimitationId.PlaybackVideo, true) != RecodeLimitationState.Enabled
                || (edit && EncoderLicenseHandling.CheckLimitationID(LicenseLimitationId.EditVideoBasic, true) != RecodeLimitationState.Enabled))
            {
                Logger.Warn("Preview/Edit not allowed by license");
                return;
            }
            PreviewOrEditVideo(edit);
        }

        public ICommand EditVideoCommand
        {
            get
            {
                if (_editVideoCommand == null)
                {
                    // The command is created on first access and then reused, so every binding
                    // gets the same instance.
                    _editVideoCommand = new RelayCommand(a => StartPreviewOrEditVideo(true));
                }
                return _editVideoCommand;
            }
        }

        public ICommand PreviewVideoCommand
        {
            get
            {
                if (_previewVideoCommand == null)
                {
                    _previewVideoCommand = new RelayCommand(a => StartPreviewOrEditVideo(false));
                }
                return _previewVideoCommand;
            }
        }

        #endregion

        #region Public Methods

        public ICommand RemoveJobCommand
        {
            get
            {
                if (_removeJobCommand == null)
                    _removeJobCommand = new RelayCommand(a => Remove());
                return _removeJobCommand;
            }
        }

        private void Remove()
        {
            // Only embedded jobs have a ParentJob
            if (ParentJob != null && ParentJob.EmbeddedJobs != null)
            {
                // This job is taken out of its parent's embedded list. A list left empty is
                // replaced by null, so "no embedded jobs" always reads as null rather than as an
                // empty list.
                ParentJob.EmbeddedJobs.Remove(this);
                if (!ParentJob.EmbeddedJobs.Any())
                {
                    ParentJob.EmbeddedJobs = null;
                }
            }
            //Remove all embedded jobs in any case
            EmbeddedJobs = null;

            // The stack entry is deleted first, so the job list recomputes the start-button state
            // and the totals without this job.
            JobStack.DeleteStackItem(this);
            var jobListVMBase = Locator.Instance.MasterVM.CurrentViewModel as JobListVMBase;
            if (jobListVMBase != null)
            {
                jobListVMBase.ReportPropertyChanged("IsStartJobsButtonEnabled");
            }

            UpdateTotalSizesCore(jobListVMBase);
        }

        private void UpdateTotalSizesCore(JobListVMBase jobListVM)
        {
            // Runs later on the dispatcher. Only the audio or video transcode list matching the
            // current view's type is updated; any other view, or none, updates nothing.
            DispatcherHelper.BeginInvokeAccessAction(Dispatcher, () =>
            {
                if (jobListVM is TranscodeAudioJobListVM)
                {
                    Locator.Instance.TranscodeAudioJobListVM.UpdateTotalSizes();
                }
                else if (jobListVM is TranscodeVideoJobListVM)
                {
                    Locator.Instance.TranscodeVideoJobListVM.UpdateTotalSizes();
                }
            });
        }

        public bool IsSelectionOK()
        {
            

            // Audio-only profiles need at least one enabled audio stream in any title. Other
            // profiles need an enabled video stream whose parent item is also enabled. Otherwise
            // the user is told, and the check fails.
            if (IsAudioOnlyProfile)
            {
                if (!MediaSource.MediaTitles().SelectMany(title => title.Descendants(),
                    (title, a) => new { title, a }).Where(a => a.a is IAudioStream && a.a.Enabled)
                        .Select(a => (IAudioStream)a.a).Any())
                {
                    RecodeMessageBox.Show(string.Format(StringLoader.Load("idsMissingAudioTracks"), Name),
                         StringLoader.Load("idsAudioSettings"), null);

                    return false;
                }
            }
            else if (!MediaSource.MediaTitles().SelectMany(title => title.Descendants(),
                (title, a) => new { title, a }).Where(a =>
                     a.a is IVideoStream && a.a.Enabled && a.a.Parent.Enabled)
                         .Select(a => (IVideoStream)a.a).Any())
            {
                RecodeMessageBox.Show(
                    string.Format(StringLoader.Load("idsMissingVideoTracks"), Name),
                    StringLoader.Load("idsVideoSettings"), null);
                return false;
            }

            // Becomes true once the user accepts the automatic fix for one title; later titles are
            // then corrected without asking again.
            bool autocorrect = false;
            if (!OutputIsDVD)
            {

                // check all streams individually
                foreach (var title in MediaSource.MediaTitles())
                {
                    var encoder = Encoder[title];
                    if (encoder != null)
                    {
                        // is there actually a need to remove subtitles?
                        int subsSupported = 0;
                        var isSubtitleCountExceeded = false;

                        // Subtitle limits are checked only for profiles with video. For audio-only
                        // profiles subsSupported stays 0 and the subtitle check never fails.
                        if (CurrentBaseProfileInfo.VideoFormatID.ID != VideoEncoding.None)
                        {
                            subsSupported = encoder.Video.MaxSubtitleStreamsSupported;
                            isSubtitleCountExceeded = title.SelectedSubtitles() > subsSupported;
                        }


                        // is there actually a need to remove audio streams?
                        var maxAudioStreams = CurrentBaseProfileInfo.DeviceGUID == "E570881B-DDF2-421F-A546-2D6BEFB9489E" ? 1 : encoder.MaxAudioStreamsSupported;
                        var isAudioStreamCountExceeded = title.SelectedAudioTracks() > maxAudioStreams;

                        if (isAudioStreamCountExceeded || isSubtitleCountExceeded)
                        {
                            string message = string.Empty;
                            string caption = string.Empty;

                            if (isAudioStreamCountExceeded && isSubtitleCountExceeded)
                            {
                                // When both limits are exceeded and the encoder allows no
                                // subtitles at all, a message that mentions only the audio limit
                                // is used.
                                message = subsSupported > 0 ? String.Format(StringLoader.Load("idsDlgMessageTooManyAudioSubStreams"), maxAudioStreams, subsSupported) :
                                    String.Format(StringLoader.Load("idsDlgMessageTooManyAudioStreamsNoSubtitles"), maxAudioStreams);
                                caption = StringLoader.Load("idsDlgCaptionTooManyAudioSubStreams");
                            }
                            else if (isAudioStreamCountExceeded)
                            {
                                message = String.Format(StringLoader.Load("idsDlgMessageTooManyAudioStreams"), maxAudioStreams);
                                caption = String.Format(StringLoader.Load("idsDlgCaptionTooManyAudioStreams"), maxAudioStreams);
                            }
                            else
                            {
                                message = String.Format(StringLoader.Load("idsDlgMessageTooManySubStreams"), subsSupported);
                                caption = String.Format(StringLoader.Load("idsDlgCaptionTooManySubStreams"), subsSupported);
                            }

                            message = Name + ":\n\n" + message;
                            message += "\n\n" + StringLoader.Load("idsDlgMessageTooManyStreamsAutocorrect");

                            // The checkbox state is written back into the QuietRemoveExtraStreams
                            // warning option through the ref parameter.
                            if (autocorrect || RecodeMessageBox.ShowOkCancelWithCheckbox(message, caption, ref Locator.Options.Warnings.QuietRemoveExtraStreams))
                            {
                                autocorrect = true;

                                if (isSubtitleCountExceeded)
                                {
                                    // Extra subtitles and audio streams are removed down to the
                                    // allowed counts for this title only.
                                    DvdHelper.RemoveSubtitlesAutomatically(title, subsSupported);
                                }

                                if (isAudioStreamCountExceeded)
                                {
                                    DvdHelper.RemoveAudiostreamsAutomatically(title, maxAudioStreams);
                                }
                            }
                            else
                            {
                                // Cancelling stops the check at once. Titles corrected earlier in
                                // the loop stay corrected.
                                return false;
                            }
                        }
                    }
                }
            }

            return true;
        }

        public bool ExceedsTargetSize
        {
            get
            {
                if (IsAudioOnlyProfile)
                {
                    return false;
                }
                if (CurrentBaseProfileInfo != null && CurrentBaseProfileInfo.OutputSizeTypeID.ID == OutputSizeTypes.FitToTargetMedia)
                {
                    // The target size is set in MB and converted to bytes. A tolerance of 5
                    // percent, but at least 1 MiB, is added. For 700, the target is 734,003,200
                    // bytes and the tolerance is 36,700,160 bytes, so sizes above 770,703,360
                    // exceed it. For 10, the 5 percent is below 1 MiB, so the limit is 11,534,336
                    // bytes.
                    long targetSize = CurrentBaseProfileInfo.OutputFitToTargetSizeID.NumValue * 1024L * 1024L;
                    long currentSize = MediaSource.CompressedSize;
                    long buffer = Math.Max(1048576L, targetSize * 5L / 100L);
                    return currentSize > targetSize + buffer;
                }
                return false;
            }
        }

        public RecodeCanStart CheckTargetSize()
        {
            // ExceedsTargetSize is true only for the fit-to-target size type, so the BestQuality
            // test only skips work that would return false anyway.
            if (!(CurrentBaseProfileInfo.OutputSizeTypeID.ID == OutputSizeTypes.BestQuality) && ExceedsTargetSize)
            {
                RecodeMessageBox.Show(StringLoader.Load("idsDlgMessageTargetSizeExceeded1") + "\n" + StringLoader.Load("idsDlgMessageTargetSizeExceeded2"), StringLoader.Load("idsDlgCaptionTargetSizeExceeded"), null);
                return RecodeCanStart.Cancel;
            }
            return RecodeCanStart.Yes;
        }

        public override RecodeCanStart CanStart()
        {
            // Checks run in order and stop at the first failure. IsSelectionOK may show dialogs
            // and change the stream selection before the encoder check runs.
            var b = base.CanStart();
            if (b != RecodeCanStart.Yes)
            {
                return b;
            }
            
            if (!IsSelectionOK())
            {
                return RecodeCanStart.Cancel;
            }
            if (Encoder == null)
            {
                RecodeMessageBox.Show("Encoder object was not created!", "Error", null);
                return RecodeCanStart.Cancel;
            }

            if (CurrentBaseProfileInfo.Audio.AudioFormatID.ID == AudioEncoding.Mp3)
            {
                // This takes the longest trimmed duration among enabled audio streams, trimmed by
                // their parent item. With no enabled streams, Max returns null and the comparison
                // below is false.
                var maxDuration = MediaSource.Descendants().Where(i => i is IAudioStream && i.Enabled)
                    .Select(i => new { item = i, audio = i as IAudioStream })
                    .Max(a => (double?)(((IMediaItem)((IItem)a.audio).Parent).Trim.GetTrimmedDuration(((IMediaItem)a.audio).Duration)).TotalMilliseconds);

                // 45 * 60 * 1000 = 2,700,000 ms, which is 45 minutes; anything longer cancels the
                // MP3 job.
                if (maxDuration > 45 * 60 * 1000)
                {
                    RecodeMessageBox.ShowLocalized("idsDlgMessageMp3HdFileLimit", "idsDlgCaptionMp3HdFileLimit", null);
                    return RecodeCanStart.Cancel;
                }
            }
            return RecodeCanStart.Yes;
        }

        public virtual string CurrentTargetPath
        {
            get { return DefaultPaths.MakePathValid(Job.TargetPath, OutputPath.SingleFile); }
            set
            {
                // A value with no file name, such as a folder path ending in a separator, gets the
                // current output file name appended, or the title when that is empty.
                if (String.IsNullOrEmpty(Path.GetFileName(value)))
                {
                    value = Path.Combine(value, String.IsNullOrEmpty(OutputFileName) ? Title : OutputFileName);
                }
                Job.TargetPath = value;
                ReportPropertyChanged("OutputFileName");
                ReportPropertyChanged("CurrentTargetPath");
                ReportPropertyChanged("JobDescription");
            }
        }

        public string OutputFileName
        {
            // Read from the normalised CurrentTargetPath, not from the raw stored path.
            get { return Path.GetFileName(CurrentTargetPath); }
            set
            {
                var path = DefaultPaths.AddTrailingSlash(Path.GetDirectoryName(CurrentTargetPath));
                // The folder stays the same and only the name changes. An empty value leaves the
                // old name, because the CurrentTargetPath setter then fills in the current file
                // name.
                CurrentTargetPath = Path.Combine(path, value);
            }
        }

        public virtual void UpdateState()
        {
        }

        protected virtual void LoadMediaSourceSelectionFromJob()
        {
            MediaSourceItemSerializer.Read(MediaSource, Job);
        }

        public virtual void SaveMediaSourceSelectionToJob()
        {
            MediaSourceItemSerializer.Write(MediaSource, Job);
        }

        public override void RestoreFromCache(bool reportPropertiesChange)
        {
            // The base state is restored first, then the saved stream selection is applied to the
            // media source, then derived state is refreshed.
            base.RestoreFromCache(reportPropertiesChange);
            LoadMediaSourceSelectionFromJob();
            UpdateState();
        }

        public void UpdateEncoder(IMediaSource mediaSource)
        {
            RecodeBaseProfile profile = CurrentBaseProfileInfo;
            // Unlike the profile overload, this one never creates an encoder. It only applies the
            // current profile's audio defaults and hands over an encoder that already exists.
            mediaSource.SetDefaultAudioAttributes(profile, false);
            if (Encoder != null)
            {
                mediaSource.SetEncoderProfile(Encoder);
            }
        }

        public virtual void UpdateEncoder(RecodeBaseProfile baseProfile)
        {
            // Sets the busy state synchronously on the UI thread before the slower encoder work
            // starts.
            Dispatcher.Invoke(() => Helper.UIHelper.Utils.SetBusyState());

            if (baseProfile != null)
            {
                // The encoder container is rebuilt only when none exists or when the profile GUID
                // or container differs. The second argument tells the media source whether an
                // encoder existed before.
                if (Encoder == null || Encoder.ProfileGUID != baseProfile.GUID || Encoder.ContainerID != baseProfile.ContainerID.ID)
                {
                    MediaSource.SetDefaultAudioAttributes(baseProfile, Encoder != null);
                    Encoder = EncoderContainer.CreateEncoderContainer(baseProfile, MediaSource);
                    if (Encoder != null)
                    {
                        MediaSource.SetEncoderProfile(Encoder);
                    }
                }
                if (Encoder != null)
                {
                    foreach (var title in MediaSource.MediaTitles())
                    {
                        PttEncoder ptt = Encoder[title] as PttEncoder;
                        if (ptt != null && ptt.Profile != null)
                        {
                            // Each title's encoder gets the profile's settings; titles whose
                            // encoder has no profile are skipped.
                            EncoderFactory.SetEncoderProperties(ptt, baseProfile, title as IStreamContainer, false);
                        }
                    }
                    // A fit-to-target size with a video format and a known bitrate mode gets a
                    // bitrate computed from the target size before the size estimate is refreshed.
                    if (baseProfile.VideoFormatID.ID != VideoEncoding.None && baseProfile.VideoBitRateModeID.ID != BitrateMode.Unknown && baseProfile.OutputSizeTypeID.ID == OutputSizeTypes.FitToTargetMedia)
                    {
                        // set abr calc according to the fit to target size
                        EncoderFactory.SetFitToTargetBitrate(Encoder, baseProfile.OutputFitToTargetSizeID.NumValue, MediaSource);
                    }

                    MediaSource.UpdateEstimatedSize();

                    if (baseProfile.VideoFormatID.ID != VideoEncoding.None && baseProfile.OutputSizeTypeID.ID != OutputSizeTypes.BestQuality)
                    {
                        if (baseProfile.VideoBitRateModeID.ID != BitrateMode.Unknown)
                        {
                            // Quality is reset to the middle value for size-limited video
                            // profiles. The setters call OnQualityChanged only if the value
                            // actually changes.
                            CurrentVideoQuality = 0.5;
                        }
                        else if (Encoder.Default.Video.Quality.IsSupported)
                        {
                            CurrentVBRVideoQuality = 0.5;
                        }
                    }
                    _videoBitRateModes = null;

                    ReportPropertyChanged("VideoBitRateModes");
                    ReportPropertyChanged("Encoder");
                    ReportPropertyChanged("VideoBitRate");
                    ReportPropertyChanged("MediaSource");
                }
                else
                {
                    Logger.Error("No valid encoder set!");
                }
            }
            // The audio attributes are rebuilt even when baseProfile is null.
            RefreshTargetAudioAttributes();
        }

        #region Properties necessary for XML Serializer

        public string Name
        {
            // Reads as an empty string when there is no media source. Setting it has effect only
            // when the media source allows renaming.
            get { return MediaSource == null ? "" : MediaSource.Name; }
            set
            {
                if (MediaSource.CanSetName)
                {
                    MediaSource.Name = value;
                }
            }
        }

        //keep in sync with RecodeJob::Title
        public string Title
        {
            get { return Job.Title; }
            set
            {
                Job.Title = value;
                ReportPropertyChanged("Title");
            }
        }
        #endregion

        public bool CodecsAcceptedByLicense(bool showUpgradeDialog)
        {
            // The video license is checked first; failing it stops the method before any audio
            // check runs.
            if (EncoderLicenseHandling.GetVideoEncoderLicenseState(
                CurrentBaseProfileInfo.VideoFormatID.ID, showUpgradeDialog) != RecodeLimitationState.Enabled)
            {
                return false;
            }

            int channels = (int)CurrentBaseProfileInfo.Audio.AudioChannelID.ID;
            // For MPEG audio that keeps the original channel layout, the source's real channel
            // count from MediaInfo is licensed instead of the profile value.
            if (CurrentBaseProfileInfo.Audio.AudioFormatID.ID == AudioEncoding.MpegAudio &&
                CurrentBaseProfileInfo.Audio.AudioChannelID.ID == AudioChannel.Original && MediaInfo != null)
            {
                channels = MediaInfo.AudioChannels;
            }

            return EncoderLicenseHandling.GetAudioEncoderLicenseState(
                CurrentBaseProfileInfo.Audio.AudioFormatID.ID, channels, showUpgradeDialog) == RecodeLimitationState.Enabled;
        }

        public string JobExtension
        {
            get { return "." + DeviceHelper.Ext(CurrentBaseProfileInfo.ContainerID.ID); }
        }

        public void EnableDisableSubtitles()
        {
            // Only MKV carries text subtitles here. In any other container, text subtitle streams
            // are locked; DVD subpictures and non-text formats can still be toggled.
            bool isContainerSupportsSubtitles = CurrentBaseProfileInfo.ContainerID.ID == ContainerFormats.MKV;
            foreach (PttFileSubtitleStream subtitle in MediaSource.Descendants().Where(i => i is PttFileSubtitleStream))
            {
                subtitle.CanChangeEnabled = isContainerSupportsSubtitles || !subtitle.Format.IsTextSubtitleFormat() || subtitle.Format == Subtitles.SubtitleFormat.Dvd_Subpicture;
            }
        }

        public virtual void RefreshTargetAudioAttributes()
        {
            TargetAudioAttributes = new TargetAudioAttributes(MediaSource);
        }

        //IDataErrorInfo implementation
        public string Error { get { return this[null]; } }

        public virtual string this[string propertyName]
        {
            get { return string.Empty; }
        }

        #endregion

        #region Protected Methods

        protected override void Dispose(bool releaseManagedResources)
        {
            // Repeated calls do nothing after the first.
            if (IsDisposed)
            {
                return;
            }
            // release managed resource if this method is called from Dispose().
            if (releaseManagedResources)
            {
                if (MediaSource != null)
                {
                    // The media source is disposed before both references are cleared. Clearing
                    // them goes through the setters, which raise change notifications.
                    MediaSource.Dispose();
                }
                MediaSource = null;
                Encoder = null;
            }
            base.Dispose(releaseManagedResources);
        }

        #endregion

        #region INestedUpdate Members
        public int UpdateReferenceCounter
        {
            get { return _updateReferenceCounter; }
            set
            {
                // Negative values are ignored. Reaching zero, including setting zero when already
                // at zero, triggers UpdateState.
                if (value >= 0)
                {
                    _updateReferenceCounter = value;
                    if (_updateReferenceCounter == 0)
                    {
                        UpdateState();
                    }
                }
            }
        }
        #endregion
    }
}
