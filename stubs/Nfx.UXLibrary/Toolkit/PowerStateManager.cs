// Stand-in for the maker's general toolkit (power management); not the real library.
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Ellemex.Framework.Toolkit
{
    /// <summary>
    /// Shuts down or hibernates the computer through the operating system.
    /// </summary>
    public static class PowerStateManager
    {
        public static void ShutDownComputer()
        {
            Process.Start(new ProcessStartInfo("shutdown.exe", "/s /t 0") { CreateNoWindow = true, UseShellExecute = false });
        }

        public static void HibernateComputer()
        {
            SetSuspendState(true, false, false);
        }

        [DllImport("powrprof.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool SetSuspendState([MarshalAs(UnmanagedType.U1)] bool hibernate, [MarshalAs(UnmanagedType.U1)] bool forceCritical, [MarshalAs(UnmanagedType.U1)] bool disableWakeEvent);
    }
}
