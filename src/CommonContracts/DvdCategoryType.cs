// Kind of a category node below a DVD media source.
namespace Ellemex.Recode.CommonContracts
{
    public enum DvdCategoryType
    {
        MainMovieCategory = 0,
        MenuCategory,
        ExtraCategory,
        DvdMenu,
    }
}
