using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.CommonContracts.Encoding;
using Ellemex.Recode.Encoding;
using Ellemex.Recode.Encoding.PTT;
using Ellemex.Recode.Helper;
using Ellemex.Recode.JobManager;
using Ellemex.Recode.Resources;
using System;
using System.Linq;
using System.Windows;
using System.Collections.ObjectModel;
using System.Windows.Data;
using System.Windows.Input;
using System.ComponentModel;
using Ellemex.License;
using Resolution = Ellemex.Recode.CommonContracts.Encoding.Resolution;

namespace Ellemex.Recode.ViewModels
{
	/// <summary>
	/// This class is used to support the View EditProfileView
	/// </summary>
	public sealed class EditProfileVM : ViewModelBase
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the EditProfileVM class.
		/// </summary>
		/// <param name="currentProfile">The current profile</param>
		/// <param name="mediaSource">The media input source used for the edit profile options</param>
		/// <param name="editExistingProfile">
		/// Set to true if the profile being edited is already in the user profile store.
		/// </param>
		public EditProfileVM(RecodeBaseProfile currentProfile, IEncoder encoder, IMediaSource mediaSource = null, bool editExistingProfile = true)
		{
			this.EditExistingProfile = editExistingProfile;
			ProfileIsChanged = false;

			Encoder = encoder;
			MediaSource = mediaSource;
			OriginalProfile = currentProfile;

			CurrentProfile = new RecodeBaseProfile();
			UpdateCurrentProfile(currentProfile, false);

			if (CurrentProfile == null)
			{
				throw new Exception("Failed to create a temporary profile");
			}

			// this fires off a slew of events to update internal variables.
			// because of order of events, this needs to be done here, and not in UpdateCurrentProfile
			AllPages = new Collection<SupportedProfileOptions>();
			AllPages.Add(SupportedProfileOptions.Audio);

			if (!AudioOptionsOnly)
			{
				AllPages.Add(SupportedProfileOptions.Video);
			}
			if (AllPages.Count > 0)
			{
				CurrentPage = AllPages.First();
			}

			UpdateResolutions(true);

			ReportPropertyChanged("IsOutputDvd");
		}

		/// <summary>
		/// Occurs with the current profile is set to a new profile.
		/// </summary>
		public void UpdateCurrentProfile(RecodeBaseProfile newProfile, bool refreshViews = true)
		{
			CurrentProfile.CopyFrom(newProfile);
			MasterProfile = RecodeJobManager.GetMasterProfile(CurrentProfile);

			if (refreshViews)
			{
				RefreshOneProp(ref _videoContainer, null, "VideoContainer");
				RefreshAllTheViews(null);
			}

			SetCurrentProfileToEncoder();
		}

		private void SetCurrentProfileToEncoder()
		{
			PttEncoder ptt = Encoder as PttEncoder;
			if (ptt != null)
			{
				ptt.BaseProfile = CurrentProfile;
			}
		}

		public void OnUnloaded()
		{
			SetCurrentProfileToEncoder();
		}

		#endregion

		#region Protected Fields

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets or sets a value indicating whether to display the profile in 'Edit' mode,
		/// or in 'New' mode.
		/// </summary>
		/// <remarks>
		/// When in 'Edit' mode the profile name cannot be edited. The profile save/save as
		/// will overwrite the currently selected profile.
		/// When in 'New' mode, the profile name can be edited. The profile save/save as will
		/// save the profile.
		/// </remarks>
		public bool EditExistingProfile { get; set; }

		/// <summary>
		/// If the current Master profile supports encoder settings, return true.
		/// </summary>
		public bool IsEncoderSettingsAllowed
		{
			get
			{
				return MasterProfile.SupportedOptions.Contains(SupportedProfileOptions.Encoder);
			}
		}

		/// <summary>
		/// Gets the edit profile caption.
		/// </summary>
		public string EditProfileCaption
		{
			get
			{
				if (String.IsNullOrEmpty(_editProfileCaption))
				{
					_editProfileCaption = CurrentProfile.ProfileName;
				}
				return String.Format(StringLoader.Load("idsEditProfile_Caption"), _editProfileCaption);
			}
			set
			{
				_editProfileCaption = value;
				ReportPropertyChanged("EditProfileCaption");
			}
		}

		/// <summary>
		/// List all the pages that exist
		/// </summary>
		public Collection<SupportedProfileOptions> AllPages { get; set; }

