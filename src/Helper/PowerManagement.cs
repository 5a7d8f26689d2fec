/*
 * Keeps the machine or display awake while work runs, using scoped instances whose mode flags
 * raise shared static counters on construction and lower them on Dispose. After each change, the
 * combined counters are passed to SetThreadExecutionState on the UI dispatcher. A window message
 * hook, attached to existing windows and to each window as it loads, swallows screensaver and
 * monitor-power commands while those counters are positive. The same hook raises SystemSuspending
 * when the system suspends.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using Ellemex.Recode.Utilities;

namespace Ellemex.Recode.Helper
{
  public sealed class PowerManagement : IDisposable
  {
    /// <summary>
    /// Counters let overlapping instances share a request, so an effect lasts until the last
    /// instance holding that flag is disposed.
    /// </summary>
    private static int preventSystemSleepCounter;
    private static int preventScreenSleepCounter;
    private static int preventScreensaverCounter;
    private static int preventShutdownCounter;
    /// <summary>
    /// When no application exists, UpdateApplicationExecutionState sets no execution state.
    /// </summary>
    private static Application application;
    private PowerManagementModes activatedMode;

    public static event EventHandler<EventArgs> SystemSuspending;

    /// <summary>
    /// The class handler catches windows loaded later, and the deferred loop covers windows that
    /// already exist when the class is first used.
    /// </summary>
    static PowerManagement()
    {
      application = Application.Current;
      if (application != null)
      {
        application.Dispatcher.BeginInvoke((Action)(() =>
          {
            foreach (Window window in application.Windows)
              RegisterWindowHook(window);
          }));
      }

      EventManager.RegisterClassHandler(typeof(Window), FrameworkElement.LoadedEvent, new RoutedEventHandler(Window_Loaded));
    }

    public PowerManagement(PowerManagementModes mode)
    {
      if ((mode & PowerManagementModes.PreventScreensaver) != 0)
        System.Threading.Interlocked.Increment(ref preventScreensaverCounter);

      if ((mode & PowerManagementModes.PreventScreenSleep) != 0)
        System.Threading.Interlocked.Increment(ref preventScreenSleepCounter);

      if ((mode & PowerManagementModes.PreventShutdown) != 0)
        System.Threading.Interlocked.Increment(ref preventShutdownCounter);

      if ((mode & PowerManagementModes.PreventSystemSleep) != 0)
        System.Threading.Interlocked.Increment(ref preventSystemSleepCounter);

      UpdateApplicationExecutionState();

      // Kept so that Dispose decrements exactly the counters this instance incremented.
      activatedMode = mode;
    }

    public void Dispose()
    {
      if ((activatedMode & PowerManagementModes.PreventScreensaver) != 0)
        System.Threading.Interlocked.Decrement(ref preventScreensaverCounter);

      if ((activatedMode & PowerManagementModes.PreventScreenSleep) != 0)
        System.Threading.Interlocked.Decrement(ref preventScreenSleepCounter);

      if ((activatedMode & PowerManagementModes.PreventShutdown) != 0)
        System.Threading.Interlocked.Decrement(ref preventShutdownCounter);

      if ((activatedMode & PowerManagementModes.PreventSystemSleep) != 0)
        System.Threading.Interlocked.Decrement(ref preventSystemSleepCounter);

      UpdateApplicationExecutionState();

      // Resetting to None makes a repeated Dispose leave the counters untouched.
      activatedMode = PowerManagementModes.None;
    }

    public static bool IsShutdownBlocked
    {
      get { return preventShutdownCounter > 0; }
    }

    private static void RegisterWindowHook(Visual window)
    {
      if (window == null)
        return;

      // Only windows backed by a Win32 handle source can be hooked; others are skipped.
      var source = PresentationSource.FromVisual(window) as HwndSource;
      if (source != null)
        source.AddHook(WndProc);
    }

    private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
      const int WM_SYSCOMMAND = 0x0112;
      const int SC_SCREENSAVE = 0xF140;
      if (msg == WM_SYSCOMMAND && wParam == (IntPtr)SC_SCREENSAVE)
      {
        // Marking the command handled stops the screensaver from starting. With a zero counter the
        // command passes on to default processing.
        handled = preventScreensaverCounter > 0;
        return (IntPtr)0;
      }

      const int SC_MONITORPOWER = 0xF170;
      if (msg == WM_SYSCOMMAND && wParam == (IntPtr)SC_MONITORPOWER)
      {
        handled = preventScreenSleepCounter > 0;
        return (IntPtr)0;
      }

      const int WM_POWERBROADCAST = 0x0218;  // WPARAM is SPN event, LPARAM (if used) is pointer to structure for event
      const int PBT_APMSUSPEND = 0x4;        // System is suspending operation.
      // The message is left unhandled so that other hooks and default processing still see the
      // suspend notice.
      if (msg == WM_POWERBROADCAST && wParam == (IntPtr)PBT_APMSUSPEND && SystemSuspending != null)
      {
        SystemSuspending(null, new EventArgs());
        return (IntPtr)0;
      }

      return IntPtr.Zero;
    }

    private static void UpdateApplicationExecutionState()
    {
      if (application != null)
      {
        // EsContinuous alone clears earlier requirements, so once all counters reach zero the
        // system and display may sleep again.
        var state = NativeMethods.ExecutionState.EsContinuous;

        if (preventSystemSleepCounter > 0)
          state = state | NativeMethods.ExecutionState.EsSystemRequired;

        if (preventScreenSleepCounter > 0)
          state = state | NativeMethods.ExecutionState.EsDisplayRequired;

        // The execution state belongs to the calling thread, so it is set on the UI thread rather
        // than on whichever thread created or disposed the instance.
        application.Dispatcher.BeginInvoke((Action)(() => NativeMethods.SetThreadExecutionState(state)));
      }
    }

    private static void Window_Loaded(object sender, RoutedEventArgs e)
    {
      // Refreshes the application reference, since the static constructor may have run before
      // Application.Current existed.
      application = Application.Current;
      RegisterWindowHook((Window)sender);
    }
  }
}
