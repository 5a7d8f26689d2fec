using Ellemex.Recode.CommonContracts;

namespace Ellemex.Recode.ViewModels
{
    /// <summary>
    /// Enumeration that represents StackByTabGroups in Encode Settings Page.
    /// </summary>
    public enum EncoderSettingsTabs
    {
        /// <summary>
        /// General Encoder Settings
        /// </summary>
        [LocalizableDescription("idsGeneralEncoderSettings")]
        GeneralSettings = 0,
        /// <summary>
        /// Another tab
        /// </summary>
        [LocalizableDescription("idsEncoderTools")]
        EncoderTools
    }
}