		/// <summary>
		/// Gets if the video encoder is EllemexDigital.
		/// </summary>
		public bool IsEllemexDigital
		{
			get
			{
				return CurrentProfile.VideoFormatID.ID == VideoEncoding.EllemexDigital ||
					CurrentProfile.VideoFormatID.ID == VideoEncoding.EllemexDigitalV2;
			}
		}
		/// <summary>
		///	encoder restriction about licence
		/// </summary>
		public RecodeLimitationState IsSaveProfilesLicensed
		{
			get
			{
				return LicenseHelper.CheckLimitationState(LicenseLimitationId.RecodeEncodingDisabled, true);
			}
		}

		public bool IsSaveProfilesAdvertised
		{
			get
			{
				return LicenseHelper.CheckLimitationState(LicenseLimitationId.RecodeEncodingDisabled, true) == RecodeLimitationState.Advertise;
			}
		}

		/// <summary>
		/// Gets or sets the master profile for this edit session.
		/// </summary>
		public RecodeBaseProfile MasterProfile { get; set; }

		/// <summary>
		/// Gets or sets a _centralized_ temporary profile of the one currently selected.
		/// </summary>
		/// <remarks>
		/// This is a common working profile for this edit session, and is not saved until needed.
		/// </remarks>
		public RecodeBaseProfile CurrentProfile { get; set; }

		/// <summary>
		/// Gets the profile passed in when this class was initialized.
		/// </summary>
		public RecodeBaseProfile OriginalProfile { get; private set; }

		/// <summary>
		/// Gets or sets the current page the view is set to.
		/// </summary>
		public SupportedProfileOptions CurrentPage
		{
			get
			{
				return _currentPage;
			}
			set
			{
				_currentPage = value;
				ReportPropertyChanged("CurrentPage");
			}
		}

		/// <summary>
		/// Determines if the view should only present Audio options.
		/// </summary>
		public bool AudioOptionsOnly
		{
			get
			{
				return !MasterProfile.SupportedOptions.Contains(SupportedProfileOptions.Video);
			}
		}

		/// <summary>
		/// Gets the current video encoder that will be used with this profile.
		/// </summary>

		public IEncoder Encoder { get; private set; }

		/// <summary>
		/// Gets if the encoder to use is a PttDvdEncoder
		/// </summary>
		public bool IsOutputDvd
		{
			get
			{
				return Encoder != null && Encoder is PttDvdEncoder;
			}
		}

		/// <summary>
		/// Gets the current media input source that will be used with the edit profile panel.
		/// </summary>
		public IMediaSource MediaSource { get; private set; }

		/// <summary>
		/// Gets the queued up video containers to encode.
		/// </summary>
		public ListPropertyPresenter<ContainerFormats> VideoContainer
		{
			get
			{
				return _videoContainer ?? (_videoContainer = ListPropertyPresenter<ContainerFormats>.Create(CurrentProfile.ContainerID, ViewFactory.EncoderIndependantView(MasterProfile.ContainerID, ViewFactory.ViewSortingMode.DontCare),
					OnContainerChanged));
			}
		}

		/// <summary>
		/// Called when the container has changed
		/// </summary>
		/// <param name="profilePresenter">The container that has been picked</param>
		private void OnContainerChanged(ProfilePropertyPresenterBase<ContainerFormats> profilePresenter)
		{
			Encoder = EncoderFactory.CreateEncoder(CurrentProfile);

			if (Encoder != null)
			{
				UpdateEncoder();
			}

			ProfileIsChanged = true;
			RefreshAllTheViews(_videoContainer, false);
			_aspectRatiosExt = null;
			ReportAllPropertiesChanged();
		}

		/// <summary>
		/// Gets the queued up video encodings to encode.
		/// </summary>
		public ListPropertyPresenter<VideoEncoding> VideoFormats
		{
			get
			{
				return _videoFormats ?? (_videoFormats = ListPropertyPresenter<VideoEncoding>.Create(
					MasterProfile.VideoFormatID, CurrentProfile.VideoFormatID, Encoder.Video.Encoding,
					OnVideoFormatChanged));
			}
		}

