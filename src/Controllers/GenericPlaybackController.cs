/*
 * Base for playback controllers: it wraps a lazily created Player, mirrors the player's state into
 * bindable properties and exposes transport actions as WPF commands. Player PropertyChanged events
 * pass through mediaPlayer_PropertyChanged into UpdatePlayerState and the Duration, Speed and
 * Position notifications. Each state change re-queries command CanExecute and refreshes the power
 * management object. Derived classes supply Play(item, rotate), SpeedCycle, ShiftTitle and the
 * track hooks, and call SetItem first. Volume and mute live in static fields, so every controller
 * and every new Player share the last values set.
 */
using System;
using System.Linq;
using System.Windows;
using System.Collections;
using System.Windows.Input;
using System.Windows.Controls;
using System.Collections.Generic;
using Ellemex.Recode.Helper;
using Ellemex.Recode.Encoding;
using Ellemex.Recode.ViewModels;
using Ellemex.Recode.CommonContracts;
namespace Ellemex.Recode.Helper
{
    using Encoding = CommonContracts.Encoding;

    public abstract class GenericPlaybackController : ViewModelBase, IDisposable, IVolumeControl
    {
        /// <summary>
        /// Set to -1 by CurrentlyPlayingTitle when the title has no selectable audio track.
        /// </summary>
        protected int _currentAudioIndex = 0;
        #region private members

        private Player _mediaPlayer;

        private bool _disposed = false;
        private TimeSpan _duration;
        protected IMediaSource currentSource;
        private IMediaItem _currentlyPlayingTitle;
        private bool _isPaused;
        private IAudioStream _currentAudioTrack;
        private ISubtitleStream _currentSubtitle;
        private IMediaSource _currentItem;
        /// <summary>
        /// Public and static, so mute and volume outlive one controller; InitializePlayer applies
        /// them to each new Player.
        /// </summary>
        public static bool _isMuted = false;
        public static double _volume = 1;
        /// <summary>
        /// Speeds offered by fast forward and rewind. The speed cycling code assumes ascending
        /// order, and its fallback paths need at least one value above 1 and one below 0, otherwise
        /// First throws.
        /// </summary>
        protected abstract IEnumerable<double> SpeedCycle { get; }



        #endregion

        #region ctor

        protected GenericPlaybackController(RenderingTargetType mode)
        {
            RenderingTarget = mode;

            // A new controller starts out stopped; the other state flags stay false until the
            // player reports a state.
            IsStopped = true;
        }
        #endregion

        #region properties

        /// <summary>
        /// Gets or sets a value indicating whether this player should allow skip buttons.
        /// </summary>
        /// <value><c>true</c> if this instance allow skip buttons; otherwise, <c>false</c>.</value>
        public virtual bool AllowSkipButtons
        {
            get { return true; }
        }

        public IMediaItem CurrentlyPlayingTitle
        {
            get
            {
                return _currentlyPlayingTitle;
            }
            set
            {
                if (value != _currentlyPlayingTitle)
                {
                    _currentlyPlayingTitle = value;
                    ReportPropertyChanged("CurrentlyPlayingTitle");

                    // set audio and title after currentlyplayingtitle initialized
                    if (_currentlyPlayingTitle != null)
                    {
                        // Picks the first audio stream among the title's descendants whose Format
                        // is neither AudioEncoding.DTS nor AudioEncoding.DolbyDigital. Through the
                        // property, ChangeAudioTrack runs only when the track actually changes.
                        CurrentAudioTrack = _currentlyPlayingTitle.Descendants().FirstOrDefault(o => o is IAudioStream && ((IAudioStream)o).Format != Encoding.AudioEncoding.DTS && ((IAudioStream)o).Format != Encoding.AudioEncoding.DolbyDigital) as IAudioStream;

                        if (CurrentAudioTrack == null)
                        {
                            _currentAudioIndex = -1;
                        }

                        // Subtitles are switched off for every new title.
                        CurrentSubtitle = null;
                    }
                }
            }
        }

