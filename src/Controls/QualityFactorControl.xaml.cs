/*
 * Keeps a quality factor and an encoder bitrate for the bound conversion job consistent and inside
 * limits derived from the job's settings. Changes to the job arrive through its PropertyChanged
 * event, and size-affecting ones recompute the allowed quality range, clip Quality into it and
 * push the resulting bitrate to the job's encoders. Quality and VBRQuality changes reach the
 * encoders through dependency property callbacks, the first only outside VBR mode and the second
 * only inside it. A cached VideoProperties object is shared by all calculations and is dropped
 * whenever a video-related job property changes. A flag stops Quality writes made during a
 * recalculation from starting another one.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Ellemex.Recode.Helper;
using Ellemex.Recode.ViewModels;
using Ellemex.Recode.JobManager;
using Ellemex.Recode.Encoding;
using VideoProperties = Ellemex.Recode.Encoding.EncoderQuality.VideoProperties;

namespace Ellemex.Recode.Controls
{
    public partial class QualityFactorControl : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Job property names that change the output size; any of them makes
        /// OnProfilePropertyChanged recompute the quality range.
        /// </summary>
        private static string[] _sizeAffectingProperties = new string[] { "AspectRatioID", "EstimatedResolution", "ResolutionID", "ResolutionX", "ResolutionY", "FrameRateID", "VideoFormatID", "EncodingMethodID", "AudioChannelID", "AudioSamplingRateID", "AudioBitRateID", "AudioBitRateModeID", "AudioFormatID", "AudioQuality", "OutputFitToTargetSizeID", "OutputSizeType", "IsManualSetQuality" };

        /// <summary>
        /// Job property names that also invalidate the cached VideoProperties. Encoder and GUID are
        /// not size-affecting, so for them only the cache is dropped, by the second check in
        /// OnProfilePropertyChanged.
        /// </summary>
        private static string[] _videoRelatedProperties = new string[] { "ResolutionX", "ResolutionY", "FrameRateID", "VideoFormatID", "Encoder", "GUID" };

        public static readonly DependencyProperty JobViewModelProperty = DependencyProperty.Register("JobViewModel", typeof(MediaContentJobVM), typeof(QualityFactorControl), new PropertyMetadata(new PropertyChangedCallback(OnJobViewModelChanged)));

        /// <summary>
        /// Lower and upper ends of the allowed quality range, written by UpdateQualityCore and used
        /// both to clip Quality and to scale the Bitrate setter.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(QualityFactorControl));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(QualityFactorControl));

        /// <summary>
        /// Quality drives the bitrate outside VBR mode, and VBRQuality only takes effect in VBR
        /// mode; each callback ignores changes made while the job is in the other mode.
        /// </summary>
        public static readonly DependencyProperty QualityProperty = DependencyProperty.Register("Quality", typeof(double), typeof(QualityFactorControl), new PropertyMetadata(new PropertyChangedCallback(OnQualityChanged)));

        public static readonly DependencyProperty VBRQualityProperty = DependencyProperty.Register("VBRQuality", typeof(double), typeof(QualityFactorControl), new PropertyMetadata(new PropertyChangedCallback(OnVBRQualityChanged)));

        /// <summary>
        /// Bitrate limits exposed for binding; UpdateQualityCore writes MaximumBitrate from the
        /// job's computed maximum.
        /// </summary>
        public static readonly DependencyProperty MinimumBitrateProperty = DependencyProperty.Register("MinimumBitrate", typeof(int), typeof(QualityFactorControl));

        public static readonly DependencyProperty MaximumBitrateProperty = DependencyProperty.Register("MaximumBitrate", typeof(int), typeof(QualityFactorControl));

        /// <summary>
        /// Video properties for the current job, built lazily by GetVideoProperties; setting the
        /// field to null forces a rebuild on the next calculation.
        /// </summary>
        private VideoProperties _videoProperties;
        /// <summary>
        /// Set while OnQualityChanged runs a recalculation, so Quality writes made inside it return
        /// at once instead of recursing, and UpdateEncoderCore skips its own quality recalculation.
        /// </summary>
        private bool _skipNestedQualityUpdates;

        /// <summary>
        /// Create a new instance of <see cref="QualityFactorControl"/>
        /// </summary>
        public QualityFactorControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the job.
        /// </summary>
        public MediaContentJobVM JobViewModel
        {
            get
            {
                return (MediaContentJobVM)this.GetValue(JobViewModelProperty);
            }
            set
            {
                this.SetValue(JobViewModelProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the minimum.
        /// </summary>
        public double Minimum
        {
            get
            {
                return (double)this.GetValue(MinimumProperty);
            }
            set
            {
                this.SetValue(MinimumProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the maximum.
        /// </summary>
        public double Maximum
        {
            get
            {
                return (double)this.GetValue(MaximumProperty);
            }
            set
            {
                this.SetValue(MaximumProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the quality.
        /// </summary>
        public double Quality
        {
            get
            {
                return (double)this.GetValue(QualityProperty);
            }
            set
            {
                this.SetValue(QualityProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the VBRquality.
        /// </summary>
        public double VBRQuality
        {
            get
            {
                return (double)this.GetValue(VBRQualityProperty);
            }
            set
            {
                this.SetValue(VBRQualityProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the minimum bitrate.
        /// </summary>
        public int MinimumBitrate
        {
            get
            {
                return (int)this.GetValue(MinimumBitrateProperty);
            }
            set
            {
                this.SetValue(MinimumBitrateProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the maximum bitrate.
        /// </summary>
        public int MaximumBitrate
        {
            get
            {
                return (int)this.GetValue(MaximumBitrateProperty);
            }
            set
            {
                this.SetValue(MaximumBitrateProperty, value);
            }
        }

        // Even when we need to determine a bitrate/VBR quality that doesn't match the current profile
        // it's still way easier to calculate it with VideoProperties. This is observed when the job
        // has been set to CBR to begin with. The numeric properties are initialized accordingly, and
        // while switching to VBR, we can't get the CBR bitrate from JobViewModel.VideoBitrate
        // (because it's a readonly shadow property), so to determine a sensible VBR quality factor
        // we wold have to build a PresetProperties from scratch, and calculate things fromthere.
        // JobViewModel.VideoBitrate will be set to give the encoders a reasonable bitrate, but
        // the calculation of the quality factor is not affected.
        private VideoProperties GetVideoProperties()
        {
            // Rebuilds the cache when it is empty or when the profile's video format ID no longer
            // equals the cached Encoding, so a format change never reuses properties of the old
            // format; the new object starts from the job's default video encoder settings.
            if (_videoProperties == null || (JobViewModel.CurrentBaseProfileInfo != null && JobViewModel.CurrentBaseProfileInfo.VideoFormatID.ID != _videoProperties.Encoding))
            {
                _videoProperties = new VideoProperties(JobViewModel.Encoder.Default.Video);
            }
            return _videoProperties;
        }

        /// <summary>
        /// Gets or sets the bitrate.
        /// </summary>
        public int Bitrate
        {
            get
            {
                // Without a job there is nothing to compute, so bindings read 0.
                if (JobViewModel == null)
                {
                    return 0;
                }
                // Maps the current Quality to a bitrate through the cached video properties,
                // always with the quality output size type.
                return GetVideoProperties().GetBitrateForQualityValue(Quality, CommonContracts.Encoding.OutputSizeTypes.Quality);
            }
            set
            {
                if (JobViewModel != null)
                {
                    // Snaps the requested value to the closest value the default video encoder
                    // allows. It then converts that value back to a quality factor piecewise
                    // linearly with a knee at quality 0.5: bitrates between the Minimum's bitrate
                    // and the 0.5 bitrate map onto Minimum..0.5, and higher ones map onto
                    // 0.5..Maximum.
                    var bitrate = NumericPropertiesHelper.GetBestMatchingValue(JobViewModel.Encoder.Default.Video.Bitrate, value, false);
                    var minQuality = 0.5;
                    var midBitrate = GetVideoProperties().GetBitrateForQualityValue(minQuality, CommonContracts.Encoding.OutputSizeTypes.Quality);
                    var minBitrate = GetVideoProperties().GetBitrateForQualityValue(Minimum, CommonContracts.Encoding.OutputSizeTypes.Quality);
                    var maxBitrate = GetVideoProperties().GetBitrateForQualityValue(Maximum, CommonContracts.Encoding.OutputSizeTypes.Quality);

                    // Example with Minimum 0 and Maximum 1, where quality 0, 0.5 and 1 give
                    // bitrates 1000, 3000 and 8000: 2000 gives 0 + 1000 × 0.5 / 2000 = 0.25, while
                    // 5500 takes the else branch and gives 0.5 + 2500 × 0.5 / 5000 = 0.75.
                    if (bitrate < midBitrate)
                    {
                        Quality = Minimum + (bitrate - minBitrate) * (minQuality - Minimum) / (midBitrate - minBitrate);
                    }
                    else
                    {
                        Quality = minQuality + (bitrate - midBitrate) * (Maximum - minQuality) / (maxBitrate - midBitrate);
                    }

                    // Outside VBR mode, writing Quality already reaches the encoders through
                    // OnQualityChanged; this notification lets Bitrate bindings re-read the
                    // getter.
                    OnPropertyChanged("Bitrate");
                }
            }
        }

        private void UpdateEncoder(bool updateQuality)
        {
            // Routes the work through DispatcherHelper with this control's Dispatcher because the
            // work reads and writes this control's dependency properties.
            DispatcherHelper.InvokeAccessAction(this.Dispatcher, () =>
            {
                UpdateEncoderCore(updateQuality);
            });
        }

        private void UpdateEncoderCore(bool updateQuality)
        {
            if (JobViewModel != null && JobViewModel.Encoder != null)
            {
                RecodeBaseProfile profile = JobViewModel.CurrentBaseProfileInfo;
                // Outside VBR mode, a fit-to-target-file-size output derives a single bitrate from
                // the target size and the media source; every other case sets each encoder's video
                // bitrate from the profile.
                if ((profile.VideoBitRateModeID.ID != CommonContracts.Encoding.BitrateMode.VBR) && (profile.OutputSizeTypeID.ID == CommonContracts.Encoding.OutputSizeTypes.FitToTargetSizeFileSize))
                {
                    EncoderFactory.SetFitToTargetBitrate(JobViewModel.Encoder, profile.OutputFitToTargetSizeID.NumValue, JobViewModel.MediaSource);
                }
                else
                {
                    foreach (CommonContracts.Encoding.IEncoder currentEncoder in JobViewModel.Encoder.Encoders)
                    {
                        EncoderFactory.SetVideoBitrate(currentEncoder, profile);
                    }
                }
                // The size estimate is refreshed after the bitrate change so that it follows the
                // new bitrate.
                JobViewModel.MediaSource.UpdateEstimatedSize();

                // Recomputes Quality from the encoder's settings only when the caller asks for it,
                // outside VBR mode, and not inside a recalculation that OnQualityChanged has
                // already started.
                if (updateQuality && !_skipNestedQualityUpdates && (JobViewModel.CurrentBaseProfileInfo.VideoBitRateModeID.ID != CommonContracts.Encoding.BitrateMode.VBR))
                {
                    var calculatedQuality = JobViewModel.Encoder.Default.GetQualityValue(GetVideoProperties());
                    // Since GetQualityValue calculates the quality based on a fixed function, it may return exceedingly high or low values when
                    // the bitrate and PTT group have already adapted for the change. We restrict the calculated quality to the current min/max
                    // values that are allowed then before further use.
                    // Note that the resulting property notitification requires the skip flag to avoer nested callbacks.
                    var clippedCalculatedQuality = System.Math.Max(Minimum, System.Math.Min(Maximum, calculatedQuality));
                    // With Minimum 0.2 and Maximum 0.9, a calculated 1.3 becomes 0.9 and 0.1
                    // becomes 0.2. Quality is written only when the value differs, so an unchanged
                    // value raises no callback.
                    if (clippedCalculatedQuality != Quality)
                    {
                        Quality = clippedCalculatedQuality;
                    }
                }

                // Tells the job's listeners that the video bitrate changed, whichever branch above
                // ran.
                JobViewModel.ReportPropertyChanged("VideoBitRate");
            }
        }

        private void UpdateQuality()
        {
            // Dispatched like UpdateEncoder because it writes this control's dependency
            // properties.
            DispatcherHelper.InvokeAccessAction(this.Dispatcher, () =>
            {
                UpdateQualityCore();
            });
        }

        private void UpdateQualityCore()
        {
            if (JobViewModel == null || JobViewModel.Encoder == null)
            {
                return;
            }

            var videoProperties = GetVideoProperties();
            // Without valid video properties no limits can be derived, so the current range and
            // Quality are kept.
            if (!videoProperties.IsValid)
            {
                // nothing to compute with
                return;
            }

            Tuple<int, int> minMaxBitrates = null;
            // The order matters: the bitrate limits come first and are written into the video
            // properties, and only then are the quality limits derived from those same properties.
            // If any step fails, everything is left unchanged.
            if (!EncoderQuality.GetMinMaxBitrates(JobViewModel, videoProperties, out minMaxBitrates))
            {
                return;
            }
            videoProperties.SetBitrateFromPTT(minMaxBitrates.Item1, minMaxBitrates.Item2);

            Tuple<double, double> minMaxQuality = null;
            if (!EncoderQuality.GetMinMaxQualityValues(videoProperties, minMaxBitrates, out minMaxQuality))
            {
                return;
            }
            var min = minMaxQuality.Item1;
            var max = minMaxQuality.Item2;

            // The new range is stored before Quality is clipped against it.
            Minimum = min;
            MaximumBitrate = minMaxBitrates.Item2;
            Maximum = max;

            // clip the calculated quality to the min/max values
            var clippedCalculatedQuality = System.Math.Max(min, System.Math.Min(max, Quality));
            // Writing Quality here calls OnQualityChanged again; during a call started by that
            // callback, the skip flag stops it from recursing.
            if (clippedCalculatedQuality != Quality)
            {
                Quality = clippedCalculatedQuality;
            }

            // Pushes the bitrate for the clipped quality to the encoders without recomputing
            // Quality, which has just been set, then lets Bitrate bindings re-read the getter.
            UpdateEncoder(false);
            OnPropertyChanged("Bitrate");
        }

        private void OnProfilePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // A size-affecting change recomputes the quality range. If the name is also video
            // related, the cache is dropped first so the recomputation uses fresh video
            // properties.
            if (_sizeAffectingProperties.Contains(args.PropertyName))
            {
                if (_videoRelatedProperties.Contains(args.PropertyName))
                {
                    _videoProperties = null;
                }
                UpdateQuality();
                return;
            }

            // These changes only invalidate the cache; the next calculation rebuilds it.
            if (args.PropertyName == "CurrentBaseProfileInfo" || args.PropertyName == "Encoder" || args.PropertyName == "GUID")
            {
                _videoProperties = null;
            }
        }

        private static void OnQualityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as QualityFactorControl;
            // Quality drives the bitrate only outside VBR mode, so changes in VBR mode are ignored
            // here.
            if (control != null && control.JobViewModel != null && control.JobViewModel.CurrentBaseProfileInfo.VideoBitRateModeID.ID != CommonContracts.Encoding.BitrateMode.VBR)
            {
                // Changes made during a running recalculation, such as the clip in
                // UpdateQualityCore, are not recalculated again.
                if (control._skipNestedQualityUpdates)
                {
                    return;
                }
                control._skipNestedQualityUpdates = true;
                control.UpdateQuality();
                control._skipNestedQualityUpdates = false;
            }
        }

        private static void OnVBRQualityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as QualityFactorControl;
            if (control != null && control.JobViewModel != null && control.JobViewModel.CurrentBaseProfileInfo.VideoBitRateModeID.ID == CommonContracts.Encoding.BitrateMode.VBR)
            {
                // In VBR mode, a new VBR quality is applied by resetting the encoder bitrates from
                // the profile and refreshing the size estimate.
                control.UpdateEncoder(true);
            }
        }

        private static void OnJobViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as QualityFactorControl;
            // Moves the PropertyChanged subscription from the old job to the new one, so the
            // control reacts only to the job it is bound to and stops handling events from a
            // replaced job.
            if (e.OldValue != null)
            {
                ((MediaContentJobVM)e.OldValue).PropertyChanged -= control.OnProfilePropertyChanged;
            }
            if (e.NewValue != null)
            {
                ((MediaContentJobVM)e.NewValue).PropertyChanged += control.OnProfilePropertyChanged;
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string info)
        {
            // Copying the delegate first means the null check and the call use the same handler
            // list, even if a handler is removed in between.
            var propertyEvent = PropertyChanged;
            if (propertyEvent != null)
            {
                propertyEvent(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