		/// <summary>
		/// Called just after the value changed
		/// </summary>
		/// <param name="profilePresenter">The video encoding that has been picked</param>
		private void OnVideoFormatChanged(ProfilePropertyPresenterBase<VideoEncoding> profilePresenter)
		{
			OnValueChangedWithRefresh(profilePresenter);
			ReportPropertyChanged("IsEllemexDigital");
			ReportPropertyChanged("IsEncoderSettingsAllowed");

			// Use BeginInvoke to we avoid a recursive problem with the ComboBox control!
			Dispatcher.BeginInvoke(new Action(() =>
			{
				//Load a trial license if applicable 
				EncoderLicenseHandling.GetVideoEncoderLicenseState(profilePresenter.Value, true);

			}), null);
		}

		/// <summary>
		/// Gets the queued up encoding methods.
		/// </summary>
		public ListPropertyPresenter<EncodingPassValues> EncodingMethods
		{
			get
			{
				if (_encodingMethods == null)
				{
					ICollectionView view =
						ViewFactory.EncoderDependantView(MasterProfile.EncodingMethodID, Encoder.Video.EncodingPass,
						item => (Encoder.Video.EncodingPass.SupportsValue(item.ID) &&
								   (item.ID == EncodingPassValues.OnePass ||
									CurrentProfile.HardwareAcceleration ==
									HardwareAccelerationMode.NoneOnly)));

					_encodingMethods = ListPropertyPresenter<EncodingPassValues>.Create(
						CurrentProfile.EncodingMethodID, view, OnValueChangedWithRefresh);
				}
				return _encodingMethods;
			}
		}

		/// <summary>
		/// Gets the queued up frame rates.
		/// </summary>
		public ListPropertyPresenter<FrameRate> FrameRates
		{
			get
			{
				return _frameRates ?? (_frameRates = ListPropertyPresenter<FrameRate>.Create(
					MasterProfile.FrameRateID, CurrentProfile.FrameRateID, Encoder.Video.Framerate,
					OnValueChangedWithRefresh));
			}
		}

		/// <summary>
		/// Gets the queued up aspect rations.
		/// </summary>
		public Collection<AspectRatioExt> AspectRatios
		{
			get
			{
				return _aspectRatiosExt ?? (_aspectRatiosExt = InitAspectRatios());
			}
		}

		/// <summary>
		/// Gets the queued up video resolutions.
		/// </summary>
		public ListPropertyPresenter<Resolution> VideoResolutions
		{
			get
			{
				return _videoResolutions ?? (_videoResolutions = ListPropertyPresenter<Resolution>.
					Create(CurrentProfile.ResolutionID,
						ViewFactory.EncoderResolutionView(MasterProfile.ResolutionID, Encoder.Video.Width, Encoder.Video.Height),
						OnResolutionChanged));
			}
		}

		/// <summary>
		/// Called by changes to the validation resolution presenter.
		/// </summary>
		/// <param name="profilePresenter">
		/// The list validation resolution presenter.
		/// </param>
		private void OnResolutionChanged(ProfilePropertyPresenterBase<Resolution> profilePresenter)
		{
			if (profilePresenter.Value != Resolution.Custom)
			{
				// only update the XY values, if we are picking from the list.
				// then you can edit the XY values, and turn into custom
				ResolutionX = (int)profilePresenter.Value / 10000;
				ResolutionY = (int)profilePresenter.Value % 10000;
			}

			OnValueChangedWithRefresh(profilePresenter);
		}

		/// <summary>
		/// Gets the queued up resizing methods.
		/// </summary>
		public ListPropertyPresenter<ResizingMethod> ResizingMethods
		{
			get
			{
				return _resizingMethods ?? (_resizingMethods = ListPropertyPresenter<ResizingMethod>.Create(
					MasterProfile.ResizingMethodID, CurrentProfile.ResizingMethodID, Encoder.Video.ResizingMethod,
					OnValueChangedBasic));
			}
		}

		/// <summary>
		/// Gets the queued up deinterlacing.
		/// </summary>
		public ListPropertyPresenter<Deinterlacing> DeinterlacingMethods
		{
			get
			{
				if (_deinterlacingMethods == null)
				{
					bool isSupportNoneItem = CurrentProfile.HardwareAcceleration != HardwareAccelerationMode.NVDEC || TranscodeHelper.IsInterlacedForATI;

					ICollectionView view = ViewFactory.EncoderDependantView(MasterProfile.DeinterlaceID,
							Encoder.Video.Deinterlacing, item => ((item.ID == Deinterlacing.None && isSupportNoneItem) ||
								item.ID == Deinterlacing.ForceFilm || Encoder.Video.Deinterlacing.SupportsValue(item.ID)));

					_deinterlacingMethods = ListPropertyPresenter<Deinterlacing>.Create(
						CurrentProfile.DeinterlaceID, view, OnValueChangedBasic);
				}
				return _deinterlacingMethods;
			}
		}

