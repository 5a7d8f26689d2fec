/*
 * Burn speed choices: Maximum at 0, then SafeMode and Minimum, with localizable keys.
 */
using Ellemex.Recode.CommonContracts;

namespace Ellemex.Recode.ViewModels
{
    public enum BurnSpeed
    {
        [LocalizableDescription("idsBurnSpeedMax")]
        Maximum = 0,
        [LocalizableDescription("idsBurnSpeedSafeMode")]
        SafeMode,
        [LocalizableDescription("idsBurnSpeedMin")]
        Minimum
    }
}
