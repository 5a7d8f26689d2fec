/*
 * Wraps an audio stream and backs the audio-settings editor of a conversion job.
 * AudioProfileEditVM reads the job's master profile and the stream's current audio attributes,
 * then builds each option list lazily on first binding, filtered by what the audio encoder
 * supports. When the user picks a value, the change handlers mark the model modified, write the
 * attributes back into the encoder through EncoderFactory, discard and re-announce the other lists
 * so bindings rebuild them against the new encoder state, and ask the job view model to refresh
 * its target audio attributes. Quality, compression and gain are stored as integers in
 * thousandths.
 */
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.CommonContracts.Encoding;
using Ellemex.Recode.Helper;
using Ellemex.Recode.JobManager;
using Ellemex.Recode.Properties;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using Ellemex.Recode.Encoding;

namespace Ellemex.Recode.ViewModels
{
    /// <summary>
    /// Relays the wrapped stream's Enabled state to bindings and tells listeners when the user
    /// toggles it through this wrapper.
    /// </summary>
    public class AudioStreamWrapper : NotifyPropertyBase
    {
        public IAudioStream Stream { get; private set; }

        public delegate void EnabledChangedEventHandler(object sender, EventArgs e);
        /// <summary>
        /// Starting with an empty handler lets the setter raise the event without a null check.
        /// </summary>
        public event EnabledChangedEventHandler OnEnabledChanged = (a, b) => { };


        public AudioStreamWrapper(IAudioStream stream)
        {
            this.Stream = stream;
            // Any property change on the stream is reported as an Enabled change, so bindings
            // re-read Enabled even when some other stream property changed.
            Stream.PropertyChanged += (s, e) =>
            {
                ReportPropertyChanged("Enabled");
            };
        }


        public bool Enabled
        {
            get
            {
                return this.Stream.Enabled;
            }
            set
            {
                // Writing an unchanged value is ignored, so the event fires only on a real toggle.
                if (this.Stream.Enabled != value)
                {
                    this.Stream.Enabled = value;
                    OnEnabledChanged(this, EventArgs.Empty);
                }
            }
        }
    }

    public class AudioProfileEditVM : ViewModelBase
    {
        /// <summary>
        /// Shared marker for "not built yet": the two collection view fields start with it and are
        /// compared to it by reference, so putting a field back to it makes the next getter call
        /// rebuild that view.
        /// </summary>
        private static readonly ICollectionView UninitializedView = new CollectionViewSource().View;

        private bool _isAudioEditinsExpanded;
        private MediaContentJobVM _jobVM;
        private ListPropertyPresenter<BitrateMode> _audioBitRateModes;
        private ListPropertyPresenter<AudioBitRate> _audioBitRates;
        private ListPropertyPresenter<AudioEncoding> _audioFormats;
        private ListPropertyPresenter<AudioSamplingRate> _audioSamplingRates;
        private ListPropertyPresenter<AudioChannel> _audioChannels;
        private ListPropertyPresenter<int?> _allBitsPerSample;
        private ICollectionView _allAudioCompressionLevels = UninitializedView;
        private ICollectionView _allAudioQualities = UninitializedView;

