/*
 * Adds a license limitation to the shared import-task base: each task keeps the limitation it is
 * tied to and shows an upgrade badge as its icon while that limitation applies.
 */
using System.Windows.Media;
using Ellemex.Recode.Helper.TaskGroupsForQuickAccess.TasksForConvertMediaFiles;
using Ellemex.Recode.CommonContracts;
using Ellemex.License;

namespace Ellemex.Recode.Helper.TaskGroupsForQuickAccess
{
    public abstract class ImportTaskBaseWithLimitation : ImportTaskBase
    {
        public ImportTaskBaseWithLimitation(string id, string tooltipId,
            LicenseLimitationId limitationId, bool isLicensed = true)
            : base(id, isLicensed, tooltipId)
        {
            LicenseLimitationId = limitationId;
        }

        public LicenseLimitationId LicenseLimitationId { get; private set; }

        public override ImageSource Icon
        {
            get
            {
                ImageSource result = null;
                // Checked on every read, so the badge follows license changes; any other state
                // returns null and leaves the task without an icon.
                if (LicenseHelper.CheckLimitationState(LicenseLimitationId, true) == RecodeLimitationState.LimitationWillApply)
                {
                    result = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("pack://application:,,,/RecodeCore;component/Resources/Icons/icon_Upgrade_16.png"));
                }
                return result;
            }
        }
    }
}
