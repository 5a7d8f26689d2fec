/*
 * Binds a TextBox's tooltip to its own Text, and after each text change enables the tooltip only
 * when Utils.CalculateIsTextTrimmed reports the current text as trimmed.
 */
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interactivity;
using System.Windows;
using Ellemex.Recode.Helper.UIHelper;

namespace Ellemex.Recode.Helper.Behaviors
{
  class AutoTextboxTooltipBehavior : Behavior<TextBox>
  {
    Binding _binding;

    protected override void OnAttached()
    {
      base.OnAttached();
      AssociatedObject.TextChanged += AssociatedObject_TextChanged;

      _binding = new Binding("Text")
      {
        Source = AssociatedObject
      };
      AssociatedObject.SetBinding(FrameworkElement.ToolTipProperty, _binding);
    }

    protected override void OnDetaching()
    {
      AssociatedObject.TextChanged -= AssociatedObject_TextChanged;

      base.OnDetaching();
    }

    void AssociatedObject_TextChanged(object sender, TextChangedEventArgs e)
    {
      // Runs only on text changes, so the tooltip's enabled state is not computed until the text
      // first changes.
      ToolTipService.SetIsEnabled(AssociatedObject, Utils.CalculateIsTextTrimmed<TextBox>(AssociatedObject, AssociatedObject.Text));
    }
  }
}
