/*
 * Options pages in order, General at 0 through Disc at 5, each tagged with a localizable
 * description key.
 */
using Ellemex.Recode.CommonContracts;

namespace Ellemex.Recode.ViewModels
{
    public enum OptionsPage
    {
        [LocalizableDescription("idsGeneralOption")]
        General = 0,
        [LocalizableDescription("idsImportOption")]
        Import,
        [LocalizableDescription("idsOutputOption")]
        Output,
        [LocalizableDescription("idsDevicesOption")]
        DevicesAndProfiles,
        [LocalizableDescription("idsPerformanceOption")]
        Performance,
        /// <summary>
        /// The trailing comma after Disc is legal C# and adds no member.
        /// </summary>
        [LocalizableDescription("idsDiscOption")]
        Disc,
    }
}
