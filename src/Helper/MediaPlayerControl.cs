/*
 * Provides a native child window for video output inside WPF and carries its mouse input back into
 * WPF. RenderControl filters its own window messages: a WM_MOUSEMOVE at the same screen position
 * as the last one, with no keys or buttons held, is dropped and sets a flag. While that flag is
 * set, WM_SETCURSOR is answered without reaching the default handler. MediaPlayerControl hosts a
 * RenderControl as its child and re-raises the child's Windows Forms move, down and up events as
 * WPF routed events, using ToWpf to map the button.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;

namespace Ellemex.Recode.Helper
{
    using Ellemex.Recode.Utilities;

    using NMPlaybackComponentLib;

    using TranscodeApi;
    using WinMessage = System.Windows.Forms.Message;
    using WinWindow = System.Windows.Window;
    /// <summary>
    /// Native window whose Handle RenderingSurface passes to the player as its target window; only
    /// message handling is changed.
    /// </summary>
    internal sealed class RenderControl : Control
    {
        /// <summary>
        /// Reads the cursor's screen position through GetCursorPos; used once, to seed
        /// lastMouseMovePosition when the control is constructed.
        /// </summary>
        public static NativeMethods.NativePoint GetMousePosition()
        {
            NativeMethods.NativePoint position;
            NativeMethods.GetCursorPos(out position);

            return position;
        }

        /// <summary>
        /// Starts at the cursor position at construction, so a move message reported at that same
        /// spot before any real movement counts as a repeat.
        /// </summary>
        private NativeMethods.NativePoint lastMouseMovePosition = GetMousePosition();

        /// <summary>
        /// Starts true, so WM_SETCURSOR is swallowed until the first move message that differs from
        /// the last position or carries key or button state.
        /// </summary>
        private bool isSetCursorSkipped = true;

        protected override void WndProc(ref WinMessage m)
        {
            const int WM_MOUSEMOVE = 0x200;
            const int WM_SETCURSOR = 0x20;

            switch (m.Msg)
            {
                // The WM_SETCURSOR message is moved to the video renderer (EFI)
                // so that all messages are captured. Otherwise, another window 
                // from the rendering process would set it back.
                case WM_SETCURSOR:
                {
                    if (isSetCursorSkipped)
                    {
                        // A nonzero result marks the message handled, and returning before
                        // base.WndProc keeps the default handling from setting the cursor.
                        m.Result = new IntPtr(1);
                        return;
                    }
                    break;
                }
                // Cursor was moved by some external factor (mouse, tablet, keyboard).
                case WM_MOUSEMOVE:
                {
                    NativeMethods.NativePoint pos;
                    // Low word of LParam is X and high word is Y, so LParam 0x00C80064 gives X 100
                    // and Y 200 in client coordinates.
                    pos.X = (int)m.LParam & 0xFFFF;
                    pos.Y = ((int)m.LParam >> 16);

                    // Screen coordinates make the point comparable with lastMouseMovePosition,
                    // which was seeded from GetCursorPos.
                    NativeMethods.ClientToScreen(m.HWnd, out pos);

                    // WParam holds the pressed keys and buttons, so a move with a button down
                    // always passes. With last (100,200), new (100,200) and WParam 0, the message
                    // never reaches base.WndProc, so no Forms MouseMove fires.
                    if ((lastMouseMovePosition.X == pos.X) &&
                        (lastMouseMovePosition.Y == pos.Y) &&
                        (m.WParam == IntPtr.Zero))
                    {
                        isSetCursorSkipped = true;
                        return;
                    }
                    else
                    {
                        lastMouseMovePosition = pos;
                        isSetCursorSkipped = false;
                    }
                    break;
                }
            }

            base.WndProc(ref m);
        }
    }

    /// <summary>
    /// A rendering window hosted in a WPF window.
    /// </summary>
    public sealed class MediaPlayerControl : System.Windows.Forms.Integration.WindowsFormsHost
    {
        public MediaPlayerControl()
            : base()
        {
            // RenderingSurface reads Child.Handle from this control to hand the player its window.
            Child = new RenderControl();
            Background = System.Windows.Media.Brushes.Black;
            
            // Forward mouse events from the Windows Forms child control so they 
            // can be handled in the WPF MediaPlayerControl.

            Child.MouseMove += Child_MouseMove;
            Child.MouseDown += Child_MouseDown;
            Child.MouseUp += Child_MouseUp;
        }

        void Child_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Preview is raised before the bubbling event, matching WPF's tunnel-then-bubble
            // order. The args carry the primary mouse device and timestamp 0 but no coordinates
            // from e, so WPF handlers must ask the device for the position.
            this.RaiseEvent(new System.Windows.Input.MouseEventArgs(System.Windows.Input.Mouse.PrimaryDevice, 0)
            { RoutedEvent = PreviewMouseMoveEvent });

            this.RaiseEvent(new System.Windows.Input.MouseEventArgs(System.Windows.Input.Mouse.PrimaryDevice, 0)
            { RoutedEvent = MouseMoveEvent });
        }

        void Child_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.None)
                return; // no button was pressed

            // ToWpf returns Left for any value it doesn't list.
            System.Windows.Input.MouseButton mouseButton = e.Button.ToWpf();

            this.RaiseEvent(new System.Windows.Input.MouseButtonEventArgs(System.Windows.Input.Mouse.PrimaryDevice, 0, mouseButton)
            { RoutedEvent = PreviewMouseDownEvent });

            this.RaiseEvent(new System.Windows.Input.MouseButtonEventArgs(System.Windows.Input.Mouse.PrimaryDevice, 0, mouseButton)
            { RoutedEvent = MouseDownEvent });
        }

        void Child_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.None)
                return; // no button was pressed

            System.Windows.Input.MouseButton mouseButton = e.Button.ToWpf();

            this.RaiseEvent(new System.Windows.Input.MouseButtonEventArgs(System.Windows.Input.Mouse.PrimaryDevice, 0, mouseButton)
            { RoutedEvent = PreviewMouseUpEvent });

            this.RaiseEvent(new System.Windows.Input.MouseButtonEventArgs(System.Windows.Input.Mouse.PrimaryDevice, 0, mouseButton)
            { RoutedEvent = MouseUpEvent });
        }
    }


    public static class WindowsFormsExtensions
    {
        /// <summary>
        /// Converts a Windows Forms <see cref="System.Windows.Forms.MouseButtons"/> to a Windows
        /// Presentation Foundation <see cref="System.Windows.Input.MouseButton"/> enumeration value.
        /// </summary>
        /// <param name="inButton">A Windows Forms button to convert.</param>
        /// <returns>A Windows Presentation Foundation mouse button.</returns>
        public static System.Windows.Input.MouseButton ToWpf(this System.Windows.Forms.MouseButtons inButton)
        {
            // Left is the fallback, so None or combined flags such as Left|Right reach the default
            // branch and map to Left.
            System.Windows.Input.MouseButton result = System.Windows.Input.MouseButton.Left;
            switch (inButton)
            {
                case System.Windows.Forms.MouseButtons.Left:
                    result = System.Windows.Input.MouseButton.Left;
                    break;
                case System.Windows.Forms.MouseButtons.Right:
                    result = System.Windows.Input.MouseButton.Right;
                    break;
                case System.Windows.Forms.MouseButtons.Middle:
                    result = System.Windows.Input.MouseButton.Middle;
                    break;
                case System.Windows.Forms.MouseButtons.XButton1:
                    result = System.Windows.Input.MouseButton.XButton1;
                    break;
                case System.Windows.Forms.MouseButtons.XButton2:
                    result = System.Windows.Input.MouseButton.XButton2;
                    break;
                default:
                    break;
            }
            return result;
        }
    }
}
