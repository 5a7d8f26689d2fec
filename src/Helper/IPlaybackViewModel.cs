/*
 * Gives a view model read-only access to its GenericPlaybackController.
 */
namespace Ellemex.Recode.Helper
{
    public interface IPlaybackViewModel
    {
        GenericPlaybackController Controller { get; }
    }
}
