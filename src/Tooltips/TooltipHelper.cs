/*
 * Registers three attached properties for tooltip behaviour that XAML can set on any UIElement:
 * two bool flags, IsSimple and ShowTooltip, which both read as true when never set, and
 * DisabledTooltip, an untyped value with no default. Each one follows the WPF attached-property
 * pattern of a static field plus Set and Get methods, which XAML finds by name.
 */
using System;
using System.Windows;

namespace Ellemex.Recode.Tooltips
{
    public static class TooltipHelper
    {
        public static readonly DependencyProperty IsSimpleProperty = DependencyProperty.RegisterAttached(
           "IsSimple", typeof(bool), typeof(TooltipHelper), new PropertyMetadata(true));
        public static void SetIsSimple(UIElement element, Object value)
        {
            element.SetValue(IsSimpleProperty, value);
        }
        public static Object GetIsSimple(UIElement element)
        {
            // The stored value is unboxed as bool before being returned as Object, so the type
            // registered for this property must stay bool; the same holds for ShowTooltip below.
            return (bool)element.GetValue(IsSimpleProperty);
        }

        public static readonly DependencyProperty ShowTooltipProperty = DependencyProperty.RegisterAttached(
            "ShowTooltip", typeof(bool), typeof(TooltipHelper), new PropertyMetadata(true));
        public static void SetShowTooltip(UIElement element, Object value)
        {
            element.SetValue(ShowTooltipProperty, value);
        }
        public static Object GetShowTooltip(UIElement element)
        {
            return (bool)element.GetValue(ShowTooltipProperty);
        }

        public static readonly DependencyProperty DisabledTooltipProperty = DependencyProperty.RegisterAttached(
            "DisabledTooltip", typeof(Object), typeof(TooltipHelper));
        public static void SetDisabledTooltip(UIElement element, Object value)
        {
            element.SetValue(DisabledTooltipProperty, value);
        }
        public static Object GetDisabledTooltip(UIElement element)
        {
            return element.GetValue(DisabledTooltipProperty);
        }
    }
}
