using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ellemex.Recode.CommonContracts;
using Ellemex;
using Ellemex.Recode.CommonContracts.Encoding;
using Ellemex.Recode.Utilities;

namespace Ellemex.Recode.Controls
{
    /// <summary>
    /// Interaction logic for TitleSelectionControl.xaml
    /// </summary>
    public partial class TitleSelectionControl : UserControl
    {
        public TitleSelectionControl()
        {
            InitializeComponent();
            this.SizeChanged += TitleSelectionControl_SizeChanged;
        }

        void TitleSelectionControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (!e.WidthChanged)
                return;

            //== we want to adjust the width of the treelist control on size changes (on size changes of this control (-> window))

            //== if we're becomming smaller than actual size...
            if (e.NewSize.Width < e.PreviousSize.Width)
            {
                var columnDefinitions = this.parentGrid.ColumnDefinitions;

                //== if actual column 0 (treelist) has minimum width, than adjust player (column 2)
                //(to ensure playing is as long as possible, even falls back to overlapping with treelist)
                if (columnDefinitions[0].ActualWidth <= columnDefinitions[0].MinWidth)
                {
                    columnDefinitions[2].Width = new GridLength(Math.Max(0, e.NewSize.Width - columnDefinitions[1].ActualWidth - columnDefinitions[0].ActualWidth));
                }
            }
        }

        private Point _startPoint;

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //== get current position
            _startPoint = e.GetPosition(parentGrid);
            
            //== simple capturing of grid would result in loosing mouse capture during sizing up (mouse gets over player window)
            //== therefore root parent grid is captured
            splitterGrid.CaptureMouse();
            e.Handled = true;
        }

        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            var columnDefinitions = parentGrid.ColumnDefinitions;
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                var currentPoint = e.GetPosition(parentGrid);

                //== calculate width
                var delta = columnDefinitions[2].ActualWidth + _startPoint.X - currentPoint.X;

                //== check for minimum treelist width
                if (delta >= columnDefinitions[2].MinWidth && //check delta as the whole next time frame would respond to new width of treelist)
                    (parentGrid.ActualWidth - delta - columnDefinitions[1].ActualWidth) >= columnDefinitions[0].MinWidth)
                {
                    columnDefinitions[2].Width = new GridLength(delta);
                    _startPoint = currentPoint;
                }
            }
        }

        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            splitterGrid.ReleaseMouseCapture();
        }
    }
}
