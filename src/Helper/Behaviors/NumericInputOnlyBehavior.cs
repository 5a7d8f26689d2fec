/*
 * Restricts a UIElement's input to decimal digits by filtering three paths: typed text
 * compositions, the Space key, and pasted data.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows;

namespace Ellemex.Recode.Helper.Behaviors
{
  class NumericInputOnlyBehavior : Behavior<UIElement>
  {
    protected override void OnAttached()
    {
      base.OnAttached();

      AssociatedObject.PreviewTextInput += AssociatedObject_PreviewTextInput;
      AssociatedObject.PreviewKeyDown += AssociatedObject_PreviewKeyDown;
      DataObject.AddPastingHandler(AssociatedObject, AssociatedObject_Pasting);
    }

    protected override void OnDetaching()
    {
      AssociatedObject.PreviewTextInput -= AssociatedObject_PreviewTextInput;
      AssociatedObject.PreviewKeyDown -= AssociatedObject_PreviewKeyDown;
      DataObject.RemovePastingHandler(AssociatedObject, AssociatedObject_Pasting);

      base.OnDetaching();
    }

    void AssociatedObject_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      // Space is filtered at key-down. Handled is assigned on every key, but it is true only for
      // Space, so other keys are unaffected.
      e.Handled = (e.Key == Key.Space); // Prevent white spaces in the textbox
    }

    void AssociatedObject_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
      int numberResult = 0;
      // Each composition must parse as an Int32 on its own. Example: "7" is accepted, while "a",
      // "." and "-" are rejected.
      e.Handled = !Int32.TryParse(e.Text, out numberResult); // If the characters entered cannot be parsed to an int, we block the input.
    }

    void AssociatedObject_Pasting(object sender, DataObjectPastingEventArgs e)
    {
      if (e.DataObject.GetDataPresent(typeof(string)))
      {
        string text = (string)e.DataObject.GetData(typeof(string));
        // Pasted text must consist of one or more ASCII digits; "12 3", "-5" or an empty string
        // cancel the paste, as does any paste that has no string format.
        Regex numberOnly = new Regex("^[0-9]+$");
        if (!numberOnly.IsMatch(text)) { e.CancelCommand(); }
      }
      else
        e.CancelCommand();
    }
  }
}
