/*
 * Hosts full-screen media playback for a MasterPlaybackVM taken from DataContext. Loaded marks the
 * view model active, hands it the Grid that receives the window-handle rendering surface, switches
 * to the waveform layout for audio input sources and starts playback. Unloaded stops playback,
 * releases the surface and clears DataContext. While loaded, the view also listens for launch
 * requests from LaunchInfoManager, asks the user to confirm, switches the main view and loads the
 * pushed file list.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.ViewModels;
using Ellemex.Framework.Toolkit;
using Ellemex.Framework.UXLibrary.Dialogs;
using Ellemex.Recode.Helper;
using Ellemex.Recode.Resources;
using Application = System.Windows.Application;

namespace Ellemex.Recode.Views
{
  /// <summary>
  ///  Interaction logic for PlaybackView.xaml
  /// </summary>
  public partial class PlaybackView
  {
    #region Constructors

    /// <summary>
    ///   Initializes a new instance of the <see cref = "PlaybackView" /> class.
    /// </summary>
    public PlaybackView()
    {
      InitializeComponent();
      Loaded += self_Loaded;
      Unloaded += self_Unloaded;
    }

    /// <summary>
    /// Registers IsAudioOnly with a default of false in the static constructor, so the readonly
    /// field is set before any instance constructor or XAML can use it.
    /// </summary>
    static PlaybackView()
    {
      IsAudioOnlyProperty = DependencyProperty.Register("IsAudioOnly", typeof(bool), typeof(PlaybackView), new UIPropertyMetadata(false));
      DesignerSupport.Initialize();
    }

    #endregion

    #region Public Methods

    public Grid SurfaceContainer
    {
      get { return renderingSurfaceContainer; }
    }

    /// <summary>
    /// Null whenever DataContext is not a MasterPlaybackVM, including after Unloaded has set
    /// DataContext to null.
    /// </summary>
    private MasterPlaybackVM ViewModel
    {
      get { return DataContext as MasterPlaybackVM; }
    }

    private void self_Loaded(object sender, RoutedEventArgs e)
    {
      LaunchInfoManager.Instance.LaunchInfoAdding += Instance_LaunchInfoAdding;

      var vm = ViewModel;

      if (vm != null)
      {
        //win7 8bit rendering problem
        if(Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 1)
        {
          Logger.Debug("Switch to SoftwareOnly Rendering mode for HWND playback");
          var source = (PresentationSource.FromDependencyObject(Application.Current.MainWindow) as HwndSource);
          source.CompositionTarget.RenderMode = RenderMode.SoftwareOnly;
        }
        vm.IsFullScreenPlayer = true;
        vm.IsActive = true;

        // assign the surface container for auto-placing the rendering surface
        vm.RenderingTargetType = RenderingTargetType.WinHandle;
        vm.SetRenderingSurfaceContainer(SurfaceContainer);

        vm.PropertyChanged += OnPlaybackViewModelPropertyChanged;

        var mediaSpurce = ViewModel.MediaSource;
      // The audio check runs before StartPlayback, so the waveform control already has its source
      // when playback begins.
      if (mediaSpurce != null && mediaSpurce.SourceType == MediaSourceType.AudioInput)
        {
            IsAudioOnly = true;
            waveFormControl.MediaSource = ViewModel.MediaSource;
        }

      // launch the playback
      ViewModel.StartPlayback(mediaSpurce, vm.IsEditMode);
      }
      else
        Logger.Debug("Video rendering is broken. Is the DataContext set to an IPlaybackViewModel ?");
    }

    /// <summary>
    /// BeginInvoke runs the prompt asynchronously on this view's dispatcher thread. A null argument
    /// or a No answer leaves everything unchanged.
    /// </summary>
    private void Instance_LaunchInfoAdding(object sender, LaunchInfoArgs e)
    {
      Dispatcher.BeginInvoke((Action)(() =>
      {
        // ask the user in case someone (e.g. 07 suite ) pushes files to Recode
        if (e != null &&
            RecodeMessageBox.ShowYesNo(StringLoader.Load("idsImportingFromOtherApp"), StringLoader.Load("idsImportingMediaFiles")))
        {
          // The view mode is chosen by source: FromEllemexLaunch goes to audio jobs, FromKwik goes
          // to video jobs, and any other source reads it from the XML at FilePath, falling back to
          // MainViewMode.Undefined.
          var viewMode = "MainViewMode.VideoTranscodingJobs";

          if (e.SourceType == SourceType.FromEllemexLaunch)
          {
            viewMode = "MainViewMode.AudioTranscodingJobs";
          }
          else
          {
            viewMode = e.SourceType == SourceType.FromKwik ? "MainViewMode.VideoTranscodingJobs" : LaunchInfoManager.Instance.GetViewModeFromXml(e.FilePath, "MainViewMode.Undefined");
          }
          switch (viewMode)
          {
            // An undefined view mode drops the request entirely, without closing dialogs,
            // switching views or loading anything.
            case "MainViewMode.Undefined":
              break;
            default: // working around the error that the Kwik or the Launch import createds an overlay in the player part
              LaunchInfoManager.CloseAllDialogs(((App)Application.Current).MainWindow); // should be unnecessary, but there for robustness
              Locator.Instance.MasterVM.TrySelectView(viewMode);
              // Source types other than these three only switch the view. The path is trimmed
              // before it is handed to the loader.
              switch (e.SourceType)
              {
                case SourceType.FromD2D:
                  LaunchInfoManager.Instance.LoadD2DXml(e.FilePath.Trim());
                  break;
                case SourceType.FromKwik:
                  LaunchInfoManager.Instance.ParseKwikFileList(e.FilePath.Trim());
                  break;
                case SourceType.FromEllemexLaunch:
                  LaunchInfoManager.Instance.LoadFromEllemexLaunch(e.FilePath.Trim());
                  break;
              }
              break;
          }
        }
      }));
    }

    /// <summary>
    /// Because DataContext is cleared at the end, a later Loaded on this same instance finds no
    /// view model and only logs.
    /// </summary>
    private void self_Unloaded(object sender, RoutedEventArgs e)
    {
      LaunchInfoManager.Instance.LaunchInfoAdding -= Instance_LaunchInfoAdding;
      var vm = ViewModel;

      if (vm != null)
      {
        // stop playback
        vm.StopCurrentPlayback();
        vm.InvalidateRenderingSurfaceContainer();

        vm.PropertyChanged -= OnPlaybackViewModelPropertyChanged;

        vm.IsActive = false;
      }
      else
        Logger.Debug("Video rendering is broken. Is the DataContext set to an IPlaybackViewModel ?");

      SurfaceContainer.Children.Clear();

      DataContext = null;
    }

    private void OnPlaybackViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      // Only title changes are handled. This view sets IsAudioOnly only to true and never back to
      // false.
      if (e.PropertyName == "CurrentlyPlayingTitle")
      {
        if (ViewModel != null)
        {
          var mediaSource = ViewModel.MediaSource;
          if (mediaSource != null && mediaSource.SourceType == MediaSourceType.AudioInput)
          {
            // show the waveform control, so the video will not jump when the waveform will appear within the UI
            IsAudioOnly = true;
            waveFormControl.MediaSource = ViewModel.MediaSource;
          }
        }
      }
    }

    #endregion

    #region IsAudioOnlyProperty

    public bool IsAudioOnly
    {
      get { return (bool)GetValue(IsAudioOnlyProperty); }
      set { SetValue(IsAudioOnlyProperty, value); }
    }
    // Using a DependencyProperty as the backing store for IsAudioOnly.  This enables animation, styling, binding, etc...
    public static readonly DependencyProperty IsAudioOnlyProperty;

    /// <summary>
    /// On each open the menu's DataContext is replaced with GetPlaybackSelection(false) from the
    /// current view model, so this handler needs DataContext to be a MasterPlaybackVM.
    /// </summary>
    private void ShowPlaybackMenu(object sender, RoutedEventArgs e)
    {
      var sourceButton = sender as Button;

      if (sourceButton != null)
      {
        sourceButton.ContextMenu.PlacementTarget = sourceButton;
        sourceButton.ContextMenu.DataContext = (DataContext as MasterPlaybackVM).GetPlaybackSelection(false);
        sourceButton.ContextMenu.IsOpen = true;
      }
    }
    #endregion
  }
}
