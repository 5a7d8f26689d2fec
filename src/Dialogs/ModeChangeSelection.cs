namespace Ellemex.Recode.Dialogs
{
    /// <summary>
    /// User choice when the mode changes.
    /// </summary>
    public enum ModeChangeSelection
    {
        SwitchToMainMovie = 0,
        ReselectMenues = 1,
        ContinueAsItIs = 2,
        Cancel = 3,
    }
}
