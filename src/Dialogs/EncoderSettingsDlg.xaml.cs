/*
 * Edits the encoder settings of the profile being edited through an EncoderSettingsVM built from
 * its EditProfileVM. OK lets that view model apply the settings and closes, while Cancel closes
 * through IsCancel without calling OnOK.
 */
#region Using
using Ellemex.Framework.UXLibrary.Controls;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Resources;
using Ellemex.Recode.ViewModels;
using Ellemex.Recode.Helper;
using System.Windows;
#endregion
namespace Ellemex.Recode.Dialogs
{
    public partial class EncoderSettingsDlg : ToolWindow
    {
        public EncoderSettingsVM EncoderSettingsVM { get; private set; }

        #region Constructors
        public EncoderSettingsDlg(EditProfileVM editProfileVM)
        {
            InitializeComponent();

            EncoderSettingsVM = new EncoderSettingsVM(editProfileVM);
            DataContext = EncoderSettingsVM;
        }
        #endregion
        #region Event Handlers
        private void OnOK(object sender, RoutedEventArgs e)
        {
            EncoderSettingsVM.OnOK();
            Close();
        }
        #endregion
    }
}
