/*
 * An Anchor subclass that creates a VideoPlaybackStateWindow as its child window and copies later
 * changes of its anchor point and opacity onto that window.
 */
using System.Windows;

namespace Ellemex.Recode.Controls
{
  public class VideoPlaybackStateControl : Anchor
  {
    protected VideoPlaybackStateWindow Child
    {
      get
      {
        return (VideoPlaybackStateWindow)base.Child;
      }
    }

    protected override Window CreateChild()
    {
      // If DataContext is not a GenericPlaybackController, the cast yields null and the window
      // constructor throws ArgumentNullException.
      return new VideoPlaybackStateWindow(this.DataContext as Helper.GenericPlaybackController);
    }

    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
      VideoPlaybackStateWindow child = Child;
      // Before the child window exists there is nothing to update, so only the base handling runs.
      if (child == null) {
        base.OnPropertyChanged(e);
        return;
      }

      if (e.Property == CurrentAnchorPointProperty)
        child.AnchorPoint = CurrentAnchorPoint;
      else if (e.Property == OpacityProperty) {
        child.Opacity = (double)e.NewValue;
      }

      base.OnPropertyChanged(e);
    }
  }
}
