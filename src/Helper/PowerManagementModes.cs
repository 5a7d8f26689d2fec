/*
 * Bit flags that can be OR-ed together to combine prevention modes.
 */
using System;

namespace Ellemex.Recode.Helper
{
    [Flags]
    public enum PowerManagementModes
    {
        None = 0x0,
        PreventSystemSleep = 0x1,
        PreventScreenSleep = 0x2,
        PreventScreensaver = 0x4,
        PreventShutdown = 0x8,
        /// <summary>
        /// All equals 0x7 and excludes PreventShutdown.
        /// </summary>
        All = PreventSystemSleep | PreventScreenSleep | PreventScreensaver
    }
}
