/*
 * Audio preview output choices, numbered 0 to 2, each tagged with a localizable description key.
 */
using Ellemex.Recode.CommonContracts;

namespace Ellemex.Recode.ViewModels
{
    public enum AudioPreview
    {
        [LocalizableDescription("idsUseWindowsAudioSettings")]
        Use_Windows_Audio_Settings = 0,
        [LocalizableDescription("idsUseStereo")]
        Use_Stereo,
        [LocalizableDescription("idsUseSPDIFHDMI")]
        Use_S_PDIF_HDMI
    }
}
