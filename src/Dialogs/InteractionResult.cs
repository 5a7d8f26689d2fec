namespace Ellemex.Recode.Dialogs
{
    /// <summary>
    /// Result of a user interaction dialog.
    /// </summary>
    public enum InteractionResult
    {
        Browse = 0,
        Pause = 1,
        Cancel = 2,
        OK = 3,
        cancel = 4,
    }
}
