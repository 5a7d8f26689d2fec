/*
 * Turns mouse drags on a crop overlay into a crop rectangle in source-video pixels and shows that
 * crop back as a display margin. Dragging an ellipse handle moves the edges matching its alignment
 * to the cursor. Dragging the frame shifts all four margins by the mouse delta. Both paths go
 * through ApplyCrop, which scales display margins to the source resolution, lets the crop model
 * adjust for aspect ratio and stores the result. The two converters do the reverse scaling for
 * display and choose resize cursors from a rotation value. A drag needs the button-down handler
 * first, since it records _startPoint and captures the mouse.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Shapes;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Helper;
using Ellemex.Recode.ViewModels;

namespace Ellemex.Recode.Controls
{
    public partial class CropVideoOverlayControl : Window
    {
        /// <summary>
        /// Last mouse position in root coordinates; it is set when a drag begins and moved to each
        /// processed position by CropFrame_MouseMove, so each move applies only the step since the
        /// previous event.
        /// </summary>
        private Point _startPoint;

        /// <summary>
        /// ApplyCrop does nothing unless this data context is a MasterPlaybackVM with crop
        /// settings.
        /// </summary>
        public CropVideoOverlayControl(object dataContext)
        {
            InitializeComponent();
            DataContext = dataContext;
        }

        static CropVideoOverlayControl()
        {
            DesignerSupport.Initialize();
        }

        private void Ellipse_MouseMove(object sender, MouseEventArgs e)
        {
            // Moves without the left button held are ignored, so hovering never changes the crop.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Get current mouse position in the overlay control
                Point currentPoint = e.GetPosition(root);

                // Starts from the frame's current margin so the edges this handle doesn't control
                // keep their values.
                Thickness newMargin = CropFrame.Margin;

                Ellipse ellipse = sender as Ellipse;

                HorizontalEdge horEdge = HorizontalEdge.None;
                VerticalEdge vertEdge = VerticalEdge.None;
                
                // The handle's alignment tells which edges it drags; a handle that is neither top
                // nor bottom aligned leaves both vertical edges alone and passes
                // VerticalEdge.None.
                if (ellipse.VerticalAlignment == VerticalAlignment.Top)
                {
                    vertEdge = VerticalEdge.Top;
                    newMargin.Top = currentPoint.Y;
                }
                else if (ellipse.VerticalAlignment == VerticalAlignment.Bottom)
                {
                    vertEdge = VerticalEdge.Bottom;
                    // Bottom and right margins are distances from the far side, so they come from
                    // the root size; a root height of 360 and cursor Y of 300 give a bottom margin
                    // of 60.
                    newMargin.Bottom = root.ActualHeight - currentPoint.Y;
                }

                if (ellipse.HorizontalAlignment == HorizontalAlignment.Left)
                {
                    horEdge = HorizontalEdge.Left;
                    newMargin.Left = currentPoint.X;
                }
                else if (ellipse.HorizontalAlignment == HorizontalAlignment.Right)
                {
                    horEdge = HorizontalEdge.Right;
                    newMargin.Right = root.ActualWidth - currentPoint.X;
                }

                // Handle drags pass resizeRect as true, while frame moves pass false.
                ApplyCrop(newMargin, horEdge, vertEdge, true);
            }
        }

        /// <summary>
        /// Converts a display-space margin into a crop in source pixels and writes it to the view
        /// model; CropFrame.Margin itself is not set here.
        /// </summary>
        private void ApplyCrop(Thickness margin, HorizontalEdge horEdge, VerticalEdge vertEdge, bool resizeRect)
        {
            // Get the crop settings
            MasterPlaybackVM playbackVM = DataContext as MasterPlaybackVM;

            // Skips silently when there is no crop model or the root has no size yet, since a zero
            // width or height would make the scale factors infinite.
            if (playbackVM != null && playbackVM.CropSettings != null && root.ActualHeight != 0 && root.ActualWidth != 0)
            {
                VideoCropVM videoCrop = playbackVM.CropSettings;
                
                // Convert from display resolution to source resolution
                double scaleY = videoCrop.SourceResolution.Vertical / root.ActualHeight;
                // With a 1920x1080 source shown at 640x360, scaleX and scaleY are both 3, so a
                // display right margin of 40 becomes a crop of 120 source pixels.
                double scaleX = videoCrop.SourceResolution.Horizontal / root.ActualWidth;

                CropRectD newCrop = new CropRectD();
                newCrop.Left = margin.Left * scaleX;
                newCrop.Top = margin.Top * scaleY;
                newCrop.Right = margin.Right * scaleX;
                newCrop.Bottom = margin.Bottom * scaleY;

                // Apply aspect ratio
                videoCrop.ApplyAspectRatio(ref newCrop, horEdge, vertEdge, resizeRect);
                
                // Update crop in view model
                videoCrop.Crop = newCrop;
            }
        }

        private void Element_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Records where the drag starts and captures the mouse so move events keep reaching
            // this element even after the cursor leaves it.
            _startPoint = e.GetPosition(root);
            (sender as FrameworkElement).CaptureMouse();
        }

        /// <summary>
        /// Releasing capture ends the drag; later moves go to whichever element is under the
        /// cursor.
        /// </summary>
        private void Element_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            (sender as FrameworkElement).ReleaseMouseCapture();
        }

        private void CropFrame_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Get current mouse position in the overlay control
                Point currentPoint = e.GetPosition(root);

                Thickness newMargin = CropFrame.Margin;
                
                // Adding the delta to top and left and subtracting it from bottom and right keeps
                // the frame's size. A move from (100,50) to (110,45) makes Left 10 larger, Right
                // 10 smaller, Top 5 smaller and Bottom 5 larger.
                newMargin.Top += currentPoint.Y - _startPoint.Y;
                newMargin.Bottom -= currentPoint.Y - _startPoint.Y;
                newMargin.Left += currentPoint.X - _startPoint.X;
                newMargin.Right -= currentPoint.X - _startPoint.X;

                // Advancing the start point makes the next delta incremental rather than measured
                // from the drag start.
                _startPoint = currentPoint;

                // Apply new margin
                ApplyCrop(newMargin, HorizontalEdge.None, VerticalEdge.None, false);
            }
        }
    }

    /// <summary>
    /// Scales a source-pixel crop into a display margin, the inverse of the scaling in ApplyCrop.
    /// </summary>
    public class CropPixelsToDisplayPixelsConverter : IMultiValueConverter
    {
        #region Implementation of IMultiValueConverter

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Four inputs: Display width, display height, resolution, crop
                if (values[0] is double && values[1] is double && values[2] is Resolution && values[3] is CropRectD)
                {
                    double displayWidth = (double)values[0];
                    double displayHeight = (double)values[1];
                    Resolution resolution = (Resolution)values[2];
                    CropRectD crop = (CropRectD)values[3];

                    if (displayHeight != 0 && displayWidth != 0 && resolution != null && crop != null)
                    {
                        // Scale crop to displayresolution
                        double scaleY = displayHeight / resolution.Vertical;
                        double scaleX = displayWidth / resolution.Horizontal;

                        // Each edge is clamped to at least 0. With a 640x360 display and a
                        // 1920x1080 source, crop Left 120 becomes a margin of 40.
                        return new Thickness(Math.Max(0, crop.Left * scaleX), 
                            Math.Max(0, crop.Top * scaleY), 
                            Math.Max(0, crop.Right * scaleX), 
                            Math.Max(0, crop.Bottom * scaleY));
                    }
                }
            }
            catch
            {
                // Return fallback data
            }

            return new Thickness(0);
        }

        /// <summary>
        /// The conversion is one-way; binding back throws.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }

    /// <summary>
    /// Picks the resize cursor for a handle from an integer angle and the cursor name given as the
    /// parameter.
    /// </summary>
    public class RotateToCursorConverter : IValueConverter
    {
        #region Implementation of IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed int and the parameter a string; any other input yields
            // null.
            if (value is int && parameter is string)
            {
                string direction = (string)parameter;

                switch ((int)value)
                {
                    // At 0 and 180 the named cursor is returned unchanged, since a half turn keeps
                    // each axis on its own line.
                    case 0:
                        {
                            switch (direction)
                            {
                                case "SizeNWSE":
                                    return Cursors.SizeNWSE;
                                case "SizeNS":
                                    return Cursors.SizeNS;
                                case "SizeNESW":
                                    return Cursors.SizeNESW;
                                case "SizeWE":
                                    return Cursors.SizeWE;
                            }
                            break;
                        }
                    // At 90 and 270 the axes trade places: NS and WE swap, and each diagonal
                    // becomes the other.
                    case 90:
                        {
                            switch (direction)
                            {
                                case "SizeNWSE":
                                    return Cursors.SizeNESW;
                                case "SizeNS":
                                    return Cursors.SizeWE;
                                case "SizeNESW":
                                    return Cursors.SizeNWSE;
                                case "SizeWE":
                                    return Cursors.SizeNS;
                            }
                            break;
                        }
                    case 180:
                        {
                            switch (direction)
                            {
                                case "SizeNWSE":
                                    return Cursors.SizeNWSE;
                                case "SizeNS":
                                    return Cursors.SizeNS;
                                case "SizeNESW":
                                    return Cursors.SizeNESW;
                                case "SizeWE":
                                    return Cursors.SizeWE;
                            }
                            break;
                        }
                    case 270:
                        {
                            switch (direction)
                            {
                                case "SizeNWSE":
                                    return Cursors.SizeNESW;
                                case "SizeNS":
                                    return Cursors.SizeWE;
                                case "SizeNESW":
                                    return Cursors.SizeNWSE;
                                case "SizeWE":
                                    return Cursors.SizeNS;
                            }
                            break;
                        }
                }
            }

            // Reached for any other angle, such as 45, or for a name outside the four handled
            // ones.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
