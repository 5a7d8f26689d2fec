/*
 * Hosts the application's main WPF window with custom chrome: it answers native hit tests itself
 * so the edges resize and the header drags, and clips itself to a rounded region. A hook added in
 * OnSourceInitialized routes raw window messages through WindowProc. WindowProc forwards device
 * messages, accepts launch text sent by WM_COPYDATA, and keeps maximized bounds on the monitor's
 * work area. Loading sets up OS-specific borders or a shadow window, tells the master view model
 * the app is loaded, and later raises LoadingCompleted at idle priority. Closing asks the current
 * view model and then the job stack for permission before saving window placement and options.
 */
#region Using directives

using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Windows;
using System.ComponentModel;
using Ellemex.Recode.ViewModels;
using Ellemex.Recode.Helper;
using Ellemex.Recode.Helper.JobProcessing;
using Ellemex.Recode.Utilities;
using Ellemex.Recode.Dialogs;
using Ellemex.Framework.Wpf.UI;
using System.Windows.Interop;
using System.Windows.Input;
using Ellemex.Framework.UXLibrary.Controls;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Olymp.ShadowWindow;

#endregion

namespace Ellemex.Recode
{

    public partial class MainWindow : Window
    {
        /// <summary>
        /// Raised from MainWindow_Loaded once the dispatcher reaches idle priority, and only if the
        /// window is still loaded. It is static, so listeners need no reference to the window.
        /// </summary>
        public static event EventHandler LoadingCompleted;

        /// <summary>
        /// Placement is restored before the handlers are attached and before the window is shown; a
        /// maximized placement is left to OnSourceInitialized instead. Trace.Refresh reloads trace
        /// configuration, and the default listener is then removed so trace output no longer goes
        /// to it.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            RestoreWindowPlacement();
            Loaded += MainWindow_Loaded;
            SizeChanged += self_SizeChanged;

            Trace.Refresh();
            Trace.Listeners.Remove("Default");
        }

            /// <summary>
            /// True only on the NT platform with a version below 6.0. For example, 5.1 returns
            /// true, 6.1 returns false, and any non-NT platform returns false.
            /// </summary>
            public static bool IsBelowVista()
        {
            Version thresholdVista = new Version(6, 0);
            return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version < thresholdVista;
        }

        #region event handler

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs here rather than in the constructor because the HwndSource it needs exists only
            // once the window has a handle.
            SetWindowStyleAndRendering();
            if (MainWindow.IsBelowVista()) // we are <= xp
            {
                // Below 6.0, AllowsTransparency gets a designer coerce callback that forces false
                // unless WindowHelper allows transparency for that object. The visible
                // applicationBorder and the 1-unit side margins then take the place of the frame.
                System.ComponentModel.DependencyPropertyDescriptor dependencyPropertyDescriptor = System.ComponentModel.DependencyPropertyDescriptor.FromProperty(Window.AllowsTransparencyProperty, typeof(Window));
                CoerceValueCallback callback =
                    (obj, args) =>
                        WindowHelper.GetAllowsTransparencyOnXP(obj) ? args : false;
                        dependencyPropertyDescriptor.DesignerCoerceValueCallback = callback;

                applicationBorder.Visibility = Visibility.Visible;
                mainContent.Margin = new Thickness(1, 0, 1, 0);
            }
            else
            {
                // On 6.0 or later, a separate shadow window is shown only while desktop
                // composition is on; OnDwmCompositionChanged keeps it in step afterwards.
                if (DwmHelper.IsCompositionEnabled)
                {
                    shadowWindow = new Olymp.ShadowWindow.ShadowWindow();
                    shadowWindow.Show(this);
                }
            }

            Locator.Instance.MasterVM.OnAppLoaded();

            // Queued at SystemIdle so listeners run after all higher-priority dispatcher work. The
            // IsLoaded check skips the event if the window was unloaded before the queue drained.
            Action appLoadingFinished = () =>
            {
                if (!this.IsLoaded)
                    return;

                if (LoadingCompleted != null)
                {
                    LoadingCompleted(this, e);
                }
            };

