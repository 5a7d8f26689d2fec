/*
 * Picks a vertical edge, Top or Bottom, or None for neither.
 */
namespace Ellemex.Recode.ViewModels
{
    public enum VerticalEdge
    {
        None,
        Top,
        Bottom
    }
}
