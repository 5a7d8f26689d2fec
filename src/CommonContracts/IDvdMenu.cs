// A menu of a DVD.
namespace Ellemex.Recode.CommonContracts
{
    public interface IDvdMenu : IDvdTitle
    {
    }
}
