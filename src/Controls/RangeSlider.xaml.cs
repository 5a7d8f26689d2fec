/*
 * Coordinates three sliders, two trim handles and a playback scrubber, with the position of the
 * playback controller from the data context. Moving the scrubber seeks the player, and player
 * position changes move the scrubber; in trim mode both are held between the handles, and the
 * player is paused when it runs past the upper one. Moving a handle seeks to that handle's value
 * so its frame is shown. A shared flag set around every write this control makes stops each side
 * from echoing the other's change, and all handlers are attached on Loaded and detached on
 * Unloaded.
 */
using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using Ellemex.Recode.Converters;
using Ellemex.Recode.Helper;
using Ellemex.Recode.ViewModels;
using System.ComponentModel;

namespace Ellemex.Recode.Controls
{
    public partial class RangeSlider
    {
        #region Members

        /// <summary>
        /// True from a mouse press on either trim handle until its release.
        /// </summary>
        protected bool IsTrimming{get; private set;}

        /// <summary>
        /// One converter shared by all instances, turning controller TimeSpans into slider values
        /// and back.
        /// </summary>
        private static TimeSpanToSecondsConverter _timeSpanToSecondsConverter = new TimeSpanToSecondsConverter();

        /// <summary>
        /// Playback view model taken from DataContext on Loaded. It is null while unloaded, which
        /// also marks that no handlers are attached.
        /// </summary>
        private MasterPlaybackVM _playbackVM;

        /// <summary>
        /// Set while this control writes the scrubber value or the controller position, so the
        /// ValueChanged and Position notifications those writes cause are ignored instead of
        /// feeding back.
        /// </summary>
        private bool _skipNotification;

        #endregion

        #region Public Methods

        public RangeSlider()
        {
            InitializeComponent();
            this.Loaded += RangeSlider_Loaded;
            this.Unloaded += RangeSlider_Unloaded;
            
        }

        void RangeSlider_Unloaded(object sender, RoutedEventArgs e)
        {
            this.PlaybackSlider.ValueChanged -= this.PlaybackSlider_ValueChanged;
            this.LowerSlider.PreviewMouseDown -= OnSliderPreviewMouseDown;
            this.LowerSlider.PreviewMouseUp -= OnSliderPreviewMouseUp;
            this.LowerSlider.ValueChanged -= this.LowerSlider_ValueChanged;
            this.UpperSlider.PreviewMouseDown -= OnSliderPreviewMouseDown;
            this.UpperSlider.PreviewMouseUp -= OnSliderPreviewMouseUp;
            this.UpperSlider.ValueChanged -= this.UpperSlider_ValueChanged;
            if (_playbackVM != null && _playbackVM.Controller != null)
            {
                _playbackVM.Controller.PropertyChanged -= Controller_PropertyChanged;
            }
            // Clearing it lets the next Loaded attach everything again.
            _playbackVM = null;
        }
        void RangeSlider_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire more than once; returning while a view model is held prevents
            // attaching the handlers twice.
            if (_playbackVM != null)
            {
                return;
            }
            RangeSlider_Unloaded(sender, e);

            // The controller subscription is made only when the data context is a MasterPlaybackVM
            // with a controller; the slider handlers are attached in either case.
            _playbackVM = this.DataContext as MasterPlaybackVM;

            if (_playbackVM != null && _playbackVM.Controller != null)
            {
                _playbackVM.Controller.PropertyChanged += Controller_PropertyChanged;
            }

            this.LowerSlider.ValueChanged += LowerSlider_ValueChanged;
            this.LowerSlider.PreviewMouseDown += OnSliderPreviewMouseDown;
            this.LowerSlider.PreviewMouseUp += OnSliderPreviewMouseUp;
            this.UpperSlider.ValueChanged += UpperSlider_ValueChanged;
            this.UpperSlider.PreviewMouseDown += OnSliderPreviewMouseDown;
            this.UpperSlider.PreviewMouseUp += OnSliderPreviewMouseUp;
            this.PlaybackSlider.ValueChanged += PlaybackSlider_ValueChanged;
        }
        /// <summary>
        /// Pauses playback when a trim handle is grabbed
        /// </summary>
        /// <param name="sender">Lower or upper slider</param>
        /// <param name="e"></param>
        void OnSliderPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Grabbing a handle pauses playback so the player does not move away while the range
            // is being dragged.
            if (_playbackVM != null && _playbackVM.Controller != null && _playbackVM.Controller.IsPlaying)
            {
                _playbackVM.Controller.Pause();
            }

