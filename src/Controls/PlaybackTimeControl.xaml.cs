/*
 * Holds the Duration and Position of playback and keeps RemainingTime equal to Duration minus
 * Position, recomputing it whenever either of those two dependency properties changes.
 * ShowRemainingTime is a separate flag that only the button handler changes, by flipping it on
 * each click.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics.CodeAnalysis;

namespace Ellemex.Recode.Controls
{
  public partial class PlaybackTimeControl : UserControl
  {
    /// <summary>
    /// Duration and Position share the same change callback, so a change to either one recomputes
    /// RemainingTime at once.
    /// </summary>
    public static readonly DependencyProperty DurationProperty = DependencyProperty.Register("Duration", typeof(TimeSpan), typeof(PlaybackTimeControl),
      new PropertyMetadata((d, e) => { ((PlaybackTimeControl)d).UpdateTime(); }));
    public static readonly DependencyProperty PositionProperty = DependencyProperty.Register("Position", typeof(TimeSpan), typeof(PlaybackTimeControl),
      new PropertyMetadata((d, e) => { ((PlaybackTimeControl)d).UpdateTime(); }));
    /// <summary>
    /// RemainingTime has no callback of its own and is written by UpdateTime; a value set from
    /// outside lasts only until Duration or Position next changes.
    /// </summary>
    public static readonly DependencyProperty RemainingTimeProperty = DependencyProperty.Register("RemainingTime", typeof(TimeSpan), typeof(PlaybackTimeControl));
    /// <summary>
    /// Defaults to false until the button is clicked or a binding sets it.
    /// </summary>
    public static readonly DependencyProperty ShowRemainingTimeProperty = DependencyProperty.Register("ShowRemainingTime", typeof(bool), typeof(PlaybackTimeControl), new UIPropertyMetadata(false));

    public PlaybackTimeControl()
    {
      InitializeComponent();
    }

    public TimeSpan Duration
    {
      get
      {
        return (TimeSpan)GetValue(DurationProperty);
      }
      set
      {
        SetValue(DurationProperty, value);
      }
    }

    public TimeSpan Position
    {
      get
      {
        return (TimeSpan)GetValue(PositionProperty);
      }
      set
      {
        SetValue(PositionProperty, value);
      }
    }

    public TimeSpan RemainingTime
    {
      get
      {
        return (TimeSpan)GetValue(RemainingTimeProperty);
      }
      set
      {
        SetValue(RemainingTimeProperty, value);
      }
    }

    public bool ShowRemainingTime
    {
      get
      {
        return (bool)GetValue(ShowRemainingTimeProperty);
      }
      set
      {
        SetValue(ShowRemainingTimeProperty, value);
      }
    }

    protected void UpdateTime()
    {
      // No clamping is applied: Duration 2:00 with Position 0:45 gives 1:15, but Position 2:05
      // gives -0:05.
      RemainingTime = Duration - Position;
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
      // Each click flips the current value, so two clicks bring it back to where it started.
      ShowRemainingTime = ! ShowRemainingTime;
    }
  }
}
