/*
 * A popup window that shows the playback state of a GenericPlaybackController. On load it
 * subscribes to the controller's PropertyChanged event. UpdateVideoPlaybackState turns IsPaused
 * and Speed changes into a VideoPlaybackFeedback value, and UpdateStateAnimation then sets IsOpen
 * and IsSpeedVisible for that value. The Play, Pause and UserOperationUnavailable states start a
 * two-second timer whose tick either closes the window or works out the state again. Only the
 * constructor that takes a controller sets up the timer and the load and unload handlers.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.ComponentModel;
using System.Windows.Threading;
using System.Diagnostics.Contracts;

using Ellemex.Recode.Helper;

namespace Ellemex.Recode.Controls
{
  public partial class VideoPlaybackStateWindow
  {
    /// <summary>
    /// Defaults to TopCenter; VideoPlaybackStateControl copies its CurrentAnchorPoint here whenever
    /// that value changes.
    /// </summary>
    public static readonly DependencyProperty AnchorPointProperty =
      DependencyProperty.Register("AnchorPoint",
                                  typeof(AnchorPoint),
                                  typeof(VideoPlaybackStateWindow),
                                  new UIPropertyMetadata(AnchorPoint.TopCenter));
    /// <summary>
    /// Within this class, only UpdateStateAnimation and the timeout tick change this flag; it
    /// starts out false.
    /// </summary>
    public static readonly DependencyProperty IsOpenProperty =
      DependencyProperty.Register("IsOpen",
                                  typeof(bool),
                                  typeof(VideoPlaybackStateWindow),
                                  new UIPropertyMetadata(false));
    /// <summary>
    /// Set to true only for the FastForward and FastBackward states.
    /// </summary>
    public static readonly DependencyProperty IsSpeedVisibleProperty =
      DependencyProperty.Register("IsSpeedVisible",
                                  typeof(bool),
                                  typeof(VideoPlaybackStateWindow),
                                  new UIPropertyMetadata(false));
    /// <summary>
    /// Holds the last state that was worked out; it stays Undefined until the window loads or the
    /// controller raises a change.
    /// </summary>
    public static readonly DependencyProperty VideoPlaybackFeedbackProperty =
      DependencyProperty.Register("VideoPlaybackFeedback",
                                  typeof(VideoPlaybackFeedback),
                                  typeof(VideoPlaybackStateWindow),
                                  new UIPropertyMetadata(VideoPlaybackFeedback.Undefined));

    /// <summary>
    /// A background-priority timer with a two-second interval. It behaves as a one-shot timer,
    /// because each tick stops it and UpdateStateAnimation stops it before it handles each new
    /// state.
    /// </summary>
    private readonly DispatcherTimer timeoutTimer;

    public GenericPlaybackController Controller { get; private set; }

    #region ctors
    public VideoPlaybackStateWindow()
    {
      InitializeComponent();
    }

    public VideoPlaybackStateWindow(GenericPlaybackController controller)
    {
      if (controller == null)
        throw new ArgumentNullException("controller");

      InitializeComponent();
      // The window is its own DataContext, so bindings in the markup resolve against properties
      // such as IsOpen and Controller.
      this.DataContext = this;

      this.Controller = controller;
      this.timeoutTimer = new DispatcherTimer(TimeSpan.FromSeconds(2), DispatcherPriority.Background, new EventHandler(PlayStateTimeout_Tick), this.Dispatcher);
      // This DispatcherTimer constructor starts the timer, so it is switched off here until a
      // state asks for a timeout.
      this.timeoutTimer.IsEnabled = false;
      // The subscription to the controller waits for Loaded, so it is paired with the removal in
      // Unloaded.
      this.Loaded += new RoutedEventHandler(self_Loaded);
      this.Unloaded += new RoutedEventHandler(self_Unloaded);
    }
    #endregion

    #region Properties
    public AnchorPoint AnchorPoint
    {
      get { return (AnchorPoint)GetValue(AnchorPointProperty); }
      set { SetValue(AnchorPointProperty, value); }
    }

    public bool IsOpen
    {
      get { return (bool)GetValue(IsOpenProperty); }
      set { SetValue(IsOpenProperty, value); }
    }

    public bool IsSpeedVisible
    {
      get { return (bool)GetValue(IsSpeedVisibleProperty); }
      set { SetValue(IsSpeedVisibleProperty, value); }
    }

    public VideoPlaybackFeedback VideoPlaybackFeedback
    {
      get { return (VideoPlaybackFeedback)GetValue(VideoPlaybackFeedbackProperty); }
      set { SetValue(VideoPlaybackFeedbackProperty, value); }
    }
    #endregion

    #region Private Functions
    private void self_Loaded(object sender, RoutedEventArgs e)
    {
      Controller.PropertyChanged += new PropertyChangedEventHandler(controller_PropertyChanged);
      // Works out the state right after subscribing, so the window matches the controller as it is
      // when the window loads.
      UpdateVideoPlaybackState();
    }

    private void controller_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Only IsPaused, Speed and IsUserOperationUnavailable get a response; any other property
      // name is ignored.
      switch(e.PropertyName)
      {
        default:
          return;
        case "IsPaused":
          UpdateVideoPlaybackState();
          return;
        case "IsUserOperationUnavailable":
          // While the controller is starting, the notice is held back. Otherwise the notice skips
          // UpdateVideoPlaybackState and sets the state directly.
          if (!Controller.IsStarting)
          {
            VideoPlaybackFeedback = VideoPlaybackFeedback.UserOperationUnavailable;
            UpdateStateAnimation(VideoPlaybackFeedback);
          }
          return;
        case "Speed":
          UpdateVideoPlaybackState();
          return;
      }
    }

    private void self_Unloaded(object sender, RoutedEventArgs e)
    {
      // A new delegate for the same method on the same instance compares as equal, so this removes
      // the handler that self_Loaded added.
      Controller.PropertyChanged -= new PropertyChangedEventHandler(controller_PropertyChanged);
      // Cancels any pending timeout, so no tick runs after the window has unloaded.
      this.timeoutTimer.Stop();
    }

    private void PlayStateTimeout_Tick(object sender, EventArgs e)
    {
      // When the unavailable notice times out, playback at a speed other than 1 works out its
      // state again and shows it. In every other case, including each Play or Pause timeout, the
      // window closes.
      if (VideoPlaybackFeedback == VideoPlaybackFeedback.UserOperationUnavailable)
      {
        if (Controller.IsPlaying && Controller.Speed != 1)
        {
          UpdateVideoPlaybackState();
        }
        else
        {
          IsOpen = false;
        }
      }
      else
      {
        IsOpen = false;
      }
      
      // The timer is stopped after the branch, so a timer restarted by UpdateStateAnimation during
      // this tick does not fire again.
      this.timeoutTimer.Stop();
    }

    /// <summary>
    /// Change the VideoPlaybackFeedback state in conjunction with Controller's PC
    /// </summary>
    private void UpdateVideoPlaybackState()
    {
      // The checks run in order, so Stopped wins over Paused, and Paused wins over any speed.
      // While playing, speed 0.5 gives SlowForward, -0.5 gives SlowBackward, 2 gives FastForward,
      // and -1 or -3 gives FastBackward. Speed 0, or not playing at all, falls through to
      // Undefined.
      if (Controller.IsStopped)
        VideoPlaybackFeedback = VideoPlaybackFeedback.Stopped;
      else if (Controller.IsPaused)
        VideoPlaybackFeedback = VideoPlaybackFeedback.Pause;
      else if (Controller.IsPlaying && Controller.Speed == 1.0)
        VideoPlaybackFeedback = VideoPlaybackFeedback.Play;
      else if (Controller.IsPlaying && 0.0 < Controller.Speed && Controller.Speed < 1.0)
        VideoPlaybackFeedback = VideoPlaybackFeedback.SlowForward;
      else if (Controller.IsPlaying && -1.0 < Controller.Speed && Controller.Speed < 0.0)
        VideoPlaybackFeedback = VideoPlaybackFeedback.SlowBackward;
      else if (Controller.IsPlaying && Controller.Speed > 1.0)
        VideoPlaybackFeedback = VideoPlaybackFeedback.FastForward;
      else if (Controller.IsPlaying && Controller.Speed < 0.0)
        VideoPlaybackFeedback = VideoPlaybackFeedback.FastBackward;
      else
        VideoPlaybackFeedback = VideoPlaybackFeedback.Undefined;

      // Every update passes the new value on, so it also resets visibility and the timeout.
      UpdateStateAnimation(VideoPlaybackFeedback);
    }

    private void UpdateStateAnimation(VideoPlaybackFeedback state)
    {
      // Each new state cancels any pending timeout first, so only a timer started for the latest
      // state can close the window.
      timeoutTimer.Stop();

      switch (state)
      {
        case VideoPlaybackFeedback.FastBackward:
        case VideoPlaybackFeedback.FastForward:
          IsOpen = true;
          IsSpeedVisible = true;
          break;
        case VideoPlaybackFeedback.SlowBackward:
        case VideoPlaybackFeedback.SlowForward:
          IsOpen = true;
          IsSpeedVisible = false;
          break;
        case VideoPlaybackFeedback.Play:
        case VideoPlaybackFeedback.Pause:
          // Play and Pause appear only when an item is loaded and the controller is not starting;
          // the window then hides after two seconds.
          if (Controller.CurrentItem != null && !Controller.IsStarting)
          {
            IsOpen = true;
            timeoutTimer.Start();
          }
          else
          {
            IsOpen = false;
          }
          IsSpeedVisible = false;
          break;
        case VideoPlaybackFeedback.UserOperationUnavailable:
          IsOpen = true;
          IsSpeedVisible = false;
          // The tick two seconds later decides whether to close the window or to show the current
          // playback state again.
          timeoutTimer.Start();
          break;
        default:
          // Stopped, Undefined and any other value hide the window.
          IsOpen = false;
          IsSpeedVisible = false;
          break;
      }
    }
    #endregion
  }
}
