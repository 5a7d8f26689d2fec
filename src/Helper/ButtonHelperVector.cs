/*
 * Switches the Style stored in ButtonIcon among per-state Styles as a button's state changes.
 * Setting ButtonIconHover hooks MouseEnter and MouseLeave, ButtonIconDisabled hooks
 * IsEnabledChanged, and ButtonIconChecked hooks Checked and Unchecked on toggle buttons. Setting
 * any of these to null unhooks its events again. button_StateChanged picks the icon by priority:
 * the disabled Style when disabled, the checked Style when a toggle button is checked, otherwise
 * the default Style. ButtonIcon has no callback of its own; it is the output of all the others.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Ellemex.Recode.Helper
{
  public static class ButtonHelperVector
  {
    #region ButtonIcon

    /// <summary>
    /// Holds the Style currently chosen. A value set here directly is replaced at the next state
    /// event handled below.
    /// </summary>
    public static readonly DependencyProperty ButtonIconProperty =
        DependencyProperty.RegisterAttached("ButtonIcon", typeof(Style), typeof(ButtonHelperVector),
        new UIPropertyMetadata(null));

    public static Style GetButtonIcon(DependencyObject obj)
    {
      if (obj == null)
      {
        throw new ArgumentNullException("obj");
      }

      return (Style)obj.GetValue(ButtonIconProperty);
    }

    public static void SetButtonIcon(DependencyObject obj, Style value)
    {
      if (obj == null)
      {
        throw new ArgumentNullException("obj");
      }

      obj.SetValue(ButtonIconProperty, value);
    }

    #endregion

    #region ButtonIconDefault

    public static readonly DependencyProperty ButtonIconDefaultProperty =
        DependencyProperty.RegisterAttached("ButtonIconDefault", typeof(Style), typeof(ButtonHelperVector),
        new UIPropertyMetadata(null, ButtonIconDefaultChanged));

    public static Style GetButtonIconDefault(DependencyObject obj)
    {
      if (obj == null)
      {
        throw new ArgumentNullException("obj");
      }

      return (Style)obj.GetValue(ButtonIconDefaultProperty);
    }

    public static void SetButtonIconDefault(DependencyObject obj, Style value)
    {
      if (obj == null)
      {
        throw new ArgumentNullException("obj");
      }

      obj.SetValue(ButtonIconDefaultProperty, value);
    }

    /// <summary>
    /// The default Style hooks no events, since it is only the fallback. A change just recomputes
    /// the icon for buttons, so a new default shows at once when no other state applies.
    /// </summary>
    private static void ButtonIconDefaultChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
      if (!(obj is ButtonBase))
      {
        return;
      }

      button_StateChanged(obj, args);
    }
    #endregion

    #region ButtonIconHover

    public static readonly DependencyProperty ButtonIconHoverProperty =
        DependencyProperty.RegisterAttached("ButtonIconHover", typeof(Style), typeof(ButtonHelperVector),
        new UIPropertyMetadata(null, ButtonIconHoverChanged));

    public static Style GetButtonIconHover(DependencyObject obj)
    {
      if (obj == null)
      {
        throw new ArgumentNullException("obj");
      }

      return (Style)obj.GetValue(ButtonIconHoverProperty);
    }

    public static void SetButtonIconHover(DependencyObject obj, Style value)
    {
      if (obj == null)
      {
        throw new ArgumentNullException("obj");
      }

      obj.SetValue(ButtonIconHoverProperty, value);
    }

    private static void ButtonIconHoverChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
      ButtonBase button = obj as ButtonBase;
      if (button == null)
      {
        return;
      }

      // A null Style detaches the mouse handlers (removing a handler that was never added does
      // nothing); any other value attaches them.
      if (args.NewValue == null)
      {
        button.MouseEnter -= button_MouseEnter;
        button.MouseLeave -= button_MouseLeave;
      }
      else
      {
        button.MouseEnter += button_MouseEnter;
        button.MouseLeave += button_MouseLeave;
      }
    }

    /// <summary>
    /// Only enabled buttons show the hover Style; without one, the current icon stays.
    /// </summary>
    private static void button_MouseEnter(object sender, RoutedEventArgs args)
    {
      ButtonBase button = sender as ButtonBase;
      if (button.IsEnabled)
      {
        Style iconHover = GetButtonIconHover(button);
        if (iconHover != null)
        {
          SetButtonIcon(button, iconHover);
        }
      }
    }

    /// <summary>
    /// Restores the non-hover icon by the same priority as button_StateChanged, with one
    /// difference: a disabled button without a disabled Style keeps its current icon instead of
    /// falling back to the default. Example: an enabled toggle button with IsChecked true and no
    /// checked Style gets the default Style.
    /// </summary>
    private static void button_MouseLeave(object sender, RoutedEventArgs args)
    {
      ButtonBase button = sender as ButtonBase;
      Style icon = null;
      if (!button.IsEnabled)
      {
        icon = GetButtonIconDisabled(button);
      }
      else
      {
        ToggleButton toggleButton = button as ToggleButton;
        if (toggleButton != null && toggleButton.IsChecked == true)
        {
          icon = GetButtonIconChecked(button);
        }

        if (icon == null)
        {
          icon = GetButtonIconDefault(button);
        }
      }

      if (icon != null)
      {
        SetButtonIcon(button, icon);
      }
    }
    #endregion

    #region ButtonIconDisabled

    public static readonly DependencyProperty ButtonIconDisabledProperty =
        DependencyProperty.RegisterAttached("ButtonIconDisabled", typeof(Style), typeof(ButtonHelperVector),
        new UIPropertyMetadata(null, ButtonIconDisabledChanged));

    public static Style GetButtonIconDisabled(DependencyObject obj)
    {
      if (obj == null)
      {
        throw new ArgumentNullException("obj");
      }

      return (Style)obj.GetValue(ButtonIconDisabledProperty);
    }

    public static void SetButtonIconDisabled(DependencyObject obj, Style value)
    {
      if (obj == null)
      {
        throw new ArgumentNullException("obj");
      }

      obj.SetValue(ButtonIconDisabledProperty, value);
    }
    private static void ButtonIconDisabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
      ButtonBase button = obj as ButtonBase;
      if (button == null)
      {
        return;
      }

      // IsEnabledChanged carries DependencyPropertyChangedEventArgs, so button_StateChanged can be
      // attached directly. The immediate call afterwards applies the new Style if the button is
      // already disabled.
      if (args.NewValue == null)
      {
        button.IsEnabledChanged -= button_StateChanged;
      }
      else
      {
        button.IsEnabledChanged += button_StateChanged;
      }

      button_StateChanged(obj, args);
    }
    #endregion

    #region ButtonIconChecked

    public static readonly DependencyProperty ButtonIconCheckedProperty =
        DependencyProperty.RegisterAttached("ButtonIconChecked", typeof(Style), typeof(ButtonHelperVector),
        new UIPropertyMetadata(null, ButtonIconCheckedChanged));

    public static Style GetButtonIconChecked(DependencyObject obj)
    {
      if (obj == null)
      {
        throw new ArgumentNullException("obj");
      }

      return (Style)obj.GetValue(ButtonIconCheckedProperty);
    }

    public static void SetButtonIconChecked(DependencyObject obj, Style value)
    {
      if (obj == null)
      {
        throw new ArgumentNullException("obj");
      }

      obj.SetValue(ButtonIconCheckedProperty, value);
    }

    private static void ButtonIconCheckedChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
      // Only ToggleButton raises Checked and Unchecked, so other buttons ignore this property.
      ToggleButton button = obj as ToggleButton;
      if (button == null)
      {
        return;
      }

      if (args.NewValue == null)
      {
        button.Checked -= button_Checked;
        button.Unchecked -= button_Checked;
      }
      else
      {
        // Both events go to one handler because the icon is recomputed from IsChecked, not from
        // which event fired.
        button.Checked += button_Checked;
        button.Unchecked += button_Checked;
      }

      button_Checked(obj, null);
    }

    /// <summary>
    /// Adapts the routed-event signature to button_StateChanged, which ignores its arguments.
    /// </summary>
    private static void button_Checked(object sender, RoutedEventArgs e)
    {
      button_StateChanged(sender, default(DependencyPropertyChangedEventArgs));
    }
    #endregion

    /// <summary>
    /// Callers pass only ButtonBase instances. A null IsChecked (indeterminate) counts as
    /// unchecked. The hover Style is not considered, so a state change while the pointer is over
    /// the button shows the state icon until the next MouseEnter.
    /// </summary>
    private static void button_StateChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      ButtonBase button = sender as ButtonBase;
      ToggleButton toggleButton = sender as ToggleButton;

      // Disabled
      if (!button.IsEnabled)
      {
        Style iconDisabled = GetButtonIconDisabled(button);
        if (iconDisabled != null)
        {
          SetButtonIcon(button, iconDisabled);
          return;
        }
      }
      // Checked
      else if (toggleButton != null)
      {
        if (toggleButton.IsChecked.HasValue)
        {
          if (toggleButton.IsChecked.Value)
          {
            Style iconChecked = GetButtonIconChecked(button);
            if (iconChecked != null)
            {
              SetButtonIcon(button, iconChecked);
              return;
            }
          }
        }
      }
      // Reached when no more specific Style applies; a null default clears ButtonIcon.
      SetButtonIcon(button, GetButtonIconDefault(button));

    }
  }
}
