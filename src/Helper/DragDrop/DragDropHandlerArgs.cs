/*
 * An empty argument type passed to DragDropBegin. It carries no data.
 */
using System.Windows;
namespace Ellemex.Recode.Helper.DragDrop
{
    public class DragDropHandlerArgs
    {
    }
}
