/*
 * Static hub for drag and drop on ItemsControls. The attached Handler property connects an
 * IDragDropHandler to a control, detaching any previous handler and recording the current one in a
 * dictionary. The attached TargetScrollViewer property picks the ScrollViewer that handlers
 * auto-scroll. Three static events broadcast the begin, end and cancel of drags, and handlers
 * raise them through the Fire methods.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows;

namespace Ellemex.Recode.Helper.DragDrop
{
  public sealed class DragDropHelper
  {
    public static readonly DependencyProperty TargetScrollViewerProperty =
         DependencyProperty.RegisterAttached("TargetScrollViewer", typeof(ScrollViewer), typeof(DragDropHelper), new UIPropertyMetadata(null));

    public static ScrollViewer GetTargetScrollViewer(DependencyObject obj)
    {
      return (ScrollViewer)obj.GetValue(TargetScrollViewerProperty);
    }

    public static void SetTargetScrollViewer(DependencyObject obj, ScrollViewer value)
    {
      obj.SetValue(TargetScrollViewerProperty, value);
    }

    public delegate void DropFinishedEventHandler(object sender, DropFinishedEventArgs e);

    public sealed class DropFinishedEventArgs : EventArgs
    {
      public object DraggedItem { get; set; }
    }

    /// <summary>
    /// Each event starts with an empty delegate, so the Fire methods can invoke it without a null
    /// check even when nothing has subscribed.
    /// </summary>
    public static event EventHandler BeginDragDrop = (a, b) => { };
    public static event DropFinishedEventHandler EndDragDrop = (a, b) => { };
    public static event EventHandler CancelDragDrop = (a, b) => { };

    /// <summary>
    /// Maps each ItemsControl to its currently attached handler; it is updated only in the change
    /// callback.
    /// </summary>
    private static Dictionary<ItemsControl, IDragDropHandler> _handlers = new Dictionary<ItemsControl, IDragDropHandler>();

    public static readonly DependencyProperty HandlerProperty =
          DependencyProperty.RegisterAttached("Handler",
              typeof(IDragDropHandler),
              typeof(DragDropHelper),
              new UIPropertyMetadata(null, VisualizerChanged));

    public static IDragDropHandler GetHandler(DependencyObject obj)
    {
      return (IDragDropHandler)obj.GetValue(HandlerProperty);
    }

    /// <summary>
    /// Sets the IDragDropHandler used to handle Drag and Drop.
    /// </summary>
    public static void SetHandler(DependencyObject obj, IDragDropHandler value)
    {
      obj.SetValue(HandlerProperty, value);
    }

    /// <summary>
    /// Only ItemsControl targets are handled. The old handler is detached before the new one is
    /// attached, so a control never has two handlers wired at once.
    /// </summary>
    private static void VisualizerChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
      ItemsControl fe = obj as ItemsControl;
      if (fe != null)
      {
        IDragDropHandler handler = e.NewValue as IDragDropHandler;
        IDragDropHandler oldHandler = e.OldValue as IDragDropHandler;

        if (oldHandler != null)
        {
          oldHandler.Detach();
          _handlers.Remove(fe);
        }

        if (handler != null)
        {
          if (e.NewValue != null)
          {
            handler.Attach(fe);
            _handlers[fe] = handler;
          }
          else
          {
            handler.Detach();
            _handlers.Remove(fe);
          }
        }
      }
    }

    /// <summary>
    /// Events can only be raised inside their declaring class, so handlers signal begin, end and
    /// cancel through these methods.
    /// </summary>
    public static void FireBeginDragDropEvent(ItemsControl control)
    {
      BeginDragDrop(control, EventArgs.Empty);
    }

    public static void FireEndDragDropEvent(ItemsControl control, DropFinishedEventArgs args)
    {
      EndDragDrop(control, args);
    }

    public static void FireCancelDragDropEvent(ItemsControl control)
    {
      CancelDragDrop(control, EventArgs.Empty);
    }
  }
}
