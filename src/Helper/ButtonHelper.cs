/*
 * Provides attached properties for styling buttons, and only IsShadowVisible has a change
 * callback. That callback finds the element named "shadowBorder" in the control's template and
 * shows or collapses it. If the control is not loaded yet, the work waits for its first Loaded
 * event. The icon, placement and IsOnlyAdvertising properties are inherited values with no
 * callbacks. Setting one on a container reaches every descendant that has no local value, and
 * nothing in this class reacts when they change.
 */
using Ellemex.Nfx.UXLibrary;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
namespace Ellemex.Recode.Helper
{
  public static class ButtonHelper
  {

    #region IsShadowVisible

    /// <summary>
    /// Defaults to true. The callback runs only when the effective value changes, so a control left
    /// at true keeps whatever shadow visibility its template gives it.
    /// </summary>
    public static readonly DependencyProperty IsShadowVisibleProperty =
        DependencyProperty.RegisterAttached("IsShadowVisible", typeof(bool), typeof(ButtonHelper), new UIPropertyMetadata(true,
            (d, e) =>
            {
                var control = d as Control;
                if (!control.IsLoaded)
                {
                    control.Loaded += control_Loaded;
                }
                else
                {
                    ApplyProperty(control, (bool)e.NewValue);
                }
            }));

    public static bool GetIsShadowVisible(DependencyObject obj)
    {
        return (bool)obj.GetValue(IsShadowVisibleProperty);
    }

    public static void SetIsShadowVisible(DependencyObject obj, bool value)
    {
        obj.SetValue(IsShadowVisibleProperty, value);
    }

