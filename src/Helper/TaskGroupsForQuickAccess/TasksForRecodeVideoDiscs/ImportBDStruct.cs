/*
 * Blu-ray folder import whose folder picker opens at the BD options' last import folder and saves
 * each chosen folder back there, so the next pick starts from it.
 */
namespace Ellemex.Recode.Helper.TaskGroupsForQuickAccess.TasksForRecodeVideoDiscs
{
    public class ImportBDStruct : ImportPathBase
    {
        public ImportBDStruct(bool licensed) :
            base("idsImportBDStructure", "idsImportBDStructureTooltip",
            CommonContracts.MediaSourceType.BD, License.LicenseLimitationId.RipDisc_ImportBRDisc, licensed)
        {
        }

        public override string LastImportFolder
        {
            get
            {
                return Locator.Options.BD.LastImportFolder;
            }
            protected set
            {
                Locator.Options.BD.LastImportFolder = value;
            }
        }
    }
}
