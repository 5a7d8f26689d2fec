/*
 * Abstract base for drag and drop within an ItemsControl, usable in XAML as a markup extension
 * that returns itself. Attach wires preview mouse and drag events. A left-button press records the
 * pressed item and its position. A mouse move beyond the system drag distance then fires
 * BeginDragDrop, calls the subclass's DragDropBegin, starts a thread-pool auto-scroll loop and
 * runs the blocking DoDragDrop with Move. Once DoDragDrop returns, auto-scroll stops and the
 * dragged data is cleared. The base drag handlers only mark events handled and refuse drops,
 * leaving real behavior to overrides.
 */
using System;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Threading;
using System.Windows.Markup;
using Ellemex.Recode.Utilities;

namespace Ellemex.Recode.Helper.DragDrop
{
  public abstract class DragDropHandlerBase : MarkupExtension, IDragDropHandler
  {
    #region Protected Fields
    /// <summary>
    /// Shared by every handler instance. It is set on a press in one control and cleared on any
    /// left-button release, and the move handler acts only when its sender is this control.
    /// </summary>
    protected static ItemsControl _currentItemsControl;

    /// <summary>
    /// When false, a press inside a focusable element within an item, such as a TextBox, does not
    /// start a drag; subclasses can set it to true.
    /// </summary>
    protected bool AcceptFocusableParents = false;
    #endregion

    #region Private FIelds
    /// <summary>
    /// Read by the pool-thread loop on every pass; clearing it ends the loop after that pass's
    /// sleep.
    /// </summary>
    private bool _runAutoScrollThread = false;
    #endregion

    protected ItemsControl ItemsControl
    {
      get;
      private set;
    }

    protected Point StartPosition // relative to the itemscontrol
    {
      get;
      private set;
    }

    protected object DraggedData
    {
      get;
      private set;
    }



    protected abstract void DragDropBegin(DragDropHandlerArgs args);
    protected abstract void DragDropEnd();

    public DragDropHandlerBase()
    {
    }

    public virtual void Attach(ItemsControl control)
    {
      this.ItemsControl = control;
      ItemsControl.PreviewDragEnter += this.OnPreviewDragEnter;
      ItemsControl.PreviewDragOver += this.OnPreviewDragOver;
      ItemsControl.PreviewDrop += this.OnPreviewDrop;
      ItemsControl.PreviewDragLeave += this.OnPreviewDragLeave;
      ItemsControl.GiveFeedback += this.OnGiveFeedback;
      ItemsControl.PreviewMouseLeftButtonDown += this.OnPreviewMouseLeftButtonDown;
      ItemsControl.PreviewMouseLeftButtonUp += this.OnPreviewMouseLeftButtonUp;
      ItemsControl.PreviewMouseMove += this.OnPreviewMouseMove;
      ItemsControl.DataContextChanged += this.ItemsControl_DataContextChanged;
    }

    public virtual void Detach()
    {
      ItemsControl.PreviewDragEnter -= this.OnPreviewDragEnter;
      ItemsControl.PreviewDragOver -= this.OnPreviewDragOver;
      ItemsControl.PreviewDrop -= this.OnPreviewDrop;
      ItemsControl.PreviewDragLeave -= this.OnPreviewDragLeave;
      ItemsControl.GiveFeedback -= this.OnGiveFeedback;
      ItemsControl.PreviewMouseLeftButtonDown -= this.OnPreviewMouseLeftButtonDown;
      ItemsControl.PreviewMouseLeftButtonUp -= this.OnPreviewMouseLeftButtonUp;
      ItemsControl.PreviewMouseMove -= this.OnPreviewMouseMove;
      ItemsControl.DataContextChanged -= this.ItemsControl_DataContextChanged;
    }

    protected void ItemsControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      ItemsControl = sender as ItemsControl;
    }

    protected virtual void OnPreviewDragEnter(object sender, DragEventArgs e)
    {
      // By default every drop is refused by reporting no effect.
      e.Effects = DragDropEffects.None;
      e.Handled = true;
    }

