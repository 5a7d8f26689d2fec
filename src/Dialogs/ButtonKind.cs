namespace Ellemex.Recode.Dialogs
{
    /// <summary>
    /// Kind of dialog button.
    /// </summary>
    public enum ButtonKind
    {
        Abort = 0,
        Cancel = 1,
    }
}
