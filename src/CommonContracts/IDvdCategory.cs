// A category of a DVD (main movies, menus, extras) holding titles.
namespace Ellemex.Recode.CommonContracts
{
    public interface IDvdCategory : ICompressableItem, IDirectoryDependency
    {
        DvdCategoryType Type { get; }
    }
}
