/*
 * Collapsible panel that shows a header title and image above content that can be hidden or shown.
 * All four values are dependency properties, so they can be bound in XAML. The expanded state is
 * forced to true on load and then flips on each mouse press on the header panel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ellemex.Recode.Controls
{
    public partial class ExpandableContentControl : UserControl
    {
        public static readonly DependencyProperty ExpandableContentProperty = DependencyProperty.Register("ExpandableContent", typeof(object), typeof(ExpandableContentControl));

        public static readonly DependencyProperty HeaderTitleProperty = DependencyProperty.Register("HeaderTitle", typeof(string), typeof(ExpandableContentControl));

        public static readonly DependencyProperty HeaderImageProperty = DependencyProperty.Register("HeaderImage", typeof(string), typeof(ExpandableContentControl));

        /// <summary>
        /// Registered without metadata, so its default is false until the Loaded handler sets it.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register("IsExpanded", typeof(bool), typeof(ExpandableContentControl));
    
        public ExpandableContentControl()
        {
            InitializeComponent();
        }

        public object ExpandableContent
        {
            get { return GetValue(ExpandableContentProperty); }

            set { SetValue(ExpandableContentProperty, value); }
        }

        public string HeaderTitle
        {
            get { return (string)GetValue(HeaderTitleProperty); }

            set { SetValue(HeaderTitleProperty, value); }
        }

        public string HeaderImage
        {
            get { return (string)GetValue(HeaderImageProperty); }

            set { SetValue(HeaderImageProperty, value); }
        }

        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }

            set { SetValue(IsExpandedProperty, value); }
        }

        private void StackPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any mouse button pressed on the header panel flips the state.
            IsExpanded = !IsExpanded;
        }

        private void StackPanel_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on every Loaded event, so the panel opens each time it enters the visual tree,
            // replacing any value set before then.
            IsExpanded = true;
        }
    }
}
