/*
 * Hosts the profile editor for one profile and device, with its state kept in an EditProfileVM
 * that serves as DataContext. OK applies the edits to the current profile after a confirmation.
 * Save writes the edits and then the profile store. Save As first checks the license and asks for
 * a name, then creates a new profile through the job manager, exposes it through CreatedProfile
 * and DeviceForCreatedProfile, and closes. ProfileIsChanged is cleared on load and after each
 * save; OK uses it to decide whether there is anything to confirm.
 */
#region Using
using Ellemex.Framework.UXLibrary.Controls;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.CommonContracts.Encoding;
using Ellemex.Recode.CommonContracts.Presets;
using Ellemex.Recode.CommonContracts.Presets.Audio;
using Ellemex.Recode.CommonContracts.Presets.Video;
using Ellemex.Recode.ViewModels;
using Ellemex.Recode.Helper;
using Ellemex.Recode.JobManager;
using System.Windows;
using System.Windows.Input;
using Ellemex.Recode.Resources;
using System.Windows.Controls.Primitives;
using Ellemex.License;
using System.Windows.Controls;
#endregion
namespace Ellemex.Recode.Dialogs
{
    public partial class EditProfileDlg : ToolWindow
    {
        /// <summary>
        /// Null when the constructor got no profile or encoder, which is why the handlers check it.
        /// </summary>
        EditProfileVM _editProfileViewModel;
        RecodeJobManager _jobManager;

        RecodeDevice _device;
        MediaSourceType _mediaSourceType;

        /// <summary>
        /// Set only by Save As when a new profile was created; otherwise it stays null, so callers
        /// can tell whether one exists.
        /// </summary>
        public RecodeBaseProfile CreatedProfile { get; private set; }
        public RecodeDevice DeviceForCreatedProfile { get; private set; }

        #region Constructors
        /// <summary>
        /// EditProfileDialog cosntructor
        /// </summary>
        /// <param name="currentProfile">current profile to be edited</param>
        /// <param name="device">device Name</param>
        public EditProfileDlg(RecodeBaseProfile currentProfile, RecodeDevice device, IEncoder encoder, MediaSourceType mediaSourceType, IMediaSource mediaSource = null, bool editExistingProfile = true)
        {
            // close stream selection dialog, if it is open
            StreamSelectionVM.CloseStreamSelectionDlg();

            InitializeComponent();

            Owner = Application.Current.MainWindow;
            _mediaSourceType = mediaSourceType;

            // Without a profile or an encoder the window closes at once, and no view model or
            // handlers are set up.
            if (currentProfile == null || encoder == null)
            {
                Close();
                return;
            }

            // create EditProfileViewModel in there, needs media
            _editProfileViewModel = new EditProfileVM(currentProfile, encoder, mediaSource, editExistingProfile);

            // Taken from the view model's job stack; Save As uses it to create new profiles.
            _jobManager = _editProfileViewModel.JobStack.JobManager;

            _device = device;

            DataContext = _editProfileViewModel;

            Loaded +=new RoutedEventHandler(self_Loaded);
            Unloaded +=new RoutedEventHandler(self_Unloaded);

        }
        #endregion
        void self_Loaded(object sender, RoutedEventArgs e)
        {
            if (_editProfileViewModel != null)
            {
                // Reset after loading so that OK only sees edits made once the window is shown.
                _editProfileViewModel.ProfileIsChanged = false;
            }
        }

        void self_Unloaded(object sender, RoutedEventArgs e)
        {
            Loaded -= new RoutedEventHandler(self_Loaded);
            Unloaded -= new RoutedEventHandler(self_Unloaded);

            // Clearing DataContext detaches the bindings before the view model's OnUnloaded runs.
            DataContext = null;
            if (_editProfileViewModel != null)
            {
                _editProfileViewModel.OnUnloaded();
            }
        }

