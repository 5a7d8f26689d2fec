/*
 * Audio format choices, All first, each tagged with a localizable description key.
 */
using Ellemex.Recode.CommonContracts;

namespace Ellemex.Recode.ViewModels
{
    public enum AudioFormat
    {
        [LocalizableDescription("idsAll")]
        All,
        [LocalizableDescription("idsAC3")]
        AC3,
        [LocalizableDescription("idsMPEG2")]
        MPEG2,
        [LocalizableDescription("idsLinearPCM")]
        LinearPCM
    }
}
