// Where a disc ripping job puts its result: a DVD folder on a local drive, an ISO image or a burnt disc.
namespace Ellemex.Recode.CommonContracts.Encoding
{
    public enum TargetType
    {
        LocalDrive = 0,
        ISO,
        DISC,
        DVDVideoFolder,
        BluRay,
    }
}
