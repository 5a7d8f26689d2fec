/*
 * Edits advanced encoder settings on a private copy of the parent EditProfileVM's current profile.
 * The constructor copies the profile, builds the tab list, and creates one presenter per setting.
 * Most presenters tie a master-profile value, the working-copy value and the encoder's capability
 * together. Any presenter change sets ProfileIsChanged. Only OnOK writes the copy back into the
 * parent and marks the parent changed, so closing without it leaves the parent untouched.
 * MasterProfile, Encoder and IsEllemexDigital are read through the parent on every access.
 */
using System.Collections.ObjectModel;
using Ellemex.Recode.CommonContracts.Encoding;
using Ellemex.Recode.Helper;
using Ellemex.Recode.JobManager;
using Ellemex.Recode.ViewModels.Commands;

namespace Ellemex.Recode.ViewModels
{
	public class EncoderSettingsVM : ViewModelBase
	{
		public EditProfileVM EditProfileVM
		{
			get;
			private set;
		}

		public EncoderSettingsVM(EditProfileVM editProfileVM)
		{
			EditProfileVM = editProfileVM;
			// Copying into a fresh profile keeps edits away from the parent's profile until OnOK
			// copies them back.
			CurrentProfile = new RecodeBaseProfile();
			CurrentProfile.CopyFrom(EditProfileVM.CurrentProfile, true, false);

			AllTabs = new Collection<EncoderSettingsTabs>();
			AllTabs.Add(EncoderSettingsTabs.GeneralSettings);
			// The EncoderTools tab is added only when the parent reports IsEllemexDigital, and
			// GeneralSettings is always first.
			if(IsEllemexDigital)
				AllTabs.Add(EncoderSettingsTabs.EncoderTools);

			// EncodingPrecisionSetting is built with CreateSimple and, unlike the other list
			// settings, gets no master-profile value.
			EncodingPrecisionSetting = ListPropertyPresenter<double?>.CreateSimple(
				CurrentProfile.EncodingPrecisionID, 
				ViewFactory.EncoderDependantDoubleList(Encoder.Video.Quality, 0, 10, 2), OnValueChangedBasic);

			CabacSettings = new BoolPropertyPresenter(MasterProfile.Cabac, CurrentProfile.Cabac, Encoder.Video.Cabac, OnValueChangedBasic);
			MaxReferenceFramesSettings = ListPropertyPresenter<int?>.Create(
				MasterProfile.MaxReferenceFrames,
				CurrentProfile.MaxReferenceFrames,
				Encoder.Video.MaxReferenceFrames, OnValueChangedBasic);
			UMotionVectorsSettings = new BoolPropertyPresenter(MasterProfile.UMotionVectors, CurrentProfile.UMotionVectors, Encoder.Video.UMotionVectors, OnValueChangedBasic);
			DeblockingStrengthSettings = ListPropertyPresenter<int?>.Create(
				MasterProfile.DeblockingStrength, 
				CurrentProfile.DeblockingStrength,
				Encoder.Video.DeblockingStrength, OnValueChangedBasic);
			DeblockingSettings = new BoolPropertyPresenter(MasterProfile.Deblocking, CurrentProfile.Deblocking, Encoder.Video.Deblocking, OnValueChangedBasic);
			FourMotionVectorsPMSettings = new BoolPropertyPresenter(MasterProfile.FourMotionVectorsPM, CurrentProfile.FourMotionVectorsPM, Encoder.Video.FourMotionVectorsPM, OnValueChangedBasic);
			BidirectPredictionSettings = new BoolPropertyPresenter(MasterProfile.BidirectPrediction, CurrentProfile.BidirectPrediction, Encoder.Video.BidirectPrediction, OnValueChangedBasic);
			MaxConsBFramesSettings = ListPropertyPresenter<int?>.Create(
				MasterProfile.MaxConsBFrames, 
				CurrentProfile.MaxConsBFrames,
				Encoder.Video.MaxConsBFrames, OnValueChangedBasic);
			WPredictionSettings = new BoolPropertyPresenter(MasterProfile.WPrediction, CurrentProfile.WPrediction, Encoder.Video.WPrediction, OnValueChangedBasic);
			QuaterPixelPrecisionSettings = new BoolPropertyPresenter(MasterProfile.QuaterPixelPrecision, CurrentProfile.QuaterPixelPrecision, Encoder.Video.QuaterPixelPrecision, OnValueChangedBasic);
			GMotionCompensationSettings = new BoolPropertyPresenter(MasterProfile.GMotionCompensation, CurrentProfile.GMotionCompensation, Encoder.Video.GMotionCompensation, OnValueChangedBasic);
			Transform8x8Settings = new BoolPropertyPresenter(MasterProfile.Transform8x8, CurrentProfile.Transform8x8, Encoder.Video.Transform8x8, OnValueChangedBasic);
			PictureLevelSettings = new BoolPropertyPresenter(MasterProfile.PictureLevel, CurrentProfile.PictureLevel, Encoder.Video.PictureLevel, OnValueChangedBasic);
			MacroblockLevelSettings = new BoolPropertyPresenter(MasterProfile.MacroblockLevel, CurrentProfile.MacroblockLevel, Encoder.Video.MacroblockLevel, OnValueChangedBasic);

			// The key-frame interval is a free-text integer presenter with no master-profile
			// value. IsMaxKeyframeIntervaAutomatic writes to it.
			MaxKeyframeIntervalSettings = new TextIntPropertyPresenter(CurrentProfile.MaxKeyframeInterval, Encoder.Video.MaxKeyframeInterval, OnValueChangedBasic);
		}

