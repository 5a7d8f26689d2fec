/*
 * Base view model for a playback screen: it lazily builds a playback controller through a factory
 * that derived classes supply, tracks the media source and the currently playing title, and hosts
 * the crop, trim and rotate edit settings. Starting playback depends on a rendering surface:
 * StartPlayback plays at once when the surface is ready, otherwise a background thread waits on an
 * AutoResetEvent until SetRenderingSurfaceContainer signals it. Activation binds the master view
 * model's current job and takes its media source; deactivation stops playback, notifies the job
 * and, for the full-screen player, drops the edit settings and their cache. The Done and Cancel
 * commands either commit the edit settings to the media item or restore the cached state, and then
 * ask the job to update its state.
 */
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Encoding;
using Ellemex.Recode.Helper;
using Ellemex.Recode.Resources;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ellemex.Recode.JobManager;
using Ellemex.License;
using Nfx.SmmBasics;

namespace Ellemex.Recode.ViewModels
{
	/// <summary>
	/// Derived classes supply the controller factory and react to title, media source and job
	/// property changes through the abstract hooks declared below.
	/// </summary>
	public abstract class MasterPlaybackVM 
        : MainVMBase, IPlaybackViewModel
    {
        #region Public members

        /// <summary>
        /// Create the playback controller that will be used in the current master playback view model.
        /// </summary>
        /// <param name="renderingType">The target which will be used for video rendering.</param>
        /// <returns></returns>
        public abstract GenericPlaybackController CreateVideoPlaybackController(RenderingTargetType renderingType);

        /// <summary>
        /// Both events start unsignaled, so playback waits until a surface container and a
        /// controller setup have each been reported. The suspend subscription is removed in
        /// Dispose.
        /// </summary>
        public MasterPlaybackVM()
		{
            Titles = new ObservableCollection<PttItem>();
            _renderingSurfaceIsInitialized = false;
            _controllerIsInitialized = false;
            _renderingSurfaceContainerValid = new AutoResetEvent(false);
            _controllerValid = new AutoResetEvent(false);

            PowerManagement.SystemSuspending += PowerManagement_SystemSuspending;
        }

        public PlaybackSelectionVM GetPlaybackSelection(bool currentTitleOnly)
        {
            // The selection view model gets this instance, so it works on the same titles and
            // controller.
            return new PlaybackSelectionVM(this, currentTitleOnly);
        }

        public ObservableCollection<PttItem> Titles
        { 
            get; 
            protected set; 
        }

        public bool IsAudioJob 
        {
            get
            {
                // Requires a bound job: before OnActivated or after deactivation
                // _currentJobViewModel is null and this getter throws.
                return _currentJobViewModel.JobType == RecodeJobType.AudioFileTranscodingJob;
            }
        }

        public JobVMBase JobViewModel 
        {
            get 
            {
                return _currentJobViewModel; 
            }
        }

        public VideoCropVM CropSettings
        {
            get
            {
                // Created on first access and bound to the title current at that moment; later
                // title changes reach it through ResetMediaItem in the CurrentlyPlayingTitle
                // setter.
                if (_cropSettings == null)
                {
                    _cropSettings = new VideoCropVM(CurrentlyPlayingTitle);
                    _cropSettings.OnModifyed += Settings_OnModifyed;
                }
                return _cropSettings;
            }
        }

        public VideoTrimVM TrimSettings
        {
            get
            {
                if (_trimSettings == null)
                {
                    // Trim settings also take the current Duration, and later duration changes are
                    // forwarded through SetDuration in the Duration setter.
                    _trimSettings = new VideoTrimVM(CurrentlyPlayingTitle, Duration);
                    _trimSettings.OnModifyed += Settings_OnModifyed;
                }
                return _trimSettings;
            }
        }

        public VideoRotateVM RotateSettings
        {
            get
            {
                if (_rotateSettings == null)
                {
                    _rotateSettings = new VideoRotateVM(CurrentlyPlayingTitle);
                    _rotateSettings.OnModifyed += Settings_OnModifyed;
                }
                return _rotateSettings;
            }
        }

        /// <summary>
        /// Any settings change marks the session as modified, which OnPlaybackDone(false) uses to
        /// decide whether to restore the edit cache. Only rotation is pushed to the controller
        /// live.
        /// </summary>
        private void Settings_OnModifyed(object sender, EventArgs e)
        {
            if (!_isModifyed)
            {
                _isModifyed = true;
            }
            if (sender != null && sender == _rotateSettings)
            {
                Controller.RotateVideo(RotateSettings.Rotate);
                if (!Controller.IsPlaying)
                {
                    //force player to show the rotated state
                    Controller.Position += TimeSpan.FromMilliseconds(1);
                }
            }
        }

        public VideoEditMode EditMode
        {
            get { return _editMode; }
            set
            {
                if (_editMode != value)
                {
                    _editMode = value;
                    ReportPropertyChanged(() => EditMode);
                }
            }
        }

        public bool IsRotateAvailable
        {
            get
            {
                // Rotation needs a video source and a media content job whose profile is not
                // audio-only; the is-check guarantees the cast below is not null.
                return MediaSource != null && MediaSource.SourceType == MediaSourceType.Video && _currentJobViewModel is MediaContentJobVM && !(_currentJobViewModel as MediaContentJobVM).IsAudioOnlyProfile;
            }
        }

        public bool IsCroppingAvailable
        {
            get
            {
                bool isAudioProfile = false;
                MediaContentJobVM jobVM = _currentJobViewModel as MediaContentJobVM;
                if (jobVM != null)
                {
                    isAudioProfile = jobVM.IsAudioOnlyProfile;
                }

                // A job that is not a media content job counts as non-audio, so cropping then
                // depends only on the OS check.
                return !isAudioProfile && Locator.Instance.IsOSVistaOrHigher;
            }
        }

        /// <summary>
        /// Indicates if the player is a full screen player.
        /// </summary>
        public bool IsFullScreenPlayer { get; set; }

        public bool IsEditMode
        {
            get { return _isEditMode; }

            set
            {
                if (_isEditMode != value)
                {
                    // Turning edit mode on consumes a license limitation; if that returns false
                    // the mode stays off, yet the rotation reset and change notification still
                    // run, so a bound toggle snaps back. Example: value true and consumption false
                    // gives _isEditMode false, rotation 0 and a notification.
                    if (value && !LicenseHelper.ConsumeLicenseLimitation(LicenseLimitationId.enFREE_VERSION_DONT_USE_VIDEO_FILE_EDITING))
                    {
                        _isEditMode = false;
                    }
                    else
                    {
                        _isEditMode = value;
                    }
                    // Rotation is applied only for the full-screen player in edit mode, otherwise
                    // 0. Reading Controller here creates the controller if none exists.
                    Controller.RotateVideo(IsFullScreenPlayer && IsEditMode ? RotateSettings.Rotate : 0);
                    ReportPropertyChanged(() => IsEditMode);
                }
            }
        }

        public bool IsEditAvailable
        {
            get
            {
                MediaContentJobVM mediaContentJob = _currentJobViewModel as MediaContentJobVM;
                return mediaContentJob != null && mediaContentJob.IsEditAvailable;
            }
        }

        public bool IsEditAdvertised
        {
            get
            {
                MediaContentJobVM mediaContentJob = _currentJobViewModel as MediaContentJobVM;
                return mediaContentJob != null && mediaContentJob.IsEditAdvertised;
            }
        }

        public GenericPlaybackController Controller
        {
            get
            {
                // Built through the derived factory with the current target type. OnSetup later
                // signals _controllerValid, and ReleasePlaybackController removes both handlers
                // again.
                if (_playbackController == null)
                {
                    _playbackController = CreateVideoPlaybackController(RenderingTargetType);
                    UpdateCurrentTitle(_playbackController);
                    _playbackController.MediaPlayer.OnSetup += MediaPlayerSetupFinished;
                    _playbackController.PropertyChanged += ControllerPropertyChangedHandler;
                    ReportPropertyChanged(() => Controller);
                }
                return _playbackController;
            }
        }

        protected virtual void UpdateCurrentTitle(GenericPlaybackController controller)
        {
            controller.CurrentlyPlayingTitle = CurrentlyPlayingTitle;
        }

        public RenderingTargetType RenderingTargetType
        {
            get { return _renderingTargetType; }
            set
            {
                // A new target type disposes an existing controller and clears its setup state, so
                // the next Controller access builds one for the new target. With no controller
                // yet, only the value is stored.
                if (_renderingTargetType != value && _playbackController != null)
                {
                    ReleasePlaybackController();
                    _controllerValid.Reset();
                    _controllerIsInitialized = false;
                }
                _renderingTargetType = value;
                ReportPropertyChanged(() => RenderingTargetType);
            }
        }

        #region IMainViewModel

        public override string Title 
        {
            get
            {
                // With no media source, only the localized prefix and a trailing space remain.
                return StringLoader.Load("idsPlaybackTitle") + " " + (MediaSource == null ? "" : MediaSource.Name);
            }
        }

        #endregion // IMainViewModel

        public virtual bool CanSelectTitles
        {
            get
            {
                return false;
            }
        }

        public IMediaSource MediaSource
        {
            get { return _mediaSource; }

            set
            {
                // Reference comparison; the derived hook runs before the change notification.
                if (_mediaSource != value)
                {
                    // Assign new value even if it is null
                    _mediaSource = value;

                    // Notify derived classes that MediaSource has 
                    // been changed.
                    MediaSourceChanged();  

                    // Notify interested parties that the property value has 
                    // changed.
                    ReportPropertyChanged(() => MediaSource);
                }
            }
        }

        /// <summary>
	    /// Gets or sets the currently playing title.
	    /// </summary>
	    /// <remarks>
        /// Setting this value will lead to a reset of the playback device.
        /// </remarks>
	    public IMediaItem CurrentlyPlayingTitle
	    {
            get { return _currentlyPlayingTitle; }

		    set
		    {
			    // Reference comparison; assigning the same item does not reset playback position.
			    if (_currentlyPlayingTitle != value)
			    {
				    _currentlyPlayingTitle = value;

                    // Only edit settings that already exist are rebound to the new title.
                    if (_cropSettings != null)
                    {
                        _cropSettings.ResetMediaItem(_currentlyPlayingTitle);
                    }

                    if (_trimSettings != null)
                    {
                        _trimSettings.ResetMediaItem(_currentlyPlayingTitle);
                    }

                    if (_rotateSettings != null)
                    {
                        _rotateSettings.ResetMediaItem(_currentlyPlayingTitle);
                    }

                    // A null title leaves Duration at its previous value.
                    if (value != null)
                    {
                        Duration = TimeSpan.FromMilliseconds( value.Duration );
                    }
				
                    // Notify derived classes that the currently playing 
                    // title has been changed.
                    CurrentlyPlayingTitleChanged();

                    // Runs after the derived hook and creates the controller if none exists yet.
                    Controller.Position = TimeSpan.Zero;

				    // Notify interested parties that the property value has 
                    // changed.
				    ReportPropertyChanged(() => CurrentlyPlayingTitle);
			    }
		    }
	    }

        /// <summary>
        /// Gets or sets the duration of the selected playback item
        /// </summary>
        public TimeSpan Duration
        {
            get { return _duration; }
            set
            {
                if (_duration != value)
                {
                    _duration = value;
                    ReportPropertyChanged(() => Duration);
                    if (_trimSettings != null)
                    {
                        _trimSettings.SetDuration(value);
                    }
                }
            }
        }

        /// <summary>
        /// After this call StartPlayback defers playback to a waiting thread until a new container
        /// is set.
        /// </summary>
        public void InvalidateRenderingSurfaceContainer()
        {
            _renderingSurfaceIsInitialized = false;
            _renderingSurfaceContainerValid.Reset();
        }

        /// <summary>
        /// The surface is moved into the panel before the event is signaled, so threads released by
        /// the signal find it in place.
        /// </summary>
        public void SetRenderingSurfaceContainer(Panel panel)
        {
            Controller.MoveRenderingSurfaceTo(panel);
            _renderingSurfaceIsInitialized = true;
            _renderingSurfaceContainerValid.Set();
        }

        private void Play(IMediaSource mediaSource, bool startPaused)
        {
            // The body runs through the dispatcher helper because StartPlayback may call this from
            // a background thread.
            DispatcherHelper.InvokeAccessAction(Dispatcher, () =>
            {
                //make sure to fire the dependency property MediaSource change.
                MediaSource = null;
                MediaSource = mediaSource;
                // If playback is not possible, the new media source stays assigned but nothing
                // starts.
                if (!CanExecutePlayItem())
                {
                    return;
                }
                Controller.StartPaused = startPaused;

                Controller.Play(mediaSource, IsFullScreenPlayer && IsEditMode ? RotateSettings.Rotate : 0);
            });
        }

        public void StartPlayback(IMediaSource mediaSource, bool startPaused = true)
        {
            // Without a rendering surface the request is parked on a thread that blocks until
            // SetRenderingSurfaceContainer signals.
            if (_renderingSurfaceIsInitialized == false)
            {
                Thread playThread = new Thread(() =>
                    {
                        _renderingSurfaceContainerValid.WaitOne();
                        // An AutoResetEvent resets itself when it releases one waiter; setting it
                        // again keeps it signaled. Example: two StartPlayback calls before the
                        // surface exists create two waiters, the first re-sets the event and the
                        // second is released too.
                        _renderingSurfaceContainerValid.Set();
                        Play(mediaSource, startPaused);
                    });
                // A background thread does not keep the process alive if no surface ever arrives.
                playThread.IsBackground = true;
                playThread.Start();
            }
            else
            {
                Play(mediaSource, startPaused);
            }
        }

        public virtual void StopCurrentPlayback()
        {
            Controller.Stop();
        }

        public override bool Cancel()
        {
            JobListVMBase jobListVM = Locator.Instance.MasterVM.PreviousJobListVMToCancel;
            // With no previous job list to cancel, cancelling always succeeds.
            return jobListVM == null || jobListVM.Cancel();
        }

        protected override void Dispose(bool releaseManagedResources)
        {
            // Guards against a second dispose; the initialization flags are cleared on either
            // dispose path.
            if (!_disposed)
            {
                _renderingSurfaceIsInitialized = false;
                _controllerIsInitialized = false;
                if (releaseManagedResources)
                {
                    PowerManagement.SystemSuspending -= PowerManagement_SystemSuspending;
                    // Unhooks the job's PropertyChanged handler by binding null.
                    SetCurrentViewModel(null);
                    if (_playbackController != null)
                    {
                        ReleasePlaybackController();
                    }
                    _controllerValid.Dispose();
                    _renderingSurfaceContainerValid.Dispose();
                }
                _disposed = true;
            }
            base.Dispose(releaseManagedResources);
        }

        private void ReleasePlaybackController()
        {
            // Handlers are removed before disposal so the old controller cannot call back into
            // this view model; clearing the field lets Controller build a fresh one.
            _playbackController.MediaPlayer.OnSetup -= MediaPlayerSetupFinished;
            _playbackController.PropertyChanged -= ControllerPropertyChangedHandler;
            _playbackController.Dispose();
            _playbackController = null;
        }

        void PowerManagement_SystemSuspending(object sender, EventArgs e)
        {
            // The suspend event may arrive off the UI thread, so the check runs on the dispatcher
            // and Invoke blocks until it finishes. It uses the field, so no controller is created
            // here.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (Locator.Instance.MasterVM.ViewMode == "MainViewMode.DiscPlayback" && _playbackController != null)
                {
                    _playbackController.Stop();
                }
            }));
        }

        #endregion // Public members

        #region Non-Public members

        protected JobVMBase _currentJobViewModel;
        protected GenericPlaybackController _playbackController;
        protected IMediaSource _mediaSource;
        protected IMediaItem _currentlyPlayingTitle;
        /// <summary>
        /// Signaled by SetRenderingSurfaceContainer, reset by InvalidateRenderingSurfaceContainer
        /// and waited on by StartPlayback's deferred thread.
        /// </summary>
        protected AutoResetEvent _renderingSurfaceContainerValid;
        /// <summary>
        /// Signaled by MediaPlayerSetupFinished and reset when the rendering target type replaces
        /// the controller.
        /// </summary>
        protected AutoResetEvent _controllerValid;
        protected bool _renderingSurfaceIsInitialized;
        protected bool _controllerIsInitialized;
        protected bool _isEditMode;
        private VideoEditMode _editMode;
        protected VideoCropVM _cropSettings;
        protected VideoTrimVM _trimSettings;
        protected VideoRotateVM _rotateSettings;
        /// <summary>
        /// Created on activation only for the full-screen player; Cancel restores it when settings
        /// were modified.
        /// </summary>
        private VideoEditCache _videoEditCache;
        protected RenderingTargetType _renderingTargetType = RenderingTargetType.WinHandle;
        private bool _disposed;
        private bool _isModifyed;
        /// <summary>
        /// While true, CanExecutePlayItem returns false.
        /// </summary>
        protected bool IsMenuTitleSelected = false;
        private TimeSpan _duration;
        private RelayCommand _doneCommand;
        private RelayCommand _cancelCommand;

        /// <summary>
        /// Called by the media player's OnSetup event once the controller has finished setup.
        /// </summary>
        internal virtual void MediaPlayerSetupFinished(object sender, MediaPlayerSetupEventArgs e)
        {
            _controllerIsInitialized = true;
            _controllerValid.Set();
        }

        protected virtual void ControllerPropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            // Keeps Duration in step with the controller, which also forwards the value to
            // existing trim settings.
            if ( e.PropertyName == "Duration" )
            {
                Duration = Controller.Duration;
            }
        }

        protected abstract void CurrentlyPlayingTitleChanged();
        
        /// <summary>
        /// Accepting writes each existing edit setting to the media item. Rejecting restores the
        /// cache only when something was modified and a cache exists, which is the full-screen
        /// case. Both paths refresh the job state.
        /// </summary>
        protected virtual void OnPlaybackDone(bool accept)
        {
            if (accept)
            {
                if (_cropSettings != null)
                {
                    _cropSettings.UpdateMediaItem();
                }
                if (_trimSettings != null)
                {
                    _trimSettings.UpdateMediaItem();
                }
                if (_rotateSettings != null)
                {
                    _rotateSettings.UpdateMediaItem();
                }
            }
            else
            {
                if (_isModifyed && _videoEditCache != null)
                {
                    _videoEditCache.Restore();
                }
            }

            MediaContentJobVM mediaContentJob = _currentJobViewModel as MediaContentJobVM;
            if (mediaContentJob != null)
            {
                mediaContentJob.UpdateState();
            }
        }

        public ICommand DoneCommand
        {
            get
            {
                // Done and Cancel commands are cached, while the play, pause and revert commands
                // below create a new instance on each access.
                return _doneCommand ?? (_doneCommand = new RelayCommand(a => OnPlaybackDone(true)));
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return _cancelCommand ?? (_cancelCommand = new RelayCommand(a => OnPlaybackDone(false)));
            }
        }

        public ICommand PlayItemCommand
        {
            get
            {
                return new RelayCommand(
                    a =>
                    {
                        // Playing from the command always starts unpaused, unlike StartPlayback,
                        // which defaults to paused.
                        Controller.StartPaused = false;
                        Controller.Play(MediaSource, IsFullScreenPlayer && IsEditMode ? RotateSettings.Rotate : 0);
                    },
                    a => CanExecutePlayItem()
                );
            }
        }

        public virtual ICommand PauseItemCommand
        {
            get
            {
                return new RelayCommand(
                    a =>
                    {
                        Controller.Pause();
                    },
                    a => _playbackController != null && _playbackController.IsPlaying
                );
            }
        }

        public virtual ICommand RevertToOriginalCommand
        {
            get
            {
                return new RelayCommand(
                    a =>
                    {
                        RevertToOriginal();
                    });
            }
        }

        /// <summary>
        /// Reverts only the settings objects created so far; settings never opened have nothing to
        /// revert.
        /// </summary>
        protected virtual void RevertToOriginal()
        {
            if (_trimSettings != null)
            {
                _trimSettings.RevertToOriginal();
            }
            if (_cropSettings != null)
            {
                _cropSettings.RevertToOriginal();
            }
            if (_rotateSettings != null)
            {
                _rotateSettings.RevertToOriginal();
            }
        }

        protected override void OnActivated()
        {
            base.OnActivated();
            // Each activation starts with no recorded modification.
            _isModifyed = false;
            SetCurrentViewModel(Locator.Instance.MasterVM.CurrentJobViewModel);
            MediaContentJobVM mediaContentJobVM = _currentJobViewModel as MediaContentJobVM;
            if (mediaContentJobVM != null)
            {
                MediaSource = mediaContentJobVM.MediaSource;
            }
            // The cache captures MediaSource after it has been taken from the job above.
            if (IsFullScreenPlayer)
            {
                _videoEditCache = new VideoEditCache(MediaSource);
            }
            // These availability properties depend on the job just bound, so bound views must
            // re-read them.
            ReportPropertyChanged("IsEditAvailable");
            ReportPropertyChanged("IsCroppingAvailable");
            ReportPropertyChanged("IsRotateAvailable");
        }

        private void SetCurrentViewModel(JobVMBase newValue)
        {
            if (_currentJobViewModel != null)
            {
                _currentJobViewModel.PropertyChanged -= CurrentJobPropertyChangedHandler;
            }
            _currentJobViewModel = newValue;
            if (_currentJobViewModel != null)
            {
                _currentJobViewModel.PropertyChanged += CurrentJobPropertyChangedHandler;
            }
        }

        protected override void OnDeactivated()
        {
            base.OnDeactivated();

            if (_playbackController != null)
            {
                // The controller is stopped and emptied but kept alive for the next activation.
                _playbackController.Stop();
                _playbackController.CurrentItem = null;
            }

            EditMode = VideoEditMode.None;
            MediaContentJobVM mediaContentJobVM = _currentJobViewModel as MediaContentJobVM;
            if (mediaContentJobVM != null)
            {
                // The job hears about the edits before it is unbound below.
                mediaContentJobVM.OnVideoEdited();
            }

        	SetCurrentViewModel(null);

            // The full-screen player drops its edit settings and cache, so the next activation
            // builds them again from the new title; other players keep theirs.
            if (IsFullScreenPlayer)
            {
                if (_trimSettings != null)
                {
                    _trimSettings.OnModifyed -= Settings_OnModifyed;
                }
                _trimSettings = null;
                if (_cropSettings != null)
                {
                    _cropSettings.OnModifyed -= Settings_OnModifyed;
                }
                _cropSettings = null;
                if (_rotateSettings != null)
                {
                    _rotateSettings.OnModifyed -= Settings_OnModifyed;
                }
                _rotateSettings = null;
                _isModifyed = false;
                _videoEditCache = null;
            }
        }

        protected abstract void CurrentJobPropertyChangedHandler(object sender, PropertyChangedEventArgs e);

        protected abstract void MediaSourceChanged();

        protected virtual bool CanExecutePlayItem()
        {
            // Playing requires a controller, an initialized surface, a media source, no selected
            // menu title, and a controller that is stopped, paused or playing. It reads the field,
            // so an absent controller makes the answer false instead of creating one.
            return _playbackController != null && _renderingSurfaceIsInitialized && MediaSource != null && !IsMenuTitleSelected && (_playbackController.IsStopped || _playbackController.IsPaused || _playbackController.IsPlaying);
        }

        #endregion // Non-Public members
    }
}
