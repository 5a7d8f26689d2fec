/*
 * Presents one recode device for selection, holding the device, its source type, icons, a
 * localized tooltip and a list of profile presenters built from the device's base profiles. The
 * constructor sets the device and source type before calling ResetProfiles, which reads both of
 * them. It then selects the first listed profile, or null if no profile passed the filter.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media.Imaging;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Helper;
using Ellemex.Recode.Helper.JobProcessing;
using Ellemex.Recode.JobManager;

namespace Ellemex.Recode.ViewModels
{
	public class DevicePresenter : NotifyPropertyBase
	{
		#region Fields

		private bool _isSelected;
		private RecodeDevice _device;
		private ObservableCollection<ProfilePresenter> _profiles;
		private ProfilePresenter _currentProfile;

		#endregion Fields

		#region Construction

		public DevicePresenter(RecodeDevice device, MediaSourceType mediaSourceType, BitmapImage iconLarge, BitmapImage iconSmall)
		{
			RecodeDevice = device;
			MediaSourceType = mediaSourceType;
			IconLarge = iconLarge;
			IconSmall = iconSmall;

            ResetProfiles();

			CurrentProfile = Profiles.FirstOrDefault();

            // The tooltip is localized text looked up from the DeviceTooltip_ prefix and the
            // device name.
            Tooltip = RecodeJobStack.GetLocalizedProfileOrDeviceName("DeviceTooltip_", device.Name);
		}

		#endregion Construction

		#region Properties

		public BitmapImage IconLarge { get; private set; }
		public BitmapImage IconSmall { get; private set; }
		public string Name
		{
			get
			{
				return RecodeDevice.Name;
			}
		}
		public string LocalizedName
		{
			get
			{
				return RecodeDevice.LocalizedName;
			}
		}

		public string GUID
		{
			get
			{
				return RecodeDevice.GUID;
			}
		}

		public string Tooltip { get; private set; }

		public bool IsSelected
		{
			get
			{
				return _isSelected;
			}
			set
			{
				if (_isSelected != value)
				{
					_isSelected = value;
					ReportPropertyChanged("IsSelected");
				}
			}
		}

		public MediaSourceType MediaSourceType { get; private set; }

		public RecodeDevice RecodeDevice
		{
			get
			{
				return _device;
			}
			private set
			{
				// Raises the change even when the same device is assigned again.
				_device = value;
				ReportPropertyChanged("RecodeDevice");
			}
		}

		public ObservableCollection<ProfilePresenter> Profiles
		{
			get
			{
				return _profiles;
			}
			private set
			{
				_profiles = value;
				ReportPropertyChanged("Profiles");
			}
		}

		public ProfilePresenter CurrentProfile
		{
			get
			{
				return _currentProfile;
			}
			set
			{
				// Assigning the same instance raises no change notification.
				if (value == _currentProfile)
				{
					return;
				}
				_currentProfile = value;
				ReportPropertyChanged("CurrentProfile");
			}
		}

		#endregion Properties


	    public void ResetProfiles()
	    {
            ObservableCollection<ProfilePresenter> profiles = new ObservableCollection<ProfilePresenter>();

            // A base profile is listed only when it has a master profile, that master profile is
            // supported for this MediaSourceType, and the resulting presenter is visible.
            foreach (RecodeBaseProfile baseProfile in _device.BaseProfiles)
            {
                RecodeBaseProfile masterProfile = RecodeJobManager.GetMasterProfile(baseProfile);
                if (masterProfile != null && DeviceHelper.IsSupportedProfile(masterProfile, MediaSourceType))
                {
                    ProfilePresenter profilePresenter = new ProfilePresenter(baseProfile, masterProfile, false);
                    if (profilePresenter != null && profilePresenter.IsVisible)
                    {
                        profiles.Add(profilePresenter);
                    }
                }
            }

            // A new collection replaces the old one and raises a change for Profiles, rather than
            // editing the existing collection in place. CurrentProfile is left as it was.
            Profiles = profiles;
	    }
	}
}