		#region Audio Bindings

		/// <summary>
		/// Gets the queued up audio formats.
		/// </summary>
		public ListPropertyPresenter<AudioEncoding> AudioFormats
		{
			get
			{
				return _audioFormats ?? (_audioFormats = ListPropertyPresenter<AudioEncoding>.Create(
					CurrentProfile.Audio.AudioFormatID,
					ViewFactory.EncoderDependantView(MasterProfile.Audio.AudioFormatID, Encoder.FirstAudio.Encoding),
					OnAudioFormatChanged));
			}
		}

		/// <summary>
		/// Called right after the Audio Encoding has changed
		/// </summary>
		/// <param name="profilePresenter">The encoding that was changed</param>
		private void OnAudioFormatChanged(ProfilePropertyPresenterBase<AudioEncoding> profilePresenter)
		{
			OnValueChangedWithRefresh(profilePresenter);

			Dispatcher.BeginInvoke(new Action(() =>
			{
				//Load a trial license if applicable 
				EncoderLicenseHandling.GetAudioEncoderLicenseState(profilePresenter.Value, 0, true);

			}), null);
		}

		/// <summary>
		/// Gets the queued up audio bitrate modes.
		/// </summary>
		public ListPropertyPresenter<BitrateMode> AudioBitRateModes
		{
			get
			{
				return _audioBitRateModes ?? (_audioBitRateModes = ListPropertyPresenter<BitrateMode>.Create(
					MasterProfile.Audio.AudioBitRateModeID, CurrentProfile.Audio.AudioBitRateModeID,
					Encoder.FirstAudio.BitrateMode, OnValueChangedWithRefresh));
			}
		}

		/// <summary>
		/// Gets the queued up audio sampling rates.
		/// </summary>
		public ListPropertyPresenter<AudioSamplingRate> AudioSamplingRates
		{
			get
			{
				if (_audioSamplingRates == null)
				{
					var passthroughFilter = CurrentProfile.IsPassThroughAudio() ? new ViewFactory.CustomFilter<AudioSamplingRate>(ViewFactory.KeepOriginalFilter) : null;

					_audioSamplingRates = ListPropertyPresenter<AudioSamplingRate>
						.Create(CurrentProfile.Audio.AudioSamplingRateID,
						ViewFactory.EncoderDependantView(MasterProfile.Audio.AudioSamplingRateID, Encoder.FirstAudio.SampleRate, passthroughFilter, false),
						OnValueChangedWithRefresh);
				}

				return _audioSamplingRates;
			}
		}

		/// <summary>
		/// Gets the queued up audio channels.
		/// </summary>
		public ListPropertyPresenter<AudioChannel> AudioChannels
		{
			get
			{
				if (_audioChannels == null)
				{
					var passthroughFilter = CurrentProfile.IsPassThroughAudio() ? new ViewFactory.CustomFilter<AudioChannel>(ViewFactory.KeepOriginalFilter) : null;

					_audioChannels = ListPropertyPresenter<AudioChannel>
						.Create(CurrentProfile.Audio.AudioChannelID,
						ViewFactory.EncoderDependantView(MasterProfile.Audio.AudioChannelID, Encoder.FirstAudio.Channels, passthroughFilter),
						OnValueChangedWithRefresh);
				}
				return _audioChannels;
			}
		}

		#endregion

		#endregion

		#region Internal and Private Methods

		/// <summary>
		/// Occurs when a property value changes.
		/// </summary>
		/// <param name="profilePresenter">The profile presenter.</param>
		private void OnValueChangedBasic<T>(ProfilePropertyPresenterBase<T> profilePresenter)
		{
			ProfileIsChanged = true;
		}

		/// <summary>
		/// Occurs when a property value changes.
		/// </summary>
		/// <param name="profilePresenter">The profile presenter.</param>
		private void OnValueChangedWithRefresh<T>(ProfilePropertyPresenterBase<T> profilePresenter)
		{
			ProfileIsChanged = true;
			RefreshAllTheViews(profilePresenter);
		}

