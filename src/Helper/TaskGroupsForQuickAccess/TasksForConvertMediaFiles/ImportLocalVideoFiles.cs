/*
 * Home task for importing local video files: when licensed, its command runs the video import
 * helper with the Replace adding strategy; otherwise it passes the media-files limitation to the
 * license helper.
 */
using System.Windows.Input;
using Ellemex.Recode.CommonContracts;
using Ellemex.License;
using Ellemex.Recode.Helper.GoogleAnalytics;

namespace Ellemex.Recode.Helper.TaskGroupsForQuickAccess.TasksForConvertMediaFiles
{
    public class ImportLocalVideoFiles : ImportTaskBaseWithLimitation
    {
        public ImportLocalVideoFiles(bool licensed) : base("idsImportLocalVideoFiles",
            "idsImportLocalVideoTooltip", Ellemex.License.LicenseLimitationId.ConvertMediaFiles, licensed)
        {
        }
        public override ICommand Command
        {
            get
            {
                // A fresh command is built on each read, and IsLicensed is checked when the
                // command runs.
                return new RelayCommand(arg =>
                {
                    if (!IsLicensed)
                    {
                        LicenseHelper.ConsumeLicenseLimitation(LicenseLimitationId);
                    }
                    else
                    {
                        ImportHelper.ImportVideo(AddingStrategy.Replace);
                    }
                });
            }
        }
    }
}
