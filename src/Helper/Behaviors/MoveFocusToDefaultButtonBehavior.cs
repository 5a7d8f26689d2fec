/*
 * On the Return key, walks up the visual tree from the element to the nearest DataContext that
 * implements IDefaultButtonFocus, fires that object's move-focus event and marks the key handled.
 * If no such context is found, Return passes through unchanged.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Media;
using Ellemex.Recode.ViewModels;

namespace Ellemex.Recode.Helper.Behaviors
{
  internal class MoveFocusToDefaultButtonBehavior : Behavior<UIElement>
  {
    protected override void OnAttached()
    {
      base.OnAttached();

      AssociatedObject.PreviewKeyDown += AssociatedObject_PreviewKeyDown;
    }
    protected override void OnDetaching()
    {
      AssociatedObject.PreviewKeyDown -= AssociatedObject_PreviewKeyDown;

      base.OnDetaching();
    }

    void AssociatedObject_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Return)
      {
        FrameworkElement element = sender as FrameworkElement;
        if (element != null)
        {
          IDefaultButtonFocus defaultButtonHandler = FindDefaultFocusHandler(element);
          if (defaultButtonHandler != null)
          {
            defaultButtonHandler.FireMoveFocusToDefaultButtonEvent(this, System.EventArgs.Empty);
            e.Handled = true;
          }
        }
      }
    }

    /// <summary>
    /// Since DataContext is inherited, the element itself usually matches. The walk stops early at
    /// the first parent that is not a FrameworkElement.
    /// </summary>
    private IDefaultButtonFocus FindDefaultFocusHandler(FrameworkElement parent)
    {
      while (parent != null)
      {
        if (parent.DataContext is IDefaultButtonFocus)
        {
          return (IDefaultButtonFocus)parent.DataContext;
        }
        parent = VisualTreeHelper.GetParent(parent) as FrameworkElement;
      }

      return null;
    }
  }
}