            Dispatcher.BeginInvoke(DispatcherPriority.SystemIdle, appLoadingFinished);
        }

        public UIElement MainContentGrid
        {
            get
            {
                return mainContent;
            }
        }


        /// <summary>
        /// The hook lets WindowProc see each message before WPF handles it. The window state is set
        /// here, once the handle exists, because RestoreWindowPlacement skips maximized placements
        /// (ShowMode 3).
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            this.messageSource = PresentationSource.FromDependencyObject(this) as HwndSource;

            if (this.messageSource != null)
            {
                this.messageSource.AddHook(WindowProc);
            }

            WindowState = (Locator.Options.MainWindowPos.ShowMode == 3) ? WindowState.Maximized : WindowState.Normal;
        }

        /// <summary>
        /// Reads the current style and ORs in the maximize box, minimize box and thick frame bits,
        /// keeping every other bit. This makes native maximize, minimize and resize behaviour
        /// available despite the custom chrome.
        /// </summary>
        private void SetWindowStyleAndRendering()
        {
            var source = PresentationSource.FromDependencyObject(this) as HwndSource;
            if (source == null)
                return;

            int intTemp = NativeMethods.GetWindowLong(source.Handle, GWL_STYLE);

            intTemp |= WS_MAXIMIZEBOX | WS_MINIMIZEBOX | WS_THICKFRAME;

            NativeMethods.SetWindowLong(source.Handle, GWL_STYLE, intTemp);
        }

        /// <summary>
        /// Converts the new size from device-independent units to pixels. Unless maximized, it
        /// clips the window to a rounded rectangle with 23-pixel corner ellipses joined with a 20
        /// by 20 square at the bottom right, which keeps that corner square. For an 800 by 600
        /// pixel window, that is the rounded area (0,0)-(801,601) plus the square
        /// (780,580)-(800,600). A maximized window gets no region.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "Olymp.NativeMethods.InvalidateRgn(System.IntPtr,System.IntPtr,System.Boolean)"), SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "Olymp.NativeMethods.UpdateWindow(System.IntPtr)")]
        private void self_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            IntPtr hWnd = new WindowInteropHelper(this).Handle;
            int width = NativeMethods.ConvertDIUToPixel(e.NewSize.Width);
            int height = NativeMethods.ConvertDIUToPixel(e.NewSize.Height);

            if (WindowState != WindowState.Maximized)
            {
                IntPtr roundingRectRegion = NativeMethods.CreateRoundRectRgn(0, 0, width + 1, height + 1, 23, 23);
                IntPtr sizeGrip = NativeMethods.CreateRectRgn(width - 20, height - 20, width, height);
                NativeMethods.CombineRgn(roundingRectRegion, roundingRectRegion, sizeGrip, NativeMethods.CombineRgnStyles.RGN_OR);
                // The grip region is only needed to build the union, so it is deleted here. The
                // combined region is handed to SetWindowRgn and, once set, belongs to the system.
                NativeMethods.DeleteObject(sizeGrip);
                NativeMethods.SetWindowRgn(hWnd, roundingRectRegion, true);
            }
            else
            {
                NativeMethods.SetWindowRgn(hWnd, IntPtr.Zero, true);
            }
        }

        /// <summary>
        /// Every message except WM_COPYDATA goes to DeviceDetector first, whatever the switch then
        /// does with it. Setting handled stops WPF from processing the message further, and the
        /// returned value becomes the message result.
        /// </summary>
        private IntPtr WindowProc(IntPtr windowHandle, Int32 msg, IntPtr wParam, IntPtr lParam, ref Boolean handled)
        {
            if (msg != WM_COPYDATA)
            {
                DeviceDetector.HandleMessage(msg, wParam, lParam);
            }

            switch (msg)
            {
                // The sender's COPYDATASTRUCT is read from lParam and its data pointer is read as
                // a null-terminated string. The text goes to LaunchInfoManager, and zero is
                // returned to the sender.
                case WM_COPYDATA:
                    {
                        NativeMethods.COPYDATASTRUCT struct2;
                        struct2 = new NativeMethods.COPYDATASTRUCT();
                        struct2 = (NativeMethods.COPYDATASTRUCT)Marshal.PtrToStructure(lParam, struct2.GetType());
                        string launchInfoText = Marshal.PtrToStringAuto(struct2.lpData);
                        handled = true;
                        LaunchInfoManager.Instance.FireLaunchInfoAddingEvent(launchInfoText);

                        return IntPtr.Zero;
                    }

                case WM_DWMCOMPOSITIONCHANGED:
                    OnDwmCompositionChanged();
                    break;

                case WM_GETMINMAXINFO:
                    OnGetMinMaxInfo(windowHandle, lParam);
                    break;

                // Marking WM_NCCALCSIZE handled with a zero result makes the client area cover the
                // whole window, so no standard frame or caption remains.
                case WM_NCCALCSIZE:
                    handled = true;
                    break;

                // DefWindowProc still processes activation, but an lParam of -1 tells it not to
                // repaint the non-client area over the custom chrome.
                case WM_NCACTIVATE:
                    handled = true;
                    return NativeMethods.DefWindowProc(windowHandle, WM_NCACTIVATE, wParam, new IntPtr(-1));

                case WM_NCHITTEST:
                    handled = true;
                    return (IntPtr)OnNcHitTest(windowHandle, lParam);

                default:
                    break;
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// The low and high words of lParam are the cursor's screen position in pixels. Casting
        /// each word to short keeps negative coordinates on monitors left of or above the primary
        /// one.
        /// </summary>
        private int OnNcHitTest(IntPtr windowHandle, IntPtr lParam)
        {
            NativeMethods.NativePoint point = new NativeMethods.NativePoint
            {
                X = (short)lParam.ToInt64(),
                Y = (short)(lParam.ToInt64() >> (short)16)
            };

            NativeMethods.RECT rcWindow = new NativeMethods.RECT();
            NativeMethods.GetWindowRect(windowHandle, ref rcWindow);

            // While not maximized, the 10-pixel corner squares are tested before the 5-pixel
            // edges, so a point near a corner resizes diagonally. For example, a point 3 pixels
            // right of and below the top-left corner returns HTTOPLEFT rather than HTTOP.
            if (WindowState.Maximized != this.WindowState)
            {
                const int cornerSize = 10;

                if (point.Y < rcWindow.Top + cornerSize && point.X < rcWindow.Left + cornerSize)
                {
                    return (int)NativeMethods.HitTest.HTTOPLEFT;
                }

                if (point.Y < rcWindow.Top + cornerSize && point.X > rcWindow.Right - cornerSize)
                {
                    return (int)NativeMethods.HitTest.HTTOPRIGHT;
                }

                if (point.Y > rcWindow.Bottom - cornerSize && point.X < rcWindow.Left + cornerSize)
                {
                    return (int)NativeMethods.HitTest.HTBOTTOMLEFT;
                }

                if (point.Y > rcWindow.Bottom - cornerSize && point.X > rcWindow.Right - cornerSize)
                {
                    return (int)NativeMethods.HitTest.HTBOTTOMRIGHT;
                }

                if (point.Y < rcWindow.Top + BORDER_SIZE)
                {
                    return (int)NativeMethods.HitTest.HTTOP;
                }

                if (point.Y > rcWindow.Bottom - BORDER_SIZE)
                {
                    return (int)NativeMethods.HitTest.HTBOTTOM;
                }

                if (point.X < rcWindow.Left + BORDER_SIZE)
                {
                    return (int)NativeMethods.HitTest.HTLEFT;
                }

                if (point.X > rcWindow.Right - BORDER_SIZE)
                {
                    return (int)NativeMethods.HitTest.HTRIGHT;
                }
            }

            // Maximized windows skip the edge tests and come straight here, so they can be dragged
            // by the header but not resized. Header points not over a button return HTCAPTION; all
            // other points are client area.
            Object header = RecodeMainWindow.MainWindowHeader;
            if (header != null && IsMouseOverWindowHeader(new System.Windows.Point(point.X, point.Y), header))
            {
                return (int)NativeMethods.HitTest.HTCAPTION;
            }
            return (int)NativeMethods.HitTest.HTCLIENT;
        }

        // Is the Point scoped by a control?
        private static bool IsMouseOverWindowHeader(System.Windows.Point pt, Object obj)
        {
            // A point counts as header only when it hits the header's visual tree and no Button
            // inside it, so header buttons keep receiving clicks instead of starting a drag.
            if (!IsMouseOverControl(pt, obj))
                return false;
            if (IsMouseOverButtons(pt, obj))
                return false;
            return true;
        }

        /// <summary>
        /// Walks the visual tree depth first. Each call first hit-tests its own node, so subtrees
        /// not under the point are skipped, and the walk returns true at the first Button the point
        /// hits at any depth.
        /// </summary>
        private static bool IsMouseOverButtons(System.Windows.Point pt, Object obj)
        {
            if (!IsMouseOverControl(pt, obj))
                return false;
            var visual = obj as Visual;
            if (visual == null)
                return false;
            var count = VisualTreeHelper.GetChildrenCount(visual);
            for (int i = 0; i < count; i++)
            {
                DependencyObject childVisual = VisualTreeHelper.GetChild(visual, i);
                if (childVisual is Button && IsMouseOverControl(pt, childVisual))
                    return true;
                if (IsMouseOverButtons(pt, childVisual))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// pt is in screen pixels and is converted into the visual's own coordinates. A hit on the
        /// visual or any of its descendants gives a result, and non-visual objects count as not
        /// hit.
        /// </summary>
        private static bool IsMouseOverControl(System.Windows.Point pt, Object obj)
        {
            var visual = obj as Visual;
            if (visual == null)
                return false;
            System.Windows.Point mLocation = visual.PointFromScreen(pt);
            var result = VisualTreeHelper.HitTest(visual, mLocation);
            if (result != null)
                return true;
            return false;
        }

        /// <summary>
        /// Rewrites the MINMAXINFO in lParam so a maximized window fills the work area of the
        /// nearest monitor instead of the whole monitor. The maximum position is the work area's
        /// offset inside the monitor, and the maximum size is the work area's size. Example: a 1920
        /// by 1080 monitor with a 40-pixel taskbar on the left has work area (40,0)-(1920,1080),
        /// giving position (40,0) and size 1880 by 1080. Without a monitor handle, the structure is
        /// written back unchanged.
        /// </summary>
        private static void OnGetMinMaxInfo(IntPtr handle, IntPtr parameter)
        {
            NativeMethods.MINMAXINFO datatype = (NativeMethods.MINMAXINFO)Marshal.PtrToStructure(parameter, typeof(NativeMethods.MINMAXINFO));
            IntPtr noninlinedNonMonitor = NativeMethods.MonitorFromWindow(handle, MONITOR_DEFAULTTONEAREST);
            if (noninlinedNonMonitor != IntPtr.Zero)
            {
                NativeMethods.MONITORINFO monitorInfo = new NativeMethods.MONITORINFO();
                NativeMethods.GetMonitorInfo(noninlinedNonMonitor, monitorInfo);
                NativeMethods.RECT rCWork = monitorInfo.rcWork;
                NativeMethods.RECT rCMonitor = monitorInfo.rcMonitor;
                datatype.ptMaxPosition.x = Math.Abs(((int)rCWork.Left) - rCMonitor.Left);
                datatype.ptMaxPosition.y = Math.Abs(((int)rCWork.Top) - rCMonitor.Top);
                datatype.ptMaxSize.x = Math.Abs(rCWork.Right - rCWork.Left);
                datatype.ptMaxSize.y = Math.Abs(rCWork.Bottom - rCWork.Top);
            }

            Marshal.StructureToPtr(datatype, parameter, true);
        }

        /// <summary>
        /// Options are saved only after the window has closed, so any position stored into them by
        /// OnClosing is included.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            Locator.Options.Save();
            base.OnClosed(e);
        }

        /// <summary>
        /// The tray icon is wired here, after base initialization, and only when RecodeJobStack has
        /// a notifier; OnClosing removes the same handler.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            if (RecodeJobStack.SysTrayNotifier != null)
            {
                RecodeJobStack.SysTrayNotifier.AddClickEvent(OnSysTrayIconClicked);
                RecodeJobStack.SysTrayNotifier.Tooltip = this.Title;
            }
        }

        #endregion Event handler

        #region Private methods

        /// <summary>
        /// Activate alone does not restore a minimized window, so the state is reset first.
        /// </summary>
        private void OnSysTrayIconClicked(object sender, EventArgs e)
        {
            if (this.WindowState == WindowState.Minimized)
            {
                this.WindowState = WindowState.Normal;
            }

            this.Activate();
        }

        private void OnWindowActivate(object sender, EventArgs e)
        {
            this.Activate();
        }

        /// <summary>
        /// Keeps at most one shadow window. One is created when composition turns on and none
        /// exists; any existing one is closed and the field cleared when composition turns off.
        /// </summary>
        private void OnDwmCompositionChanged()
        {
            if (DwmHelper.IsCompositionEnabled)
            {
                if (shadowWindow == null)
                {
                    shadowWindow = new Olymp.ShadowWindow.ShadowWindow();
                    shadowWindow.Show(this);
                }
            }
            else
            {
                if (shadowWindow != null)
                {
                    shadowWindow.Close();
                }
                shadowWindow = null;
            }
        }
        /// <summary>
        /// Overridden. Called when the application is close. 
        /// </summary>
        /// <param name="e">CancelEventArgs</param>
        protected override void OnClosing(CancelEventArgs e)
        {
            // Without a current view model, the method returns before the checks and saving below,
            // and the close goes ahead.
            MainVMBase currentSubView = Locator.Instance.MasterVM.CurrentViewModel;

            if (currentSubView == null)
                return;

            // Ask the current view model if a close is allowed.
            if (!currentSubView.CanClose())
            {
                e.Cancel = true;
                return;
            }

            // Ask the RecodeJobStack if a close is allowed.
            if (!Locator.Instance.MasterVM.JobStack.CanClose())
            {
                e.Cancel = true;
                return;
            }


            // Reached only when both the view model and the job stack allow closing. The position
            // is saved first, then the master view model is told the app is closing, then the tray
            // handler is detached.
            Locator.Options.MainWindowPos.SaveWindowPos(Process.GetCurrentProcess().MainWindowHandle);

            Locator.Instance.MasterVM.OnAppClosing();

            if (RecodeJobStack.SysTrayNotifier != null)
            {
                RecodeJobStack.SysTrayNotifier.RemoveClickEvent(OnSysTrayIconClicked);
            }

            base.OnClosing(e);
        }

        #endregion

        #region Menu Eventhandling

        /// <summary>
        /// About and Options open as modal dialogs owned by the application's main window, so they
        /// stay above it and block it until closed.
        /// </summary>
        private void MenuItem_Click_About(object sender, RoutedEventArgs e)
        {
            Window aboutBox = new AboutBox();
            aboutBox.Owner = Application.Current.MainWindow;
            aboutBox.ShowDialog();
        }

        private void MenuItem_Click_Options(object sender, RoutedEventArgs e)
        {
            Window optionsDlg = new OptionsDlg();
            optionsDlg.Owner = Application.Current.MainWindow;
            optionsDlg.ShowDialog();
        }

        private void MenuItem_Click_EllemexHelp(object sender, RoutedEventArgs e)
        {
            // Sends an F1 keystroke to the focused window, so help opens through whatever handles
            // that key.
            System.Windows.Forms.SendKeys.SendWait("{F1}");
        }

        private void MenuItem_Click_DiscInfo(object sender, RoutedEventArgs e)
        {
            // Both disc dialogs are opened with a null argument.
            BurnHelper.ShowDiscInfoDialog(null);
        }

        private void MenuItem_Click_EraseDisc(object sender, RoutedEventArgs e)
        {
            BurnHelper.ShowEraseDialog(null);
        }

        #endregion

        private void RestoreWindowPlacement()
        {
            //Maximize window if its maximized - only during init before window is restored to begining state
            if (Locator.Options.MainWindowPos.ShowMode == 3) return; //SW_SHOWMAXIMIZED

            // Applies the saved placement to this window before it is shown.
            Locator.Options.MainWindowPos.SafeRestoreWindowPos(this);
        }

        private void RecodeMainWindow_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }

        private void RecodeMainWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            //dirty workaround to let the TextBlock's 'KeyDown' events don't capture the 'RETURN'-keys.
            var current = Keyboard.FocusedElement;
            if (current is System.Windows.Controls.TextBox || current is System.Windows.Controls.ComboBox)
            {
                Keyboard.ClearFocus();
            }
        }

        /// <summary>
        /// The window's HwndSource, set in OnSourceInitialized, through which WindowProc is hooked.
        /// </summary>
        private HwndSource messageSource;
        /// <summary>
        /// Null whenever composition is off or the OS version is below 6.0.
        /// </summary>
        private ShadowWindow shadowWindow = null;

        /// <summary>
        /// Width in pixels of the resize band along each edge in OnNcHitTest; the corners use a
        /// wider 10-pixel square.
        /// </summary>
        private const int BORDER_SIZE = 5;

        /// <summary>
        /// Win32 style index and style bits used by SetWindowStyleAndRendering.
        /// </summary>
        private const int GWL_STYLE = -16;
        private const int WS_MAXIMIZEBOX = 0x00010000;
        private const int WS_MINIMIZEBOX = 0x00020000;
        private const int WS_THICKFRAME = 0x00040000;

        /// <summary>
        /// Makes MonitorFromWindow return the nearest monitor even when the window lies on none.
        /// </summary>
        private const int MONITOR_DEFAULTTONEAREST = 0x00000002;

        /// <summary>
        /// Win32 message identifiers handled in WindowProc.
        /// </summary>
        private const int WM_GETMINMAXINFO = 0x0024;
        private const int WM_COPYDATA = 0x004A;
        private const int WM_NCCALCSIZE = 0x0083;
        private const int WM_NCHITTEST = 0x0084;
        private const int WM_NCACTIVATE = 0x0086;
        private const int WM_DWMCOMPOSITIONCHANGED = 0x031E;
    }
}
