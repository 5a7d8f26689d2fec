/*
 * Crop selection colors, Black or White, with localizable description keys.
 */
using Ellemex.Recode.CommonContracts;

namespace Ellemex.Recode.ViewModels
{
    public enum CropSelectionColor
    {
        [LocalizableDescription("idsBlack")]
        Black,
        [LocalizableDescription("idsWhite")]
        White
    }
}