		/// <summary>
		/// Generic, so the same handler serves bool, list and text presenters. It ignores which
		/// presenter fired and only raises the dirty flag.
		/// </summary>
		void OnValueChangedBasic<T>(ProfilePropertyPresenterBase<T> profilePresenter)
		{
			ProfileIsChanged = true;
		}

		/// <summary>
		/// Copies the working profile into the parent's CurrentProfile and flags the parent as
		/// changed, even when nothing was edited here.
		/// </summary>
		public void OnOK()
		{
			EditProfileVM.CurrentProfile.CopyFrom(CurrentProfile, true, false);
			EditProfileVM.ProfileIsChanged = true;
		}

		/// <summary>
		/// Not cached, so it always reflects the parent's current value.
		/// </summary>
		public bool IsEllemexDigital
		{
			get
			{
				return EditProfileVM.IsEllemexDigital;
			}
		}

		public RecodeBaseProfile MasterProfile
		{
			get
			{
				return EditProfileVM.MasterProfile;
			}
		}

		public RecodeBaseProfile CurrentProfile
		{
			get;
			private set;
		}

		public IEncoder Encoder
		{
			get
			{
				return EditProfileVM.Encoder;
			}
		}

		#region EditedOptionsProperties

		bool _profileIsChanged;
		/// <summary>
		/// The setter raises the change notification even when the value is unchanged.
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
			}
		}
		#endregion EditedOptionsProperties


		#region Pages

		public Collection<EncoderSettingsTabs> AllTabs
		{
			get;
			set;
		}

		EncoderSettingsTabs _currentTab;
		public EncoderSettingsTabs CurrentTab
		{
			get
			{
				return _currentTab;
			}

			set
			{
				_currentTab = value;
				ReportPropertyChanged("CurrentTab");
			}
		}
		#endregion Pages

		#region Advanced

		/// <summary>
		/// Automatic means the working profile's MaxKeyframeInterval ID is null or 0. The setter
		/// acts only when the state actually changes. It writes "0" or "149" through
		/// MaxKeyframeIntervalSettings rather than into the profile, so the getter follows only
		/// through the presenter's write to CurrentProfile.MaxKeyframeInterval. For example, with
		/// ID null, setting false writes "149", and the getter then reads a nonzero ID.
		/// </summary>
		public bool IsMaxKeyframeIntervaAutomatic
		{
			get
			{
				return CurrentProfile.MaxKeyframeInterval.ID == null || CurrentProfile.MaxKeyframeInterval.ID == 0;
			}

			set
			{
				if(IsMaxKeyframeIntervaAutomatic != value)
				{
					MaxKeyframeIntervalSettings.Value = value ? "0" : "149";
					ReportPropertyChanged("IsMaxKeyframeIntervaAutomatic");
				}
			}
		}

		public ListPropertyPresenter<double?> EncodingPrecisionSetting { get; private set; }
		public ListPropertyPresenter<int?> MaxReferenceFramesSettings { get; private set; }
		public ListPropertyPresenter<int?> DeblockingStrengthSettings { get; private set; }
		public ListPropertyPresenter<int?> MaxConsBFramesSettings { get; private set; }
		public TextIntPropertyPresenter MaxKeyframeIntervalSettings { get; private set; }

		public BoolPropertyPresenter CabacSettings { get; private set; }
		public BoolPropertyPresenter UMotionVectorsSettings { get; private set; }
		public BoolPropertyPresenter DeblockingSettings { get; private set; }
		public BoolPropertyPresenter FourMotionVectorsPMSettings { get; private set; }
		public BoolPropertyPresenter BidirectPredictionSettings { get; private set; }
		public BoolPropertyPresenter WPredictionSettings { get; private set; }
		public BoolPropertyPresenter QuaterPixelPrecisionSettings { get; private set; }
		public BoolPropertyPresenter GMotionCompensationSettings { get; private set; }
		public BoolPropertyPresenter Transform8x8Settings { get; private set; }
		public BoolPropertyPresenter PictureLevelSettings { get; private set; }
		public BoolPropertyPresenter MacroblockLevelSettings { get; private set; }
		#endregion Advanced
	}
}