		#endregion

		#region "Profile Interaction"

		/// <summary>
		/// Tries to save the profiles to xml. Blocking call, could take several seconds.
		/// </summary>
		public void SaveProfilesToXml()
		{
			JobStack.JobManager.SaveProfiles();
		}

		/// <summary>
		/// Gets if we are allowed to do a "Save As...".
		/// </summary>
		public bool CanSaveAs
		{
			get
			{
				return (ProfileIsChanged || !EditExistingProfile);
			}
		}

		/// <summary>
		/// Gets a value indicating whether the profile has been changed or not
		/// </summary>
		public bool ProfileIsChanged
		{
			get
			{
				return _profileIsChanged;
			}
			set
			{
				_profileIsChanged = value;
				ReportPropertyChanged("ProfileIsChanged");
				ReportPropertyChanged("CanSaveAs");
				ReportPropertyChanged("CustomProfileIsChanged");
			}
		}

		/// <summary>
		/// Gets a value indicating whether the profile has been changed or not AND
		/// if the currently selected profile can be changed (e.g. is a custom profile).
		/// </summary>
		public bool CustomProfileIsChanged
		{
			get
			{
				return ProfileIsChanged && UserDefineProfileNoRestrictions == Visibility.Visible;
			}
		}

		/// <summary>
		/// Updates the internal profile within _centralized_ model. Also updates the related stored profile.
		/// </summary>
		/// <param name="updateOriginalUserProfile">
		/// Used to determine style of update. if true, this will update a corresponding entry in UserProfiles
		/// </param>
		public void UpdateProfile(bool updateOriginalUserProfile)
		{
			if (CurrentProfile == null || OriginalProfile == null || JobStack.JobManager == null)
				return;

			if (!updateOriginalUserProfile)
			{
				if (EncoderLicenseHandling.GetVideoEncoderLicenseState(CurrentProfile.VideoFormatID.ID, false) == RecodeLimitationState.ForceEllemex)
				{
					EncoderLicenseHandling.GetAudioEncoderLicenseState(CurrentProfile.Audio.AudioFormatID.ID, 0, true);
				}

				OriginalProfile.CopyFrom(CurrentProfile);
				return;
			}

			//Verify that we are updating the correct record
			RecodeBaseProfile entry = JobStack.JobManager.GetProfileByGUID(CurrentProfile.GUID);
			if (entry == null)
				return;

			OriginalProfile.CopyFrom(CurrentProfile);
			entry.CopyFrom(CurrentProfile);
		}

		#region Weird XY Values
		/// <summary>
		/// Gets or sets edited profile width.
		/// </summary>
		public int ResolutionX
		{
			get
			{
				return CurrentProfile.ResolutionX;
			}
			set
			{
				if (CurrentProfile.ResolutionX == value)
					return; // no change

				CurrentProfile.ResolutionX = value;
				UpdateResolutions(false);
				ReportPropertyChangedEx("ResolutionX");
			}
		}

		/// <summary>
		/// Gets or sets edited profile height.
		/// </summary>
		public int ResolutionY
		{
			get
			{
				return CurrentProfile.ResolutionY;
			}
			set
			{
				if (CurrentProfile.ResolutionY == value)
					return; // no change

				CurrentProfile.ResolutionY = value;
				UpdateResolutions(false);
				ReportPropertyChangedEx("ResolutionY");
			}
		}

		/// <summary>
		/// Gets or sets AspectRatioID of the edited profile.
		/// </summary>
		public AspectRatioExt AspectRatioID
		{
			get
			{
				foreach (var temp in AspectRatios)
				{
					if (temp != null && temp.ID == CurrentProfile.AspectRatioID.ID)
					{
						return temp;
					}
				}
				return null;
			}
			set
			{
				if (value != null && CurrentProfile.AspectRatioID.ID != value.ID)
				{
					CurrentProfile.AspectRatioID.ID = value.ID;
					UpdateResolutions(false);
					ReportPropertyChangedEx("AspectRatioID");
				}
			}
		}
		#endregion