        public bool IsPaused
        {
            get
            {
                return _isPaused;
            }
            set
            {
                if (_isPaused != value)
                {
                    _isPaused = value;
                    ReportPropertyChanged("IsPaused");
                    // CanRotateVideo depends on IsPaused, so its bindings are refreshed as well.
                    ReportPropertyChanged("CanRotateVideo");
                }
            }
        }
        public RenderingTargetType RenderingTarget { get; private set; }

        public IAudioStream CurrentAudioTrack
        {
            get
            {
                return _currentAudioTrack;
            }
            set
            {
                if (_currentAudioTrack != value)
                {
                    _currentAudioTrack = value;
                    ReportPropertyChanged("CurrentAudioTrack");
                    // The hook runs after the notification, so the new track is already readable
                    // through this property when the derived class reacts.
                    ChangeAudioTrack();
                }
            }
        }

        public ISubtitleStream CurrentSubtitle
        {
            get
            {
                return _currentSubtitle;
            }
            set
            {
                if (_currentSubtitle != value)
                {
                    _currentSubtitle = value;
                    ReportPropertyChanged("CurrentSubtitle");
                    ChangeSubtitle();
                }
            }
        }

        public IMediaSource CurrentItem
        {
            get
            {
                return _currentItem;
            }
            set
            {
                if (value != _currentItem)
                {
                    _currentItem = value;
                    ReportPropertyChanged("CurrentItem");
                }
            }
        }

        public bool IsPlaying { get; protected set; }
        public bool IsStopped { get; protected set; }
        public bool IsStarting { get; protected set; }

        public bool CanSkipToNextTitle { get; set; }
        public bool CanSkipToPreviousTitle { get; set; }
        public bool StartPaused { get; set; }

        public virtual TimeSpan Duration
        {
            get
            {
                return _duration;
            }
            protected set
            {
                if (value != _duration)
                {
                    _duration = value;
                    ReportPropertyChanged("Duration");
                }
            }
        }

        public TimeSpan Position
        {
            get { return MediaPlayer.Position; }
            // Reads and writes go straight to the player, creating it if none exists yet.
            set { MediaPlayer.Seek(value); }
        }

        public double Speed
        {
            get { return MediaPlayer.Speed; }
        }



        protected RenderingSurface RenderingSurface { get; private set; }

        public Player MediaPlayer
        {
            get
            {
                // Created on first access together with RenderingSurface, so any member that reads
                // MediaPlayer can trigger creation.
                if (_mediaPlayer == null) { InitializePlayer(); }

                return _mediaPlayer;
            }
        }

        #endregion


        #region methods

        protected virtual void ChangeAudioTrack() { }

        protected virtual void ChangeSubtitle() { }

        #endregion

        #region event handling

        private void mediaPlayer_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (MediaPlayer == null)
            {
                CommandManager.InvalidateRequerySuggested();
                return;
            }
            switch (e.PropertyName)
            {
                case "State":
                    {
                        UpdatePlayerState(MediaPlayer.State);
                        // While the player reports Starting, the source stored by SetItem is
                        // published as CurrentItem.
                        if (IsStarting)
                        {
                            CurrentItem = currentSource;
                        }
                        break;
                    }
                case "Duration":
                    {
                        Duration = MediaPlayer.Duration;
                        break;
                    }
                case "IsVideoRotated":
                    {
                        ReportPropertyChanged(e.PropertyName);
                        break;
                    }
                case "Speed":
                    {
                        // Speed notifications are queued on the dispatcher instead of being raised
                        // inline.
                        Dispatcher.BeginInvoke(new Action(() => ReportPropertyChanged(e.PropertyName)));
                        break;
                    }
                case "Position":
                    {
                        ReportPropertyChanged(e.PropertyName);
                        break;
                    }
            }
        }