        public AudioProfileEditVM(MediaContentJobVM jobVM, IAudioEncoder audioEncoder, IAudioStream audioStream, bool hideBitrate = false)
        {
            this._jobVM = jobVM;
            MasterProfile = RecodeJobManager.GetMasterProfile(jobVM.CurrentBaseProfileInfo);
            // Attributes are read from the stream only when it implements IAudioStreamWithProfile;
            // otherwise CurrentAudioAttributes is null.
            CurrentAudioAttributes = audioStream is IAudioStreamWithProfile ? (audioStream as IAudioStreamWithProfile).AudioAttributes : null;
            // IsModified is cleared before the gain setup below, which can set it again, because
            // assigning IsAmpFactorChanged goes through ReportPropertyChangedEx.
            this.IsModified = false;
            AudioStream = new AudioStreamWrapper(audioStream);
            // Toggling the stream's Enabled flag through the wrapper changes the job's target
            // audio, so the job recomputes it.
            this.AudioStream.OnEnabledChanged += (t,e) =>
                this._jobVM.RefreshTargetAudioAttributes();
            // The job's first default audio encoder may be a different instance from the encoder
            // being edited; gain support and expansion both compare the two.
            OriginalAudioEncoder = jobVM.Encoder.Default.FirstAudio;
            AudioEncoder = audioEncoder;
            IsAudioOnly = jobVM.IsAudioOnlyProfile;
            HideBitrate = hideBitrate;

            // Must run before the IsAmpFactorChanged check below, which only happens when gain is
            // changeable.
            UpdateIsAmpFactorChangeable();
            // Written to the field directly instead of through AmpFactor, so the encoder is not
            // touched and no change is reported; a stored factor of 1000 gives slider position
            // 0.5.
            if (CurrentAudioAttributes != null)
            {
                _ampFactorSliderValue = AmpFactorHelper.ToSliderRange(CurrentAudioAttributes.AmpFactor);
            }
            if (this.IsAmpFactorChangeable)
            {
                this.IsAmpFactorChanged = (CurrentAudioAttributes.AmpFactor != 1000);
            }
        }

        /// <summary>
        /// The master recode base profile
        /// </summary>
        public RecodeBaseProfile MasterProfile { get; set; }

        /// <summary>
        /// Indicates whether we show the bitrate or not.
        /// </summary>
        public bool HideBitrate { get; private set; }

        /// <summary>
        /// Indicates whether we edit an audio only profile. In this case we also hide the orientation and subtitle options.
        /// </summary>
        public bool IsAudioOnly { get; private set; }

        /// <summary>
        /// The profile audio attributes (e.g. bit rate, mode, format, sampling rate, etc.
        /// </summary>
        public ProfileAudioAttributes CurrentAudioAttributes { get; set; }

        /// <summary>
        /// Gets the current audio encoder.
        /// </summary>
        public IAudioEncoder AudioEncoder { get; private set; }
        public IAudioEncoder OriginalAudioEncoder { get; private set; }

        /// <summary>
        /// The audio stream which we edit. This might be either dual stream or read from disc or not.
        /// </summary>
        public AudioStreamWrapper AudioStream { get; set; }

        /// <summary>
        /// Modified view. This should be set if some modification of the presentation occur.
        /// </summary>
        public bool IsModified { get; set; }

        /// <summary>
        /// Indicates whether the audio editings (like bitrare, subtitles and what so forth) are epxanded or not.
        /// </summary>
        public bool IsAudioEditingExpanded
        {
            get { return _isAudioEditinsExpanded; }
            set
            {
                if (value != _isAudioEditinsExpanded)
                {
                    _isAudioEditinsExpanded = value;
                    // Expanding the editor with an encoder other than the original pushes the
                    // current attributes into that encoder first, so the lists built afterwards
                    // reflect it; collapsing does nothing.
                    if (value && OriginalAudioEncoder != AudioEncoder)
                    {
                        Encoding.EncoderFactory.SetProfileAudioAttributes(AudioEncoder, MasterProfile, CurrentAudioAttributes, AudioStream.Stream);
                    }
                    ReportPropertyChanged("IsAudioEditingExpanded");
                }
            }
        }
        #region Encoder properties

        public ListPropertyPresenter<BitrateMode> AudioBitRateModes
        {
            get
            {
                // Built on first read from the master profile's setting, the current attribute and
                // the encoder's bitrate mode option, then cached until RefreshAllTheViews sets the
                // field back to null.
                return _audioBitRateModes ??
                    (_audioBitRateModes = ListPropertyPresenter<BitrateMode>.Create(
                            MasterProfile.Audio.AudioBitRateModeID, CurrentAudioAttributes.AudioBitRateModeID, AudioEncoder.BitrateMode, OnValueChangedWithRefresh));
            }
        }

        public ListPropertyPresenter<AudioBitRate> AudioBitRates
        {
            get
            {
                // The final argument is true only when the current format is MPEG4AAC.
                return _audioBitRates ??
                    (_audioBitRates = ListPropertyPresenter<AudioBitRate>.Create(
                            MasterProfile.Audio.AudioBitRateID, CurrentAudioAttributes.AudioBitRateID, AudioEncoder.Bitrate, OnValueChangedWithRefresh, CurrentAudioAttributes.AudioFormatID.ID == AudioEncoding.MPEG4AAC));
            }
        }

