/*
 * Helps pick a target device and profile name. A modal dialog gathers both, and extension methods
 * narrow the job manager's devices to those whose base profiles accept a given media source type.
 * Another extension maps a container format to a file extension.
 */
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Dialogs;
using Ellemex.Recode.JobManager;
using System.Collections.ObjectModel;
using System.Linq;
using Ellemex.Recode.ViewModels;



namespace Ellemex.Recode.Helper
{
	public static class DeviceHelper
	{
		/// <summary>
		/// Returns true only when the dialog was not cancelled and a non-empty name was entered.
		/// The ref arguments take the dialog's values even when the name then turns out empty and
		/// false is returned.
		/// </summary>
		public static bool EnterProfileName(MediaSourceType mediaSourceType, ref string profileName, ref RecodeDevice selectedDevice, bool newProfile)
		{
			var profileSaveAsDialogVM = new ProfileSaveAsDialogVM(profileName, selectedDevice, mediaSourceType, newProfile);
			var saveAsProfileDlg = new SaveAsProfileDlg(profileSaveAsDialogVM);
			saveAsProfileDlg.ShowDialog();
			if (saveAsProfileDlg.IsCancel)
				return false;

			selectedDevice = profileSaveAsDialogVM.SelectedDevice;
			profileName = profileSaveAsDialogVM.ProfileName;

			if (string.IsNullOrEmpty(profileName))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Gets all devices that can handle the given MediaSourceType.
		/// </summary>
		public static ObservableCollection<RecodeDevice> SelectableDevices(this RecodeJobManager jobManager, MediaSourceType type, bool checkIfThereAreProfiles = true)
		{
			return GetSupportedDevices(jobManager, type, checkIfThereAreProfiles);
		}

		/// <summary>
		/// A null job manager yields an empty collection. With the check on, a device is added
		/// once, at the first base profile that supports the media source. With the check off,
		/// every device is added regardless of its profiles.
		/// </summary>
		public static ObservableCollection<RecodeDevice> GetSupportedDevices(this RecodeJobManager jobManager, MediaSourceType mediaSource, bool checkIfThereAreProfiles = true)
		{
			var supported = new ObservableCollection<RecodeDevice>();
			if (jobManager != null)
			{
				foreach (var device in jobManager.AllDevices)
				{
					if (!checkIfThereAreProfiles)
						supported.Add(device);
					else
					{
						foreach (var baseProfile in device.BaseProfiles)
						{
							if (baseProfile.IsSupportedProfile(mediaSource))
							{
								supported.Add(device);
								break;
							}
						}
					}
				}
			}
			return supported;
		}

		/// <summary>
		/// Checks if the given profile can handle the given media type.
		/// </summary>
		public static bool IsSupportedProfile(this RecodeBaseProfile profile, MediaSourceType mediaSource)
		{
			// the profile does not have a definition of supported media types
			// => all media types are supported
			return !profile.SupportedMediaTypes.Any()
				// otherwise, supported media types have to be given
				|| profile.SupportedMediaTypes.Contains(mediaSource);
		}

		/// <summary>
		/// Unknown maps to an empty string, and _3GP to "3gp" so the enum name's leading underscore
		/// is dropped. Every other member uses its own lower-cased name.
		/// </summary>
		public static string Ext(this CommonContracts.Encoding.ContainerFormats container)
		{
			switch (container)
			{
				case CommonContracts.Encoding.ContainerFormats.Unknown:
					return string.Empty;
				case CommonContracts.Encoding.ContainerFormats._3GP:
					return "3gp";
				default:
					return container.ToString().ToLower();
			}
		}
	}
}
