using System.Windows.Interactivity;
using System.Windows;
using System.Windows.Input;

namespace Ellemex.Recode.Helper.Behaviors
{
  /// <summary>If you have a scrollviewer in another scrollviewer you can use this to revert the mouse wheel scrolling behavior.</summary>
  public sealed class IgnoreMouseWheelBehavior : Behavior<UIElement>
  {
    protected override void OnAttached()
    {
      base.OnAttached();
      AssociatedObject.PreviewMouseWheel += AssociatedObject_PreviewMouseWheel;
    }

    protected override void OnDetaching()
    {
      AssociatedObject.PreviewMouseWheel -= AssociatedObject_PreviewMouseWheel;

      base.OnDetaching();
    }

    void AssociatedObject_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
      e.Handled = true;
      MouseWheelEventArgs eNew = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
      eNew.RoutedEvent = UIElement.MouseWheelEvent;
      AssociatedObject.RaiseEvent(eNew);
    }
  }
}
