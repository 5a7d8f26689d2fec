/*
 * Places the player's video output in a WPF Panel and keeps the player's display size in step with
 * that panel. The render target is created on the first MoveTo. For D3DImage rendering it is an
 * Image fed from the player's RenderingSurfaceSource; otherwise it is a MediaPlayerControl whose
 * child window handle becomes the player's target window. Each panel the target moves into reports
 * its size, converted to pixels, to the player. Dispose detaches the handlers and removes and
 * disposes the target.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Ellemex.Recode.Utilities;

namespace Ellemex.Recode.Helper
{
    public class RenderingSurface : IDisposable
    {
        private FrameworkElement renderTarget;
        private Player           mediaPlayer;
        public  Size             ParentSize { get; private set; }

        public RenderingSurface(Player player)
        {
            mediaPlayer = player;
        }


        /// <summary>
        /// When false, size changes update only DisplayArea and skip SetReferenceResolution.
        /// </summary>
        private bool isReferenceResolutionEnabled = true;

        public bool IsReferenceResolutionEnabled
        {
            get { return isReferenceResolutionEnabled; }
            set { isReferenceResolutionEnabled = value; }
        }

        /// <summary>
        /// Creates the target once; later calls find renderTarget set and do nothing, until Dispose
        /// clears it.
        /// </summary>
        private void Initialize()
        {
            if (renderTarget == null)
            {
                if (RenderingTargetType.D3DImage == mediaPlayer.TargetType)
                {
                    // The Image shows the current source, and HandleRenderSurfaceSourceChanged
                    // swaps in each new source the player sets.
                    renderTarget = new Image
                    {
                        Source  = mediaPlayer.RenderingSurfaceSource.Source,
                        Stretch = Stretch.Uniform
                    };

                    mediaPlayer.RenderingSurfaceSource.OnSourceChanged += HandleRenderSurfaceSourceChanged;
                }
                else
                {
                    renderTarget        = new MediaPlayerControl();
                    // Reading Child.Handle creates the Forms window if it doesn't exist yet, so
                    // the player receives a real window handle.
                    mediaPlayer.TargetWindow = ((MediaPlayerControl) renderTarget).Child.Handle;
                }
            }
        }

        public void MoveTo(Panel newPanel)
        {
            Initialize();

            Trace.Assert(newPanel != null, "Consider not passing null as a parameter to MoveTo.");

            // The target may still sit in another panel. It is unhooked from that panel's resize
            // event and removed from its children first, since a WPF element can have only one
            // logical parent.
            Panel oldPanel = renderTarget.Parent as Panel;
            if (oldPanel != null)
            {
                oldPanel.SizeChanged -= renderingPanel_SizeChanged;
                oldPanel.Children.Remove(renderTarget);
            }

            if (newPanel != null)
            {
                newPanel.Children.Add(renderTarget);
                newPanel.SizeChanged += renderingPanel_SizeChanged;

                // The new panel's current size is pushed at once, because SizeChanged reports only
                // later changes.
                OnParentPanelChanged(new System.Windows.Size(newPanel.ActualWidth, newPanel.ActualHeight));
            }

            // RenderTargetAvailable fires only when the target wasn't in a panel before, as on the
            // first placement or the first one after Dispose.
            if (oldPanel == null && newPanel != null)
            {
                var handler = RenderTargetAvailable;
                if (handler != null) handler(this, new EventArgs());
            }
        }

        void renderingPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            OnParentPanelChanged(e.NewSize);
        }

        private void HandleRenderSurfaceSourceChanged(object sender, RenderingSurfaceSourceChangedEventArgs args)
        {
            // The cast holds because this handler is attached only when the target is an Image.
            if (renderTarget != null)
            {
                ((Image)renderTarget).Source = args.NewSource;
            }
        }

        private void OnParentPanelChanged(Size newSize)
        {
            // Panel sizes are in device-independent units and are converted to pixels before they
            // reach the player.
            ParentSize = new Size(NativeMethods.ConvertDIUToPixel(newSize.Width),
                                  NativeMethods.ConvertDIUToPixel(newSize.Height));

            if (isReferenceResolutionEnabled)
                mediaPlayer.SetReferenceResolution(ParentSize);
            mediaPlayer.DisplayArea = ParentSize;
        }

        public event EventHandler<EventArgs> RenderTargetAvailable;
        public bool IsRenderTargetAvailable
        {
            get { return renderTarget != null; }
        }

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool releaseManagedResources)
        {
            if (releaseManagedResources)
            {
                if (mediaPlayer != null && mediaPlayer.RenderingSurfaceSource != null)
                {
                    mediaPlayer.RenderingSurfaceSource.OnSourceChanged -= HandleRenderSurfaceSourceChanged;
                }
                Panel parentPanel = renderTarget != null ? renderTarget.Parent as Panel : null;
                if (parentPanel != null)
                {
                    parentPanel.SizeChanged -= renderingPanel_SizeChanged;
                    parentPanel.Children.Remove(renderTarget);
                }
                if (renderTarget is IDisposable)
                {
                    ((IDisposable)renderTarget).Dispose();
                }
                renderTarget = null;
            }
        }

        #endregion
    }
}
