/*
 * The row of edit parts of TimeSpanPicker (hours, minutes, ... and the separators between them).
 * Parts is the view over the part objects; its current item is the part the picker's up/down
 * buttons change, and it follows the selected (focused) part because the list box keeps its
 * selection and the view's current item in step. The parts are shown by the DataTemplates of
 * TimeSpanPicker's resources.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Ellemex.Recode.Controls
{
    public class MultiplePartsEditBox : ListBox
    {
        public static readonly DependencyProperty PartsProperty = DependencyProperty.Register("Parts", typeof(ICollectionView), typeof(MultiplePartsEditBox),
            new PropertyMetadata(null, (d, e) => ((MultiplePartsEditBox)d).ItemsSource = (ICollectionView)e.NewValue));

        public MultiplePartsEditBox()
        {
            IsSynchronizedWithCurrentItem = true;
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            ItemsPanel = new ItemsPanelTemplate(panel);
        }

        public ICollectionView Parts
        {
            get { return (ICollectionView)GetValue(PartsProperty); }
            set { SetValue(PartsProperty, value); }
        }
    }
}
