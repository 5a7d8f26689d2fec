/*
 * The line that marks where a dragged item would be inserted: drawn along the top (IsInFirstHalf)
 * or bottom edge of the target item container, or along its left or right edge when the separator
 * is vertical. Only one line is shown at a time: Create detaches the line made before.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Ellemex.Recode.Helper.DragDrop
{
    public class InsertionAdorner : Adorner
    {
        private static readonly Pen LinePen = CreatePen();
        private static InsertionAdorner _current;

        private readonly bool _isSeparatorHorizontal;
        private readonly AdornerLayer _adornerLayer;
        private bool _isAttached;

        private InsertionAdorner(bool isSeparatorHorizontal, bool isInFirstHalf, UIElement adornedElement, AdornerLayer adornerLayer)
            : base(adornedElement)
        {
            _isSeparatorHorizontal = isSeparatorHorizontal;
            _adornerLayer = adornerLayer;
            IsInFirstHalf = isInFirstHalf;
            IsHitTestVisible = false;
            _adornerLayer.Add(this);
            _isAttached = true;
        }

        public bool IsInFirstHalf { get; set; }

        public static InsertionAdorner Create(bool isSeparatorHorizontal, bool isInFirstHalf, UIElement adornedElement, AdornerLayer adornerLayer)
        {
            if (_current != null)
            {
                _current.Detach();
            }
            _current = new InsertionAdorner(isSeparatorHorizontal, isInFirstHalf, adornedElement, adornerLayer);
            return _current;
        }

        public void Detach()
        {
            if (_isAttached)
            {
                _adornerLayer.Remove(this);
                _isAttached = false;
            }
            if (_current == this)
            {
                _current = null;
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Size size = AdornedElement.RenderSize;
            Point start;
            Point end;
            if (_isSeparatorHorizontal)
            {
                double y = IsInFirstHalf ? 0 : size.Height;
                start = new Point(0, y);
                end = new Point(size.Width, y);
            }
            else
            {
                double x = IsInFirstHalf ? 0 : size.Width;
                start = new Point(x, 0);
                end = new Point(x, size.Height);
            }
            drawingContext.DrawLine(LinePen, start, end);
        }

        private static Pen CreatePen()
        {
            var pen = new Pen(Brushes.DimGray, 2);
            pen.Freeze();
            return pen;
        }
    }
}
