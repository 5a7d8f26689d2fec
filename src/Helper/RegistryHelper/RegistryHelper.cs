/*
 * Reads and writes two Windows registry flags: a per-user folder-scan marker and a machine-wide
 * usage-statistics switch. Both properties go through generic helpers that report success as a
 * bool, log any registry exception as a trace warning instead of throwing, and treat a missing
 * key, or a value of the wrong type, as not set.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;

namespace Ellemex.Recode.Helper.RegistryHelper
{
    /// <summary>
    /// Contains technology independent helper methods for reading/writing registry values.
    /// </summary>
    public class RegistryHelper
    {
        //### C l a s s   F i e l d s ##########################################

        private const string folderScanPath = @"Software\Ellemex\Shared";
        private const string folderScanKey = @"FolderScanDone";

        private const string usageStatisticsPath = @"Software\Ellemex\Ellemex 10\Shared";
        private const string UsageStatisticskey = @"SendUsageStatistics";

        //### C l a s s   P r o p e r t i e s ##################################

        /// <summary>
        /// Gets/sets if the folder scan over the complete root medias folders is already done
        /// </summary>
        public static bool IsFolderScanDone
        {
            get
            {
                int value;
                // True only for a DWORD, which reads back as int, with a non-zero value; a missing
                // key, a missing value or a value of another type, such as a string, reads as
                // false.
                return ReadFromRegistry(Registry.CurrentUser, folderScanPath, folderScanKey, out value) && value != 0;
            }
            set
            {
                // Only true is written; assigning false does nothing, so the flag cannot be
                // cleared through this property.
                if (value == true)
                {
                    WriteToRegistry(Registry.CurrentUser, folderScanPath, folderScanKey, 1, RegistryValueKind.DWord);
                }
            }
        }

        public static bool IsEnableUsageStatistics
        {
            get
            {
                int value;
                // Read from HKEY_LOCAL_MACHINE and read-only here; the value must be positive, so
                // 0 and negative values both mean disabled.
                return ReadFromRegistry(Registry.LocalMachine, usageStatisticsPath, UsageStatisticskey, out value) && value > 0;
            }
        }

        //##########################################################################
        //### M e t h o d s
        //##########################################################################

        private static bool ReadFromRegistry<T>(RegistryKey root, string path, string attr, out T value)
        {
            value = default(T);

            try
            {
                using (RegistryKey key2 = root.OpenSubKey(path))
                {
                    if (key2 != null)
                    {
                        object o = key2.GetValue(attr);
                        // A type test rather than a conversion: a string "1" stored where an int
                        // is requested fails this check.
                        if (o is T)
                        {
                            value = (T)o;
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Trace.TraceWarning(string.Format("Cannot get value \"{1}\" for registry key \"{0}\". " +
                    "Details: {2}", path, attr, e));
                return false;
            }

            return false;
        }

        private static bool WriteToRegistry(RegistryKey root, string path, string attr, object value, RegistryValueKind type)
        {
            try
            {
                using (RegistryKey key = root.CreateSubKey(path))	// If path not exist get created
                {
                    if (key != null)
                    {
                        // The value is written with the given kind. The setter ignores the
                        // returned bool, so a failed write, for example when access is denied, is
                        // only traced.
                        key.SetValue(attr, value, type);
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                Trace.TraceWarning(string.Format("Cannot set value \"{1}\" for registry key \"{0}\". " +
                    "Details: {2}", path, attr, e));
                return false;
            }
            return false;
        }
    }
}
