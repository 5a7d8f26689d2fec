/*
 * Keeps a separate child window pinned to a chosen spot on this WPF control while the host window
 * moves or resizes. On Loaded the control finds its host window and gets the child from
 * CreateChild. It then subscribes to host and child events, sets the child's owner from ZOrder,
 * positions the child and shows it. On Unloaded it undoes this and closes the child. Each position
 * lines up a fractional point on this control with a fractional point on the child, and tries
 * AnchorPointFallbacks in order while the result lands outside the screen's working area.
 * EnumValueListConverter lets XAML give these lists as comma-separated enum names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Point = System.Windows.Point;
using Screen = System.Windows.Forms.Screen;
using Vector = System.Windows.Vector;
using Ellemex.Recode.Utilities;
using Ellemex.Recode.Helper;
namespace Ellemex.Recode.Controls
{
    public abstract class Anchor : Control
    {
        /// <summary>
        /// host is the window containing this control, looked up on each Loaded; child is the
        /// pinned window, null until created and set back to null on Unloaded.
        /// </summary>
        Window host;
        Window child;

        /// <summary>
        /// Instantiates the child window to be shown with this anchor. This function is called on Loaded(), i.e. don't instantiate in the constructor.
        /// </summary>
        protected abstract Window CreateChild();

        protected Anchor()
        {
            Focusable = false;
            // Window.GetWindow only finds a host once the control is in a window's tree, so all
            // window wiring waits for Loaded.
            Loaded += self_Loaded;
            Unloaded += self_Unloaded;
        }

        #region Dependency properties

        #region ZOrder

        /// <summary>
        /// Read once on Loaded: BelowCurrentWindow makes the host's own owner the child's owner,
        /// and any other value makes the host the owner.
        /// </summary>
        readonly public static DependencyProperty ZOrderProperty = DependencyProperty.Register(
            "ZOrder", typeof(ZOrder), typeof(Anchor), new UIPropertyMetadata(ZOrder.AboveCurrentWindow));

        public ZOrder ZOrder
        {
            get { return (ZOrder)GetValue(ZOrderProperty); }
            set { SetValue(ZOrderProperty, value); }
        }

        #endregion ZOrder

        #region AnchorPoints

        /// <summary>
        /// Only the first entry is the primary anchor point; when AnchorPoints and AnchoredPoints
        /// have equal counts, an entry's index also picks the AnchoredPoint used with it as a
        /// fallback.
        /// </summary>
        readonly public static DependencyProperty AnchorPointsProperty = DependencyProperty.Register(
            "AnchorPoints", typeof(IList<AnchorPoint>), typeof(Anchor), new UIPropertyMetadata(new List<AnchorPoint> { AnchorPoint.Center }));

        [SuppressMessage("Microsoft.Usage",
            "CA2227:CollectionPropertiesShouldBeReadOnly",
            Justification = "Set in XAML")]
        [TypeConverter(typeof(EnumValueListConverter<AnchorPoint>))]
        public IList<AnchorPoint> AnchorPoints
        {
            get
            {
                return (IList<AnchorPoint>)GetValue(AnchorPointsProperty);
            }
            set
            {
                SetValue(AnchorPointsProperty, value);
            }
        }

        #endregion AnchorPoints

        #region CurrentAnchorPoint

        /// <summary>
        /// Written by UpdateChildPosition with the anchor point it last used: the first
        /// AnchorPoints entry, or the last fallback tried.
        /// </summary>
        readonly public static DependencyProperty CurrentAnchorPointProperty =
            DependencyProperty.Register("CurrentAnchorPoint", typeof(AnchorPoint), typeof(Anchor), new UIPropertyMetadata(AnchorPoint.Center));

        public AnchorPoint CurrentAnchorPoint
        {
            get { return (AnchorPoint)GetValue(CurrentAnchorPointProperty); }
            set { SetValue(CurrentAnchorPointProperty, value); }
        }

        #endregion CurrentAnchorPoint

        #region AnchoredPoints

        /// <summary>
        /// The point on the child that is laid over the anchor point; only the first entry is used
        /// unless the count matches AnchorPoints.
        /// </summary>
        readonly public static DependencyProperty AnchoredPointsProperty = DependencyProperty.Register(
            "AnchoredPoints", typeof(IList<AnchoredPoint>), typeof(Anchor), new UIPropertyMetadata(new List<AnchoredPoint> { AnchoredPoint.Center }));

        [SuppressMessage("Microsoft.Usage",
            "CA2227:CollectionPropertiesShouldBeReadOnly",
            Justification = "Set in XAML")]
        [TypeConverter(typeof(EnumValueListConverter<AnchoredPoint>))]
        public IList<AnchoredPoint> AnchoredPoints
        {
            get
            {
                return (IList<AnchoredPoint>)GetValue(AnchoredPointsProperty);
            }
            set
            {
                SetValue(AnchoredPointsProperty, value);
            }
        }

        #endregion AnchoredPoints

        #region AnchorPointFallback

        /// <summary>
        /// Empty by default, so without fallbacks the primary position is kept even when it is
        /// off-screen.
        /// </summary>
        public readonly static DependencyProperty AnchorPointFallbackProperty =
            DependencyProperty.Register(
                "AnchorPointFallback", typeof(IList<AnchorPoint>), typeof(Anchor), new UIPropertyMetadata(new List<AnchorPoint> {}));

        [SuppressMessage("Microsoft.Usage",
            "CA2227:CollectionPropertiesShouldBeReadOnly",
            Justification = "Set in XAML")]
        [TypeConverter(typeof (EnumValueListConverter<AnchorPoint>))]
        public IList<AnchorPoint> AnchorPointFallbacks
        {
            get { return (IList<AnchorPoint>) GetValue(AnchorPointFallbackProperty); }
            set { SetValue(AnchorPointFallbackProperty, value); }
        }
        #endregion AnchorPointFallback

        #endregion Dependency properties

        #region Initialization

        protected Window Child
        {
            get { return child; }
        }

        /// <summary>
        /// Lets a derived class create the child before Loaded; self_Loaded then reuses it instead
        /// of calling CreateChild again.
        /// </summary>
        protected void InitializeChild()
        {
            child = CreateChild();
        }

        void self_Loaded(object sender, RoutedEventArgs e)
        {
            host = Window.GetWindow(this);
            // Outside a window nothing is subscribed and no child is created.
            if (host == null)
                return;

            host.LocationChanged += host_LocationChanged;
            host.SizeChanged += host_SizeChanged;
            if (child == null)
                child = CreateChild();

            child.Activated += child_Activated;
            child.SizeChanged += child_SizeChanged;
            child.Owner = ZOrder == ZOrder.BelowCurrentWindow ? host.Owner : host;

            // Placing the child before Show means it first appears at its anchored position.
            UpdateChildPosition();

            child.Show();
        }

        private void child_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A child under 3 units tall or a non-visible control parks the child off-screen; for
            // example, a child collapsing to height 0 moves to offscreenOffset.
            ForceOffScreen = Visibility != Visibility.Visible || e.NewSize.Height < 3;
            UpdateChildPosition();
        }

        /// <summary>
        /// Updates the position of the child window.
        /// </summary>
        protected void UpdateChildPosition()
        {
            // GetChildPositionFor throws InternalException when this control has no screen
            // connection; the warning is logged and the child keeps its last position.
            try
            {
                //== we need a local reference to the child
                var nativeChild = child;

                //== if off screen we'll position outside
                //== BUT do not change the offset, it'll be used on next positioning
                //== otherwise a layout change from an open row to closed and back to open row, would change the child offset on the first layout change -> thats bad)
                if (ForceOffScreen)
                {
                    if (nativeChild != null)
                    {
                        nativeChild.Top = offscreenOffset.Y;
                        nativeChild.Left = offscreenOffset.X;
                    }
                    return;
                }

                // With no anchor points the child does not move and CurrentAnchorPoint keeps its
                // old value.
                if (!AnchorPoints.Any())
                {
                    Trace.TraceWarning("UpdateChildPosition does not work. No anchor points in the list.");
                    return;
                }

                AnchorPoint anchorPoint = AnchorPoints.First();

                var offset = GetChildPositionFor(anchorPoint, AnchoredPoints.First());
                //validate if the created offset is ok... otherwise we need to fallback

                bool handleAnchoredPointsAsAnchorPoints = AnchoredPoints.Count != AnchorPoints.Count;

                // If the list counts differ, each fallback is paired with the first AnchoredPoint;
                // otherwise it uses the AnchoredPoint at the fallback's index in AnchorPoints, or
                // the first one if it isn't listed. The loop stops at the first on-screen result
                // or after the last fallback, keeping that last offset. Example: AnchorPoints
                // [BottomLeft, TopLeft], AnchoredPoints [Northwest, Southwest], fallbacks
                // [TopLeft]: if below runs off-screen, TopLeft pairs with Southwest and the child
                // sits above the control.
                for (int i = 0; IsOffScreen(offset) && i < AnchorPointFallbacks.Count; i++)
                {
                    var anchorPointFallback = AnchorPointFallbacks.ElementAt(i);

                    if (handleAnchoredPointsAsAnchorPoints)
                    {
                        offset = GetChildPositionFor(anchorPointFallback, AnchoredPoints.First());
                    }
                    else
                    {
                        var anchorPointIndex = AnchorPoints.IndexOf(anchorPointFallback);

                        offset = GetChildPositionFor(anchorPointFallback, anchorPointIndex >= 0 ? AnchoredPoints.ElementAt(anchorPointIndex) : AnchoredPoints.First());
                    }

                    anchorPoint = anchorPointFallback;
                }

                CurrentAnchorPoint = anchorPoint;

                if (nativeChild != null)
                {
                    nativeChild.Top = offset.Y;
                    nativeChild.Left = offset.X;
                }
            }
            catch (InternalException ie)
            {
                Trace.TraceWarning("UpdatePosition failed {0}", ie);
            }
        }


        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Hidden or collapsed parks the child; becoming visible still parks it while the child
            // is missing or under 3 units tall, until child_SizeChanged reports a real size. The
            // child moves only when the flag flips.
            if (e.Property == VisibilityProperty)
            {
                //== update outside/inside position for visibility changes....
                bool PrevForceOffScreen = ForceOffScreen;
                ForceOffScreen = ((Visibility)e.NewValue) != Visibility.Visible
                                 || (((Visibility)e.NewValue) == Visibility.Visible && (child == null || child.ActualHeight < 3)); //== sizechanged has not updated child size

                if (PrevForceOffScreen != ForceOffScreen)                  
                    UpdateChildPosition();
            }
            base.OnPropertyChanged(e);
        }

        /// <summary>
        /// Set by visibility and child size changes; while true, UpdateChildPosition moves the
        /// child to offscreenOffset and skips anchor calculation.
        /// </summary>
        protected bool ForceOffScreen { get; set; }

        #endregion Initialization

        #region Position calculation

        /// <summary>
        /// Fixed parking point in device-independent units; it never changes, so leaving the parked
        /// state always recomputes from the anchors.
        /// </summary>
        Point offscreenOffset = new Point(-10000, -10000);
       
        /// <summary>
        /// Fractions of this control's width (X) and height (Y); for example, BottomCenter (0.5, 1)
        /// on a 200×40 control is 100 right and 40 down from its top-left.
        /// </summary>
        readonly Dictionary<AnchorPoint, Vector> anchorPointToOffset = new Dictionary<AnchorPoint, Vector>
        {
            { AnchorPoint.TopLeft, new Vector(0, 0) },
            { AnchorPoint.TopCenter, new Vector(0.5, 0) },
            { AnchorPoint.TopRight, new Vector(1, 0) },
            { AnchorPoint.CenterLeft, new Vector(0, 0.5) },
            { AnchorPoint.Center, new Vector(0.5, 0.5) },
            { AnchorPoint.CenterRight, new Vector(1, 0.5) },
            { AnchorPoint.BottomLeft, new Vector(0, 1) },
            { AnchorPoint.BottomCenter, new Vector(0.5, 1) },
            { AnchorPoint.BottomRight, new Vector(1, 1) },
        };

        /// <summary>
        /// The same fractions applied to the child's size, subtracted so that this point of the
        /// child lands on the anchor point.
        /// </summary>
        readonly Dictionary<AnchoredPoint, Vector> anchoredPointToOffset = new Dictionary<AnchoredPoint, Vector>
        {
            { AnchoredPoint.Northwest, new Vector(0, 0) },
            { AnchoredPoint.North, new Vector(0.5, 0) },
            { AnchoredPoint.Northeast, new Vector(1, 0) },
            { AnchoredPoint.West, new Vector(0, 0.5) },
            { AnchoredPoint.Center, new Vector(0.5, 0.5) },
            { AnchoredPoint.East, new Vector(1, 0.5) },
            { AnchoredPoint.Southwest, new Vector(0, 1) },
            { AnchoredPoint.South, new Vector(0.5, 1) },
            { AnchoredPoint.Southeast, new Vector(1, 1) },
        };

        /// <summary>
        /// Returns true, if the point lies outside of the current screen.
        /// </summary>
        public static bool IsOffScreen(Point point)
        {
            // Screen works in physical pixels, so the point is converted first; only this single
            // point, the child's top-left corner, is tested against the working area of the screen
            // containing it or nearest to it.
            var dipPoint = new System.Drawing.Point(NativeMethods.ConvertDIUToPixel(point.X), NativeMethods.ConvertDIUToPixel(point.Y));

            var workingArea = Screen.FromPoint(dipPoint).WorkingArea;
            return dipPoint.X < workingArea.Left || dipPoint.Y < workingArea.Top || dipPoint.X > workingArea.Right || dipPoint.Y > workingArea.Bottom;
        }

        /// <summary>
        /// Example: this control's top-left at screen (300, 200), size 200×40, anchor BottomLeft
        /// (0, 1) gives (300, 240); a 150×100 child anchored Northeast (1, 0) then gets (150, 240).
        /// </summary>
        private Point GetChildPositionFor(AnchorPoint anchorPoint, AnchoredPoint anchoredPoint)
        {
            Point position = new Point();

            try
            {
                // PointToScreen returns device pixels and throws InvalidOperationException when
                // the visual has no presentation source; that is rethrown as InternalException,
                // which UpdateChildPosition catches.
                position = NativeMethods.ConvertPixelToDIU(PointToScreen(new Point()));
            }
            catch (InvalidOperationException ie)
            {
                throw new InternalException("The visual might be disconnected at this point.", ie);
            }

            Vector vector = anchorPointToOffset[anchorPoint];
            position.X += vector.X * ActualWidth;
            position.Y += vector.Y * ActualHeight;

            vector = anchoredPointToOffset[anchoredPoint];
            position.X -= vector.X * child.ActualWidth;
            position.Y -= vector.Y * child.ActualHeight;

            return position;
        }

        #endregion Position calculation

        #region Closing
        /// <summary>
        /// Setting child to null makes the next Loaded call CreateChild for a new window, because a
        /// closed Window cannot be shown again.
        /// </summary>
        void self_Unloaded(object sender, RoutedEventArgs e)
        {
            if (host != null)
            {
                host.LocationChanged -= host_LocationChanged;
                host.SizeChanged -= host_SizeChanged;
            }
            if (child != null)
            {
                child.Activated -= child_Activated;
                child.SizeChanged -= child_SizeChanged;
                child.Close();
                child = null;
            }
        }
        #endregion Closing

        #region Activating host
        /// <summary>
        /// Hands activation back to the host, so clicking the child keeps the host as the active
        /// window.
        /// </summary>
        void child_Activated(object sender, EventArgs e)
        {
            host.Activate();
        }
        #endregion Activating host

        #region Repositioning
        /// <summary>
        /// Only host moves and resizes trigger repositioning; together with the visibility and
        /// child-size handlers these are the only callers here.
        /// </summary>
        void host_LocationChanged(object sender, EventArgs e)
        {
            UpdateChildPosition();
        }

        void host_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateChildPosition();
        }
        #endregion Repositioning
    }

    /// <summary>
    /// Turns a XAML string such as "TopLeft,BottomRight" into a List&lt;T&gt; of enum values,
    /// matching names case-insensitively; an unknown name makes Enum.Parse throw.
    /// </summary>
    public class EnumValueListConverter<T> : TypeConverter
        where T : struct
    {
        static EnumValueListConverter()
        {
            // Runs once per closed type T; Trace.Fail only reports, so a non-enum T still gets a
            // converter whose parsing will throw.
            if (!typeof(T).IsEnum)
            {
                Trace.Fail("EnumValueListConverter applied to wrong type!");
            }
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // Only string sources are accepted, so XAML attribute text is the one input form.
            return Type.GetTypeCode(sourceType) == TypeCode.String;
        }

        public override object ConvertFrom(
            ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            var stringValue = value as string;

            if (stringValue != null)
            {
                IList<T> resultValues = new List<T>();
                var stringArray = stringValue.Split(',');

                for (int i = 0; i < stringArray.GetLength(0); i++)
                {
                    resultValues.Add((T)Enum.Parse(typeof(T), stringArray[i], true));
                }

                return resultValues;
            }

            // Any non-string value is reported and converted to null.
            Trace.Fail("Invokation of EnumValueListConverter:ConvertFrom(..., object) with illegal object");

            return null;
        }
    }
}
