// Model of the "save profile as" dialog: the name of the new profile and the device it is stored for,
// chosen among the devices that can take the medium. OnOK accepts only a name no other profile has.
using System.Collections.ObjectModel;
using System.Linq;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Helper;
using Ellemex.Recode.JobManager;

namespace Ellemex.Recode.ViewModels
{
    public class ProfileSaveAsDialogVM : ViewModelBase
    {
        private string _profileName;
        private RecodeDevice _selectedDevice;

        /// <param name="newProfile">A profile made from the edited one (true) or an imported one (false);
        /// either way the name must be new.</param>
        public ProfileSaveAsDialogVM(string profileName, RecodeDevice selectedDevice, MediaSourceType mediaSourceType, bool newProfile)
        {
            Devices = JobStack.JobManager.SelectableDevices(mediaSourceType);
            _selectedDevice = Devices.FirstOrDefault(d => selectedDevice != null && d.GUID == selectedDevice.GUID)
                ?? selectedDevice ?? Devices.FirstOrDefault();
            _profileName = profileName;
        }

        public ObservableCollection<RecodeDevice> Devices { get; private set; }

        public string ProfileName
        {
            get { return _profileName; }
            set
            {
                _profileName = value;
                ReportPropertyChanged("ProfileName");
            }
        }

        public RecodeDevice SelectedDevice
        {
            get { return _selectedDevice; }
            set
            {
                _selectedDevice = value;
                ReportPropertyChanged("SelectedDevice");
            }
        }

        /// <summary>
        /// Checks the entry before the dialog closes; false keeps it open.
        /// </summary>
        public bool OnOK()
        {
            ProfileName = (ProfileName ?? string.Empty).Trim();
            if (SelectedDevice == null || ProfileName.Length == 0)
            {
                RecodeMessageBox.ShowLocalized("idsDlgMessageNotAllFieldsSet", "idsDlgCaptionError");
                return false;
            }
            if (!JobStack.JobManager.IsUniqueProfileName(ProfileName))
            {
                RecodeMessageBox.ShowLocalized("idsDlgMessageEnterUniqueProfileName", "idsDlgCaptionProfileAlreadyExists");
                return false;
            }
            return true;
        }
    }
}
