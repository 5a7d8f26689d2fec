/*
 * The position slider under the player of PlayerControl; PlayerControl reads its height when it
 * sizes the rendering surface. It is a plain slider.
 */
using System.Windows.Controls;

namespace Ellemex.Recode.Controls
{
    public class PlaybackPositionSlider : Slider
    {
    }
}