		public Visibility UserDefineProfileNoRestrictions
		{
			get
			{
				// if we need to stop Profile Saving. Nobody can.
				if (IsSaveProfilesLicensed == RecodeLimitationState.Nolimit)
				{
					return Visibility.Collapsed;
				}

				if (CurrentProfile == null)
				{
					return Visibility.Collapsed;
				}

				if (String.IsNullOrEmpty(CurrentProfile.ParentGUID.Trim()))
				{
					return Visibility.Collapsed;
				}

				return Visibility.Visible;
			}
		}

		public Visibility EllemexDefineProfileNoRestrictions
		{
			get
			{
				// if we need to stop Profile Saving. Nobody can.
				if (IsSaveProfilesLicensed == RecodeLimitationState.Nolimit)
				{
					return Visibility.Collapsed;
				}

				if (CurrentProfile == null)
				{
					return Visibility.Collapsed;
				}

				if (String.IsNullOrEmpty(CurrentProfile.ParentGUID.Trim()))
				{
					return Visibility.Visible;
				}

				return Visibility.Collapsed;
			}
		}
		#endregion

		#region Advanced Video settings expander state

		/// <summary>
		/// Gets or sets the visibility state of the "Advanced Video settings" section
		/// </summary>
		/// <remarks>
		/// This property represents global visibility state. So, if user will expand this
		/// section in the curent application session, the rest of profile dialogs in the
		/// same session will also show this section expandad
		/// </remarks>
		public bool AdvancedVideoSettingsExpanded
		{
			get { return Locator.Options.ViewPrefs.EditProfileAdvancedVideoSettingsExpanded; }
			set { Locator.Options.ViewPrefs.EditProfileAdvancedVideoSettingsExpanded = value; }
		}

		#endregion
		#region Private Methods

		#region Refreshing Functions
		private static readonly ICollectionView UninitializedView = new CollectionViewSource().View;
		private void RefreshOneProp(ref ICollectionView view, string propertyName)
		{
			view = UninitializedView;
			ReportPropertyChanged(propertyName);
		}
		private void RefreshOneProp<T>(ref ListPropertyPresenter<T> propertyPresenter, object callingProperty, string propertyName)
		{
			if (propertyPresenter != null && (callingProperty == null || !propertyPresenter.Equals(callingProperty)))
			{
				// through the magic of this "back" ptr, we prevent a Refresh that recursive into ourselves
				propertyPresenter = null;
				ReportPropertyChanged(propertyName);
			}
		}
		private void RefreshOneProp(ref BoolPropertyPresenter propertyPresenter, object callingProperty, string propertyName)
		{
			if (callingProperty == null || !propertyPresenter.Equals(callingProperty))
			{
				// through the magic of this "back" ptr, we prevent a Refresh that recursive into ourselves
				propertyPresenter = null;
				ReportPropertyChanged(propertyName);
			}
		}

		private void UpdateEncoder()
		{
			var item = MediaSource != null ? MediaSource.MediaTitles(true).FirstOrDefault() : null;
			EncoderFactory.SetEncoderProperties(Encoder, CurrentProfile, item as IStreamContainer, false);
		}

		private void RefreshAllTheViews(object callingObject, bool updateEncoder = true)
		{
			if (updateEncoder)
			{
				UpdateEncoder();
			}
			RefreshOneProp(ref _videoFormats, callingObject, "VideoFormats");
			RefreshOneProp(ref _encodingMethods, callingObject, "EncodingMethods");
			RefreshOneProp(ref _frameRates, callingObject, "FrameRates");
			RefreshOneProp(ref _videoResolutions, callingObject, "VideoResolutions");
			RefreshOneProp(ref _resizingMethods, callingObject, "ResizingMethods");
			RefreshOneProp(ref _audioBitRateModes, callingObject, "AudioBitRateModes");
			RefreshOneProp(ref _audioFormats, callingObject, "AudioFormats");
			RefreshOneProp(ref _audioSamplingRates, callingObject, "AudioSamplingRates");
			RefreshOneProp(ref _audioChannels, callingObject, "AudioChannels");
			RefreshOneProp(ref _deinterlacingMethods, callingObject, "DeinterlacingMethods");

			ReportPropertyChanged("HardwareAccelerationIsSupported");

		}


		#endregion

