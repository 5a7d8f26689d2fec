/*
 * Wraps a COM advanced media playback object so that other threads can drive it. The instance
 * captures the dispatcher of the thread that constructs it, and most commands are posted to that
 * dispatcher instead of running on the caller's thread. Setup builds a media target and source
 * from MediaPlayerSetupEventArgs, configures the player, and then starts or pauses it. Run starts
 * a 100 ms timer and pumps the dispatcher until it shuts down. Seek, speed and display-area
 * requests are only stored as pending values, which each timer tick applies and clears while it
 * polls position, duration, state, speed and track into change-notifying properties. BeginDispose
 * detaches the dispatcher once, queues stop and release, and shuts the dispatcher down, which ends
 * Run.
 */
namespace Ellemex.Recode.Helper
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows;
    using System.Windows.Threading;

    using NMCoFoundationLib;
    using NMDataServicesLib;
    using NMPlaybackComponentLib;
    using Ellemex.Framework.GlobalThumbnailProvider;
    using Ellemex.Framework.Policy;
    using Ellemex.Framework.SmmBasics;
    using Ellemex.Framework.Toolkit;

    /// <summary>
    /// Implements the D3D9 surface rendering callback so that CreateMediaTarget can hand this
    /// instance to a D3D image target, which then calls RenderSurface.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    internal sealed class PttMediaPlayback : NotifyPropertyBase, IDisposable, INMCFEventQueue,
                                             INMPCD3D9SurfaceRenderingCallback
    {
        #region static fields

        /// <summary>
        /// These factories are shared by every instance. MediaPlaybackSetup releases the targets
        /// and sources they create once they are bound.
        /// </summary>
        private static readonly NMPCMediaTargetFactory mediaTargetFactory = new NMPCMediaTargetFactoryClass();
        private static readonly NMPCMediaSourceFactory mediaSourceFactory = new NMPCMediaSourceFactoryClass();
        /// <summary>
        /// Blocks re-entrant calls to ReleaseAllPlaybackResources while the release steps run. It
        /// is cleared again before OnPlaybackResourcesReleased is raised.
        /// </summary>
        private bool _alreadyReleasing = false;

        /// <summary>
        /// Candidate speeds, negatives included, that InitializeSpeeds tests against the loaded
        /// media. Each rejected candidate is replaced by the player's nearest possible speed.
        /// </summary>
        private static readonly IEnumerable<double> predefinedSpeeds = new[]
            {
                -60d,
                -18d,
                -3d,
                -2d,
                1d,
                2d,
                3d,
                18d,
                60d
            };

        #endregion

        #region private fields

        private PlaybackError _playbackError;
        private double _speed;
        private MediaPlayerState _state;
        private TimeSpan _position;
        private TimeSpan _duration;
        private int _currentTrack;
        private string _renderingMode;
        private bool _canSeek;
        private CanNextPrevious _canStepFrame = new CanNextPrevious();
        private bool _canRotateVideo;
        /// <summary>
        /// Holds only normal speed until InitializeSpeeds replaces it with what the loaded media
        /// allows.
        /// </summary>
        private IEnumerable<double> _availableSpeeds = new[] { 1d };
        private bool _isVideoRotated;
        /// <summary>
        /// Filled by TrySetRenderingModeControl. SetRenderingMode ignores any mode not listed here,
        /// so every mode is ignored until that call has run.
        /// </summary>
        private IEnumerable<string> renderingModes = new List<string>();
        private string defaultAudioTrackName = string.Empty;

        #endregion
        #region fields

        /// <summary>
        /// Created in the constructor and set to null by ReleaseMediaPlayback. Queued commands read
        /// it on the playback thread when they run, not when they are queued.
        /// </summary>
        private NMPCAdvancedMediaPlaybackClass mediaPlayback;
        /// <summary>
        /// BeginDispose swaps this to null atomically. After that, BeginInvoke,
        /// BeginInvokeMediaPlayer and InvokeMediaPlayer do nothing, and the timer tick stops the
        /// timer.
        /// </summary>
        private Dispatcher threadDispatcher;
        /// <summary>
        /// Local file stream that CreateLocalFileMediaSource gives to the media source.
        /// ReleaseSource disposes it after the player is shut down.
        /// </summary>
        private object sourceToCleanup;
        /// <summary>
        /// Pending seek target. Several requests before one tick collapse into the last one, which
        /// UpdatePosition applies and clears.
        /// </summary>
        private TimeSpan? seekingPosition;
        private bool isSmartResizeEnabled;
        private bool isSmartSharpenEnabled;
        private bool isSmartColorEnabled;
        /// <summary>
        /// Pending speed, applied and cleared by UpdateSpeed on the next tick.
        /// </summary>
        private double? requestedSpeed;
        private DispatcherTimer updateTimer;
        /// <summary>
        /// Pending display size, pushed to the player and cleared on the next tick.
        /// </summary>
        private Size? displayArea;
        /// <summary>
        /// True only when setup named a rendering mode and the target is a window handle or a D3D
        /// image. It gates the smart features and the rendering-mode list.
        /// </summary>
        private bool canSetRenderingMode;
        private bool isD3DImage;

        #endregion
        #region playback commands

        /// <summary>
        /// Queued restart: seeks to zero and tries to play, leaving the current speed as it is.
        /// </summary>
        internal void BeginPlayAgain()
        {
            BeginInvoke(new Action(() =>
                {
                    mediaPlayback.Seek(TimeSpan.Zero);
                    mediaPlayback.TryPlay();
                }));
        }

        internal void BeginPlay()
        {
            // Plays only from paused or stopped, then forces normal speed directly and also
            // through requestedSpeed, so the next tick applies 1 again.
            BeginInvoke(new Action(() => mediaPlayback.RunControlInterface<INMPCRTPlayback>(playback =>
            {
                if (playback.IsPaused() || playback.IsStopped())
                {
                    playback.Play();
                }

                requestedSpeed = 1d;
                mediaPlayback.TrySetPlaybackSpeedTo(1d);
            })));
        }

        /// <summary>
        /// Queued pause. Pause is called only when the player is not already paused, so repeated
        /// requests lead to a single Pause call.
        /// </summary>
        internal void BeginPause()
        {
            BeginInvoke(new Action(() =>
                {
                    try
                    {
                        mediaPlayback.RunControlInterface<INMPCRTPlayback>(
                            playback =>
                                {
                                    if (!playback.IsPaused())
                                    {
                                        playback.Pause();
                                    }
                                });
                    }
                    catch (Exception ex)
                    {
                        if (ex is FileLoadException)
                        {
                            return;
                        }
                    }
                }));
        }

        /// <summary>
        /// Queued stop through PlaybackStop, which only asks the player to stop; the loaded source
        /// and player stay in place.
        /// </summary>
        public void BeginPlaybackStop()
        {
            BeginInvoke(new Action(() => PlaybackStop(true)));
        }

        /// <summary>
        /// Only records the speed. It takes effect on the next timer tick and is discarded if
        /// playback is paused at that moment.
        /// </summary>
        internal void BeginSetSpeed(double speed)
        {
            BeginInvoke(new Action(() => requestedSpeed = speed));
        }

        /// <summary>
        /// Only records the target. The next tick seeks, so a later BeginSeek before that tick
        /// replaces this one.
        /// </summary>
        internal void BeginSeek(TimeSpan position)
        {
            BeginInvoke(new Action(() => seekingPosition = position));
        }

        /// <summary>
        /// Adds delta to the pending seek if one exists, otherwise to the player's position, so
        /// rapid calls accumulate instead of each starting from the same position. A result below
        /// zero is discarded. At 5 s, a delta of -10 s gives -5 s and nothing changes; a pending 20
        /// s plus 5 s becomes 25 s.
        /// </summary>
        internal void IncreasePositionBy(TimeSpan delta)
        {
            BeginInvoke(new Action(() =>
            {
                var calculatedPosition = (seekingPosition ?? mediaPlayback.GetPosition()) + delta;
                if (TimeSpan.Zero <= calculatedPosition)
                {
                    seekingPosition = calculatedPosition;
                }
            }));
        }

        internal void BeginFrameStepGoForward()
        {
            BeginInvoke(new Action(() => mediaPlayback.FrameStepGoForward()));
        }

        internal void BeginFrameStepGoBackward()
        {
            BeginInvoke(new Action(() => mediaPlayback.FrameStepGoBackward()));
        }

        /// <summary>
        /// Synchronous start used by Setup. A failed TryPlay becomes an InternalException, which
        /// Setup traces and rethrows.
        /// </summary>
        private void StartPlayback()
        {
            if (!mediaPlayback.TryPlay())
            {
                throw new InternalException("Playback interface is mandatory!");
            }
        }

        #endregion

        #region public properties

        #region PlaybackError

        public PlaybackError PlaybackError
        {
            get
            {
                return _playbackError;
            }
            set
            {
                UpdateNotifyableProperty(ref _playbackError, value, "PlaybackError");
            }
        }

        #endregion

        #region Speed

        /// <summary>
        /// Speed reported by the player on each tick, which can differ from the speed last
        /// requested.
        /// </summary>
        public double Speed
        {
            get
            {
                return _speed;
            }
            set
            {
                UpdateNotifyableProperty(ref _speed, value, "Speed");
            }
        }

        #endregion

        #region State

        /// <summary>
        /// Derived on each tick: Stopped takes precedence over Paused, and Playing is used
        /// otherwise.
        /// </summary>
        public MediaPlayerState State
        {
            get
            {
                return _state;
            }
            set
            {
                UpdateNotifyableProperty(ref _state, value, "State");
            }
        }

        #endregion

        #region Position

        /// <summary>
        /// Refreshed on each tick after any pending seek has been applied.
        /// </summary>
        public TimeSpan Position
        {
            get
            {
                return _position;
            }
            set
            {
                UpdateNotifyableProperty(ref _position, value, "Position");
            }
        }

        #endregion

        #region Duration

        /// <summary>
        /// Read once by Run through UpdateDuration and then refreshed on every tick.
        /// </summary>
        public TimeSpan Duration
        {
            get
            {
                return _duration;
            }
            set
            {
                UpdateNotifyableProperty(ref _duration, value, "Duration");
            }
        }

        #endregion

        #region CurrentTrack

        /// <summary>
        /// Current sub-item index, polled on each tick.
        /// </summary>
        public int CurrentTrack
        {
            get
            {
                return _currentTrack;
            }
            set
            {
                UpdateNotifyableProperty(ref _currentTrack, value, "CurrentTrack");
            }
        }

        #endregion

        #region RenderingMode

        /// <summary>
        /// SetRenderingMode updates this only after the player's SetCurrentRenderingMode call
        /// returns.
        /// </summary>
        public string RenderingMode
        {
            get
            {
                return _renderingMode;
            }
            set
            {
                UpdateNotifyableProperty(ref _renderingMode, value, "RenderingMode");
            }
        }

        #endregion

        #region IsRepeatActive

        public bool IsRepeatActive { get; set; }

        #endregion

        #region CanSeek

        /// <summary>
        /// Set in SetStartPosition from the player's seeking interface.
        /// </summary>
        public bool CanSeek
        {
            get
            {
                return _canSeek;
            }
            set
            {
                UpdateNotifyableProperty(ref _canSeek, value, "CanSeek");
            }
        }

        #endregion

        #region CanStepFrame

        /// <summary>
        /// Keeps its initial value if either frame-step query throws NotImplementedException.
        /// </summary>
        public CanNextPrevious CanStepFrame
        {
            get
            {
                return _canStepFrame;
            }
            set
            {
                UpdateNotifyableProperty(ref _canStepFrame, value, "CanStepFrame");
            }
        }

        #endregion

        #region CanRotateVideo

        /// <summary>
        /// True only when smart resize was enabled during setup and the player reports rotation
        /// support.
        /// </summary>
        public bool CanRotateVideo
        {
            get
            {
                return _canRotateVideo;
            }
            set
            {
                UpdateNotifyableProperty(ref _canRotateVideo, value, "CanRotateVideo");
            }
        }

        #endregion

        #region AvailableSpeeds

         /// <summary>
         /// Sorted, duplicate-free list built by InitializeSpeeds.
         /// </summary>
         public IEnumerable<double> AvailableSpeeds
        {
            get
            {
                return _availableSpeeds;
            }
            set
            {
                UpdateNotifyableProperty(ref _availableSpeeds, value, "AvailableSpeeds");
            }
        }

        #endregion

        #region IsVideoRotated

        public bool IsVideoRotated
        {
            get
            {
                return _isVideoRotated;
            }
            set
            {
                UpdateNotifyableProperty(ref _isVideoRotated, value, "IsVideoRotated");
            }
        }

        #endregion

        #endregion
        #region setup

        /// <summary>
        /// Calls mediaPlayback directly instead of through the dispatcher. The order matters: bind
        /// source and target, attach window and display area, apply audio and rendering settings,
        /// set the start position, then play or pause.
        /// </summary>
        internal void Setup(MediaPlayerSetupEventArgs e)
        {
            // Names the dispatcher thread if it has no name yet; the result is not checked.
            TrySetThreadIdentifier(e);

            // Validated before anything is created, so a missing source leaves the player
            // untouched.
            if (e.Source == null)
            {
                throw new InvalidOperationException("Playback needs source.");
            }

            canSetRenderingMode = !string.IsNullOrEmpty(e.RenderingMode)
                                  && (e.TargetType == RenderingTargetType.WinHandle
                                      || e.TargetType == RenderingTargetType.D3DImage);
            isD3DImage = e.TargetType == RenderingTargetType.D3DImage;

            defaultAudioTrackName = e.DefaultAudioTrackName;

            // Binds source and target and fixes the smart-feature flags that the steps below
            // depend on.
            MediaPlaybackSetup(e);

            // A D3D image target has no window, so only window-handle targets get a window handle
            // and display area. Both are queued rather than applied inline.
            if (e.TargetType != RenderingTargetType.D3DImage)
            {
                SetVideoWindow(e.TargetWindow);
                SetDisplayArea(e.DisplayArea);
            }

            // Reads renderingModes through InitializeRenderingMode, filtered by
            // isSmartResizeEnabled, so it must follow MediaPlaybackSetup.
            MediaPlaybackInitialize(e);
            SetReferenceWindow(e.WindowHandle);

            SetStartPosition(e.StartPosition);

            // Rotation depends on smart resize, which only MediaPlaybackSetup can enable.
            CanRotateVideo = isSmartResizeEnabled && mediaPlayback.CanRotateVideo();

            // A paused setup queues a pause instead of starting. A start failure is traced and
            // rethrown to the caller.
            if (!e.IsPaused)
            {
                try
                {
                    StartPlayback();
                }
                catch (InternalException ex)
                {
                    Trace.TraceInformation(ex.ToString());
                    throw;
                }
            }
            else
            {
                BeginPause();
            }
        }

        /// <summary>
        /// Creates a target and a source, binds them into a content handler, and runs the optional
        /// UriWithSetupCallback hooks before and after EndSetup. If either factory returns null,
        /// nothing is bound and no error is raised. Renderer, hardware acceleration and the
        /// smart-feature enables are set before EndSetup; rotation, sharpen and color values are
        /// set after it.
        /// </summary>
        private void MediaPlaybackSetup(MediaPlayerSetupEventArgs e)
        {
            INMPCMediaTarget mediaTarget = null;
            INMPCMediaSource mediaSource = null;
            try
            {
                mediaTarget = CreateMediaTarget(e);
                mediaSource = CreateMediaSource(e);

                if (mediaTarget != null && mediaSource != null)
                {
                    mediaPlayback.CreateContentHandler(mediaSource, mediaTarget);

                    // OnSetup sees the player right after the content handler exists, before any
                    // other configuration call.
                    var uriWithSetupCallback = e.Source as UriWithSetupCallback;
                    if (uriWithSetupCallback != null && uriWithSetupCallback.OnSetup != null)
                    {
                        uriWithSetupCallback.OnSetup(mediaPlayback);
                    }

                    // Registers this instance as the player's setup event queue.
                    mediaPlayback.RunSetupInterface<INMPCSetupEventQueue>(setupEventQueue => setupEventQueue.SetupEventQueue(this, null));

                    // Skipped for the timeline source type, so the three smart-feature flags keep
                    // their initial false values there.
                    if (e.SourceType != "NMPC.SourceType.Timeline..{319C2CF0-284E-4efb-9647-87C6DB610A5C}")
                    {
                        isSmartResizeEnabled = canSetRenderingMode && mediaPlayback.TryEnableSmartResize();
                        // Sharpen and color are never enabled for a D3D image target, but resize
                        // can be.
                        isSmartSharpenEnabled = !isD3DImage && canSetRenderingMode && mediaPlayback.TryEnableSmartSharpen();
                        isSmartColorEnabled = !isD3DImage && canSetRenderingMode && mediaPlayback.TryEnableSmartColor();
                        mediaPlayback.TrySetFrameRateOptimization(e.IsFrameRateOptimizationEnabled);
                    }

                    mediaPlayback.SetVideoRenderer(e.VideoRenderer);
                    SetHardwareAcceleration(e.HardwareAcceleration);

                    mediaPlayback.EndSetup();

                    mediaPlayback.SetVideoRotation(e.VideoRotation);
                    // The enable flag set before EndSetup caps the requested setting, so a request
                    // for a feature that could not be enabled is passed on as false.
                    mediaPlayback.SetSmartSharpen(e.IsHighDefUpscaleEnabled && isSmartSharpenEnabled);
                    mediaPlayback.SetSmartColor(e.IsAutoColorEnabled && isSmartColorEnabled);

                    if (uriWithSetupCallback != null && uriWithSetupCallback.AfterSetup != null)
                    {
                        uriWithSetupCallback.AfterSetup(mediaPlayback);
                    }
                }
            }
            finally
            {
                // Releases this method's wrapper references on every path, including when a setup
                // call throws.
                if (mediaSource != null)
                {
                    Marshal.ReleaseComObject(mediaSource);
                }

                if (mediaTarget != null)
                {
                    Marshal.ReleaseComObject(mediaTarget);
                }
            }
        }
        /// <summary>
        /// Queued; hands the player the window to render into.
        /// </summary>
        internal void SetVideoWindow(IntPtr handle)
        {
            BeginInvoke(delegate
            {
                mediaPlayback.RunControlInterface<INMPCRTVideoWindow>(videoWindow => videoWindow.SetWindowHandle(handle));
            });
        }

        /// <summary>
        /// Width and height are truncated to int, so 1280.7 by 720.4 becomes 1280 by 720.
        /// </summary>
        internal void SetReferenceResolution(Size size)
        {
            BeginInvoke(delegate
            {
                mediaPlayback.RunControlInterface<INMPCRTD3D9SurfaceRendering>(surfaceRendering =>
                {
                    NMPlaybackComponentLib.tagSIZE nativeSize = new NMPlaybackComponentLib.tagSIZE { cx = (int)size.Width, cy = (int)size.Height };
                    surfaceRendering.SetReferenceResolution(nativeSize);
                });
            });
        }

        /// <summary>
        /// Starts with an empty handler so that RenderSurface can raise it without a null check.
        /// </summary>
        public event EventHandler OnRenderSurface = delegate { };

        /// <summary>
        /// Rejects any mode that is not in renderingModes, with a trace message, and records the
        /// mode in RenderingMode only after the player's call returns.
        /// </summary>
        internal void SetRenderingMode(string mode)
        {
            BeginInvoke(delegate
            {
                if (!renderingModes.Contains(mode))
                {
                    Trace.TraceInformation(mode + " is currently not supported. New mode will be ignored.");
                    return;
                }

                mediaPlayback.RunControlInterface<INMPCRTRenderingModeControl>(renderingModeControl =>
                {
                    renderingModeControl.SetCurrentRenderingMode(mode, null);
                    RenderingMode = mode;
                });
            });
        }

        /// <summary>
        /// Only stored; the next tick pushes it to the player.
        /// </summary>
        internal void SetDisplayArea(Size size)
        {
            BeginInvoke(() => displayArea = size);
        }

        /// <summary>
        /// Runs during setup before the start position is set. The rendering mode is queued, while
        /// speeds and frame-step capability are read at once.
        /// </summary>
        private void MediaPlaybackInitialize(MediaPlayerSetupEventArgs e)
        {
            mediaPlayback.SetMute(e.Mute);

            mediaPlayback.SetVolume(e.Volume);

            mediaPlayback.SetDynamicRangeControl(e.DynamicRangeControl, e.CompressionLevel);

            mediaPlayback.SetAudioOutputMode(e.AudioOutputMode);

            mediaPlayback.SetAudioPostProcessing(e.IsAudioPostProcessingDisabled);

            InitializeRenderingMode(e);

            InitializeSpeeds();

            InitializeFrameStepCapabilites();
        }

        /// <summary>
        /// A NotImplementedException from either query leaves CanStepFrame as it was.
        /// </summary>
        private void InitializeFrameStepCapabilites()
        {
            mediaPlayback.RunControlInterface<INMPCRTFrameStep>(framestep =>
            {
                try
                {
                    CanStepFrame = new CanNextPrevious { CanNext = framestep.FrameStepCanGoForward(), CanPrevious = framestep.FrameStepCanGoBackward() };
                }
                catch (NotImplementedException)
                {
                }
            });
        }

        /// <summary>
        /// Like the setters below, this queues the call onto the playback thread and does nothing
        /// after BeginDispose.
        /// </summary>
        internal void SetVolume(double volume)
        {
            BeginInvoke(() => mediaPlayback.SetVolume(volume));
        }

        internal void SetMute(bool mute)
        {
            BeginInvoke(() => mediaPlayback.SetMute(mute));
        }

        internal void SetVideoRenderer(string renderer)
        {
            BeginInvoke(() => mediaPlayback.SetVideoRenderer(renderer));
        }

        internal void BeginRotateVideo(int angle)
        {
            BeginInvoke(() => mediaPlayback.SetVideoRotation(angle));
        }

        internal void BeginSelectVideoLanguage(int index)
        {
            BeginInvoke(() => mediaPlayback.TrySelectVideoLanguage(index));
        }

        /// <summary>
        /// Keeps each predefined speed the player can both set and accept, maps every rejected one
        /// to the player's nearest possible speed, then unions and sorts the results. If, say, 1, 2
        /// and 3 pass and each other candidate maps to 1 or 3, Union drops the repeats and
        /// AvailableSpeeds becomes 1, 2, 3.
        /// </summary>
        private void InitializeSpeeds()
        {
            mediaPlayback.RunControlInterface<INMPCRTPlaybackSpeed>(speedControl =>
                {
                    var validPredefinedSpeeds =
                        predefinedSpeeds.Where(speed => speedControl.CanSetPlaybackSpeed(speed) && speedControl.IsValidPlaybackSpeed(speed))
                                        .ToArray();

                    var nearestPredefinedSpeeds =
                        predefinedSpeeds.Except(validPredefinedSpeeds)
                                        .Select(speed => speedControl.GetNearestPossiblePlaybackSpeed(speed));
                    AvailableSpeeds = validPredefinedSpeeds.Union(nearestPredefinedSpeeds).OrderBy(speed => speed)
                                                           .ToList();
                });
        }

        #endregion
        /// <summary>
        /// Blocks the calling thread until DisposePlayback shuts the dispatcher down. It reads the
        /// duration once, then starts a 100 ms timer on the current thread's dispatcher, which is
        /// where queued commands run when that thread constructed the instance. At Background
        /// priority, a tick waits behind commands queued at Normal priority.
        /// </summary>
        internal void Run()
        {
            UpdateDuration();

            updateTimer = new DispatcherTimer(
                TimeSpan.FromSeconds(0.1),
                DispatcherPriority.Background,
                updateTimer_Tick,
                Dispatcher.CurrentDispatcher);

            updateTimer.Start();
            Dispatcher.Run();
        }

        /// <summary>
        /// Called from MediaPlaybackSetup before EndSetup, not through the queue.
        /// </summary>
        internal void SetHardwareAcceleration(bool mode)
        {
            mediaPlayback.TrySetHardwareAcceleration(mode);
        }

        private static bool TryGetLocalPath(MediaPlayerSetupEventArgs e, out string mediaPath)
        {
            mediaPath = string.Empty;

            if (e.SourceType == "NMPC.SourceType.File..{33E82F21-E596-4dce-B21E-9E6E38DCE7A9}")
            {
                var uri = e.Source;
                if (uri != null)
                {
                    mediaPath = uri.LocalPath;
                }
            }

            return !string.IsNullOrEmpty(mediaPath);
        }

        /// <summary>
        /// A mode is applied only if modes are allowed and the mode list could be read; the mode
        /// itself is set later through the queue.
        /// </summary>
        private void InitializeRenderingMode(MediaPlayerSetupEventArgs e)
        {
            if (canSetRenderingMode && TrySetRenderingModeControl())
            {
                SetRenderingMode(e.RenderingMode);
            }
        }

        /// <summary>
        /// Passes the window handle to the D3D9 surface rendering interface.
        /// </summary>
        private void SetReferenceWindow(IntPtr windowHandle)
        {
            mediaPlayback.RunControlInterface<INMPCRTD3D9SurfaceRendering>(
                surfaceRendering => surfaceRendering.SetReferenceWindow(windowHandle));
        }

        /// <summary>
        /// Leaves an existing thread name alone; the hash code in the name tells instances apart.
        /// Returns false once BeginDispose has cleared the dispatcher.
        /// </summary>
        private bool TrySetThreadIdentifier(MediaPlayerSetupEventArgs e)
        {
            if (threadDispatcher != null)
            {
                if (string.IsNullOrEmpty(threadDispatcher.Thread.Name))
                {
                    var name = string.Format("PlaybackThread ({0})", GetHashCode());
                    threadDispatcher.Thread.Name = name;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Seeks only when the source is seekable and the start is non-zero. Because of Math.Abs, a
        /// negative start is also passed on.
        /// </summary>
        private void SetStartPosition(TimeSpan startPosition)
        {
            mediaPlayback.RunControlInterface<INMPCRTSeeking>(
                seeking =>
                    {
                        CanSeek = seeking.CanSeek();
                        if (CanSeek && Math.Abs(startPosition.TotalSeconds) > 0)
                        {
                            seeking.SeekToPosition(startPosition);
                        }
                    });
        }

        #region c'tor

        /// <summary>
        /// Captures the constructing thread's dispatcher, where all queued work runs and which Run
        /// later pumps.
        /// </summary>
        internal PttMediaPlayback()
        {
            threadDispatcher = Dispatcher.CurrentDispatcher;
            mediaPlayback = new NMPCAdvancedMediaPlaybackClass();
        }

        #endregion
        #region timer

        /// <summary>
        /// Each tick applies a pending seek and refreshes position, applies a pending speed, polls
        /// state, speed and track, and finally pushes a pending display area.
        /// </summary>
        private void updateTimer_Tick(object sender, EventArgs e)
        {
            // BeginDispose has detached the dispatcher, so polling stops here for good.
            if (threadDispatcher == null)
            {
                updateTimer.Stop();
                return;
            }

            UpdatePosition();
            UpdateSpeed();
            mediaPlayback.RunControlInterface<INMPCRTPlayback>(p => { State = p.IsStopped() ? MediaPlayerState.Stopped : p.IsPaused() ? MediaPlayerState.Paused : MediaPlayerState.Playing; });
            mediaPlayback.RunControlInterface<INMPCRTPlaybackSpeed>(UpdateCurrentSpeed);
            mediaPlayback.RunControlInterface<INMPCRTItemSelection>(UpdateCurrentTrack);

            if (displayArea != null)
            {
                mediaPlayback.SetDisplayArea(displayArea.Value);
                displayArea = null;
            }
        }

        /// <summary>
        /// Any exception from the duration query is swallowed, leaving Duration unchanged.
        /// </summary>
        public void UpdateDuration()
        {
            mediaPlayback.RunControlInterface<INMPCRTSeeking>(
                seeking =>
                    {
                        try
                        {
                            Duration = TimeSpan.FromTicks(seeking.GetDuration());
                        }
                        catch (Exception)
                        {
                        }
                    });
        }

        /// <summary>
        /// Player values go through TimeSpan.FromTicks, so they are read as 100 ns units.
        /// </summary>
        private void UpdatePosition()
        {
            mediaPlayback.RunControlInterface<INMPCRTSeeking>(
                seeking =>
                    {
                        if (seekingPosition != null)
                        {
                            seeking.SeekToPosition(seekingPosition.Value);
                            seekingPosition = null;
                        }

                        Duration = TimeSpan.FromTicks(seeking.GetDuration());
                        Position = TimeSpan.FromTicks(seeking.GetCurrentPosition());
                    });
        }

        /// <summary>
        /// A pending speed is applied only while not paused, but it is cleared in every case, so a
        /// request made during a pause has no later effect.
        /// </summary>
        private void UpdateSpeed()
        {
            if (requestedSpeed != null && (!mediaPlayback.IsPaused()))
            {
                var speed = requestedSpeed.Value;
                if (!mediaPlayback.TrySetPlaybackSpeedTo(speed))
                {
                    Trace.Fail("Not possible to set the speed " + requestedSpeed + ".");
                }
            }

            requestedSpeed = null;
        }

        #endregion
        #region playback

        public event PlaybackResourcesReleasedEvent OnPlaybackResourcesReleased = delegate { };

        /// <summary>
        /// Interlocked.Exchange lets only the first call, from any thread, queue DisposePlayback.
        /// Later calls and commands find no dispatcher.
        /// </summary>
        public void BeginDispose()
        {
            var dispatcher = Interlocked.Exchange(ref threadDispatcher, null);
            if (dispatcher != null)
            {
                dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)DisposePlayback);
            }
        }

        /// <summary>
        /// Runs on the playback thread: stop, release, then shut down at ApplicationIdle priority,
        /// so items already queued at higher priority run first. The shutdown ends Dispatcher.Run
        /// in Run.
        /// </summary>
        private void DisposePlayback()
        {
            PlaybackStop(false);
            ReleaseAllPlaybackResources();

            Dispatcher.CurrentDispatcher.BeginInvokeShutdown(DispatcherPriority.ApplicationIdle);
        }

        private void PlaybackStop(bool reportTitleChanged = false)
        {
            mediaPlayback.TryStop();
        }

        /// <summary>
        /// Returns before anything is released; OnPlaybackResourcesReleased signals when release
        /// has finished.
        /// </summary>
        public void Dispose()
        {
            BeginDispose();
            GC.SuppressFinalize(this);
        }

        #endregion
        #region resource release

        /// <summary>
        /// Shuts the player down before releasing the source stream it read from, then raises
        /// OnPlaybackResourcesReleased.
        /// </summary>
        internal void ReleaseAllPlaybackResources()
        {
            if (!_alreadyReleasing)
            {
                _alreadyReleasing = true;
                ReleaseMediaPlayback();
                ReleaseSource();
                _alreadyReleasing = false;

                OnPlaybackResourcesReleased();
            }
        }

        /// <summary>
        /// Any exception from Shutdown is swallowed, and mediaPlayback is set to null only when
        /// Shutdown returns.
        /// </summary>
        private void ReleaseMediaPlayback()
        {
            try
            {
                if (mediaPlayback != null)
                {
                    mediaPlayback.Shutdown();
                    mediaPlayback = null;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Disposes a managed source or releases a COM one. COM exceptions are swallowed and others
        /// rethrown; in either case sourceToCleanup stays set.
        /// </summary>
        private void ReleaseSource()
        {
            try
            {
                if (sourceToCleanup != null)
                {
                    var disposable = sourceToCleanup as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                    else if (Marshal.IsComObject(sourceToCleanup))
                    {
                        Marshal.ReleaseComObject(sourceToCleanup);
                    }

                    sourceToCleanup = null;
                }
            }
            catch (Exception exception)
            {
                if (!exception.IsComException())
                {
                    throw;
                }
            }
        }

        #endregion
        #region helper

        /// <summary>
        /// Reads the field once, so a concurrent BeginDispose cannot clear it between the check and
        /// the post.
        /// </summary>
        private void BeginInvoke(Action method, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            var dispatcher = threadDispatcher;
            if (dispatcher != null)
            {
                dispatcher.BeginInvoke(priority, method);
            }
        }

        public void BeginInvokeMediaPlayer(Action<NMPCAdvancedMediaPlaybackClass> method, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            var dispatcher = threadDispatcher;
            if (dispatcher != null)
            {
                dispatcher.BeginInvoke(priority, new Action(() => method(mediaPlayback)));
            }
        }

        /// <summary>
        /// Waits until the action has run on the playback thread. A call made on that thread itself
        /// runs inline, as Dispatcher.Invoke does.
        /// </summary>
        public void InvokeMediaPlayer(Action<NMPCAdvancedMediaPlaybackClass> method, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            var dispatcher = threadDispatcher;
            if (dispatcher != null)
            {
                dispatcher.Invoke(priority, new Action(() => method(mediaPlayback)));
            }
        }

        #endregion
        #region helper

        /// <summary>
        /// A D3D image target gets this instance as its surface callback; any other target renders
        /// into TargetWindow.
        /// </summary>
        private INMPCMediaTarget CreateMediaTarget(MediaPlayerSetupEventArgs e)
        {
            if (e.TargetType == RenderingTargetType.D3DImage)
            {
                return mediaTargetFactory.CreateMediaTargetByD3DImageRendering(e.WindowHandle, this);
            }

            return mediaTargetFactory.CreateMediaTargetByWindowHandle(e.TargetWindow);
        }

        /// <summary>
        /// Selects the source by its source-type string, and any other type throws. Disc sources
        /// fail loudly when the factory returns null.
        /// </summary>
        private INMPCMediaSource CreateMediaSource(MediaPlayerSetupEventArgs e)
        {
            var uri = e.Source;
            if (uri == null)
            {
                throw new ArgumentNullException("uri");
            }

            switch (e.SourceType)
            {
                case "NMPC.SourceType.File..{33E82F21-E596-4dce-B21E-9E6E38DCE7A9}":
                    // File URIs open a local stream. Other schemes go through a stream-creating
                    // interface and may yield null.
                    return uri.IsFile
                               ? CreateLocalFileMediaSource(uri)
                               : CreateDeviceFileMediaSource(uri);

                case "NMPC.SourceType.AudioCD..{99021726-827E-4980-94F7-C56AE66231DE}":
                    return mediaSourceFactory.CreateMediaSourceByUri(uri.LocalPath);

                case "NMPC.SourceType.DVD..{4B4113EC-4603-4b89-BE65-F2DD971D15ED}":
                    {
                        if (!uri.IsFile)
                        {
                            Logger.Error("CreateMediaSource: Can not create the media source as the URI is not from type file!");
                            throw new InvalidOperationException("URI is not from type file!");
                        }

                        // Trims to the disc folder: a trailing slash and a final video_ts name are
                        // cut without regard to case, so D:\Movie\VIDEO_TS becomes D:\Movie\ with
                        // its separator kept.
                        var path = DefaultPaths.RemoveTrailingSlash(uri.LocalPath);

                        if (path.EndsWith("/", StringComparison.InvariantCultureIgnoreCase))
                        {
                            path = path.Remove(path.Length - 1);
                        }

                        if (path.EndsWith("video_ts", StringComparison.InvariantCultureIgnoreCase))
                        {
                            path = path.Remove(path.Length - "video_ts".Length);
                        }

                        var medienSource = mediaSourceFactory.CreateMediaSourceByUri(path);
                        if (medienSource == null)
                        {
                            Logger.Error("CreateMediaSource: Can not create the media source from the given URI: " + uri.LocalPath);
                            throw new InvalidOperationException("Can not create the media source from the given URI");
                        }

                        // DirectAccess is optional; a source without the interface is logged and
                        // still returned.
                        var discSourceDirectAccess = medienSource as INMPCGenericDiscSourceDirectAccess;
                        if (discSourceDirectAccess == null)
                        {
                            Logger.Error("CreateMediaSource: Can not set the DirectAccess mode");
                        }
                        else
                        {
                            discSourceDirectAccess.DirectAccess = true;
                        }

                        return medienSource;
                    }

                case "NMPC.SourceType.BDAV..{A79A4831-AD4B-4974-98B0-36F6A248B85C}":
                    {
                        var mediaSource = mediaSourceFactory.CreateMediaSourceByUri(uri.LocalPath);

                        if (mediaSource == null)
                        {
                            Logger.Error("CreateMediaSource: Can not create the media source from the given URI: " + uri.LocalPath);
                            throw new InvalidOperationException("Can not create the media source from the given URI");
                        }

                        var discSourceDirectAccess = mediaSource as INMPCGenericDiscSourceDirectAccess;
                        if (discSourceDirectAccess == null)
                        {
                            Logger.Error("CreateMediaSource: Can not set the DirectAccess mode");
                        }
                        else
                        {
                            discSourceDirectAccess.DirectAccess = true;
                        }

                        return mediaSource;
                    }

                default:
                    throw new InvalidOperationException("Unsupported source type: " + e.SourceType);
            }
        }

        /// <summary>
        /// Opens read-only while letting others read and delete the file. The stream is kept in
        /// sourceToCleanup so ReleaseSource can dispose it after the player shuts down.
        /// </summary>
        private INMPCMediaSource CreateLocalFileMediaSource(Uri uri)
        {
            var stream = new StreamAdapter(
                File.Open(uri.LocalPath, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete),
                uri.LocalPath);

            sourceToCleanup = stream;
            return mediaSourceFactory.CreateMediaSource(uri, stream);
        }

        /// <summary>
        /// Returns null when the URI gives no stream factory or no stream. Both COM references are
        /// released on every path, including after the source has been created.
        /// </summary>
        private static INMPCMediaSource CreateDeviceFileMediaSource(Uri uri)
        {
            INMDSCreateStream createStream = null;
            System.Runtime.InteropServices.ComTypes.IStream stream = null;
            try
            {
                createStream = uri.OpenUriAs<INMDSCreateStream>();
                if (createStream != null)
                {
                    stream = createStream.CreateStream();
                    if (stream != null)
                    {
                        return mediaSourceFactory.CreateMediaSourceByStream(stream);
                    }
                }
            }
            finally
            {
                if (stream != null)
                {
                    Marshal.ReleaseComObject(stream);
                }

                if (createStream != null)
                {
                    Marshal.ReleaseComObject(createStream);
                }
            }

            return null;
        }

        /// <summary>
        /// Refreshes renderingModes as a side effect; the result decides whether
        /// InitializeRenderingMode applies a mode.
        /// </summary>
        private bool TrySetRenderingModeControl()
        {
            return mediaPlayback.RunControlInterface<INMPCRTRenderingModeControl>(
                renderingModeControl =>
                {
                    renderingModes = GetCurrentRenderingModes(renderingModeControl);
                    return true;
                });
        }

        /// <summary>
        /// Lists the modes by index and drops StretchNonlinear unless smart resize was enabled.
        /// </summary>
        private IEnumerable<string> GetCurrentRenderingModes(INMPCRTRenderingModeControl renderingControl)
        {
            List<string> modes = new List<string>();
            if (renderingControl != null)
            {
                var count = renderingControl.GetRenderingModeCount();
                for (var index = 0; index < count; index++)
                {
                    var mode = renderingControl.GetRenderingModeByIndex(index);
                    if (!isSmartResizeEnabled && mode == "NMPC.RenderingMode.StretchNonlinear..{DC9A548B-DBF6-4303-9E63-722951A2DEE2}")
                    {
                        continue;
                    }

                    modes.Add(mode);
                }
            }

            return modes;
        }

        #region external subpictures

        private void LoadExternalSubpictures(string mediaPath)
        {
            if (!string.IsNullOrEmpty(mediaPath))
            {
                mediaPlayback.RunControlInterface<INMPCRTHandleExternalSubpictures>(
                    handleExternalSubpictures =>
                    {
                        var directoryInfo = new DirectoryInfo(Path.GetDirectoryName(mediaPath));
                        var fileName = Path.GetFileNameWithoutExtension(mediaPath);

                        var srtFileInfos =
                            directoryInfo.GetFiles(
                                string.Format(
                                    System.Globalization.CultureInfo.CurrentCulture,
                                    "{0}*.srt",
                                    fileName));

                        var subFileInfos =
                            directoryInfo.GetFiles(
                                string.Format(
                                    System.Globalization.CultureInfo.CurrentCulture,
                                    "{0}*.sub",
                                    fileName));

                        foreach (var fileInfo in srtFileInfos.Concat(subFileInfos))
                        {
                            using (var adapter = new StreamAdapter(fileInfo.OpenRead(), true))
                            {
                                var language = Path.GetFileNameWithoutExtension(fileInfo.Name).Replace(fileName, string.Empty);
                                try
                                {
                                    handleExternalSubpictures.HandleExternalSubpicturesAddFromStream(adapter, language);
                                }
                                catch (Exception ex)
                                {
                                    if (!ex.IsComException())
                                    {
                                        throw;
                                    }
                                }
                            }
                        }
                    });
            }
        }

        /// <summary>
        /// Queued subtitle selection by index through the element-selection interface.
        /// </summary>
        public void SelectSubtitle(int index)
        {
            BeginInvoke(delegate
            {
                mediaPlayback.RunControlInterface<INMPCRTElementSelectionProvider>(
                    elementSelectionProvider => elementSelectionProvider.TrySelectSubtitle(index));
            });
        }

        #endregion

        #endregion
        #region listener

        public bool GetNonBlockingMode()
        {
            throw new NotImplementedException();
        }

        public bool HasEvents()
        {
            throw new NotImplementedException();
        }

        public INMCFEvent PeekEvent()
        {
            throw new NotImplementedException();
        }

        public void SetNonBlockingMode(bool vbNonBLockingMode)
        {
            throw new NotImplementedException();
        }

        public INMCFEvent WaitEvent(int nTimeOutMillis)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Called by the D3D image target for each surface; the surface object is passed on as the
        /// event sender.
        /// </summary>
        public void RenderSurface(object pSurface)
        {
            OnRenderSurface(pSurface, EventArgs.Empty);
        }

        #region events

        /// <summary>
        /// Polled on each tick through the item-selection interface.
        /// </summary>
        private void UpdateCurrentTrack(INMPCRTItemSelection itemSelection)
        {
            CurrentTrack = itemSelection.GetCurrentSubItem();
        }

        private void UpdateCurrentSpeed(INMPCRTPlaybackSpeed speedControl)
        {
            Speed = speedControl.GetCurrentPlaybackSpeed();
        }

        #endregion
        #region PlaybackResourcesReleasedEvent handling
        /// <summary>
        /// Signature of OnPlaybackResourcesReleased, which takes no arguments.
        /// </summary>
        public delegate void PlaybackResourcesReleasedEvent();
        #endregion
        #endregion
    }
}
