namespace Ellemex.Recode.Controls
{
    /// <summary>
    /// Compass direction of an anchored element.
    /// </summary>
    public enum AnchoredPoint
    {
        Northwest = 0,
        North = 1,
        Northeast = 2,
        West = 3,
        Center = 4,
        East = 5,
        Southwest = 6,
        South = 7,
        Southeast = 8,
    }
}
