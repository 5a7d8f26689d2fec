/*
 * Keeps a video crop as four margins, in source pixels, cut inward from each frame edge; the kept
 * area is width minus Left and Right by height minus Top and Bottom. VideoCropVM edits the crop of
 * one media item. ResetMediaItem writes the crop back to the previous item, then loads the new
 * item's mode, margins and ratio choice, and takes the resolution and pixel aspect from its first
 * video stream. Each side setter changes one margin, and ApplyAspectRatio then keeps the area
 * inside the frame and at least 20 px wide or tall, and for a fixed ratio resizes it anchored to
 * the edited edge. UpdateMediaItem writes the rounded result back to the item.
 */
using System;
using System.Linq;
using Ellemex.Recode.Helper;
using Ellemex.Recode.CommonContracts;

namespace Ellemex.Recode.ViewModels
{
    public class CropRectD
    {
        /// <summary>
        /// Margins are doubles, so ratio math can give fractional pixels; they are rounded only
        /// when read as ints or turned into a CropRect.
        /// </summary>
        public double Left;
        public double Top;
        public double Right;
        public double Bottom;

        public CropRectD()
        {
            Left = 0;
            Right = 0;
            Top = 0;
            Bottom = 0;
        }

        public bool IsEmpty()
        {
            // True only when all four margins are exactly zero, meaning nothing is cropped.
            return Left == 0 && Right == 0 && Top == 0 && Bottom == 0;
        }

        public CropRectD(CropRect cropRect)
        {
            // A null CropRect yields an all-zero crop, the same as the default constructor.
            if (cropRect != null)
            {
                Left = cropRect.Left;
                Right = cropRect.Right;
                Top = cropRect.Top;
                Bottom = cropRect.Bottom;
            }
            else
            {
                Left = 0;
                Right = 0;
                Top = 0;
                Bottom = 0;
            }
        }

        public CropRectD(CropRectD cropRect)
        {
            // Copies the values into a new object; cropRect must not be null.
            Left = cropRect.Left;
            Right = cropRect.Right;
            Top = cropRect.Top;
            Bottom = cropRect.Bottom;
        }

        public void OffsetX(double value)
        {
            // Moves the window sideways while keeping its width: Left grows by the value and Right
            // shrinks by the same amount. Example: Left 10, Right 30, OffsetX(5) gives 15 and 25.
            if (value != 0)
            {
                Left += value;
                Right -= value;
            }
        }

        public void OffsetY(double value)
        {
            if (value != 0)
            {
                Top += value;
                Bottom -= value;
            }
        }

        public CropRect ToCropRect()
        {
            // Math.Round on a double rounds midpoints to even: 2.5 gives 2 and 3.5 gives 4.
            return new CropRect { Left = (int)Math.Round(Left), Right = (int)Math.Round(Right), Top = (int)Math.Round(Top), Bottom = (int)Math.Round(Bottom) };
        }

    }
    public class VideoCropVM : NotifyPropertyBase
    {
        public enum ShiftingSide
        {
            Left,
            Top,
            Right,
            Bottom
        };

        public Resolution SourceResolution
        {
            get { return _sourceResolution; }
            set
            {
                if (_sourceResolution != value)
                {
                    _sourceResolution = value;
                    ReportPropertyChanged("SourceResolution");
                }
            }
        }