		/// <summary>
		/// Updates the internal resolutions.
		/// </summary>
		/// <param name="resetXYvalues">
		///     if true, will reset the profile resolutions to what's supported. This is needed when
		///     a new master profile is introduced and we want to reset value for the new profile
		///     settings/constraints.
		/// </param>
		private void UpdateResolutions(bool resetXYvalues = false)
		{
			if (resetXYvalues)
			{
				CommonContracts.Resolution res = ResolutionHelper.GetResolutionValues(CurrentProfile, null);
				CurrentProfile.ResolutionX = res.Horizontal;
				CurrentProfile.ResolutionY = res.Vertical;

				ReportPropertyChanged("ResolutionX");
				ReportPropertyChanged("ResolutionY");
			}
		}

		/// <summary>
		/// Notifies the property changed, as well as updates properties that depend on other property settings.
		/// It updates custom settings state and updates resolutions.
		/// </summary>
		/// <param name="propertyName"></param>
		private void ReportPropertyChangedEx(string propertyName)
		{
			ProfileIsChanged = true;
			ReportPropertyChanged(propertyName);
		}

		/// <summary>
		/// Gets the aspect ratios.
		/// </summary>
		private Collection<AspectRatioExt> InitAspectRatios()
		{
			Collection<AspectRatioExt> _aspectRatios = new Collection<AspectRatioExt>();
			try
			{
				//Populate Viewer
				if (MasterProfile.AspectRatioID.SupportedIDs.Contains(AspectSelection.KeepOriginal))
				{
					_aspectRatios.Add(new AspectRatioExt(AspectSelection.KeepOriginal, "idsAR_KeepOriginal", "idsAR_KeepOriginal_Desc", "icon_ar_BestFit"));
				}
				if (MasterProfile.AspectRatioID.SupportedIDs.Contains(AspectSelection.FitAspectRatio))
				{
					_aspectRatios.Add(new AspectRatioExt(AspectSelection.FitAspectRatio, "idsAR_FitAspectRatio", "idsAR_FitAspectRatio_Desc", "icon_ar_LetterBox"));
				}
				if (MasterProfile.AspectRatioID.SupportedIDs.Contains(AspectSelection.Stretch))
				{
					_aspectRatios.Add(new AspectRatioExt(AspectSelection.Stretch, "idsAR_Stretch", "idsAR_Stretch_Desc", "icon_ar_Stretch"));
				}
			}
			catch (Exception ex)
			{
				System.Diagnostics.Debug.Print(ex.ToString());
			}
			ReportPropertyChanged("AspectRatioID");
			return _aspectRatios;
		}

		#region Reset the Profile
		/// <summary>
		/// Resets the current profile by copying the original profile into the current profile
		/// </summary>
		public ICommand ResetProfileCommand
		{
			get
			{
				if (_resetProfileCommand == null)
				{
					_resetProfileCommand = new RelayCommand((a) =>
					{
						string guid = CurrentProfile.GUID;
						string parentGuid = CurrentProfile.ParentGUID;
						CurrentProfile.CopyFrom(OriginalProfile);
						CurrentProfile.GUID = guid;
						CurrentProfile.ParentGUID = parentGuid;

						RefreshOneProp(ref _videoContainer, null, "VideoContainer");
						RefreshAllTheViews(null);
						ReportAllPropertiesChanged();
						ProfileIsChanged = false;
					});
				}
				return _resetProfileCommand;
			}
		}

		#endregion
		#endregion
		#region Private Fields

		private SupportedProfileOptions _currentPage;
		private string _editProfileCaption;

		private ListPropertyPresenter<ContainerFormats> _videoContainer;
		private ListPropertyPresenter<VideoEncoding> _videoFormats;
		private ListPropertyPresenter<EncodingPassValues> _encodingMethods;
		private ListPropertyPresenter<FrameRate> _frameRates;
		private Collection<AspectRatioExt> _aspectRatiosExt;
		private ListPropertyPresenter<Resolution> _videoResolutions;
		private ListPropertyPresenter<ResizingMethod> _resizingMethods;
		private ListPropertyPresenter<Deinterlacing> _deinterlacingMethods;
		private ListPropertyPresenter<AudioEncoding> _audioFormats;
		private ListPropertyPresenter<BitrateMode> _audioBitRateModes;
		private ListPropertyPresenter<AudioSamplingRate> _audioSamplingRates;
		private ListPropertyPresenter<AudioChannel> _audioChannels;
		private bool _profileIsChanged;

		/// <summary>
		/// Private backing field to hold the ResetProfile command
		/// </summary>
		private RelayCommand _resetProfileCommand;
		#endregion
	}
}