            IsTrimming = true;
        }

        void OnSliderPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
             IsTrimming = false;
        }

        private void PlaybackSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if(_skipNotification)
            {
                return;
            }

            var value = this.PlaybackSlider.Value;

            // In trim mode, a scrubber value outside the handles is pulled back to the nearest
            // handle and the player seeks there, pausing only at the upper end. Inside the range,
            // the player just follows the scrubber without the slider being rewritten.
            if(this.IsTrimMode)
            {
                //If the playback scrubber is greater than the upper handle
                if (value > this.UpperSlider.Value)
                {
                    this.UpdatePlayerPosition(this.UpperSlider.Value,true,true);
                }   //If the playback scrubber is less than the lower handle
                else if (value < this.LowerSlider.Value)
                {
                    this.UpdatePlayerPosition(this.LowerSlider.Value, false, true);
                }   //OtherWise within the boundary of the handles
                else
                {                    
                    this.UpdatePlayerPosition(value,false,false);
                }
            }
            else
            {
                this.UpdatePlayerPosition(value, false, false);
            }
        }

        /// <summary>
        /// Moves the scrubber without seeking, since the flag makes PlaybackSlider_ValueChanged
        /// ignore the write.
        /// </summary>
        private void SetSliderPosition(double value)
        {
            _skipNotification = true;
            //Update the scrubber position to the correct value
            //This is used when scrolling or moving the preview slider
            this.PlaybackSlider.Value = value;
            _skipNotification = false;
        }

        private void Controller_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reacts only to position changes not caused by UpdatePlayerPosition. Example in trim
            // mode with handles at 10 and 20: a position of 12.5 only moves the scrubber, 21
            // pauses the player and sets both to 20, and 8 sets both to 10 without pausing.
            if (e.PropertyName == "Position")
            {
                if (this._skipNotification || _playbackVM == null)
                {
                    return;
                }
                //Convert the position to seconds to work with sliders.
                var position = (double)_timeSpanToSecondsConverter.Convert(_playbackVM.Controller.Position, typeof(double), null, null);

                //If the slider is in trim mode then we check the boundaries
                if (this.IsTrimMode)
                {
                    //If the playback scrubber is greater than the upper handle
                    if (position > this.UpperSlider.Value)
                    {
                        //Stop the player and lock it to the upper handle
                        this.UpdatePlayerPosition(this.UpperSlider.Value, true, true);
                    }   //If the playback scrubber is less than the lower handle
                    else if (position < this.LowerSlider.Value)
                    {
                        //Stop the player and lock it to the lower handle
                        this.UpdatePlayerPosition(this.LowerSlider.Value, false, true);
                    }   //OtherWise within the boundary of the handles
                    else
                    {
                        this.SetSliderPosition(position);
                    }
                }
                else
                {
                    this.SetSliderPosition(position);
                }
            }
        }

        /// <summary>
        /// Seeks the player to value; stop also pauses it if it is playing, and update also moves
        /// the scrubber. The flag covers both writes, so neither echoes back through
        /// PlaybackSlider_ValueChanged or Controller_PropertyChanged.
        /// </summary>
        private void UpdatePlayerPosition(double value, bool stop, bool update)
        {
            _skipNotification = true;
            if (update)
            {
                this.PlaybackSlider.Value = value;
            }
            if(_playbackVM != null && _playbackVM.Controller != null)
            {
                if (stop && _playbackVM.Controller.IsPlaying)
                {
                    _playbackVM.Controller.Pause();
                }
                _playbackVM.Controller.Position = (TimeSpan)_timeSpanToSecondsConverter.ConvertBack(value, typeof(TimeSpan), null, null);
            }
            _skipNotification = false;
        }

        private void UpperSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // In trim mode, moving the upper handle seeks the player and scrubber to it, except
            // while the controller is at position zero.
            if (this.IsTrimMode && _playbackVM != null && _playbackVM.Controller != null && _playbackVM.Controller.Position != TimeSpan.Zero)
            {
                this.UpdatePlayerPosition(this.UpperSlider.Value,false,true);
            }
        }

        private void LowerSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // In trim mode, moving the lower handle always seeks to it, showing the start of the
            // range.
            if (this.IsTrimMode)
            {
                this.UpdatePlayerPosition(this.LowerSlider.Value,false,true);
            }
        }

        #endregion

        #region Dependency Properties
        #region Is Trim Mode Property
        public bool IsTrimMode
        {
            get { return (bool)GetValue(IsTrimModeProperty); }
            set { SetValue(IsTrimModeProperty, value); }
        }

        public static readonly DependencyProperty IsTrimModeProperty = DependencyProperty.Register("IsTrimMode", typeof(bool), typeof(RangeSlider),
        new UIPropertyMetadata(new PropertyChangedCallback(OnTrimModeChanged)));

        public static void OnTrimModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RangeSlider obj = d as RangeSlider;
            if (obj != null)
            {
                // Turning trim mode on reruns the scrubber check at once, so a position already
                // outside the handles is pulled into the range. The handler does not read its
                // arguments, so null is passed.
                if (e.NewValue.Equals(true))
                {
                    obj.PlaybackSlider_ValueChanged(obj, null);
                }
            }
        }
        #endregion

        #endregion

    }
}
