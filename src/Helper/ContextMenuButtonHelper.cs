/*
 * Makes a ToggleButton act as a drop-down for its own ContextMenu. Changing PlacementMode wires
 * the button's Checked and Unchecked events and swallows its right-button presses. Checking opens
 * the menu at the button with the chosen placement, and unchecking closes it. When the menu
 * closes, the button is unchecked through the dispatcher and regains focus if keyboard focus is
 * not on a usable element.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Ellemex.Recode.Helper
{
  public static class ContextMenuButtonHelper
  {
    #region PlacementMode

    public static readonly DependencyProperty PlacementModeProperty = DependencyProperty.RegisterAttached(
        "PlacementMode", typeof(PlacementMode), typeof(ContextMenuButtonHelper), new FrameworkPropertyMetadata(PlacementMode_Changed));

    private static void button_Unchecked(object sender, RoutedEventArgs e)
    {
      ToggleButton button = sender as ToggleButton;
      if ((button != null) && (button.ContextMenu != null))
      {
        // While the menu is closed the button toggles on press; button_Checked switches it to
        // release while the menu is open.
        button.ClickMode = ClickMode.Press;
        button.ContextMenu.IsOpen = button.IsChecked.Value;
      }
    }

    private static void button_Checked(object sender, RoutedEventArgs e)
    {
      ToggleButton button = sender as ToggleButton;
      if ((button != null) && (button.ContextMenu != null))
      {
        button.ClickMode = ClickMode.Release;
        // PlacementTarget must be the button, because ContextMenu_Closed reads it back to find
        // which button to uncheck.
        button.ContextMenu.PlacementTarget = button;
        button.ContextMenu.Placement = GetPlacementMode(button);
        // Removing before adding keeps a single Closed subscription however often the button is
        // checked.
        button.ContextMenu.Closed -= ContextMenu_Closed;
        button.ContextMenu.Closed += ContextMenu_Closed;
        button.ContextMenu.IsOpen = button.IsChecked.Value;
      }
    }

    private static void button_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
    {
      // Marking the tunnelling event handled also marks its bubbling counterpart, so right clicks
      // go no further than this button.
      e.Handled = true;
    }

    private static void button_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
    {
      e.Handled = true;
    }

    private static void PlacementMode_Changed(DependencyObject source, DependencyPropertyChangedEventArgs e)
    {
      ToggleButton button = source as ToggleButton;
      if (button != null)
      {
        button.ClickMode = ClickMode.Press;
        // Every handler is removed before being added, so changing PlacementMode repeatedly leaves
        // one subscription of each.
        button.Unchecked -= button_Unchecked;
        button.Checked -= button_Checked;
        button.PreviewMouseRightButtonDown -= button_PreviewMouseRightButtonDown;
        button.PreviewMouseRightButtonUp -= button_PreviewMouseRightButtonUp;
        button.Unchecked += button_Unchecked;
        button.Checked += button_Checked;
        button.PreviewMouseRightButtonDown += button_PreviewMouseRightButtonDown;
        button.PreviewMouseRightButtonUp += button_PreviewMouseRightButtonUp;
      }
    }

    private static void ContextMenu_Closed(object sender, RoutedEventArgs e)
    {
      ContextMenu menu = sender as ContextMenu;
      if (menu != null)
      {
        ToggleButton button = menu.PlacementTarget as ToggleButton;
        if (button != null)
        {
          // Deferred through the dispatcher rather than run inside the Closed event.
          button.Dispatcher.BeginInvoke(new System.Action(() =>
          {
            button.IsChecked = false;

            if (!FocusHelper.IsKeyboardFocusValid)
            {
              button.Focus();
            }
          }));
        }
      }
    }

    public static PlacementMode GetPlacementMode(DependencyObject obj)
    {
      if (obj == null)
      {
        throw new System.ArgumentNullException("obj");
      }

      return (PlacementMode)obj.GetValue(PlacementModeProperty);
    }

    public static void SetPlacementMode(DependencyObject obj, PlacementMode value)
    {
      if (obj == null)
      {
        throw new System.ArgumentNullException("obj");
      }

      obj.SetValue(PlacementModeProperty, value);
    }

    /// <summary>
    /// Keyboard focus counts as valid only on a FrameworkElement that is loaded, visible and not
    /// the main window. Anything else, including no focus at all, sends focus back to the button.
    /// </summary>
    public static class FocusHelper
    {
      public static bool IsKeyboardFocusValid
      {
        get
        {
          FrameworkElement focusedElement = Keyboard.FocusedElement as FrameworkElement;
          return (focusedElement != null) &&
                 (focusedElement != Application.Current.MainWindow) &&
                 focusedElement.IsLoaded &&
                 focusedElement.IsVisible;
        }
      }
    }
    #endregion
  }
}
