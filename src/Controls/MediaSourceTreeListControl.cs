/*
 * The tree of a disc's titles, menus and streams beside the player in TitleSelectionControl. It
 * is a plain tree view.
 */
using System.Windows.Controls;

namespace Ellemex.Recode.Controls
{
    public class MediaSourceTreeListControl : TreeView
    {
    }
}
