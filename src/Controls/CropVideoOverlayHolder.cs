/*
 * Keeps the crop frame window (CropVideoOverlayControl) over the video area of the player. The player view
 * creates it only while the crop editing mode is shown, so the frame window opens and closes with that mode.
 */
using System.Windows;

namespace Ellemex.Recode.Controls
{
    public class CropVideoOverlayHolder : OverlayWindowHolder
    {
        protected override Window CreateOverlayWindow()
        {
            return new CropVideoOverlayControl(DataContext);
        }
    }
}