        #region Event Handlers
        private void OnOK(object sender, RoutedEventArgs e)
        {
            // Find if profile has been modified
            if (_editProfileViewModel.ProfileIsChanged)
            {
                // Test whether the user has really changed anything compared to the original profile
                if (!_editProfileViewModel.CurrentProfile.IsEqualTo(_editProfileViewModel.OriginalProfile))
                {
                    // Whether ParentGUID is empty decides which of two message keys appears in
                    // either prompt.
                    bool isCustomProfile = string.IsNullOrEmpty(_editProfileViewModel.CurrentProfile.ParentGUID);
                    // Without a license for saving profiles the user gets an OK/Cancel prompt,
                    // with one a Yes/No prompt. The warning flag is passed by ref so the prompt
                    // can update the stored setting. Cancel or No returns and leaves the window
                    // open.
                    if (_editProfileViewModel.IsSaveProfilesLicensed == RecodeLimitationState.NotLicensed)
                    {
                        if (!RecodeMessageBox.ShowOkCancelWithCheckbox(StringLoader.Load(isCustomProfile ? "idsEditProfileOK" : "idsEditCustomProfileOK"), StringLoader.Load("idsEditProfileChangedDlgTitle"), ref Locator.Options.Warnings.QuietApplyProfileChange))
                        {
                            return;
                        }
                    }
                    else if (!RecodeMessageBox.ShowYesNo(StringLoader.Load(isCustomProfile ? "idsEditProfileSaveToInsteadOK" : "idsEditCustomProfileSaveToInsteadOK"), StringLoader.Load("idsEditProfileChangedDlgTitle"), ref Locator.Options.Warnings.QuietApplyProfileChange))
                    {
                        return;
                    }
                }
                if (_editProfileViewModel != null)
                {
                    // Applied with false, while Save passes true. This also runs when the flag was
                    // set but the profile compares equal to the original.
                    _editProfileViewModel.UpdateProfile(false);
                }
            }
            // store data inside current profile
            Close();
        }

        private void OnSave(object sender, RoutedEventArgs e)
        {
            if (_editProfileViewModel != null)
            {
                // Updates with true and then saves all profiles. The window stays open and the
                // flag is cleared, so a later OK asks nothing.
                _editProfileViewModel.UpdateProfile(true);

                _editProfileViewModel.SaveProfilesToXml();
            }
            _editProfileViewModel.ProfileIsChanged = false;
        }

        private void OnSaveAs(object sender, RoutedEventArgs e)
        {
            // Consumes the license limitation first; if that fails, nothing changes.
            if (!LicenseHelper.ConsumeLicenseLimitation(LicenseLimitationId.SaveCustomProfiles))
            {
                return;
            }

            // Name and device are copied into locals because EnterProfileName takes them by ref;
            // cancelling the prompt returns before any field changes.
            RecodeDevice tmpDevice = _device;
            string tmpName = _editProfileViewModel.CurrentProfile.ProfileName;

            if (!DeviceHelper.EnterProfileName(_mediaSourceType, ref tmpName, ref tmpDevice, true))
            {
                return;
            }

            RecodeBaseProfile profile = _jobManager.GetNewProfile(tmpName, _editProfileViewModel.CurrentProfile, tmpDevice);

            if (profile != null)
            {
                CreatedProfile = profile;
                DeviceForCreatedProfile = tmpDevice;
                // Copying the new profile into OriginalProfile makes later comparisons treat the
                // saved state as unchanged.
                _editProfileViewModel.OriginalProfile.CopyFrom(CreatedProfile, true, false);
            }
            else
            {
                return;
            }
            _editProfileViewModel.SaveProfilesToXml();
            _editProfileViewModel.ProfileIsChanged = false;

            _editProfileViewModel.EditProfileCaption = tmpName;
            // update job presenter a new profile selection 
            Locator.Instance.MasterVM.RefreshJobPresenter();

            // Switches the view model to the new profile before the window closes.
            _editProfileViewModel.UpdateCurrentProfile(profile, true);

            Close();
        }

        private void OnShowItemMenusOnAlt(object sender, KeyEventArgs e)
        {
            // While Alt is held, WPF reports Key.System, so the real key is read from SystemKey;
            // releasing left Alt opens the save menu.
            if (e.SystemKey == Key.LeftAlt)
            {
                OnShowItemMenus(sender, e);
            }
        }

        private void OnShowItemMenus(object sender, RoutedEventArgs e)
        {
            // Placing the menu at the bottom of the button opens it below the button rather than
            // at the mouse. This serves both the Alt key and presses on the Grid inside the
            // button.
            btnSaveExt.ContextMenu.IsEnabled = true;
            btnSaveExt.ContextMenu.PlacementTarget = btnSaveExt;
            btnSaveExt.ContextMenu.Placement = PlacementMode.Bottom;
            btnSaveExt.ContextMenu.IsOpen = true;
        }
        #endregion
    }
}
