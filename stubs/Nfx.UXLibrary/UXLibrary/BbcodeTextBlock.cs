// Stand-in for the maker's UI control library (Nfx.UXLibrary: formatted text block); not the real library.
using System.Windows.Controls;

namespace Ellemex.Framework.UXLibrary.Controls
{
    /// <summary>
    /// A text block; it shows the text given through its Text property.
    /// </summary>
    public class BbcodeTextBlock : TextBlock
    {
    }
}
