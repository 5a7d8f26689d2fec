// Which part of a DVD gets the quality when it is shrunk.
namespace Ellemex.Recode.CommonContracts
{
    public enum QualityDistribution
    {
        Unknown = 0,
        MainMovie,
        ExtraMenus,
        ExactSize,
    }
}
