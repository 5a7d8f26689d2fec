/*
 * The program's start. It creates the licence object, hands a second start's launch info to the
 * running instance (WM_COPYDATA, received in MainWindow.WindowProc), loads the options, shows
 * MainWindow and, on exit, finalizes the job stack and releases the burn engine objects.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using Ellemex.Framework.Wpf;
using Ellemex.License;
using Ellemex.Recode.Helper;

namespace Ellemex.Recode
{
    public partial class App : EllemexApplication
    {
        /// <summary>
        /// Named mutex held by whichever start creates it first. With no "Global\" prefix the name
        /// lives in the current logon session, so each session can run its own instance.
        /// </summary>
        private const string SingleInstanceMutexName = "Ellemex.Recode.SingleInstance";
        /// <summary>
        /// The system copies the data a COPYDATASTRUCT points to into the receiving process, so the
        /// sender may free its buffer once SendMessage returns.
        /// </summary>
        private const int WM_COPYDATA = 0x004A;
        /// <summary>
        /// Kept in a field so the mutex handle stays open for the program's lifetime. Only the
        /// start that created it ever releases it.
        /// </summary>
        private Mutex _singleInstanceMutex;

        /// <summary>
        /// Null when no Application exists. The cast throws if the current Application is not an
        /// App.
        /// </summary>
        public static new App Current
        {
            get { return (App)Application.Current; }
        }

        public static EllemexApplicationId EllemexAppId
        {
            get { return EllemexApplicationId.EllemexAppIDRecode; }
        }

        public static bool IsOSVistaOrHigher
        {
            get { return Locator.Instance.IsOSVistaOrHigher; }
        }

        public IApplicationLicense License { get; private set; }

        public EllemexApplicationManager EllemexApplication { get; private set; }

        /// <summary>
        /// Starts as an empty array so callers never see null, even before OnStartup runs.
        /// </summary>
        public string[] CommandLineArgs { get; private set; } = new string[0];

        public bool JobLoggingIsEnabled { get; set; }

        /// <summary>
        /// Falls back to "Recode" when License is null (a second start, or before OnStartup) or
        /// when the product name is null.
        /// </summary>
        public string Name
        {
            get { return License?.GetProductName() ?? "Recode"; }
        }

        /// <summary>
        /// WindowInteropHelper gives IntPtr.Zero until the window's HWND exists, which is before
        /// Show, so callers must check for zero.
        /// </summary>
        public IntPtr MainWindowHandle
        {
            get { return MainWindow == null ? IntPtr.Zero : new WindowInteropHelper(MainWindow).Handle; }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            CommandLineArgs = e.Args ?? new string[0];

            // createdNew is true only for the first start, whose thread then owns the mutex. A
            // later start gets the existing mutex without owning it.
            _singleInstanceMutex = new Mutex(true, SingleInstanceMutexName, out bool createdNew);
            if (!createdNew)
            {
                // Returning here leaves License null. OnExit relies on that to skip the cleanup
                // and the ReleaseMutex that only the owning start may call.
                HandOnToRunningInstance();
                Shutdown();
                return;
            }

            License = new ApplicationLicense();
            EllemexApplication = new EllemexApplicationManager();
            Locator.Options.Load();

            MainWindow = new MainWindow();
            MainWindow.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // License is set only after this start created and owns the mutex. Releasing a mutex
            // the thread does not own would throw.
            if (License != null)
            {
                Locator.Instance.MasterVM.JobStack.DoFinalize();
                BurnHelper.ReleaseStaticObjects();
                _singleInstanceMutex?.ReleaseMutex();
            }
            base.OnExit(e);
        }

        /// <summary>
        /// Flashes the main window's task bar button until the window comes to the foreground.
        /// </summary>
        public static void FlashWindow()
        {
            // Works even without an App: no Application, or no window handle yet, gives
            // IntPtr.Zero and nothing flashes.
            var handle = Current?.MainWindowHandle ?? IntPtr.Zero;
            if (handle == IntPtr.Zero)
            {
                return;
            }

            // cbSize must equal the struct size for the call to accept it. uCount has no practical
            // effect because FLASHW_TIMERNOFG keeps flashing until the window comes to the
            // foreground. dwTimeout 0 uses the cursor blink rate.
            var info = new FLASHWINFO
            {
                cbSize = (uint)Marshal.SizeOf(typeof(FLASHWINFO)),
                hwnd = handle,
                dwFlags = FLASHW_ALL | FLASHW_TIMERNOFG,
                uCount = uint.MaxValue,
                dwTimeout = 0
            };
            FlashWindowEx(ref info);
        }

        /// <summary>
        /// Sends the command line of a second start to the main window of the running instance.
        /// A single launch info file goes as its path, anything else as "/nerolaunchimportfile" followed by the paths joined by '|'.
        /// </summary>
        private void HandOnToRunningInstance()
        {
            // With no arguments there is nothing to hand on, and the caller then shuts this start
            // down.
            if (CommandLineArgs.Length == 0)
            {
                return;
            }

            // Example: args "a.mp4" and "b.mkv" give "/nerolaunchimportfilea.mp4|b.mkv", with no
            // separator after the switch. A lone "x.launchinfo.xml" (any case) goes as its plain
            // path.
            string text = CommandLineArgs.Length == 1 && CommandLineArgs[0].EndsWith(".launchinfo.xml", StringComparison.OrdinalIgnoreCase)
                ? CommandLineArgs[0]
                : "/nerolaunchimportfile" + string.Join("|", CommandLineArgs);

            var current = Process.GetCurrentProcess();
            // The running instance is found by process name, skipping this process and any process
            // that has no main window yet.
            foreach (var process in Process.GetProcessesByName(current.ProcessName))
            {
                if (process.Id == current.Id || process.MainWindowHandle == IntPtr.Zero)
                {
                    continue;
                }

                // The Auto allocation and the CharSet.Auto SendMessage both use the system's
                // default characters. cbData counts the terminator, so "ab" gives (2 + 1) * 2 = 6
                // bytes with two-byte characters.
                IntPtr data = Marshal.StringToHGlobalAuto(text);
                try
                {
                    var copyData = new Utilities.NativeMethods.COPYDATASTRUCT
                    {
                        dwData = IntPtr.Zero,
                        cbData = (text.Length + 1) * Marshal.SystemDefaultCharSize,
                        lpData = data
                    };
                    // SendMessage blocks until the receiver's window procedure returns, so freeing
                    // the buffer in finally is only done after the copy.
                    SendMessage(process.MainWindowHandle, WM_COPYDATA, IntPtr.Zero, ref copyData);
                }
                finally
                {
                    Marshal.FreeHGlobal(data);
                }
                // Only the first matching instance receives the message.
                break;
            }
        }

        /// <summary>
        /// FLASHW_ALL flashes both the caption and the task bar button. FLASHW_TIMERNOFG keeps
        /// flashing until the window reaches the foreground.
        /// </summary>
        private const uint FLASHW_ALL = 3;
        private const uint FLASHW_TIMERNOFG = 12;

        /// <summary>
        /// Sequential layout matches the Win32 FLASHWINFO field order that FlashWindowEx reads.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct FLASHWINFO
        {
            public uint cbSize;
            public IntPtr hwnd;
            public uint dwFlags;
            public uint uCount;
            public uint dwTimeout;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool FlashWindowEx(ref FLASHWINFO pwfi);

        /// <summary>
        /// CharSet.Auto binds the wide variant, matching the Unicode buffer from
        /// StringToHGlobalAuto.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref Utilities.NativeMethods.COPYDATASTRUCT lParam);
    }
}
