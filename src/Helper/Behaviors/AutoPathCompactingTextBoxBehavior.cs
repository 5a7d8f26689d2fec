/*
 * Lays a non-interactive TextBlock over a TextBox to show a compacted form of its text while the
 * box is unfocused, and collapses that overlay on focus so the real text can be edited. On Loaded
 * the overlay is inserted into the first Grid found inside the TextBox's ScrollViewer. After that,
 * text and size changes recompute the compacted text, and focus changes toggle the overlay's
 * visibility. Whenever compaction shortens the text, the full text is also set as the tooltip.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Media;
using System.Windows.Data;
using Ellemex.Recode.Helper.UIHelper;

namespace Ellemex.Recode.Helper.Behaviors
{
  class AutoPathCompactingTextBoxBehavior : Behavior<TextBox>
  {
    /// <summary>
    /// Created at most once, on the first Loaded that finds a ScrollViewer and a Grid; while it is
    /// null, every update method does nothing.
    /// </summary>
    TextBlock _textBlock = null;

    protected override void OnAttached()
    {
      base.OnAttached();

      AssociatedObject.Loaded += AssociatedObject_Loaded;
      AssociatedObject.GotFocus += AssociatedObject_GotFocus;
      AssociatedObject.LostFocus += AssociatedObject_LostFocus;
      AssociatedObject.TextChanged += AssociatedObject_TextChanged;
      AssociatedObject.SizeChanged += AssociatedObject_SizeChangedEventHandler;
    }

    protected override void OnDetaching()
    {
      AssociatedObject.Loaded -= AssociatedObject_Loaded;
      AssociatedObject.GotFocus -= AssociatedObject_GotFocus;
      AssociatedObject.LostFocus -= AssociatedObject_LostFocus;
      AssociatedObject.TextChanged -= AssociatedObject_TextChanged;
      AssociatedObject.SizeChanged -= AssociatedObject_SizeChangedEventHandler;

      base.OnDetaching();
    }

    void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
    {
      // Loaded can fire more than once in WPF, so this guard keeps a second overlay from being
      // added.
      if (_textBlock != null)
      {
        return;
      }

      ScrollViewer scrollviewer = Utils.FindChild<ScrollViewer>(AssociatedObject);
      if (scrollviewer != null)
      {
        Grid grid = Utils.FindChild<Grid>(scrollviewer);
        if (grid != null)
        {
          _textBlock = new TextBlock
          {
            Margin = new Thickness(2, 1, 0, 0),
            IsHitTestVisible = false,
            Name = "CompactedPathTextBlock"
          };

          // Giving the overlay the TextBox's own background lets it cover the uncompacted text
          // drawn behind it.
          Binding bgbinding = new Binding("Background")
          {
            Source = AssociatedObject
          };
          _textBlock.SetBinding(TextBlock.BackgroundProperty, bgbinding);

          grid.Children.Add(_textBlock);

          // Text and focus events that arrived before Loaded had no overlay to update, so both
          // states are synced here.
          UpdateText();
          UpdateVisibility();
        }
      }
    }

    void AssociatedObject_GotFocus(object sender, RoutedEventArgs e)
    {
      UpdateVisibility();
    }

    void AssociatedObject_LostFocus(object sender, RoutedEventArgs e)
    {
      UpdateVisibility();
    }

    void AssociatedObject_TextChanged(object sender, TextChangedEventArgs e)
    {
      UpdateText();
    }

    void AssociatedObject_SizeChangedEventHandler(object sender, SizeChangedEventArgs e)
    {
      UpdateText();
    }

    void UpdateVisibility()
    {
      if (_textBlock != null && AssociatedObject != null)
      {
        // Collapsing on focus reveals the editable text underneath, and showing it again on blur
        // restores the compacted view.
        _textBlock.Visibility = AssociatedObject.IsFocused ? Visibility.Collapsed : Visibility.Visible;
      }
    }

    void UpdateText()
    {
      if (_textBlock != null && AssociatedObject != null)
      {
        // The compacted path is measured with the TextBox's own typeface, size and flow direction,
        // so it fits the width the box actually renders.
        _textBlock.Text = PathHelper.GetCompactedPath(AssociatedObject, new Typeface(AssociatedObject.FontFamily, AssociatedObject.FontStyle, AssociatedObject.FontWeight, AssociatedObject.FontStretch), AssociatedObject.Text, AssociatedObject.FlowDirection, AssociatedObject.FontSize);
        // A tooltip is set only when compaction changed the text; otherwise it is cleared.
        AssociatedObject.ToolTip = (AssociatedObject.Text != _textBlock.Text) ? AssociatedObject.Text : null;
      }
    }
  }
}
