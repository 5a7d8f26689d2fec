/*
 * Reorders items of a WPF ItemsControl by drag and drop, and passes outside drops such as files to
 * an optional IItemsControlDropHandler. DragDropBegin runs when a drag starts, followed by the
 * preview enter, over, leave and drop handlers. Enter picks the target item container and shows an
 * insertion line, and over turns the pointer position into an insertion index. Drop either moves
 * the dragged item inside the ItemsSource list or hands the data and index to the drop handler.
 * DragDropEnd removes both adorners and resets the target to null and the index to -1.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Ellemex.Recode.Helper.DragDrop
{
    public class DragDropHandlerDefault : DragDropHandlerBase
    {

        private InsertionAdorner _insertionAdorner;
        private DraggedAdorner _draggedAdorner;
        private UIElement _draggedAdornerAdornedElement;
        private FrameworkElement _targetItemContainer;
        private DataTemplate _dragDataTemplate;
        /// <summary>
        /// -1 means no insertion position is known yet. OnPreviewDragOver sets it, and it is reset
        /// on leave and at the end of a drag.
        /// </summary>
        private int _insertionIndex = -1;
        private IItemsControlDropHandler _dropHandler;

        public DragDropHandlerDefault(Boolean acceptFocusableParents)
            : base()
        {
            this.AcceptFocusableParents = acceptFocusableParents;
        }

        public DragDropHandlerDefault()
            : base()
        {

        }

        public DragDropHandlerDefault(DataTemplate dataTemplate)
        {
            this._dragDataTemplate = dataTemplate;
        }

        public DragDropHandlerDefault(DataTemplate dataTemplate, IItemsControlDropHandler dropHandler)
        {
            this._dragDataTemplate = dataTemplate;
            this._dropHandler = dropHandler;
        }

        private void CreateDraggedAdorner(object data, DataTemplate dataTemplate)
        {
            if (dataTemplate != null)
            {
                // The preview is attached to the scroll viewer the helper reports, else the first
                // ScrollViewer found inside the control, else the control itself. With no adorner
                // layer there, no preview is shown.
                this._draggedAdornerAdornedElement = DragDropHelper.GetTargetScrollViewer(this.ItemsControl) ?? this.FindChild<ScrollViewer>(this.ItemsControl) ?? (FrameworkElement)this.ItemsControl;

                AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(this._draggedAdornerAdornedElement);

                if (adornerLayer != null)
                {
                    this._draggedAdorner = new DraggedAdorner(data, dataTemplate, this._draggedAdornerAdornedElement, adornerLayer);
                }
            }
        }

        protected override void DragDropBegin(DragDropHandlerArgs args)
        {
            if (this._dragDataTemplate != null)
            {
                this.CreateDraggedAdorner(this.DraggedData, this._dragDataTemplate);
            }

            DragDropHelper.FireBeginDragDropEvent(this.ItemsControl);
        }

        protected override void DragDropEnd()
        {
            if (this._insertionAdorner != null)
            {
                this._insertionAdorner.Detach();
                this._insertionAdorner = null;
            }

            if (this._draggedAdorner != null)
            {
                this._draggedAdorner.Detach();
                this._draggedAdorner = null;
            }

            DragDropHelper.FireEndDragDropEvent(this.ItemsControl, new DragDropHelper.DropFinishedEventArgs { DraggedItem = this.DraggedData });

            this._insertionIndex = -1;
            this._targetItemContainer = null;
        }

        protected override void OnPreviewDrop(object sender, DragEventArgs e)
        {
            // Internal reordering runs only when the drop arrives on the control held in
            // _currentItemsControl, with dragged data and a known insertion index.
            if (sender == DragDropHandlerBase._currentItemsControl && this.DraggedData != null && this._insertionIndex != -1)
            {
                System.Collections.IList itemsSource = this.ItemsControl.ItemsSource as System.Collections.IList;

                if (itemsSource != null)
                {
                    var index = itemsSource.IndexOf(this.DraggedData);
                    // The insertion index was computed with the dragged item still in the list, so
                    // it shifts down by one when the item sits before it. For [A,B,C,D], dragging
                    // A below C gives index 3, lowered to 2; removing A and inserting at 2 yields
                    // [B,C,A,D].
                    if (index < this._insertionIndex)
                    {
                        this._insertionIndex--;
                    }

                    if (index != this._insertionIndex)
                    {
                        itemsSource.Remove(this.DraggedData);
                        itemsSource.Insert(this._insertionIndex, this.DraggedData);
                    }
                }

                // The drop counts as handled even when ItemsSource is not an IList and nothing
                // moves.
                e.Handled = true;
            }
            else if (this.CanUseDropHandler(e))
            {
                // Outside data is passed with the last computed insertion index, which is -1 if no
                // drag-over step set one.
                this._dropHandler.OnDrop(e.Data, this._insertionIndex);
                e.Handled = true;
            }

            this.DisableAutoScrolling();
            this.DragDropEnd();
        }

        protected override void OnPreviewDragEnter(object sender, DragEventArgs e)
        {
            // && binds tighter than ||, so the branch runs for this control's own drag with data,
            // or for any data the drop handler accepts.
            if (sender == DragDropHandlerBase._currentItemsControl && this.DraggedData != null || this.CanUseDropHandler(e))
            {
                if (this._draggedAdorner == null)
                {
                    // Dropped file paths get the drop handler's template for the preview.
                    // Otherwise the control's own drag template is used.
                    string[] data = e.Data.GetData(DataFormats.FileDrop, true) as string[];

                    if (data != null && this._dropHandler != null && this._dropHandler.DataTemplate != null)
                    {
                        this.CreateDraggedAdorner(data, this._dropHandler.DataTemplate);
                    }
                    else if (this._dragDataTemplate != null)
                    {
                        this.CreateDraggedAdorner(this.DraggedData, this._dragDataTemplate);
                    }

                    if (this._draggedAdorner != null)
                    {
                        Point position = e.GetPosition(this._draggedAdornerAdornedElement);
                        this._draggedAdorner.SetPosition(position.X, position.Y);
                    }
                }

                FrameworkElement targetItemContainer = this.ItemsControl.ContainerFromElement(e.OriginalSource as DependencyObject) as FrameworkElement;

                if (targetItemContainer == null)
                {
                    // With the pointer over no item, a non-empty list targets its last container,
                    // so the line appears after the last item. An empty list targets the control
                    // itself. When ItemsSource is not an IList, no target is found.
                    if (this.ItemsControl.HasItems)
                    {
                        System.Collections.IList itemsSource = this.ItemsControl.ItemsSource as System.Collections.IList;

                        if (itemsSource != null)
                        {
                            targetItemContainer = this.ItemsControl.ItemContainerGenerator.ContainerFromIndex(itemsSource.Count - 1) as FrameworkElement;
                        }
                    }
                    else
                    {
                        targetItemContainer = this.ItemsControl;
                    }
                }

                if (targetItemContainer != null && targetItemContainer != this._targetItemContainer)
                {
                    // True when the pointer is in the upper half, for example y 15 in a
                    // 40-pixel-high item. The control itself always counts as the upper half.
                    bool isInFirstHalf = targetItemContainer == this.ItemsControl || e.GetPosition(targetItemContainer).Y < targetItemContainer.ActualHeight / 2;

                    this._targetItemContainer = targetItemContainer;

                    AdornerLayer layer = AdornerLayer.GetAdornerLayer(this._targetItemContainer);

                    if (layer != null)
                    {
                        this._insertionAdorner = InsertionAdorner.Create(true, isInFirstHalf, this._targetItemContainer, layer);
                    }
                }
            }
        }

        protected override void OnPreviewDragLeave(object sender, DragEventArgs e)
        {
            // Leave events are ignored for drags this handler does not own and the drop handler
            // rejects.
            if (sender != DragDropHandlerBase._currentItemsControl && !this.CanUseDropHandler(e))
            {
                return;
            }

            if (this._insertionAdorner != null)
            {
                this._insertionAdorner.Detach();
                this._insertionAdorner = null;
            }

            if (this._draggedAdorner != null)
            {
                this._draggedAdorner.Detach();
                this._draggedAdorner = null;

                this.DisableAutoScrolling();
            }

            this._targetItemContainer = null;
            this._insertionIndex = -1;

            e.Handled = true;
        }

        protected override void OnPreviewDragOver(object sender, DragEventArgs e)
        {
            if (sender == DragDropHandlerBase._currentItemsControl && this.DraggedData != null || this.CanUseDropHandler(e))
            {
                // Position tracking waits until the enter handler has chosen a target and created
                // the insertion adorner.
                if (this._targetItemContainer != null && this._insertionAdorner != null)
                {
                    this.EnableAutoScrolling();

                    bool isInFirstHalf = this._targetItemContainer == this.ItemsControl || e.GetPosition(this._targetItemContainer).Y < this._targetItemContainer.ActualHeight / 2;

                    // The target's index becomes the insertion index, plus one for the lower half,
                    // so the lower half of the item at index 2 gives 3. When the target is the
                    // control itself, IndexFromContainer returns -1 and the index stays -1.
                    this._insertionIndex = this.ItemsControl.ItemContainerGenerator.IndexFromContainer(this._targetItemContainer);

                    if (!isInFirstHalf)
                    {
                        this._insertionIndex++;
                    }
                    this._insertionAdorner.IsInFirstHalf = isInFirstHalf;
                    this._insertionAdorner.InvalidateVisual();

                    if (this._draggedAdorner != null)
                    {
                        Point position = e.GetPosition(this._draggedAdornerAdornedElement);
                        this._draggedAdorner.SetPosition(position.X, position.Y);
                    }
                }

                e.Effects = DragDropEffects.Move;
                e.Handled = true;
            }
        }

        /// <summary>
        /// True only when a drop handler is set and it reports an effect other than None for the
        /// data.
        /// </summary>
        protected bool CanUseDropHandler(DragEventArgs e)
        {
            return (this._dropHandler != null) && (this._dropHandler.OnQueryDragDropEffects(e.Data) != DragDropEffects.None);
        }
    }
}