    protected virtual void OnPreviewDragLeave(object sender, DragEventArgs e)
    {
      e.Handled = true;
    }

    protected virtual void OnGiveFeedback(object sender, GiveFeedbackEventArgs e)
    {
      e.UseDefaultCursors = true;
      e.Handled = true;
    }

    protected virtual void OnPreviewDragOver(object sender, DragEventArgs e)
    {
      e.Handled = true;
    }

    protected virtual void OnPreviewDrop(object sender, DragEventArgs e)
    {
      e.Handled = true;
    }

    protected virtual void OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      DraggedData = null;
      _currentItemsControl = null;
    }

    protected virtual void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // Lists with zero or one item never record a press, so they never start a drag.
      if (ItemsControl.Items.Count > 1) // If the drag drop has only one item, we don't bother to use the drag drop features...
      {
        Visual visual = e.OriginalSource as Visual;
        if (visual == null)
        {
          return;
        }

        FrameworkElement container = ItemsControl.ContainerFromElement(visual) as FrameworkElement;
        if (container != null)
        {
          // A drag is armed only if no focusable element lies between the hit visual and its item
          // container, unless AcceptFocusableParents allows it.
          if (AcceptFocusableParents == true || IsParentFocusable(container, visual) == false)
          {
            // The bound data item is recorded, not the container, and it is what DoDragDrop
            // carries.
            DraggedData = ItemsControl.ItemContainerGenerator.ItemFromContainer(container);
            StartPosition = e.GetPosition(sender as IInputElement);
            _currentItemsControl = ItemsControl;
          }
        }
      }
    }

    protected virtual void OnPreviewMouseMove(object sender, MouseEventArgs e)
    {
      // DoDragDrop blocks while pumping messages, so a nested call can arrive here; this flag
      // makes such calls return at once.
      if (alreadyInHere)
      {
        return;
      }
      alreadyInHere = true;
      if (sender == _currentItemsControl && DraggedData != null && e.LeftButton == MouseButtonState.Pressed)
      {
        Point position = e.GetPosition(sender as IInputElement);

        if (IsGreaterThanMinimumDragDistance(position, StartPosition))
        {
          DragDropHelper.FireBeginDragDropEvent(ItemsControl);
          DragDropBegin(new DragDropHandlerArgs());
          EnableAutoScrolling();

          // A result of None means the drop was refused or cancelled, and only then is the cancel
          // event raised.
          if (System.Windows.DragDrop.DoDragDrop(sender as DependencyObject, DraggedData, DragDropEffects.Move) == DragDropEffects.None)
          {
            DragDropHelper.FireCancelDragDropEvent(ItemsControl);
          }
          // Runs after both completed and cancelled drags, stopping the pool loop and disarming
          // the drag.
          DisableAutoScrolling();
          DraggedData = null;
        }
      }

      alreadyInHere = false; // indicating that the drag drop has completed...
    }
    private bool alreadyInHere = false;

    /// <summary>
    /// Checks the hit visual itself and each ancestor up to, but not including, the container,
    /// returning true at the first focusable one.
    /// </summary>
    protected bool IsParentFocusable(FrameworkElement container, Visual visual)
    {
      while (visual != null && visual != container)
      {
        Visual visualParent = VisualTreeHelper.GetParent(visual) as Visual;

        if (visual is IInputElement && (visual as IInputElement).Focusable)
        {
          return true;
        }

        visual = visualParent;
      }

      return false;
    }

    /// <summary>
    /// Exceeding the system minimum on either axis is enough. The argument order does not matter
    /// because absolute differences are used.
    /// </summary>
    protected bool IsGreaterThanMinimumDragDistance(Point startPoint, Point endPoint)
    {
      return
        (Math.Abs(endPoint.X - startPoint.X) > SystemParameters.MinimumHorizontalDragDistance) ||
        (Math.Abs(endPoint.Y - startPoint.Y) > SystemParameters.MinimumVerticalDragDistance);
    }

    /// <summary>
    /// Depth-first search: each child is tested, and if it is not a T its subtree is searched
    /// before moving to the next sibling. Returns null when there is no match.
    /// </summary>
    protected T FindChild<T>(Visual visual) where T : Visual
    {
      for (int i = 0; i < VisualTreeHelper.GetChildrenCount(visual); i++)
      {
        Visual childVisual = VisualTreeHelper.GetChild(visual, i) as Visual;

        T childVisualAsT = childVisual as T;
        if (childVisualAsT == null)
        {
          childVisualAsT = FindChild<T>(childVisual);
        }

        childVisual = childVisualAsT;

        if (childVisual is T)
        {
          return childVisual as T;
        }
      }

      return null;
    }
    protected void DoAutoScroll(Point position)
    {
      // A ScrollViewer attached through DragDropHelper.TargetScrollViewer takes precedence over
      // the first one found inside the ItemsControl.
      ScrollViewer scrollViewer = DragDropHelper.GetTargetScrollViewer(ItemsControl) ?? FindChild<ScrollViewer>(ItemsControl);

      if (scrollViewer == null)
      {
        return;
      }

      double verticalOffset = 0.0;
      if (scrollViewer.IsAncestorOf(this.ItemsControl))
      {
        // When the ItemsControl scrolls inside this viewer, the current offset is subtracted so
        // that position is measured against the visible area.
        position.Y -= scrollViewer.VerticalOffset;
      }

      const double minOffset = 1;
      const double maxOffset = 50;
      const double autoScrollAreaSize = 0.2;

      // The top and bottom 20% of the viewer height are scroll zones, with speed growing linearly
      // toward each edge up to 50. Example: for a height of 500, the top zone is 100; Y=40 gives
      // (100-40)/100*50 = 30, so the view scrolls up by 30. Y=460 gives (460-400)/100*50 = 30
      // down. Positions outside the viewer give steps above 50.
      if (position.Y <= scrollViewer.ActualHeight * autoScrollAreaSize) // Scroll UP
      {
        verticalOffset = (((scrollViewer.ActualHeight * autoScrollAreaSize) - position.Y) / (scrollViewer.ActualHeight * autoScrollAreaSize)) * (maxOffset - minOffset + minOffset);
        verticalOffset *= -1;
      }
      else if (position.Y >= scrollViewer.ActualHeight * (1 - autoScrollAreaSize))  // Scroll DOWN
      {
        verticalOffset = ((position.Y - (scrollViewer.ActualHeight * (1 - autoScrollAreaSize))) / (scrollViewer.ActualHeight - (scrollViewer.ActualHeight * (1 - autoScrollAreaSize)))) * (maxOffset - minOffset + minOffset);
      }

      scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + verticalOffset);
    }



    protected void DisableAutoScrolling()
    {
      _runAutoScrollThread = false;
    }

    /// <summary>
    /// The flag keeps a second loop from starting. Every 100 ms the loop synchronously runs one
    /// auto-scroll step on the UI thread, using the cursor position converted from screen
    /// coordinates.
    /// </summary>
    protected void EnableAutoScrolling()
    {
      if (_runAutoScrollThread == false)
      {
        _runAutoScrollThread = true;

        ThreadPool.QueueUserWorkItem((state) =>
        {
          while (_runAutoScrollThread)
          {
            ItemsControl.Dispatcher.Invoke(() =>
            {
              if (PresentationSource.FromVisual(ItemsControl) != null) // this becomes null when view is not visible.
              {
                // PointFromScreen requires the visual to be connected to a presentation source,
                // which is what the check above ensures.
                DoAutoScroll(ItemsControl.PointFromScreen(Ellemex.Recode.Utilities.NativeMethods.GetCursorPos()));
              }
            });

            Thread.Sleep(100);
          }
        });
      }
    }
    #region MarkupExtension
    /// <summary>
    /// Returning the instance lets a concrete handler be written inline as a markup extension in
    /// XAML.
    /// </summary>
    public override object ProvideValue(IServiceProvider serviceProvider)
    {
      return this;
    }
    #endregion
  }
}
