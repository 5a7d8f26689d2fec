/*
 * Closes the ContextMenu containing a button when that button is clicked; buttons that are not
 * inside a context menu are left unaffected.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interactivity;
using Ellemex.Recode.Helper.UIHelper;

namespace Ellemex.Recode.Helper.Behaviors
{
  class ClosePopupOnClickBehavior : Behavior<ButtonBase>
  {
    protected override void OnAttached()
    {
      base.OnAttached();

      AssociatedObject.Click += AssociatedObject_Click;
    }

    protected override void OnDetaching()
    {
      AssociatedObject.Click -= AssociatedObject_Click;

      base.OnDetaching();
    }

    void AssociatedObject_Click(object sender, RoutedEventArgs e)
    {
      // The menu is located by walking up from the button with Utils.FindAncestor.
      ContextMenu contextMenu = Utils.FindAncestor<ContextMenu>(AssociatedObject);
      if (contextMenu != null)
      {
        contextMenu.IsOpen = false;
      }
    }
  }
}
