/*
 * Home task for importing online video: a licensed run opens the online-import dialog, records
 * each selected file for analytics and imports the files as Online sources marked as started from
 * the web. Unlicensed runs go to the license helper for the web-video limitation.
 */
using System.Windows.Input;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Dialogs;
using Ellemex.Recode.ViewModels;
using Ellemex.License;
using Ellemex.Recode.Helper.GoogleAnalytics;

namespace Ellemex.Recode.Helper.TaskGroupsForQuickAccess.TasksForConvertMediaFiles
{
    public class ImportFilesFromWeb : ImportTaskBaseWithLimitation
    {
        public ImportFilesFromWeb(bool licensed)
            : base("idsImportOnlineVideo", "idsImportOnlineVideoTooltip", Ellemex.License.LicenseLimitationId.ImportWebVideo, licensed)
        {
        }

        public override ICommand Command
        {
            get
            {
                return new RelayCommand(arg =>
                {
                    if (!IsLicensed)
                    {
                        LicenseHelper.ConsumeLicenseLimitation(LicenseLimitationId);
                    }
                    else
                    {
                        var vm = new ImportOnlineMediaVM();
                        var dlg = new ImportOnlineVideoDlg(vm);
                        // ShowDialog returns a nullable bool, so only an explicit true counts as
                        // confirmed, and a confirmed dialog with no files selected imports
                        // nothing.
                        if (dlg.ShowDialog() == true && vm.SelectedFiles.Count > 0)
                        {
                            //Save each file path to the file of google analytic
                            foreach (var path in vm.SelectedFiles)
                            {
                                GAnalyticsStateManager.Instance.ListManagerForOnlineFile.AddFilePath(path);
                            }
                            // The whole selection is passed in a single import call.
                            Locator.Instance.HomeVM.ImportMedia(MediaSourceType.Online, vm.SelectedFiles.ToArray(), isStartFromWeb: true);
                        }

                    }
                });
            }
        }
    }
}
