// The menus of a DVD in one language.
namespace Ellemex.Recode.CommonContracts
{
    public interface IDvdMenuLanguageUnit : IItem
    {
    }
}
