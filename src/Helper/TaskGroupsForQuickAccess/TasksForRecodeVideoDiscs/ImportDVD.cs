/*
 * DVD disc-drive import: reuses the disc import base with DVD media and the DVD limitation, so its
 * command shows the drive dialog.
 */
using System.Windows;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Dialogs;
using Ellemex.Recode.Helper.TaskGroupsForQuickAccess.TasksForConvertMediaFiles;
using Ellemex.License;

namespace Ellemex.Recode.Helper.TaskGroupsForQuickAccess.TasksForRecodeVideoDiscs
{
    public class ImportDVD : ImportDiscBase
    {
        public ImportDVD(bool licensed)
            : base("idsImportDVD", "idsImportDVDTooltip", MediaSourceType.DVD, LicenseLimitationId.RipDisc_ImportDVD, licensed)
        {
        }
    }
}