        private void UpdatePlayerState(MediaPlayerState newState)
        {
            // All four flags come from one state, so at most one is true at a time. IsPaused
            // notifies through its setter and IsPlaying explicitly; IsStopped and IsStarting raise
            // no change events.
            IsStopped = (newState == MediaPlayerState.Stopped);
            IsPlaying = (newState == MediaPlayerState.Playing);
            IsPaused = (newState == MediaPlayerState.Paused);
            IsStarting = (newState == MediaPlayerState.Starting);

            ReportPropertyChanged("IsPlaying");

            UpdatePowerManagementMode();
            // Makes WPF re-evaluate every command's CanExecute, since the command predicates below
            // read these flags.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Static, so a single PowerManagement object exists across all controllers, and the latest
        /// state change of any controller decides it.
        /// </summary>
        static PowerManagement powerManagement;

        private void UpdatePowerManagementMode()
        {
            // The previous object is always disposed first; a new one with mode None is held only
            // while playing.
            if (powerManagement != null)
            {
                powerManagement.Dispose();
                powerManagement = null;
            }

            if (IsPlaying)
            {
                powerManagement = new PowerManagement(PowerManagementModes.None);
            }
        }

        #endregion

        #region command wrappers

        public ICommand PlayCommand
        {
            get
            {
                // A new RelayCommand is built on every read of this and the next two properties.
                // Play is enabled when paused or whenever the speed differs from 1.
                return new RelayCommand(
                        a => { Play(); },
                        a => { return IsPaused || MediaPlayer.Speed != 1; }
                    );
            }
        }

        public virtual ICommand PauseCommand
        {
            get
            {
                // Enabled only during playback at speed 1; at any other speed the Play command is
                // the enabled one instead.
                return new RelayCommand(
                        a => { Pause(); },
                        a => { return IsPlaying && MediaPlayer.Speed == 1; }
                    );
            }
        }

        public ICommand StopCommand
        {
            get
            {
                return new RelayCommand(
                        a => { Reset(); },
                        a => { return !IsStopped; }
                    );
            }
        }

        private RelayCommand _nextTitleCommand;
        public ICommand NextTitleCommand
        {
            get
            {
                // Unlike the commands above, the title commands are created once and cached.
                // Playback is paused before ShiftTitle, so the switch starts from a paused player.
                return _nextTitleCommand ??
                       (_nextTitleCommand = new RelayCommand(
                           a =>
                           {
                               if (IsPlaying) MediaPlayer.Pause();
                               ShiftTitle(true);
                           },
                           a => CanSkipToNextTitle
                           ));
            }
        }

        protected virtual void ShiftTitle(bool shiftToNext) { }

        private RelayCommand _previousTitleCommand;
        public ICommand PreviousTitleCommand
        {
            get
            {
                return _previousTitleCommand ??
                       (_previousTitleCommand = new RelayCommand(
                           a =>
                           {
                               if (IsPlaying) MediaPlayer.Pause();
                               ShiftTitle(false);
                           },
                           a => CanSkipToPreviousTitle));
            }
        }

        public ICommand StartForwardCommand
        {
            get
            {
                return new RelayCommand(
                        a =>
                        {
                            // While playing, this steps to the next faster speed in SpeedCycle;
                            // otherwise it moves one frame forward.
                            if (IsPlaying)
                            {
                                MediaPlayer.RequestSpeed(GetNextSpeedForForward());
                            }
                            else
                            {
                                MediaPlayer.FrameStepForward();
                            }
                        },
                        a =>
                        {
                            // While playing, enabled until the last requested speed reaches the
                            // top of SpeedCycle; when not playing, enabled until the position
                            // reaches the duration.
                            if (IsPlaying)
                            {
                                return MediaPlayer.LastRequestedSpeed < SpeedCycle.Max() && MediaPlayer.CanFastForward;
                            }
                            
                            return (Position < Duration) && (MediaPlayer.CanFrameStepForward);
                        }
                    );
            }
        }



        public ICommand StartBackwardCommand
        {
            get
            {
                return new RelayCommand(
                        a =>
                        {
                            if (IsPlaying)
                            {
                                MediaPlayer.RequestSpeed(GetNextSpeedForBackward());
                            }
                            else
                            {
                                MediaPlayer.FrameStepBackward();
                            }
                        },
                        a =>
                        {
                            if (IsPlaying)
                            {
                                // While playing, enabled as long as SpeedCycle holds a speed below
                                // the last requested one.
                                return SpeedCycle.Any(speed => speed < MediaPlayer.LastRequestedSpeed);
                            }

                            return (Position > TimeSpan.Zero) && (MediaPlayer.CanFrameStepBackward);
                        }
                    );
            }
        }

        public ICommand PreviousFrameCommand
        {
            get
            {
                // Both frame commands shift the position by one second through IncreasePositionBy
                // and have no CanExecute predicate.
                return new RelayCommand(a => { MediaPlayer.IncreasePositionBy(TimeSpan.FromSeconds(-1)); });
            }
        }

        public ICommand NextFrameCommand
        {
            get
            {
                return new RelayCommand(a => { MediaPlayer.IncreasePositionBy(TimeSpan.FromSeconds(1)); });
            }
        }

        #endregion

        #region actions

        /// <summary>
        /// Reset and Stop both clear StartPaused and re-query commands; Reset calls the player's
        /// ResetPlayback, while Stop calls its Stop.
        /// </summary>
        public void Reset()
        {
            CommandManager.InvalidateRequerySuggested();
            StartPaused = false;
            MediaPlayer.ResetPlayback();
        }

        public void Stop()
        {
            CommandManager.InvalidateRequerySuggested();
            StartPaused = false;
            MediaPlayer.Stop();
        }

        public void Play()
        {
            // Replays the source last given to SetItem, with rotation 0.
            Play(currentSource, 0);
        }

        public void Pause()
        {
            MediaPlayer.Pause();
        }

        #endregion

        #region IPlayback Member

        abstract public void Play(IMediaSource item, int rotate);

        public void MoveRenderingSurfaceTo(Panel panel)
        {
            // Before the player exists there is no surface, and the call does nothing.
            if (RenderingSurface != null) { RenderingSurface.MoveTo(panel); }
        }

        #endregion

        #region IVideoRotation Member

        public bool CanRotateVideo
        {
            // Reads the field rather than the lazy property, so the player has to exist already;
            // the same holds for IsVideoRotated.
            get { return _mediaPlayer.CanRotateVideo && !IsPaused; }
        }

        public bool IsVideoRotated
        {
            get
            {
                return _mediaPlayer.IsVideoRotated;
            }
        }

        /// <summary>
        /// Sets the video rotation angle.
        /// </summary>
        /// <param name="angle">Rotation angle in degree: 0, 90, 180 or 270.</param>
        public void RotateVideo(int angle)
        {
            MediaPlayer.RotateVideo(angle);
        }

        #endregion

        #region speed cycling

        private double GetNextSpeedForBackward()
        {
            // Example with a cycle of -8, -4, -2, 1, 2, 4, 8. At speed 1, the reversed list minus
            // values at or above 1 leaves -2, -4, -8, so the result is -2. If the player offers no
            // lower speed, the largest negative speed is used, here also -2. At -8 nothing
            // remains, and the speed returns to 1.
            var speeds = SpeedCycle.Reverse().SkipWhile(speed => speed >= MediaPlayer.LastRequestedSpeed).ToArray();
            return speeds.Any()
                ? (MediaPlayer.AvailableSpeedsForDecrement.Any() ? speeds.First() : SpeedCycle.Reverse().First(speed => speed < 0))
                : 1;
        }

        private double GetNextSpeedForForward()
        {
            // Same cycle: at speed 4, only 8 remains and is returned while the player can still
            // increase speed. Otherwise the first speed above 1, here 2, is used. At 8 nothing is
            // left, and the speed drops back to 1.
            var speeds = SpeedCycle.SkipWhile(speed => speed <= MediaPlayer.LastRequestedSpeed).ToArray();
            return speeds.Any()
                ? (MediaPlayer.AvailableSpeedsForIncrement.Any() ? speeds.First() : SpeedCycle.First(speed => speed > 1))
                : 1;
        }

        #endregion

        #region prepare playback

        protected bool SetItem(IMediaSource item)
        {
            if (item == null) { throw new ArgumentNullException("item"); }

            // The source is stored before the license check, so it is replaced even when the
            // method returns false.
            currentSource = item;
            
            // When logging is on, one line lists each distinct codec:limitation pair of the video
            // streams and format:limitation pair of the audio streams, with limitations passed
            // through LicenseHelper.Strip.
            if (Locator.Instance.SimpleLogger.IsLoggingActive)
            {
                List<string> streamVideoLimitationAttribute = new List<string>();
                List<string> streamAudioLimitationAttribute = new List<string>();
                foreach (var inputItem in currentSource.Descendants())
                {
                    if (inputItem is IAudioStream)
                    {
                        var audioItem = (IAudioStream)inputItem;                        
                        streamAudioLimitationAttribute.Add(string.Format("{0}:{1}", audioItem.Format, LicenseHelper.Strip(audioItem.LicenseLimitation)));
                    }
                    else if (inputItem is IVideoStream)
                    {
                        var videoItem = ((IVideoStream)inputItem);
                        streamVideoLimitationAttribute.Add(videoItem.Codec + ":" + LicenseHelper.Strip(videoItem.LicenseLimitation));
                    }
                }
                Locator.Instance.SimpleLogger.WriteLine(
                    string.Format("Prepare playback. Video: {0}; Audio: {1}.",
                    String.Join(",", streamVideoLimitationAttribute.Distinct()),
                    String.Join(",", streamAudioLimitationAttribute.Distinct())), true);
            }
            // True only when the video playback license check reports Ok.
            return (item != null && EncoderLicenseHandling.CheckLimitationID(Ellemex.License.LicenseLimitationId.kLLVidPlaybackEnabled, true) == RecodeLimitationState.Ok);
        }

        private void InitializePlayer()
        {
            // The shared volume and mute are applied to the new player before anything plays; only
            // then is its PropertyChanged subscribed.
            var player = new Player(RenderingTarget);
            player.SetVolume(_volume);
            player.SetMute(_isMuted);
            player.PropertyChanged += mediaPlayer_PropertyChanged;
            _mediaPlayer = player;

            RenderingSurface = new RenderingSurface(player);
        }
        #endregion

        #region dipose pattern

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~GenericPlaybackController()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool releaseManagedResources)
        {
            if (_disposed == false)
            {
                if (releaseManagedResources)
                {
                    if (RenderingSurface != null)
                    {
                        RenderingSurface.Dispose();
                        RenderingSurface = null;
                    }

                    if (_mediaPlayer != null)
                    {
                        // The field is cleared and the handler removed before Dispose, so
                        // notifications raised while the player shuts down no longer reach this
                        // controller.
                        var player = _mediaPlayer;
                        _mediaPlayer = null;

                        player.PropertyChanged -= mediaPlayer_PropertyChanged;
                        player.Dispose();
                    }
                }
            }

            // Set on both paths, so a later Dispose(true) does nothing.
            _disposed = true;

            // Reaching this from the finalizer means Dispose was never called, which is reported
            // through ObjectNotDisposedError.
            if (releaseManagedResources == false)
            {
                this.ObjectNotDisposedError();
            }
        }
        #endregion

        #region partial implementation of IVolumeControl class

        /// <summary>
        /// With MaxVolume 1, these give steps of 0.01 and 0.1.
        /// </summary>
        public double SmallChange => MaxVolume / 100.0F;

        public double LargeChange => MaxVolume / 10.0F;

        public bool Mute
        {
            get
            {
                return _isMuted;
            }
            set
            {
                // Writes the shared static field, then applies the value to the player, creating
                // the player if needed; the notification is raised even when the value is
                // unchanged.
                _isMuted = value;
                MediaPlayer.SetMute(value);
                ReportPropertyChanged("Mute");
            }
            
        }

        public double Volume
        {
            get
            {
                return _volume;
            }
            set
            {
                // Same pattern as Mute: the shared field first, then the player, then the
                // notification.
                _volume = value;
                MediaPlayer.SetVolume(value);
                ReportPropertyChanged("Volume");
            }            
        }

        public double MaxVolume => 1;

        public double MinVolume => 0;
        #endregion

    }
}
