/*
 * Drop contracts: report the allowed effects for dropped data and insert it at an index, plus
 * attaching to and detaching from an ItemsControl.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ellemex.Recode.Helper.DragDrop
{
    public interface IItemsControlDropHandler
    {
        DragDropEffects OnQueryDragDropEffects(IDataObject data);

        void OnDrop(IDataObject data, int insertionIndex);
        DataTemplate DataTemplate { get; set; }
    }

    public interface IDragDropHandler
    {
        void Attach(ItemsControl control);

        void Detach();
    }
}
