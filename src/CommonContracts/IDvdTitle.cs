// A title of a DVD.
namespace Ellemex.Recode.CommonContracts
{
    public interface IDvdTitle : IItem
    {
    }
}
