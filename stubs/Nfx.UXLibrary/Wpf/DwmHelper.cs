// Stand-in for the maker's WPF application framework (desktop composition query); not the real library.
using System;
using System.Runtime.InteropServices;

namespace Ellemex.Framework.Wpf.UI
{
    /// <summary>
    /// Asks the Desktop Window Manager whether desktop composition is on.
    /// </summary>
    public static class DwmHelper
    {
        /// <summary>False when composition is off or the system has no Desktop Window Manager.</summary>
        public static bool IsCompositionEnabled
        {
            get
            {
                try
                {
                    bool enabled;
                    return DwmIsCompositionEnabled(out enabled) == 0 && enabled;
                }
                catch (DllNotFoundException)
                {
                    return false;
                }
                catch (EntryPointNotFoundException)
                {
                    return false;
                }
            }
        }

        [DllImport("dwmapi.dll")]
        private static extern int DwmIsCompositionEnabled([MarshalAs(UnmanagedType.Bool)] out bool enabled);
    }
}
