/*
 * Picks a horizontal edge, Left or Right, or None for neither.
 */
namespace Ellemex.Recode.ViewModels
{
    public enum HorizontalEdge
    {
        None,
        Left,
        Right
    }
}