        public ListPropertyPresenter<AudioEncoding> AudioFormats
        {
            get
            {
                if (_audioFormats == null)
                {
                    // Keeps the encoder's supported encodings but drops pass-through formats
                    // unless one equals the source stream's own format, so pass-through is offered
                    // only for a matching stream.
                    var encoding = AudioEncoder.Encoding.SupportedValues.Where(a => !ProfileExtensions.PassThroughFormats.Contains(a) || a == this.AudioStream.Stream.Format).ToArray();
                    // The view also hides null entries and encodings whose licence state is
                    // Unavailable.
                    ViewFactory.CustomFilter<AudioEncoding> filter = (item) => item != null && item.LicenseLim != RecodeLimitationState.Unavailable &&  encoding.Contains(item.ID);
                    _audioFormats = ListPropertyPresenter<AudioEncoding>.Create(CurrentAudioAttributes.AudioFormatID, ViewFactory.EncoderDependantView(MasterProfile.Audio.AudioFormatID, AudioEncoder.Encoding, filter), OnAudioFormatChanged);
                }
                return _audioFormats;
            }
        }
        /// <summary>
        /// Custom method, which updates the license limitation for the new audio encoding's presentation
        /// </summary>
        /// <param name="profilePresenter"></param>
        private void OnAudioFormatChanged(ProfilePropertyPresenterBase<AudioEncoding> profilePresenter)
        {
            // Recomputed first because switching to or from a pass-through format changes whether
            // gain can be edited.
            UpdateIsAmpFactorChangeable();
            OnValueChangedWithRefresh<AudioEncoding>(profilePresenter);
            //update license state in dispatcher (since the license handling might change the binding, and due to databining internals this should be performed in dispatcher )
            this.Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            EncoderLicenseHandling.GetAudioEncoderLicenseState(profilePresenter.Value, 0, true);
                        }));
        }

        public ListPropertyPresenter<AudioSamplingRate> AudioSamplingRates
        {
            get
            {
                if (_audioSamplingRates == null)
                {
                    // For pass-through audio the list is narrowed by KeepOriginalFilter; otherwise
                    // no extra filter applies.
                    var filter = ProfileExtensions.IsPassThroughAudio(CurrentAudioAttributes) ? (ViewFactory.CustomFilter<AudioSamplingRate>)ViewFactory.KeepOriginalFilter : null;
                    _audioSamplingRates = ListPropertyPresenter<AudioSamplingRate>.Create(CurrentAudioAttributes.AudioSamplingRateID, ViewFactory.EncoderDependantView(MasterProfile.Audio.AudioSamplingRateID, AudioEncoder.SampleRate, filter, false), OnValueChangedWithRefresh);
                }
                return _audioSamplingRates;
            }
        }

        public ListPropertyPresenter<AudioChannel> AudioChannels
        {
            get
            {
                if (_audioChannels == null)
                {
                    var filter = ProfileExtensions.IsPassThroughAudio(CurrentAudioAttributes) ? (ViewFactory.CustomFilter<AudioChannel>)ViewFactory.KeepOriginalFilter : null;
                    if (filter == null)
                    {
                        // Without pass-through, channel layouts with more channels than the source
                        // stream are hidden while UseLongestTrack is always kept; for a 2-channel
                        // source, a 6-channel entry is dropped.
                        filter = o => o.ID == AudioChannel.UseLongestTrack || !(o.NumValue > AudioStream.Stream.Channels);
                    }
                    _audioChannels = ListPropertyPresenter<AudioChannel>.Create(CurrentAudioAttributes.AudioChannelID, ViewFactory.EncoderDependantView(MasterProfile.Audio.AudioChannelID, AudioEncoder.Channels, filter), OnValueChangedWithRefresh);
                }
                return _audioChannels;
            }
        }
        /// <summary>
        /// Used for bits per sample: marks the model modified and refreshes the job without
        /// rebuilding any list or touching the encoder.
        /// </summary>
        private void OnValueChangedBasic<T>(ProfilePropertyPresenterBase<T> profilePresenter)
        {
            this.IsModified = true;
            _jobVM.RefreshTargetAudioAttributes();
        }
        /// <summary>
        /// Passing the presenter that fired lets RefreshAllTheViews keep that one while rebuilding
        /// the others, after the encoder has been updated.
        /// </summary>
        private void OnValueChangedWithRefresh<T>(ProfilePropertyPresenterBase<T> profilePresenter)
        {
            this.IsModified = true;
            RefreshAllTheViews(profilePresenter, true);
            _jobVM.RefreshTargetAudioAttributes();
        }


        public ListPropertyPresenter<int?> AllBitsPerSample
        {
            get
            {
                // The encoder's bits-per-sample option is supplied only when the current
                // attribute's ID is positive; otherwise null is passed.
                return _allBitsPerSample ?? (_allBitsPerSample = ListPropertyPresenter<int?>.CreateSimple(
                     CurrentAudioAttributes.BitsPerSample, ViewFactory.EncoderOnlyDependantView(CurrentAudioAttributes.BitsPerSample.ID > 0 ? AudioEncoder.BitsPerSample : null), OnValueChangedBasic));
            }
        }

        public ICollectionView AllAudioCompressionLevels
        {
            get
            {
                // The first read builds the list and snaps AudioCompression to one of its entries;
                // the write-back goes through the setter, so it marks the model modified whenever
                // the stored value changes.
                if (_allAudioCompressionLevels == UninitializedView)
                {
                    _allAudioCompressionLevels = ViewFactory.EncoderDependantDoubleList(AudioEncoder.Compression, 0, 10, 2);
                    this.AudioCompression = ViewFactory.UpdateCurrentSelectionSimpleType(_allAudioCompressionLevels, this.AudioCompression);
                }
                return _allAudioCompressionLevels;
            }
        }
        public ICollectionView AllAudioQualities
        {
            get
            {
                if (_allAudioQualities == UninitializedView)
                {
                    _allAudioQualities = ViewFactory.EncoderDependantDoubleList(AudioEncoder.Quality, 0, 10, 1);
                    // Same snapping as for compression, through the AudioQuality setter.
                    this.AudioQuality = ViewFactory.UpdateCurrentSelectionSimpleType(_allAudioQualities, this.AudioQuality);
                }
                return _allAudioQualities;
            }
        }

        public double AudioQuality
        {
            // Stored in thousandths: 4500 reads as 4.5.
            get { return CurrentAudioAttributes.AudioQuality / 1000.0; }
            set
            {
                // The comparison uses the same truncated integer that is stored, so a value within
                // the same thousandth is ignored; 4.5004 gives 4500 and changes nothing.
                if (CurrentAudioAttributes.AudioQuality != (int)(value * 1000))
                {
                    CurrentAudioAttributes.AudioQuality = (int)(value * 1000);
                    ReportPropertyChangedEx("AudioQuality");
                }
            }
        }

        public double AudioCompression
        {
            get { return CurrentAudioAttributes.CompressionLevel / 1000.0; }
            set
            {
                if (CurrentAudioAttributes.CompressionLevel != (int)(value * 1000))
                {
                    CurrentAudioAttributes.CompressionLevel = (int)(value * 1000);
                    ReportPropertyChangedEx("AudioCompression");
                }
            }
        }

        private double _ampFactorSliderValue;
        public double AmpFactor
        {
            get { return _ampFactorSliderValue; }
            set
            {
                // The slider position becomes thousandths through the exponential curve, rounded;
                // 0.5 lands on the neutral 1000.
                int newValue = AmpFactorHelper.FromSliderRange(value);
                // If the slider moves so little that the integer factor stays the same, neither
                // the stored position nor the attribute changes.
                if (CurrentAudioAttributes.AmpFactor != newValue)
                {
                    _ampFactorSliderValue = value;
                    CurrentAudioAttributes.AmpFactor = newValue;

                    // The encoder takes the factor as a plain ratio, so the thousandths are
                    // divided by 1000, with 1000 becoming 1.0.
                    this.AudioEncoder.AmpFactor.SetValueIfSupported(CurrentAudioAttributes.AmpFactor / 1000d);
                    ReportPropertyChangedEx("AmpFactor");
                }
            }
        }
        private bool _canChangeAmpFactor;
        public bool IsAmpFactorChangeable
        {
            get { return _canChangeAmpFactor; }
            set
            {
                if (_canChangeAmpFactor != value)
                {
                    _canChangeAmpFactor = value;
                    ReportPropertyChangedEx("IsAmpFactorChangeable");
                }
            }
        }

        private bool _ampFactorChanged;
        public bool IsAmpFactorChanged
        {
            get { return _ampFactorChanged; }
            set
            {
                if (_ampFactorChanged != value)
                {
                    // Clearing the flag first moves the slider to the midpoint, the neutral
                    // factor, which also updates the attribute and the encoder through AmpFactor.
                    if (!value) { AmpFactor = 0.5; }
                    _ampFactorChanged = value;
                    ReportPropertyChangedEx("IsAmpFactorChanged");
                }
            }
        }

        private void UpdateIsAmpFactorChangeable()
        {
            // Depends on the original encoder's gain support rather than the edited encoder's, and
            // is false for pass-through audio or missing attributes.
            IsAmpFactorChangeable = OriginalAudioEncoder != null && OriginalAudioEncoder.AmpFactor.IsSupported && CurrentAudioAttributes != null && !CurrentAudioAttributes.IsPassThroughAudio();
        }

        private void RefreshOneProp(ref ICollectionView view, string propertyName)
        {
            // Going back to the marker makes the getter rebuild the view when the binding re-reads
            // it after the notification.
            view = UninitializedView;
            ReportPropertyChanged(propertyName);
        }

        private void RefreshOneProp<T>(ref ListPropertyPresenter<T> propertyPresenter, object callingProperty, string propertyName)
        {
            // A null caller rebuilds every list; otherwise the presenter that triggered the change
            // is kept so the control in use is not replaced mid-edit, and a list that was never
            // built is left alone.
            if (callingProperty == null || (propertyPresenter != null && !propertyPresenter.Equals(callingProperty)))
            {
                propertyPresenter = null;
                ReportPropertyChanged(propertyName);
            }
        }
        private void RefreshAllTheViews(object callingObject, bool updateEncoder)
        {
            if (updateEncoder)
            {
                // The attributes go to the edited encoder and, when a different original encoder
                // exists, to that one too, so both agree before the lists read their options.
                Encoding.EncoderFactory.SetProfileAudioAttributes(AudioEncoder, MasterProfile, CurrentAudioAttributes, AudioStream.Stream);
                if (OriginalAudioEncoder != AudioEncoder && OriginalAudioEncoder != null)
                {
                    Encoding.EncoderFactory.SetProfileAudioAttributes(OriginalAudioEncoder, MasterProfile, CurrentAudioAttributes, AudioStream.Stream);
                }
            }

            RefreshOneProp(ref _audioBitRateModes, callingObject, "AudioBitRateModes");
            RefreshOneProp(ref _audioBitRates, callingObject, "AudioBitRates");
            RefreshOneProp(ref _audioFormats, callingObject, "AudioFormats");
            RefreshOneProp(ref _audioSamplingRates, callingObject, "AudioSamplingRates");
            RefreshOneProp(ref _audioChannels, callingObject, "AudioChannels");
            RefreshOneProp(ref _allAudioQualities, "AllAudioQualities");
            RefreshOneProp(ref _allAudioCompressionLevels, "AllAudioCompressionLevels");

	        // Bits per sample is rebuilt on every refresh, whichever presenter triggered it.
	        _allBitsPerSample = null;
            
            ReportPropertyChanged("AllBitsPerSample");
        }

        private void ReportPropertyChangedEx(string propertyName)
        {
            // Every change reported through this helper counts as a user modification.
            this.IsModified = true;
            ReportPropertyChanged(propertyName);
        }
        #endregion
    }
}
