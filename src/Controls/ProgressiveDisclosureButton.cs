/*
 * A toggle button that gets a default style keyed to its own type and adds a bool dependency
 * property, MyIsMouseOver, defaulting to false, which this class never sets itself.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Ellemex.Recode.Controls
{
    public class ProgressiveDisclosureButton : ToggleButton
    {
        public static readonly DependencyProperty MyIsMouseOverProperty = DependencyProperty.Register("MyIsMouseOver",
            typeof(bool),
            typeof(ProgressiveDisclosureButton),
                new UIPropertyMetadata(false));
        static ProgressiveDisclosureButton()
        {
            // Overriding the default style key makes WPF look up a theme style for this type
            // instead of using the ToggleButton style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ProgressiveDisclosureButton),
                     new FrameworkPropertyMetadata(typeof(ProgressiveDisclosureButton)));
        }
        public bool MyIsMouseOver
        {
            get { return (bool)GetValue(MyIsMouseOverProperty); }
            set { SetValue(MyIsMouseOverProperty, value); }
        }
    }
}
