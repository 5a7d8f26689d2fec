/*
 * CPU priority choices from High at 0 down to Low at 4, each with a localizable description key.
 */
using Ellemex.Recode.CommonContracts;

namespace Ellemex.Recode.ViewModels
{
    public enum CPUPriorityOption
    {
        [LocalizableDescription("idsHigh")]
        High = 0,
        [LocalizableDescription("idsAboveNormal")]
        AboveNormal,
        [LocalizableDescription("idsNormal")]
        Normal,
        [LocalizableDescription("idsBelowNormal")]
        BelowNormal,
        [LocalizableDescription("idsLow")]
        Low
    }
}
