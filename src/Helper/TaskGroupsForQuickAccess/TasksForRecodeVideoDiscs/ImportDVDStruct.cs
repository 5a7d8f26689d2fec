/*
 * DVD folder import whose folder picker starts at the disc-ripping options' last import folder and
 * writes each chosen folder back to it.
 */
namespace Ellemex.Recode.Helper.TaskGroupsForQuickAccess.TasksForRecodeVideoDiscs
{
    public class ImportDVDStruct : ImportPathBase
    {
        public ImportDVDStruct(bool licensed) :
            base("idsImportDVDStructure", "idsImportDVDStructureTooltip",
            CommonContracts.MediaSourceType.DVD, License.LicenseLimitationId.RipDisc_ImportDVD, licensed)
        {
        }

        public override string LastImportFolder
        {
            get
            {
                return Locator.Options.DiscRipping.LastImportFolder;
            }
            protected set
            {
                Locator.Options.DiscRipping.LastImportFolder = value;
            }
        }
    }
}
