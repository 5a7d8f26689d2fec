/*
 * Video edit mode choices: None, Trim, Crop or Rotate.
 */
namespace Ellemex.Recode.ViewModels
{
    public enum VideoEditMode
    {
        None,
        Trim,
        Crop,
        Rotate
    }
}
