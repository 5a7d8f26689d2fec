// A DVD media source with its categories of titles.
namespace Ellemex.Recode.CommonContracts
{
    public interface IDvdMediaSource : IMediaSource
    {
        IDvdCategory MainMovies { get; }

        IDvdCategory Menus { get; }

        IDvdCategory Extras { get; }
    }
}
