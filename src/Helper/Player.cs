/*
 * Presents a single native playback session as a UI-bindable object. Play(Uri, ...) starts a
 * background thread that installs a new PttMediaPlayback as the current session, disposes the
 * previous one and waits for it to release its resources, sets the new one up from the stored
 * settings, and runs it. The control methods forward to whichever session is current through
 * CallThreadSafe and do nothing when there is none. The session raises property changes, and
 * PttMediaPlayer_PropertyChanged copies them into this object's properties. A Stopped or Error
 * state detaches and disposes that session through Stop(sender). Rendered frames arrive through
 * OnRenderSurface and are placed in the D3D image on the dispatcher thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using AdvrCntrProxy;
using Ellemex.License;
using PTT.Interop;
using Ellemex.Framework.Toolkit;
using Ellemex.Recode.Resources;
using PttManagedWrapper;


namespace Ellemex.Recode.Helper
{
    public sealed class Player : DispatcherObject, INotifyPropertyChanged, IDisposable
    {
        
        /// <summary>
        /// The current session. It is replaced or cleared only through Interlocked calls, and
        /// readers copy it to a local first. That way each caller works on one instance even while
        /// another thread swaps it.
        /// </summary>
        private PttMediaPlayback _playbackThread;
        private readonly MyD3DImage _surface = new MyD3DImage();
        private MediaPlayerState _state;
        /// <summary>
        /// Upper bound for _threadCount. IsBusy turns true once this many Play threads are running
        /// at the same time.
        /// </summary>
        private readonly int _threadCountMaximum = 3;

        private TimeSpan _position;
        /// <summary>
        /// Starts at one second. The Duration setter also never stores less than one second.
        /// </summary>
        private TimeSpan _duration = TimeSpan.FromSeconds(1.0);

        private IntPtr _targetWindow;
        private readonly RenderingTargetType _targetType = RenderingTargetType.WinHandle;
        private Size _displayArea;
        private AudioOutputMode _audioOutputMode;
        private bool _isRepeatActive;
        /// <summary>
        /// Remembered so that every new session is set up with the last mode passed to
        /// SetRenderingMode.
        /// </summary>
        private string _sessionRenderingMode = string.Empty;
        /// <summary>
        /// Number of Play threads that are currently running. It is changed only with Interlocked.
        /// </summary>
        private int _threadCount;

        private bool _mute;
        private int _compressionLevel = 100;
        private double _volume;
        private string _videoRenderer = "NMPC.Settings.Value.Selected.Renderer.Default..{F19081A0-9AE0-482F-ADB3-D2243EE64A66}";
        private bool _hardwareAcceleration = true;
        private bool _isVideoRotated;
        private double _speed = 1.0d;
        private RenderingSurfaceSource _surfaceSource = new RenderingSurfaceSource();
        private WriteableBitmap _fallbackBitmap;
        /// <summary>
        /// COM error code that SetupExceptionToError maps to PlaybackStartNoAudioDevice.
        /// </summary>
        private const uint PTTErrorNoAudioDevice = 0x80040003;

        /// <summary>
        /// Each event starts with an empty handler, so it can be raised without a null check.
        /// </summary>
        public event EventHandler<PlaybackFailedEventArgs> OnPlaybackFailed = (a, b) => { };
        public event EventHandler<MediaPlayerSetupEventArgs> OnSetup = (a, b) => { };
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged = (a, b) => { };

        public void Play()
        {
            // Resetting LastRequestedSpeed to 1 makes the increment and decrement speed lists
            // count from normal speed again.
            LastRequestedSpeed = 1.0d;
            
            CallThreadSafe(thread => { thread.BeginPlay(); });
        }

        public void Pause()
        {
            CallThreadSafe(thread => { thread.BeginPause(); });
        }

        public void FrameStepForward()
        {
            CallThreadSafe(thread => { thread.BeginFrameStepGoForward(); });
        }

        public void FrameStepBackward()
        {
            CallThreadSafe(thread => { thread.BeginFrameStepGoBackward(); });
        }

        /// <summary>
        /// The copied state drops to Stopped immediately. The session is only asked to stop and
        /// loses its render handler; it stays in _playbackThread with its property-change handler
        /// still attached.
        /// </summary>
        public void ResetPlayback()
        {
            Reset(MediaPlayerState.Stopped);
            CallThreadSafe(thread =>
            {
                thread.BeginPlaybackStop();
                thread.OnRenderSurface -= newPlaybackThread_On3DSurfaceAction;
                ClearSurface();
            });
        }

        public void Stop()
        {
            // The session is taken out of the field first, so calls through CallThreadSafe already
            // see no session while the rest of the teardown runs.
            var currentThread = Interlocked.Exchange(ref _playbackThread, null);
            if (currentThread != null)
            {
                currentThread.OnRenderSurface -= newPlaybackThread_On3DSurfaceAction;
                currentThread.PropertyChanged -= PttMediaPlayer_PropertyChanged;
                ClearSurface();
            }
            Reset(MediaPlayerState.Stopped);
            if (currentThread != null)
            {
                // The dispose is started only after the state has been reset. BeginDispose is the
                // call that lets Stop return without waiting for it.
                currentThread.BeginDispose();
            }
        }

        public void IncreasePositionBy(TimeSpan time)
        {
            CallThreadSafe(thread => { thread.IncreasePositionBy(time); });
        }

        public void Seek(TimeSpan newPosition)
        {
            CallThreadSafe(thread => { thread.BeginSeek(newPosition); });
        }

        public void SetReferenceResolution(Size size)
        {
            CallThreadSafe(thread => { thread.SetReferenceResolution(size); });
        }

        public void SetRenderingMode(string mode)
        {
            _sessionRenderingMode = mode;
            CallThreadSafe(thread => { thread.SetRenderingMode(mode); });
        }

        /// <summary>
        /// The volume, mute, rendering-mode and hardware-acceleration setters store their value for
        /// the next session's setup and forward it only to a session that is already running.
        /// </summary>
        public void SetVolume(double value)
        {
            _volume = value;
            CallThreadSafe(thread => { thread.SetVolume(value); });
        }

        public void SetMute(bool value)
        {
            _mute = value;
            CallThreadSafe(thread => { thread.SetMute(value); });
        }

        public void SetHardwareAcceleration(bool mode)
        {
            _hardwareAcceleration = mode;
            CallThreadSafe(thread => { thread.SetHardwareAcceleration(mode); });
        }

        public void RequestSpeed(double newSpeed)
        {
            // LastRequestedSpeed is set before the engine replies, so AvailableSpeedsForIncrement
            // and AvailableSpeedsForDecrement step from the requested speed, not from the reported
            // Speed.
            LastRequestedSpeed = newSpeed;
            CallThreadSafe(thread => { thread.BeginSetSpeed(newSpeed); });
        }

        public void RotateVideo(int angle)
        {
            CallThreadSafe(thread => { thread.BeginRotateVideo(angle); });
        }

        /// <summary>
        /// Reads _playbackThread once into a local variable, so the action runs on a single
        /// instance even if another thread clears or replaces the field in the meantime. With no
        /// session, the call is silently dropped.
        /// </summary>
        internal void CallThreadSafe(Action<PttMediaPlayback> action)
        {
            var currentThread = _playbackThread;
            if (currentThread != null)
            {
                action(currentThread);
            }
        }

        public Player(RenderingTargetType type)
        {
            _targetType = type;
            LastRequestedSpeed = 1.0d;
            // No mode has been chosen yet, so the first session is set up with the platform string
            // for Undefined.
            _sessionRenderingMode = PlayerRenderingMode.Undefined.ToPlatformString();
        }

        #region Properties (INotifyable)
        public RenderingSurfaceSource RenderingSurfaceSource { get { return _surfaceSource; } }
        public MediaPlayerState State { get { return _state; } private set { UpdateNotifyableProperty(ref _state, value, "State"); } }
        public double LastRequestedSpeed { get; private set; }
        public double Speed { get { return _speed; } private set { UpdateNotifyableProperty(ref _speed, value, "Speed"); } }
        /// <summary>
        /// CanFastBackward needs at least one negative speed. CanFastForward needs at least one
        /// speed above 1.
        /// </summary>
        public bool CanFastBackward { get { return AvailableSpeeds != null && AvailableSpeeds.Any(speed => speed < 0.0d); } }
        public bool CanFastForward { get { return AvailableSpeeds != null && AvailableSpeeds.Any(speed => speed > 1.0d); } }
        public IEnumerable<double> AvailableSpeedsForIncrement
        {
            get
            {
                // SkipWhile drops only the leading run, so this acts as a filter only on a list
                // sorted in ascending order. Example: speeds -2, 1, 2, 4 with LastRequestedSpeed 1
                // give 2, 4.
                return AvailableSpeeds == null ? Enumerable.Empty<double>() : AvailableSpeeds.SkipWhile(availableSpeed => availableSpeed <= LastRequestedSpeed);
            }
        }
        public IEnumerable<double> AvailableSpeedsForDecrement
        {
            get
            {
                // Walks the list backwards and drops speeds from the top down to the first one
                // below LastRequestedSpeed. Example: -2, 1, 2, 4 with LastRequestedSpeed 1 is
                // reversed to 4, 2, 1, -2 and gives -2.
                return AvailableSpeeds == null ? Enumerable.Empty<double>() : AvailableSpeeds.Reverse().SkipWhile(availableSpeed => availableSpeed >= LastRequestedSpeed);
            }
        }
        /// <summary>
        /// Auto-property: a new list raises no PropertyChanged, so a binding to it or to
        /// CanFastForward is not refreshed by this setter.
        /// </summary>
        public IEnumerable<double> AvailableSpeeds { get; private set; }
        /// <summary>
        /// The setter compares against the raw value but stores at least one second. For example,
        /// 0.5 s is stored as 1 s, and zero or negative durations also become 1 s.
        /// </summary>
        public TimeSpan Duration { get { return _duration; } private set { if (_duration != value) { _duration = value > TimeSpan.FromSeconds(1) ? value : TimeSpan.FromSeconds(1); ReportPropertyChanged("Duration"); } } }
        public TimeSpan Position { get { return _position; } private set { UpdateNotifyableProperty(ref _position, value, "Position"); } }
        public int CurrentTrack { get; private set; }
        /// <summary>
        /// Computed from _threadCount. Play raises the IsBusy notification by hand whenever the
        /// count changes.
        /// </summary>
        public bool IsBusy { get { return _threadCount >= _threadCountMaximum; } }
        public bool CanSeek { get; private set; }
        public bool CanFrameStepForward { get; private set; }
        public bool CanFrameStepBackward { get; private set; }
        public string RenderingMode { get; private set; }
        public RenderingTargetType TargetType { get { return _targetType; } }
        public IntPtr TargetWindow
        {
            get { return _targetWindow; }
            set
            {
                // The value is forwarded only when it changes, and the stored value also goes into
                // the next session's setup arguments. DisplayArea below works the same way.
                if (_targetWindow != value)
                {
                    _targetWindow = value;
                    CallThreadSafe(thread => { thread.SetVideoWindow(_targetWindow); });
                }
            }
        }
        public Size DisplayArea
        {
            get { return _displayArea; }
            set
            {
                if (_displayArea != value)
                {
                    _displayArea = value;
                    CallThreadSafe(thread => { thread.SetDisplayArea(_displayArea); });
                }
            }
        }

        public bool IsRepeatActive
        {
            get { return _isRepeatActive; }
            set
            {
                // Unlike TargetWindow, this setter forwards on every assignment, even when the
                // value is unchanged. PlaybackThreadProc also applies it again to each new session
                // after Setup.
                _isRepeatActive = value;
                CallThreadSafe(thread => { thread.IsRepeatActive = value; });
            }
        }

        public bool CanRotateVideo { get; private set; }
        public bool IsVideoRotated { get { return _isVideoRotated; } private set { UpdateNotifyableProperty(ref _isVideoRotated, value, "IsVideoRotated"); } }
        #endregion

        public void Play(Uri mediaUri, string sourceType, TimeSpan startPosition, bool isPaused, int videoRotation, bool allowRestart = true)
        {
            LastRequestedSpeed = 1.0d;
            var windowHandle = IntPtr.Zero;
            // Sets State to Starting and reads the main window handle synchronously on the
            // application's dispatcher. Only after that does the work move to a background thread,
            // so the caller is not blocked while a session runs.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (Application.Current.MainWindow == null)
                {
                    Trace.Fail("Invalid state");
                }
                State = MediaPlayerState.Starting;
                windowHandle = Application.Current.MainWindow.GetHandle();
            }));

            new Thread(() =>
                           {
                               var restart = false;
                               try
                               {
                                   // Counts this thread toward IsBusy until the finally block
                                   // below.
                                   Interlocked.Increment(ref _threadCount);
                                   ReportPropertyChanged("IsBusy");

                                   using (var session = new AdvertisingSessionWrapper(EllemexAdverSessionMode.Render))
                                   {
                                       // Does not return until newPlaybackThread.Run() returns or
                                       // setup fails, so the using block surrounds the whole life
                                       // of the session.
                                       PlaybackThreadProc(windowHandle, mediaUri, sourceType, startPosition, isPaused, videoRotation);
                                        
                                       // A restart is requested only when allowRestart is set and
                                       // DisplayMessages returns Restart_SesssionModeNotSupported.
                                       // The retry passes false, so one call leads to at most one
                                       // restart.
                                       restart = allowRestart && (session.DisplayMessages(String.Empty) == DisplayMessagesResult.Restart_SesssionModeNotSupported);
                                   }
                               }
                               catch (Exception ex)
                               {
                                   // Any exception is logged here and does not escape the
                                   // background thread.
                                   Locator.Instance.SimpleLogger.WriteLine("Playback failed", true);
                                   Locator.Instance.SimpleLogger.WriteException(ex);
                               }
                               finally
                               {
                                   Interlocked.Decrement(ref _threadCount);
                                   ReportPropertyChanged("IsBusy");
                               }
                               // The restart runs after the finally block, so this thread is no
                               // longer counted toward IsBusy when the new Play starts its own
                               // thread.
                               if (restart)
                               {
                                    Locator.Instance.SimpleLogger.WriteLine("Restarting playback after activation.", true);
                                    Play(mediaUri, sourceType, startPosition, isPaused, videoRotation, false);
                               }
                           })
            { IsBackground = true }.Start();
        }

        /// <summary>
        /// Runs on the background thread started by Play(Uri, ...). The order is: install the new
        /// session, dispose the old one, reset the copied state, build the setup arguments, set the
        /// session up, then run it. Control calls that arrive during this time already go to the
        /// new session.
        /// </summary>
        private void PlaybackThreadProc(IntPtr hwnd, Uri source, string sourceType, TimeSpan startPosition, bool isPaused, int videoRotation)
        {
            PttMediaPlayback newPlaybackThread = null;
            PttMediaPlayback currentThread = null;
            try
            {
                newPlaybackThread = new PttMediaPlayback();
                // The new session is published before the old one is torn down. Because the
                // exchange is atomic, only this call gets the old instance to dispose.
                currentThread = Interlocked.Exchange(ref _playbackThread, newPlaybackThread);
                if (currentThread != null)
                {
                    currentThread.OnRenderSurface -= newPlaybackThread_On3DSurfaceAction;
                    currentThread.PropertyChanged -= PttMediaPlayer_PropertyChanged;
                    ClearSurface();
                    // The wait is on OnPlaybackResourcesReleased, not just on Dispose returning,
                    // so the old session's resources are gone before the new session is set up.
                    // The handler is attached before Dispose so that the signal cannot be missed.
                    var waitOnDispose = new AutoResetEvent(false);
                    currentThread.OnPlaybackResourcesReleased += () => waitOnDispose.Set();
                    currentThread.Dispose();
                    waitOnDispose.WaitOne();
                    currentThread = null;
                }
                // The handlers are attached only after the old session is fully gone, so its late
                // events are never confused with the new session's.
                newPlaybackThread.PropertyChanged += PttMediaPlayer_PropertyChanged;
                newPlaybackThread.OnRenderSurface += newPlaybackThread_On3DSurfaceAction;

                // The field is written directly, which raises no Duration notification. Reset then
                // sets State back to Starting.
                _duration = TimeSpan.FromSeconds(1.0);
                Reset(MediaPlayerState.Starting);
                Position = startPosition;

                // Built mostly from the stored fields, so settings changed while no session ran
                // take effect here.
                var setupArgs = new MediaPlayerSetupEventArgs
                {
                    TargetWindow = TargetWindow,
                    DisplayArea = DisplayArea,
                    WindowHandle = hwnd,
                    TargetType = _targetType,
                    Source = source,
                    SourceType = sourceType,
                    StartPosition = startPosition,
                    IsPaused = isPaused,
                    RenderingMode = _sessionRenderingMode,
                    DynamicRangeControl = "NMPC.Settings.Value.Mode.Audio.Dynamic.Range.Control.Auto..{DA3862F3-4F3C-4452-A4E4-6EA71B56F9D4}",
                    DefaultAudioTrackName = StringLoader.Load("idsUnspecified"),
                    CompressionLevel = _compressionLevel,
                    AudioOutputMode = _audioOutputMode,
                    IsAudioPostProcessingDisabled = false,
                    VideoRenderer = _videoRenderer,
                    HardwareAcceleration = _hardwareAcceleration,
                    Mute = _mute,
                    Volume = _volume,
                    VideoRotation = videoRotation,
                    IsHighDefUpscaleEnabled = false,
                    IsFrameRateOptimizationEnabled = false,
                    IsAutoColorEnabled = false
                };

                // OnSetup handlers receive the argument object before Setup reads it, so they can
                // change any of its settable values.
                OnSetup(this, setupArgs);

                newPlaybackThread.Setup(setupArgs);
                newPlaybackThread.IsRepeatActive = _isRepeatActive;
            }
            catch (Exception ex)
            {
                // Expected failures (InternalException, InvalidOperationException, IO, COM or
                // timeout errors) end this attempt quietly. The error is reported unless it is an
                // InternalException, the current session is cleared and disposed, and Run is never
                // reached. Any other exception is rethrown to the catch in Play(Uri, ...).
                var internalEx = ex is InternalException;
                if (internalEx || ex is InvalidOperationException || ex.IsIORelatedException() || ex.IsComException() || ex is TimeoutException)
                {
                    Trace.TraceError("Playback thread failed: " + ex);

                    if (!internalEx)
                    {
                        ReportPlaybackFailed(SetupExceptionToError(ex));
                    }

                    currentThread = Interlocked.Exchange(ref _playbackThread, null);
                    if (currentThread != null)
                    {
                        currentThread.Dispose();
                    }

                    return;
                }

                throw;
            }

            newPlaybackThread.Run();
        }

        /// <summary>
        /// Returns every copied value to its idle default. AvailableSpeeds and the Can... flags are
        /// auto-properties, so only Speed, Position, State and IsVideoRotated raise change
        /// notifications here.
        /// </summary>
        private void Reset(MediaPlayerState newState)
        {
            Speed = 1.0d;
            Position = TimeSpan.Zero;
            AvailableSpeeds = Enumerable.Empty<double>();
            CanFrameStepBackward = false;
            CanFrameStepForward = false;
            CanRotateVideo = false;
            CanSeek = false;
            State = newState;
            IsVideoRotated = false;
        }

        /// <summary>
        /// The order of checks matters. FileNotFoundException and DirectoryNotFoundException derive
        /// from IOException, so they must be tested before the general IOException case. Anything
        /// unmatched, including other COM errors, falls through to PlaybackStartFileCorrupt. For
        /// example, a COMException with any other code is reported as a corrupt file.
        /// </summary>
        private static PlaybackError SetupExceptionToError(Exception ex)
        {
            if (ex is FileNotFoundException || ex is DirectoryNotFoundException)
            {
                return PlaybackError.PlaybackStartFileNotFound;
            }

            if (ex is UnauthorizedAccessException)
            {
                return PlaybackError.PlaybackStartAccessDenied;
            }

            if (ex is IOException || ex is TimeoutException)
            {
                return PlaybackError.PlaybackStartFileLocked;
            }

            var comEx = ex as COMException;
            // ErrorCode is a signed int, so the unsigned constant is cast with unchecked to
            // compare the same bit pattern.
            if (comEx != null && comEx.ErrorCode == unchecked((int)PTTErrorNoAudioDevice))
            {
                return PlaybackError.PlaybackStartNoAudioDevice;
            }
            
            return PlaybackError.PlaybackStartFileCorrupt;
        }

        private void ReportPropertyChanged(string propertyName)
        {
            // BeginInvoke queues the event on this object's dispatcher and returns at once, so the
            // playback thread never waits for UI listeners.
            Dispatcher.BeginInvoke(new Action(() => this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName))));
        }

        private void ReportPlaybackFailed(PlaybackError error)
        {
            // Invoke blocks the calling thread until every failure handler has run on the
            // dispatcher.
            Dispatcher.Invoke(new Action(() => this.OnPlaybackFailed(this, new PlaybackFailedEventArgs(error))));
        }

        private void UpdateNotifyableProperty<T>(ref T oldValue, T newValue, string propertyName)
        {
            // Equal values raise nothing, so a session reporting the same value over and over
            // causes no extra notifications.
            if (!Equals(oldValue, newValue))
            {
                oldValue = newValue;
                ReportPropertyChanged(propertyName);
            }
        }

        /// <summary>
        /// Called when a session reports Stopped or Error. CompareExchange clears _playbackThread
        /// only if it still holds sender, so a session that was already replaced does not remove
        /// its successor. The sender is disposed either way, and the state is reset only if sender
        /// was current or no session is current.
        /// </summary>
        internal void Stop(PttMediaPlayback sender)
        {
            var currentThread = Interlocked.CompareExchange(ref _playbackThread, null, sender);
            if (currentThread != null)
            {
                currentThread.OnRenderSurface -= newPlaybackThread_On3DSurfaceAction;
                currentThread.PropertyChanged -= PttMediaPlayer_PropertyChanged;
                ClearSurface();
            }
            sender.Dispose();
            if (currentThread != null || _playbackThread == null)
            {
                Reset(MediaPlayerState.Stopped);
            }
        }

        private void newPlaybackThread_On3DSurfaceAction(Object pSurface, EventArgs e)
        {
            // Gets an IUnknown pointer for the surface while still on the calling thread. The
            // pointer and the runtime wrapper are both released on the dispatcher after
            // SetBackBuffer.
            IntPtr surfacePtr = Marshal.GetIUnknownForObject(pSurface);
            Dispatcher.Invoke(new Action(() =>
            {
                _surface.Lock();
                _surface.SetBackBuffer(D3DResourceType.IDirect3DSurface9, surfacePtr);
                // The whole image is marked dirty, so each frame repaints the full surface.
                _surface.AddDirtyRect(new Int32Rect(0, 0, _surface.PixelWidth, _surface.PixelHeight));
                _surface.Unlock();
                Marshal.Release(surfacePtr);
                Marshal.FinalReleaseComObject(pSurface);

                // workaround for laptops with switchable graphics
                if (DisplayDeviceHelper.HasSwitchableGraphics_AMD_Intel)
                {
                    // _fallbackBitmap is passed by reference so CopyBackBuffer can fill it or
                    // replace it. That bitmap then becomes the displayed source instead of the D3D
                    // image.
                    _surface.CopyBackBuffer(ref _fallbackBitmap);
                    _surfaceSource.Source = _fallbackBitmap;
                }
                else
                {
                    _surfaceSource.Source = _surface;
                }
            }), DispatcherPriority.Send);
        }

        public void ClearSurface()
        {
            // Acts only for window-handle targets. Setting a zero pointer removes the back buffer
            // from the image, synchronously on the dispatcher.
            if (TargetType == RenderingTargetType.WinHandle)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    _surface.Lock();
                    _surface.SetBackBuffer(D3DResourceType.IDirect3DSurface9, IntPtr.Zero);
                    _surface.Unlock();
                }));
            }
        }

        /// <summary>
        /// Copies session properties by name into this object. Senders that are not a
        /// PttMediaPlayback, and unknown names, are ignored.
        /// </summary>
        private void PttMediaPlayer_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var player = sender as PttMediaPlayback;
            if (player == null)
            {
                return;
            }

            switch (e.PropertyName)
            {
                case "State":
                    State = player.State;
                    if (State == MediaPlayerState.Stopped || State == MediaPlayerState.Error)
                    {
                        // Stop(player) also removes this handler from that session, so a finished
                        // session stops feeding this object.
                        Stop(player);
                    }
                    break;
                case "Speed":
                    Speed = player.Speed;
                    break;
                case "Position":
                    Position = player.Position;
                    break;
                case "Duration":
                    Duration = player.Duration;
                    break;
                case "PlaybackError":
                    // Raised synchronously through ReportPlaybackFailed, so the session's thread
                    // waits for the UI's failure handlers.
                    ReportPlaybackFailed(player.PlaybackError);
                    break;
                case "CurrentTrack":
                    CurrentTrack = player.CurrentTrack;
                    break;
                case "CanSeek":
                    CanSeek = player.CanSeek;
                    break;
                case "CanRotateVideo":
                    CanRotateVideo = player.CanRotateVideo;
                    break;
                case "IsVideoRotated":
                    IsVideoRotated = player.IsVideoRotated;
                    break;
                case "RenderingMode":
                    RenderingMode = player.RenderingMode;
                    break;
                case "AvailableSpeeds":
                    AvailableSpeeds = player.AvailableSpeeds;
                    break;
                case "CanStepFrame":
                    // Both flags come from a single CanStepFrame value, so they change together.
                    CanFrameStepBackward = player.CanStepFrame.CanPrevious;
                    CanFrameStepForward = player.CanStepFrame.CanNext;
                    break;
            }
        }

        /// <summary>
        /// Same as Stop(). A second call finds no session and only resets the state to Stopped
        /// again.
        /// </summary>
        public void Dispose()
        {
            Trace.TraceInformation(string.Format(CultureInfo.CurrentCulture, "Player.Dispose() - state was={0}", State));
            Stop();
        }
    }
}
