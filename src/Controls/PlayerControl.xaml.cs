/*
 * Hosts playback for a media job inside a WPF user control. On Loaded it takes the playback view
 * model from a MediaContentJobVM DataContext, hands it the rendering surface container, subscribes
 * to its property changes and queues playback. Unloaded reverses those steps in turn and drops the
 * model. The surface container is sized to the largest box with the video's aspect ratio that fits
 * above the controls and slider, and is recomputed on size changes and when the playing title
 * changes. A static width shared by all instances decides whether the More button shows its label.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Ellemex.Framework.Toolkit;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Helper;
using Ellemex.Recode.ViewModels;
using System.Diagnostics.CodeAnalysis;

namespace Ellemex.Recode.Controls
{
    /// <summary>
    /// Interaction logic for PlayerControl.xaml
    /// </summary>
    public partial class PlayerControl
    {
        #region Constructors

        static PlayerControl()
        {
            PropertyMetadata isAudioOnlyStateMetadata = new UIPropertyMetadata(false);
            // The dependency property is registered here in the static constructor, so it exists
            // before any instance reads IsAudioOnly; its default is false.
            IsAudioOnlyProperty = DependencyProperty.Register( "IsAudioOnly", typeof( bool ), typeof( PlayerControl ), isAudioOnlyStateMetadata );
            DesignerSupport.Initialize();
        }

        public PlayerControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Additional Event Handlers

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Design-time instances skip all playback wiring, and Unloaded makes the same check.
            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            // Player contains viewmodel know how to play item
            // only than we enable rendering
            if (DataContext is MediaContentJobVM)
                PlaybackModel = (DataContext as MediaContentJobVM).PlaybackVM;

            if (PlaybackModel != null)
            {
                // Only when the OS reports version 6.1 is the main window's composition target
                // switched to default render mode before D3DImage playback.
                if ((Environment.OSVersion.Version.Major == 6) && (Environment.OSVersion.Version.Minor == 1))
                {
                    Logger.Debug("Switch back to Default Rendering mode for D3DImage playback");
                    ((HwndSource)PresentationSource.FromDependencyObject(System.Windows.Application.Current.MainWindow)).CompositionTarget.RenderMode = RenderMode.Default;
                }

                // The model is set to non-fullscreen D3DImage output and given the container
                // before it is activated and playback is queued.
                PlaybackModel.IsFullScreenPlayer = false;
                PlaybackModel.RenderingTargetType = RenderingTargetType.D3DImage;
                PlaybackModel.SetRenderingSurfaceContainer(renderingSurfaceContainer);
                PlaybackModel.PropertyChanged += OnPlaybackViewModelPropertyChanged;
                PlaybackModel.IsActive = true;
                PlaybackModel.Controller.MediaPlayer.ClearSurface();
                if (PlaybackModel.MediaSource != null)
                    IsAudioOnly = PlaybackModel.MediaSource.SourceType == MediaSourceType.NEROFILE;
                StartPlayback();
            }
            else
                Logger.Debug("Video rendering is broken. Is the DataContext set to an IPlaybackViewModel ?");

            // This runs even without a model, so the container still gets a 16:9 size.
            ResizeToBestFit();
        }

        private void OnPlaybackViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A new title may carry a different video stream, so the aspect ratio is recomputed.
            if (e.PropertyName == "CurrentlyPlayingTitle")
                ResizeToBestFit();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            if (PlaybackModel != null)
            {
                // Teardown mirrors Loaded: stop playback, release the surface container,
                // deactivate, then unsubscribe so the model no longer calls back into this
                // control.
                PlaybackModel.StopCurrentPlayback();
                PlaybackModel.InvalidateRenderingSurfaceContainer();
                PlaybackModel.IsActive = false;
                PlaybackModel.PropertyChanged -= OnPlaybackViewModelPropertyChanged;
            }

            renderingSurfaceContainer.Children.Clear();
            // Clearing the reference makes a later Loaded read the model from DataContext again.
            PlaybackModel = null;
        }

        private void StartPlayback()
        {
            // The start is queued on the dispatcher rather than run inline; the media source comes
            // from the locator's current job, not from this control's DataContext.
            Dispatcher.BeginInvoke( new Action( () =>
            {
                MediaContentJobVM jobVM = Locator.Instance.MasterVM.CurrentJobViewModel as MediaContentJobVM;
                if (jobVM != null)
                {
                    // Do not play if not playable
                    if (jobVM.MediaSource != null)
                    {
                        // PlaybackModel is read when the queued action runs, so if Unloaded has
                        // already nulled it nothing starts.
                        MasterPlaybackVM playback = PlaybackModel;
                        if (playback != null)
                            playback.StartPlayback(jobVM.MediaSource, true);
                    }
                }
            } ) );
        }

        #endregion

        #region Properties

        public MasterPlaybackVM PlaybackModel { get; private set; }

        public static readonly DependencyProperty IsAudioOnlyProperty;

        public bool IsAudioOnly
        {
            get { return (bool)GetValue( IsAudioOnlyProperty ); }
            set { SetValue( IsAudioOnlyProperty, value ); }
        }

        #endregion

        private void ResizeToBestFit()
        {
            // resize surface based on actual available space
            // We can't use Grid.Star or something similar here in combination with UniformToFill 
            // We get an endless layout loop to size of the grid due to the surface itself needs layout for start
            double targetWidth = PlayerContainer.ActualWidth;
            // Height left for video is the container minus controls, slider and one pixel, e.g.
            // 600 - 40 - 19 - 1 = 540.
            double targetHeight = PlayerContainer.ActualHeight - playerControls.ActualHeight - positionSlider.ActualHeight - 1;

            // Nothing is resized before layout has given real sizes or when the controls take all
            // the height.
            if (targetWidth <= 0 || targetHeight <= 0)
                return;

            //default to 16:9 aspectratio
            double aspectratio = 16.0 / 9.0;

            // Audio-only content or a missing model keeps the 16:9 default.
            if (!IsAudioOnly && PlaybackModel != null)
            {              
                //read aspect ratio from video stream
                IVideoStream stream = null;
                if (PlaybackModel.CurrentlyPlayingTitle != null)
                    stream = PlaybackModel.CurrentlyPlayingTitle.Descendants().FirstOrDefault(t => t is IVideoStream) as IVideoStream;
                if (stream != null)
                {
                    aspectratio = stream.AspectRatio;
                    // A non-positive stream aspect ratio falls back to the resolution ratio, e.g.
                    // 1920 / 1080 = 1.78.
                    if (aspectratio <= 0)
                        aspectratio = (double)stream.VideoResolution.Horizontal / (double)stream.VideoResolution.Vertical;
                }
            }

            // Fit by height when the space is wider than the video, else by width; e.g. 1000 x 540
            // gives 1.85 > 1.78, so the container becomes 960 x 540.
            if (targetWidth / targetHeight > aspectratio)
            {
                renderingSurfaceContainer.Height = targetHeight;
                renderingSurfaceContainer.Width = targetHeight * aspectratio;
            }
            else
            {
                renderingSurfaceContainer.Height = targetWidth / aspectratio;
                renderingSurfaceContainer.Width = targetWidth;
            }
        }

        private void Player_SizeChanged( object sender, SizeChangedEventArgs e )
        {
            // Only a real change in either dimension triggers a resize.
            if (e.NewSize.Width != e.PreviousSize.Width || e.NewSize.Height != e.PreviousSize.Height)
                ResizeToBestFit();
        }

        private void ShowPlaybackMenu(object sender, RoutedEventArgs e)
        {
            Button playback = sender as Button;
            if (playback != null)
            {
                playback.ContextMenu.PlacementTarget = playback;
                // The menu is bound to the selection the view model builds, not to the button's
                // own model.
                playback.ContextMenu.DataContext = (playback.DataContext as MasterPlaybackVM).GetPlaybackSelection( true );
                playback.ContextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// Static, so the first positive measurement is shared by every PlayerControl; -1 means not
        /// yet measured.
        /// </summary>
        private static double _moreButtonWithWithLabel = -1;

        private void ButtonWidthIndicator_SizeChanged( object sender, SizeChangedEventArgs e )
        {
            // The label collapses when the measured width with label exceeds the indicator's
            // width; while unmeasured (-1) it stays visible.
            MoreBtnText.Visibility = (_moreButtonWithWithLabel > ButtonWidthIndicator.ActualWidth) ? Visibility.Collapsed : Visibility.Visible;
        }

        private void MoreButton_Loaded( object sender, RoutedEventArgs e )
        {
            MoreBtnText.Visibility = Visibility.Visible;

            // The label is made visible before the width is taken, and once a positive value is
            // stored later loads reuse it.
            _moreButtonWithWithLabel = _moreButtonWithWithLabel > 0 ? _moreButtonWithWithLabel : MoreButton.ActualWidth + MoreButton.Margin.Left + MoreButton.Margin.Right;
            // The handler ignores its arguments, so the visibility rule is applied directly with
            // nulls.
            ButtonWidthIndicator_SizeChanged( null, null );
        }
    }
}
