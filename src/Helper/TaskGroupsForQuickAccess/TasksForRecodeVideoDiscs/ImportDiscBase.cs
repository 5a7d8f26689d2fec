/*
 * Imports from an optical drive: the task's command asks the user to pick a disc of its media type
 * and hands the chosen path to the home view model's import. Unlicensed tasks skip the dialog and
 * pass the limitation to the license helper.
 */
using System;
using System.Windows.Input;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Dialogs;
using Ellemex.License;
using Ellemex.Recode.Helper.GoogleAnalytics;

namespace Ellemex.Recode.Helper.TaskGroupsForQuickAccess.TasksForRecodeVideoDiscs
{
    public class ImportDiscBase : ImportTaskBaseWithLimitation
    {
        public ImportDiscBase(string id, string tooltipId, MediaSourceType mediaType,
            LicenseLimitationId limitationId, bool isLicensed = true)
            : base(id, tooltipId, limitationId, isLicensed)
        {
            MediaSourceType = mediaType;
        }

        private void StartImport(String[] paths)
        {
            Locator.Instance.HomeVM.ImportMedia(MediaSourceType, paths);
        }

        protected MediaSourceType MediaSourceType { get; set; }

        public override ICommand Command
        {
            get
            {
                // A new command object is made on every read of Command.
                return new RelayCommand(arg =>
                {
                    if (!IsLicensed)
                    {
                        LicenseHelper.ConsumeLicenseLimitation(LicenseLimitationId);
                    }
                    else
                    {
                        var selectDiscDlg = new SelectOpticalDiscDlg(MediaSourceType);
                        selectDiscDlg.ShowDialog();

                        // A null or empty result imports nothing. IsFromDiscStruct is cleared
                        // before importing, marking this as a drive import rather than a folder
                        // import for analytics.
                        if (!String.IsNullOrEmpty(selectDiscDlg.Result))
                        {
                            GAnalyticsStateManager.Instance.IsFromDiscStruct = false;
                            StartImport(new[] { selectDiscDlg.Result });
                        }
                    }
                });
            }
        }
    }
}
