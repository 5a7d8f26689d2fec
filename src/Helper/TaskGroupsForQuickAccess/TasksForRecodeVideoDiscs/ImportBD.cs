/*
 * Blu-ray disc-drive import: the disc import base shows the drive selection dialog for BD media
 * under the Blu-ray disc limitation.
 */
using System.Windows;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Dialogs;
using Ellemex.Recode.Helper.TaskGroupsForQuickAccess.TasksForConvertMediaFiles;
using Ellemex.License;
using Ellemex.Recode.Helper.GoogleAnalytics;

namespace Ellemex.Recode.Helper.TaskGroupsForQuickAccess.TasksForRecodeVideoDiscs
{
    public class ImportBD : ImportDiscBase
    {
        public ImportBD(bool licensed)
            : base("idsImportBD", "idsImportBDTooltip", MediaSourceType.BD, LicenseLimitationId.RipDisc_ImportBRDisc, licensed)
        {
        }
    }
}
