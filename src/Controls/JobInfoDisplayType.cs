namespace Ellemex.Recode.Controls
{
    /// <summary>
    /// Kind of time information displayed for a job.
    /// </summary>
    public enum JobInfoDisplayType
    {
        First = 0,
        RemainingTime = 0,
        ElapsedTime = 1,
        Count = 2,
    }
}
