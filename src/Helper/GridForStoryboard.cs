/*
 * A Grid with an extra double property, TagValue, that defaults to 1.0; because it is a dependency
 * property, a storyboard can animate it, which a plain CLR property cannot be.
 */
using System.Windows;
using System.Windows.Controls;


namespace Ellemex.Recode.Helper
{
    class GridForStoryboard : Grid
    {
        public static readonly DependencyProperty TagValueProperty =
            DependencyProperty.Register("TagValue", typeof(double), typeof(GridForStoryboard), new UIPropertyMetadata(1.0));

        /// <summary>
        /// The wrapper only forwards to GetValue and SetValue; bindings and animations set the
        /// dependency property directly and bypass it.
        /// </summary>
        public double TagValue
        {
            get { return (double)GetValue(TagValueProperty); }
            set { SetValue(TagValueProperty, value); }
        }
    }
}
