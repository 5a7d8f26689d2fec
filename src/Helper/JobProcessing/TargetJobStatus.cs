namespace Ellemex.Recode.Helper.JobProcessing
{
}