        public double SourceAspectRatio
        {
            get { return _sourceAspectRatio; }
            set
            {
                if (_sourceAspectRatio != value)
                {
                    _sourceAspectRatio = value;
                    ReportPropertyChanged("SourceAspectRatio");
                }
            }
        }
        public CropMode Mode
        {
            get
            {
                return _mode;
            }
            set
            {
                if (_mode != value)
                {
                    _mode = value;
                    ReportPropertyChanged("Mode");

                    // Deactivating reapplies the ratio with no anchored edge. Any other mode
                    // replaces the crop with the item's auto-detected one.
                    if (value == CropMode.Deactivated)
                    {
                        if (ApplyAspectRatio(ref _rect, HorizontalEdge.None, VerticalEdge.None))
                        {
                            ReportAllCropSides();
                            ReportPropertyChanged("Crop");
                        }
                    }
                    else
                    {
                        // The task at once hands the work back to the UI dispatcher, so detection
                        // runs on the UI thread under the wait cursor, and the setter returns
                        // before Crop changes. With no media item, the null result becomes an
                        // all-zero crop.
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            System.Windows.Application.Current.Dispatcher.Invoke(()=>
                            { 
                                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                                var autoDetected = _mediaItem?.GetAutoDetectedCrop();
                                Crop = new CropRectD(autoDetected);
                                System.Windows.Input.Mouse.OverrideCursor = null;
                            });
                        });
                    }
                }

            }
        }

        public CropAspectRatio AspectRatio
        {
            get
            {
                return _aspectRatio;
            }
            set
            {
                if (_aspectRatio != value)
                {
                    _aspectRatio = value;
                    ReportPropertyChanged("AspectRatio");

                    // No edge is anchored here, so a ratio change trims the area evenly on both
                    // sides.
                    if (ApplyAspectRatio(ref _rect, HorizontalEdge.None, VerticalEdge.None))
                    {
                        OnModifyed.Invoke(this, new EventArgs());
                        ReportAllCropSides();
                        ReportPropertyChanged("Crop");
                    }
                }
            }
        }

        public CropSelectionColor SelectionColor
        {
            get
            {
                // Stored in the global options, so every instance shares one color.
                return Locator.Options.VideoEditing.CropSelectionColor;
            }
            set // not neecessary to allow to modify(not used) but to be recognized as binding target
            {
                if (SelectionColor != value)
                {
                    Locator.Options.VideoEditing.CropSelectionColor = value;
                    ReportPropertyChanged("SelectionColor");
                }
            }
        }

        public int Left
        {
            get
            {
                // Sides are reported as rounded ints while _rect keeps doubles.
                return (int)Math.Round(_rect.Left);
            }
            set
            {
                if (_rect.Left != value)
                {
                    _rect.Left = value;
                    // OnModifyed fires before the bounds and ratio step, even if that step moves
                    // the value back.
                    OnModifyed.Invoke(this, new EventArgs());
                    // If the ratio step changed the rectangle, all four sides are re-reported;
                    // otherwise only this one is. Crop is reported either way.
                    if (ApplyAspectRatio(ref _rect, HorizontalEdge.Left, VerticalEdge.None))
                    {
                        ReportAllCropSides();
                    }
                    else
                        ReportPropertyChanged("Left");
                    ReportPropertyChanged("Crop");
                }
            }
        }
        public int Top
        {
            get
            {
                return (int)Math.Round(_rect.Top);
            }
            set
            {
                if (_rect.Top != value)
                {
                    _rect.Top = value;
                    OnModifyed.Invoke(this, new EventArgs());
                    // A Top edit anchors the top edge, so the ratio step rebuilds the width from
                    // the new height.
                    if (ApplyAspectRatio(ref _rect, HorizontalEdge.None, VerticalEdge.Top))
                    {
                        ReportAllCropSides();
                    }
                    else
                        ReportPropertyChanged("Top");
                    ReportPropertyChanged("Crop");
                }
            }
        }
        public int Right
        {
            get
            {
                return (int)Math.Round(_rect.Right);
            }
            set
            {
                if (_rect.Right != value)
                {
                    _rect.Right = value;
                    OnModifyed.Invoke(this, new EventArgs());
                    // A Right edit anchors the right edge; any width change is taken from Left.
                    if (ApplyAspectRatio(ref _rect, HorizontalEdge.Right, VerticalEdge.None))
                    {
                        ReportAllCropSides();
                    }
                    else
                        ReportPropertyChanged("Right");
                    ReportPropertyChanged("Crop");
                }
            }
        }
        public int Bottom
        {
            get
            {
                return (int)Math.Round(_rect.Bottom);
            }
            set
            {
                if (_rect.Bottom != value)
                {
                    _rect.Bottom = value;
                    OnModifyed.Invoke(this, new EventArgs());
                    // A Bottom edit anchors the bottom edge, and a height change is taken from
                    // Top.
                    if (ApplyAspectRatio(ref _rect, HorizontalEdge.None, VerticalEdge.Bottom))
                    {
                        ReportAllCropSides();
                    }
                    else
                        ReportPropertyChanged("Bottom");
                    ReportPropertyChanged("Crop");
                }
            }
        }

        public CropRectD Crop
        {
            get
            {
                return _rect;
            }
            set
            {
                // Compares references, so changing the current instance and assigning it again
                // raises nothing. No bounds or ratio check is made.
                if (_rect != value)
                {
                    _rect = value;
                    OnModifyed.Invoke(this, new EventArgs());
                    ReportPropertyChanged("Crop");
                    ReportAllCropSides();
                }
            }
        }

        /// <summary>
        /// Starts with an empty handler, so the Invoke calls need no null check.
        /// </summary>
        public event EventHandler OnModifyed = (a, b) => { };
        private Resolution _sourceResolution;
        private double _sourceAspectRatio;
        private CropRectD _rect = new CropRectD();
        CropMode _mode;
        CropAspectRatio _aspectRatio;
        /// <summary>
        /// Square pixels are assumed until a video stream gives a value.
        /// </summary>
        double _pixelAspectRatio = 1.0;
        IMediaItem _mediaItem;

        public VideoCropVM(IMediaItem mediaItem)
        {
            ResetMediaItem(mediaItem);
        }

        private void ReportAllCropSides()
        {
            ReportPropertyChanged("Left");
            ReportPropertyChanged("Top");
            ReportPropertyChanged("Right");
            ReportPropertyChanged("Bottom");
        }

        public void ResetMediaItem(IMediaItem mediaItem)
        {
            // The same item again does nothing, and nothing is written back.
            if (_mediaItem == mediaItem)
                return;

            // The crop being edited is written to the previous item before the switch. A null new
            // item stops here and leaves the current values in place.
            UpdateMediaItem();
            _mediaItem = mediaItem;
            if (mediaItem == null)
                return;

            // The field is set directly, bypassing the Mode setter, which would reapply the ratio
            // or start auto-detection.
            _mode = _mediaItem.CropMode;
            ReportPropertyChanged("Mode");

            // Set through the property, so OnModifyed fires and all sides are reported.
            Crop = new CropRectD(_mediaItem.Crop);

            _aspectRatio = _mediaItem.CropAspect;
            ReportPropertyChanged("AspectRatio");
            ReportPropertyChanged("Mode");

            // Only the first video stream is used; the break ends the loop after it.
            foreach (var videoStream in mediaItem.Descendants().Where(a => a is IVideoStream).Select(a => a as IVideoStream))
            {
                SourceResolution = videoStream.VideoResolution;
                SourceAspectRatio = videoStream.AspectRatio;
                if (SourceResolution.Vertical != 0)
                {
                    // Pixel aspect is display aspect divided by storage aspect. Example: 720x576
                    // shown at 16:9 gives 1.778 / 1.25, about 1.422.
                    _pixelAspectRatio = SourceAspectRatio / ((double)SourceResolution.Horizontal / (double)SourceResolution.Vertical);
                }
                else
                {
                    // A zero height would divide by zero, so square pixels are assumed.
                    _pixelAspectRatio = 1.0;
                }
                break;
            }
        }

        public void UpdateMediaItem()
        {
            if (_mediaItem != null)
            {
                // The double margins are rounded to whole pixels here.
                _mediaItem.Crop = Crop.ToCropRect();
                _mediaItem.CropAspect = AspectRatio;
                _mediaItem.CropMode = Mode;
             }
        }

        /// <summary>
        /// applies current ratio to areaToCrop rectangle with specified anchors for height and width
        /// </summary>
        /// <param name="Rect">rectangle to crop</param>
        /// <param name="HorEdge">indicates which horizontal edge would "stick" to avoid cropping area crossing video resolution bounds</param>
        /// <param name="VertEdge">indicates which vertical edge would "stick" to avoid cropping area crossing video resolution bounds</param>
        /// <param name="resizeRect">if false, the rectangle is only shifted back into the bounds and the ratio is not applied</param>
        public bool ApplyAspectRatio(ref CropRectD Rect, HorizontalEdge HorEdge, VerticalEdge VertEdge, bool resizeRect = true)
        {
            // this whole shifting procedure is to avoid crop rectangle escaping the bounds

            if (VertEdge == VerticalEdge.Bottom)
                Rect.Bottom = Math.Min(Rect.Bottom, SourceResolution.Vertical - Top - 20);
            else if (VertEdge == VerticalEdge.Top)
                Rect.Top = Math.Min(Rect.Top, SourceResolution.Vertical - Bottom - 20);

            // Like the vertical case above, the edited side is capped so at least 20 px stay.
            // Example: width 1920 and Left 100 limit Right to 1800. The cap reads the rounded
            // Left, Right, Top and Bottom properties, which are taken from _rect.
            if (HorEdge == HorizontalEdge.Right)
                Rect.Right = Math.Min(Rect.Right, SourceResolution.Horizontal - Left - 20);
            else if (HorEdge == HorizontalEdge.Left)
                Rect.Left = Math.Min(Rect.Left, SourceResolution.Horizontal - Right - 20);

            // When resizing, negative margins are set to 0. In shift-only mode the window is moved
            // back into the frame without changing its size.
            if (resizeRect)
            {
                Rect.Bottom = Math.Max(0, Rect.Bottom);
                Rect.Top = Math.Max(0, Rect.Top);
                Rect.Right = Math.Max(0, Rect.Right);
                Rect.Left = Math.Max(0, Rect.Left);
            }
            else
            {
                // Example: Bottom -10 and Top 50 become Bottom 0 and Top 40, which moves the
                // window down 10 px and keeps its height.
                Rect.OffsetY(Rect.Bottom < 0 ? Rect.Bottom : 0);
                Rect.OffsetX(Rect.Right < 0 ? Rect.Right : 0);
                Rect.OffsetY(Rect.Top < 0 ? -Rect.Top : 0);
                Rect.OffsetX(Rect.Left < 0 ? -Rect.Left : 0);
            }

            // False here means no ratio resize took place.
            if (AspectRatio == CropAspectRatio.Adaptive || !resizeRect)
                return false;

            //to avoid cropping area becomming smaller than 20px
            var width = SourceResolution.Horizontal - Rect.Right - Rect.Left;
            // Size of the kept area, which the ratio step changes.
            var height = SourceResolution.Vertical - Rect.Bottom - Rect.Top;
            var newWidth = width;
            var newHeight = height;

            //Get correct aspect rect sizes
            if (resizeRect && ApplyAspectRatio(ref newWidth, ref newHeight, HorEdge, VertEdge))
            {
                //Make crop
                //since ApplyAspectRatio may fail if neew crop sizes are out of bounds 
                //we should make sorces crop only in case when ApplyAspectRatio finished conversion procedure and new sizes differ from initial
                if (newWidth != width)
                {
                    // With no horizontal anchor, the change is split evenly: width 1000 to 800
                    // adds 100 to Left. On a Right edit, Left takes the whole difference and the
                    // edited right margin stays. On a Left edit, Left stays and Right takes the
                    // difference.
                    if (HorEdge == HorizontalEdge.None)
                        Rect.Left += (width - newWidth) / 2;
                    else
                        if ((HorEdge == HorizontalEdge.Right) == (VertEdge == VerticalEdge.None))
                        Rect.Left += width - newWidth;

                    // Left is clamped to [0, Horizontal - newWidth], and Right is then derived so
                    // that Left + newWidth + Right equals the frame width exactly.
                    Rect.Left = Math.Min(Math.Max(Rect.Left, 0), SourceResolution.Horizontal - newWidth);
                    Rect.Right = SourceResolution.Horizontal - Rect.Left - newWidth;
                }

                if (newHeight != height)
                {
                    // Same rule vertically: no vertical anchor centers the change. A Bottom edit
                    // moves Top, and a Top edit keeps Top and lets Bottom take the difference.
                    if (VertEdge == VerticalEdge.None)
                        Rect.Top += (height - newHeight) / 2;
                    else
                        if ((VertEdge == VerticalEdge.Bottom) == (HorEdge == HorizontalEdge.None))
                        Rect.Top += height - newHeight;

                    Rect.Top = Math.Min(Math.Max(Rect.Top, 0), SourceResolution.Vertical - newHeight);
                    Rect.Bottom = SourceResolution.Vertical - Rect.Top - newHeight;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Turns the chosen ratio into storage pixels by dividing by the pixel aspect, then fits
        /// one side to the other. Returns true when a size changed or was clamped to the frame.
        /// </summary>
        private bool ApplyAspectRatio(ref double Width, ref double Height, HorizontalEdge HorEdge, VerticalEdge VertEdge)
        {
            /// Find current aspect ratio
            double aspectRatio = 1.0;
            switch (AspectRatio)
            {
                case CropAspectRatio.Source:
                    aspectRatio = this.SourceAspectRatio;
                    break;
                case CropAspectRatio.Ratio_4_3:
                    aspectRatio = 4.0 / 3;
                    break;
                case CropAspectRatio.Ratio_16_9:
                    aspectRatio = 16.0 / 9.0;
                    break;
                case CropAspectRatio.Ratio_16_10:
                    aspectRatio = 16.0 / 10.0;
                    break;
                case CropAspectRatio.Ratio_21_9:
                    aspectRatio = 21.0 / 9.0;
                    break;
                default:
                    // Adaptive, or any value not listed, means there is no fixed ratio to apply.
                    return false;
            }

            // Example: a 16:9 target with pixel aspect 1.422 becomes 1.25 in storage pixels.
            if (_pixelAspectRatio != 0)
                aspectRatio /= _pixelAspectRatio;

            //Check the args
            if ((aspectRatio == 0) || (Width == 0) || (Height == 0))
            {
                return false;
            }

            bool flag = false;

            // With both edges anchored, a too-narrow area gets a wider width, and otherwise the
            // height follows the width. With one anchor, a vertical edit makes the width follow
            // the height, and a horizontal or no edit makes the height follow the width.
            if ((HorEdge != HorizontalEdge.None) && (VertEdge != VerticalEdge.None))
            {
                flag = ((Width / Height) < aspectRatio);
            }
            else
            {
                flag = (VertEdge != VerticalEdge.None);
            }
            var o_width = Width;
            if (flag)
            {
                // Example: height 800 at 1.778 gives width 1422.2. In a 1280-wide frame this is
                // capped to 1280, the height becomes 720, and the method returns true.
                Width = Height * aspectRatio;

                if (Width > this.SourceResolution.Horizontal)
                {
                    Width = this.SourceResolution.Horizontal;
                    Height = Width / aspectRatio;
                    return true;
                }

                // True only if the width actually changed.
                return o_width != Width;
            }

            var o_height = Height;
            Height = Width / aspectRatio;

            if (Height > this.SourceResolution.Vertical)
            {
                Height = this.SourceResolution.Vertical;
                Width = Height * aspectRatio;
                return true;
            }


            // True only if the height actually changed.
            return o_height != Height;
        }

        /// <summary>
        /// OnModifyed fires up front only when a crop exists; the setters below may fire it again.
        /// The order is: deactivate (reapplying the ratio to the old crop), install an empty crop,
        /// then select Source. For the empty crop that ratio changes nothing: 720x576 at 16:9 with
        /// pixel aspect 1.422 gives 1.25, and 720 / 1.25 = 576.
        /// </summary>
        public void RevertToOriginal()
        {
            /// non empty
            if (_rect != null && !_rect.IsEmpty())
                OnModifyed.Invoke(this, new EventArgs());

            Mode = CropMode.Deactivated;
            Crop = new CropRectD();
            AspectRatio = CropAspectRatio.Source;
        }
    }
}
