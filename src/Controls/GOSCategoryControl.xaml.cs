/*
 * A category header that exposes a left-hand content slot, an image and a text as dependency
 * properties for its XAML to bind to. The constructor makes the control its own DataContext, so
 * those bindings resolve against these properties without naming a source; any DataContext
 * inherited from a parent is replaced.
 */
using System.Windows;
using System.Windows.Media;

namespace Ellemex.Recode.Controls
{
    /// <summary>
    /// Interaction logic for GOSCategoryControl.xaml
    /// </summary>
    public partial class GOSCategoryControl
    {
        /// <summary>
        /// LeftContent defaults to null; ImageSource and Text are registered without metadata, so
        /// they default to null as well.
        /// </summary>
        public static readonly DependencyProperty LeftContentProperty =
            DependencyProperty.Register("LeftContent", typeof(object), typeof(GOSCategoryControl),
                new UIPropertyMetadata(null));

        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(GOSCategoryControl));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(GOSCategoryControl));

        public GOSCategoryControl()
        {
            InitializeComponent();
            // Runs after InitializeComponent, so every binding in the loaded XAML without an
            // explicit source resolves against this instance.
            this.DataContext = this;
        }

        #region public properties
        public object LeftContent
        {
            get { return (object)GetValue(LeftContentProperty); }
            set { SetValue(LeftContentProperty, value); }
        }

        /// <summary>
        /// Gets or sets the image source.
        /// </summary>
        /// <value>The image source.</value>
        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>The text.</value>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        #endregion
    }
}
