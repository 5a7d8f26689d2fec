namespace Ellemex.Recode.Controls
{
    /// <summary>
    /// Z order relative to the current window.
    /// </summary>
    public enum ZOrder
    {
        BelowCurrentWindow = 0,
        AboveCurrentWindow = 1,
    }
}
