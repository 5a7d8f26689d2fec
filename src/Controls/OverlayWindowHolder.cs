/*
 * Keeps a separate overlay window lying exactly over this control's area. On Loaded it finds the
 * host window, creates the overlay once through the subclass's CreateOverlayWindow, makes the host
 * its owner, subscribes to the host's moves and resizes, and shows it. Every move or resize
 * recomputes the overlay's bounds from this control's screen position and size. On Unloaded it
 * unsubscribes, closes the overlay and drops both references, so the next Loaded builds a new
 * overlay.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ellemex.Recode.Controls
{
    /// <summary>
    /// A control for keeping track of an overlay window, repositioning window etc.
    /// </summary>
    public abstract class OverlayWindowHolder : Control
    {
        /// <summary>
        /// Hold reference of host window, used for event handler clean up during window unload
        /// </summary>
        private Window _host;

        /// <summary>
        /// Gets the overlay.
        /// </summary>
        /// <value>
        /// The overlay.
        /// </value>
        public Window Overlay { get; private set; }

        /// <summary>
        /// Creates the overlay window.
        /// </summary>
        /// <returns></returns>
        protected abstract Window CreateOverlayWindow();

        /// <summary>
        /// Initializes a new instance of the <see cref="OverlayWindowHolder"/> class.
        /// </summary>
        public OverlayWindowHolder()
        {
            this.Loaded += OverlayWindowHolder_Loaded;
            this.Unloaded += OverlayWindowHolder_Unloaded;
        }

        private void OverlayWindowHolder_Unloaded(object sender, RoutedEventArgs e)
        {
            if (this._host != null)
            {
                this._host.LocationChanged -= this.Host_LocationChanged;
                this._host.SizeChanged -= this.Host_SizeChanged;
                this._host = null;
            }

            if (Overlay != null)
            {
                Overlay.Close();
                Overlay = null;
            }
        }

        private void OverlayWindowHolder_Loaded(object sender, RoutedEventArgs e)
        {
            // Only a MainWindow host is accepted; in any other window, or with no window at all,
            // no overlay is created and no events are hooked.
            _host = Window.GetWindow(this) as MainWindow;
            if (_host == null)
            {
                return;
            }

            if (Overlay == null)
            {
                Overlay = CreateOverlayWindow();
            }

            _host.LocationChanged += Host_LocationChanged;
            _host.SizeChanged += Host_SizeChanged;

            // With the host as Owner, the overlay stays above the host and is minimized and closed
            // along with it.
            Overlay.Owner = _host;
            UpdateOverlayPosition();
            Overlay.Show();
        }

        private void Host_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateOverlayPosition();
        }

        private void Host_LocationChanged(object sender, System.EventArgs e)
        {            
            UpdateOverlayPosition();
        }

        private void UpdateOverlayPosition()
        {
            // PointToScreen yields device pixels, while Window.Top and Left take
            // device-independent units, so the scale factors of TransformFromDevice convert them;
            // at 150% scaling M11 is about 0.667, so a screen X of 300 becomes Left 200. The
            // overlay is hidden while its four bounds change and shown again afterwards.
            var locationFromScreen = this.PointToScreen(new Point(0.0d, 0.0d));
            Overlay.Visibility = System.Windows.Visibility.Hidden;                
            var source = System.Windows.PresentationSource.FromVisual(this);
            Overlay.Top = locationFromScreen.Y * source.CompositionTarget.TransformFromDevice.M22;
            Overlay.Left = locationFromScreen.X * source.CompositionTarget.TransformFromDevice.M11;
            Overlay.Width = this.ActualWidth;
            Overlay.Height = this.ActualHeight;
            Overlay.Visibility = System.Windows.Visibility.Visible;
        }
    }
}
