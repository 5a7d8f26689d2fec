/*
 * Snaps a Slider's value to a listed snap point whenever the value lands within a threshold of
 * that point, unless Shift is held, and can optionally reset the value on double-click. SnapValues
 * is a comma-separated string that is parsed into a list of doubles on attach and again whenever
 * the property changes. Both ValueChanged and key release run the same snap check against that
 * list.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows.Interactivity;
using System.Windows.Controls;

namespace Ellemex.Recode.Helper.Behaviors
{
  class AutoSnappingSliderBehavior : Behavior<Slider>
  {
    #region Dp probs
    /// <summary>
    /// Value applied on double-click when DoubleClickResets is true; it defaults to 0.5.
    /// </summary>
    public static readonly DependencyProperty ResetValueProperty =
      DependencyProperty.Register("ResetValue", typeof(double), typeof(AutoSnappingSliderBehavior),
      new PropertyMetadata(0.5d));

    public double ResetValue
    {
      get { return (double)GetValue(ResetValueProperty); }
      set { SetValue(ResetValueProperty, value); }
    }

    /// <summary>
    /// Absolute distance in slider units, defaulting to 0.03. Example: with a snap point at 0.5, a
    /// value of 0.52 differs by 0.02 and snaps to 0.5, while 0.54 stays put.
    /// </summary>
    public static readonly DependencyProperty SnapThresholdProperty =
      DependencyProperty.Register("SnapThreshold", typeof(double), typeof(AutoSnappingSliderBehavior),
      new PropertyMetadata(_defaultSnapThreshold));

    public double SnapThreshold
    {
      get { return (double)GetValue(SnapThresholdProperty); }
      set { SetValue(SnapThresholdProperty, value); }
    }

    /// <summary>
    /// The change callback reparses the list, but the default "" never triggers it, which is why
    /// OnAttached also parses.
    /// </summary>
    public static readonly DependencyProperty SnapValuesProperty =
      DependencyProperty.Register("SnapValues", typeof(string), typeof(AutoSnappingSliderBehavior),
      new PropertyMetadata("", (d, e) => ((AutoSnappingSliderBehavior)d).ParseSnapValues()));

    public string SnapValues
    {
      get { return (string)GetValue(SnapValuesProperty); }
      set { SetValue(SnapValuesProperty, value); }
    }

    public static readonly DependencyProperty DoubleClickResetsProperty =
      DependencyProperty.Register("DoubleClickResets", typeof(bool), typeof(AutoSnappingSliderBehavior),
      new PropertyMetadata(false));

    public bool DoubleClickResets
    {
      get { return (bool)GetValue(DoubleClickResetsProperty); }
      set { SetValue(DoubleClickResetsProperty, value); }
    }
    #endregion Dp probs

    /// <summary>
    /// Parsed snap points, kept in the order they are listed.
    /// </summary>
    private List<double> _snapValues = new List<double>();

    private const double _defaultSnapThreshold = 0.03d;

    protected override void OnAttached()
    {
      base.OnAttached();
      AssociatedObject.MouseDoubleClick += AssociatedObject_MouseDoubleClick;
      AssociatedObject.PreviewKeyUp += AssociatedObject_PreviewKeyUp;
      AssociatedObject.ValueChanged += AssociatedObject_ValueChanged;

      ParseSnapValues();
    }

    protected override void OnDetaching()
    {
      AssociatedObject.MouseDoubleClick -= AssociatedObject_MouseDoubleClick;
      AssociatedObject.PreviewKeyUp -= AssociatedObject_PreviewKeyUp;
      AssociatedObject.ValueChanged -= AssociatedObject_ValueChanged;

      base.OnDetaching();
    }

    void AssociatedObject_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      Slider slider = sender as Slider;

      if (slider != null && DoubleClickResets == true)
      {
        // Assigning the value raises ValueChanged, so the reset value itself snaps if it lies near
        // a snap point.
        slider.Value = ResetValue;
      }
    }

    void AssociatedObject_PreviewKeyUp(object sender, KeyEventArgs e)
    {
      // Reruns the check against the current value on any key release, not only when the value
      // changes.
      DoSliderAutoSnap(AssociatedObject.Value);
    }

    void AssociatedObject_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
      DoSliderAutoSnap(e.NewValue);
    }

    private void ParseSnapValues()
    {
      _snapValues.Clear();

      // Splitting "" yields one empty entry that fails to parse, so an empty list results.
      // NumberStyles.Float tolerates surrounding spaces and unparsable entries are skipped, so "0,
      // 0.5,abc,1" gives [0, 0.5, 1].
      string[] values = SnapValues.Split(',');

      foreach (string value in values)
      {
        double convertedValue = 0;
        if (double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out convertedValue))
        {
          _snapValues.Add(convertedValue);
        }
      }
    }

    private bool DoSliderAutoSnap(double value)
    {
      // if the value is close to one of the snap values --> Snap to it
      foreach (double snapvalue in _snapValues)
      {
        // The first snap point in list order within the threshold wins, not necessarily the
        // nearest one. Setting Value re-enters through ValueChanged, but that pass only reassigns
        // the same value.
        if (Math.Abs(value - snapvalue) <= SnapThreshold && (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift) == false)) // Shift key disables snapping
        {
          AssociatedObject.Value = snapvalue;

          return true;
        }
      }

      return false;
    }
  }
}