    /// <summary>
    /// Does nothing when the control has no template or the template has no element named
    /// "shadowBorder". The found element is cast to Border, so the template must use a Border under
    /// that name.
    /// </summary>
    private static void ApplyProperty(Control control, bool value)
    {
        if (control != null && control.Template != null)
        {
            var shadowFrame = (Border)control.Template.FindName("shadowBorder", control);
            if (shadowFrame != null)
            {
                // Collapsed rather than Hidden, so a hidden shadow takes no layout space.
                shadowFrame.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }

        /// <summary>
        /// Reads the property's current value rather than the value from the change, so the latest
        /// setting made before loading is the one applied. It then detaches itself so it does not
        /// run on later Loaded events.
        /// </summary>
        static void control_Loaded(object sender, RoutedEventArgs e)
    {
        var control = sender as Control;
        if (control != null)
        {
            bool isShadowVisible = GetIsShadowVisible(control);
            ApplyProperty(control, isShadowVisible);
            control.Loaded -= control_Loaded;
        }
    }

    #endregion

    #region ButtonIconDefault

    /// <summary>
    /// Inherited with a null default, so a value set on a panel or window flows to every descendant
    /// that has no value of its own. The Hover, Disabled, Checked and Pressed properties below
    /// follow the same pattern.
    /// </summary>
    public static readonly DependencyProperty ButtonIconDefaultProperty =
        DependencyProperty.RegisterAttached("ButtonIconDefault", typeof(ImageSource), typeof(ButtonHelper),
        new FrameworkPropertyMetadata { Inherits = true });

    /// <summary>
    /// Like every accessor in this class except the IsShadowVisible pair, it throws
    /// ArgumentNullException for a null target instead of failing inside GetValue.
    /// </summary>
    public static ImageSource GetButtonIconDefault(DependencyObject obj)
    {
      if (obj == null)
      {
        throw new ArgumentNullException("obj");
      }

      return (ImageSource)obj.GetValue(ButtonIconDefaultProperty);
    }
    public static void SetButtonIconDefault(DependencyObject obj, ImageSource value)
    {
      if (obj == null)
      {
        throw new ArgumentNullException("obj");
      }

      obj.SetValue(ButtonIconDefaultProperty, value);
    }
    #endregion

    #region ButtonIconHover

    public static readonly DependencyProperty ButtonIconHoverProperty =
        DependencyProperty.RegisterAttached("ButtonIconHover", typeof(ImageSource), typeof(ButtonHelper),
        new FrameworkPropertyMetadata { Inherits = true });

    public static ImageSource GetButtonIconHover(DependencyObject obj)
    {
      if (obj == null)
      {
        throw new ArgumentNullException("obj");
      }

      return (ImageSource)obj.GetValue(ButtonIconHoverProperty);
    }
    public static void SetButtonIconHover(DependencyObject obj, ImageSource value)
    {
      if (obj == null)
      {
        throw new ArgumentNullException("obj");
      }

      obj.SetValue(ButtonIconHoverProperty, value);
    }

    #endregion

    #region ButtonIconDisabled

    public static readonly DependencyProperty ButtonIconDisabledProperty =
        DependencyProperty.RegisterAttached("ButtonIconDisabled", typeof(ImageSource), typeof(ButtonHelper),
        new FrameworkPropertyMetadata { Inherits = true });

    public static ImageSource GetButtonIconDisabled(DependencyObject obj)
    {
      if (obj == null)
      {
        throw new ArgumentNullException("obj");
      }

      return (ImageSource)obj.GetValue(ButtonIconDisabledProperty);
    }
    public static void SetButtonIconDisabled(DependencyObject obj, ImageSource value)
    {
      if (obj == null)
      {
        throw new ArgumentNullException("obj");
      }

      obj.SetValue(ButtonIconDisabledProperty, value);
    }

    #endregion

    #region ButtonIconChecked
    public static readonly DependencyProperty ButtonIconCheckedProperty =
        DependencyProperty.RegisterAttached("ButtonIconChecked", typeof(ImageSource), typeof(ButtonHelper),
        new FrameworkPropertyMetadata { Inherits = true });

    public static ImageSource GetButtonIconChecked(DependencyObject obj)
    {
      if (obj == null)
      {
        throw new ArgumentNullException("obj");
      }

      return (ImageSource)obj.GetValue(ButtonIconCheckedProperty);
    }
    public static void SetButtonIconChecked(DependencyObject obj, ImageSource value)
    {
      if (obj == null)
      {
        throw new ArgumentNullException("obj");
      }

      obj.SetValue(ButtonIconCheckedProperty, value);
    }

    #endregion

    #region ButtonIconPressed

    public static readonly DependencyProperty ButtonIconPressedProperty =
        DependencyProperty.RegisterAttached("ButtonIconPressed", typeof(ImageSource), typeof(ButtonHelper),
        new FrameworkPropertyMetadata { Inherits = true });

    public static ImageSource GetButtonIconPressed(DependencyObject obj)
    {
      if (obj == null)
      {
        throw new ArgumentNullException("obj");
      }

      return (ImageSource)obj.GetValue(ButtonIconPressedProperty);
    }
    public static void SetButtonIconPressed(DependencyObject obj, ImageSource value)
    {
      if (obj == null)
      {
        throw new ArgumentNullException("obj");
      }

      obj.SetValue(ButtonIconPressedProperty, value);
    }

    #endregion

    #region ContentPlacement

    /// <summary>
    /// Inherited, and resolves to ImageLeftTextRight when neither the element nor any ancestor sets
    /// it.
    /// </summary>
    public static readonly DependencyProperty ContentPlacementProperty = DependencyProperty.RegisterAttached(
      "ContentPlacement", typeof(ContentPlacement), typeof(ButtonHelper),
      new FrameworkPropertyMetadata(ContentPlacement.ImageLeftTextRight, FrameworkPropertyMetadataOptions.Inherits));

    public static ContentPlacement GetContentPlacement(DependencyObject obj)
    {
      if (obj == null)
      {
        throw new ArgumentNullException("obj");
      }

      return (ContentPlacement)obj.GetValue(ContentPlacementProperty);
    }

    public static void SetContentPlacement(DependencyObject obj, ContentPlacement value)
    {
      if (obj == null)
      {
        throw new ArgumentNullException("obj");
      }

      obj.SetValue(ContentPlacementProperty, value);
    }

    #endregion

    #region IsOnlyAdvertising

    /// <summary>
    /// Inherited boolean defaulting to false; nothing in this class reacts to it changing.
    /// </summary>
    public static readonly DependencyProperty IsOnlyAdvertisingProperty = DependencyProperty.RegisterAttached(
      "IsOnlyAdvertising", typeof(bool), typeof(ButtonHelper),
      new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));

    public static bool GetIsOnlyAdvertising(DependencyObject obj)
    {
      if (obj == null)
      {
        throw new ArgumentNullException("obj");
      }

      return (bool)obj.GetValue(IsOnlyAdvertisingProperty);
    }

    public static void SetIsOnlyAdvertising(DependencyObject obj, bool value)
    {
      if (obj == null)
      {
        throw new ArgumentNullException("obj");
      }

      obj.SetValue(IsOnlyAdvertisingProperty, value);
    }

    #endregion
  }
}
