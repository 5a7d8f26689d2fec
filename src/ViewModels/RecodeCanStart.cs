/*
 * Three answers about starting: Yes, No, or Cancel, kept distinct from No.
 */
using System.Diagnostics.CodeAnalysis;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.JobManager;
using Ellemex.Recode.Helper.Tracers;

namespace Ellemex.Recode.ViewModels
{
    public enum RecodeCanStart
    {
        Yes,
        No,
        Cancel
    }
}
