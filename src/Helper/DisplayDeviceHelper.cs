/*
 * Reports whether the machine appears to have both an AMD mobile adapter and an Intel integrated
 * graphics adapter. The static constructor runs once, on first use of the class. It queries WMI
 * for every video controller, collects and logs each description, and matches the descriptions
 * against fixed patterns. The result is then only read through HasSwitchableGraphics_AMD_Intel.
 */
using Ellemex.Recode;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;


namespace Ellemex.Recode.Helper
{
    static class DisplayDeviceHelper
    {
        private static List<string> _devices;
        
        /// <summary>
        /// An exception thrown here, for example by the WMI query, makes every later use of the
        /// class fail with a type-initialization error.
        /// </summary>
        static DisplayDeviceHelper()
        {
            _devices = new List<string>();

            Locator.Instance.SimpleLogger.WriteLine("DisplayDeviceHelper:", true);

            using (System.Management.ManagementObjectSearcher search = new System.Management.ManagementObjectSearcher("SELECT * FROM Win32_VideoController"))
            using (System.Management.ManagementObjectCollection results = search.Get())
            foreach (System.Management.ManagementObject obj in results)
            using (obj)
            {
                foreach (var prop in obj.Properties)
                {
                    if (prop.Name == "Description" && prop.Value != null)
                    {
                        var desc = prop.Value.ToString();

                        _devices.Add(desc);
                        Locator.Instance.SimpleLogger.WriteLine(string.Format("Device {0}: {1}", _devices.Count, desc), true);
                    }
                }
            }

            // For example, "AMD Radeon HD 6750M" matches, since the pattern needs a 6 or 7, three
            // more digits and a trailing M; the pattern is unanchored, so it may appear anywhere
            // in the description.
            bool hasAMD = _devices.Any(i => Regex.IsMatch(i, @"Radeon HD [67]{1}[0-9]{3}M"));   //e.g.: '7600M', '6800M', '6700M', '6600M'
            // The dollar anchor in the second pattern accepts the bare name only at the end, so
            // "Intel(R) HD Graphics 520" is not caught by any of these patterns.
            bool hasIntel = _devices.Any(i => Regex.IsMatch(i, @"Intel\(R\) HD Graphics [34]{1}000")) ||    //e.g: 'Intel(R) HD Graphics 3000', 'Intel(R) HD Graphics 4000'
                _devices.Any(i => Regex.IsMatch(i, @"Intel\(R\) HD Graphics$")) ||   //e.g.: 'Intel(R) HD Graphics'
                _devices.Any(i => Regex.IsMatch(i, @"Intel\(R\) HD Graphics Family")) ||   //e.g.: 'Intel(R) HD Graphics Family'
                _devices.Any(i => Regex.IsMatch(i, @"Intel\(R\) GMA HD"));  //e.g.: 'Intel(R) GMA HD'

            // Requires at least two descriptions as well as a match of each kind, so a single
            // controller never counts.
            HasSwitchableGraphics_AMD_Intel = _devices.Count >= 2 && hasAMD && hasIntel;
            Locator.Instance.SimpleLogger.WriteLine("HasSwitchableGraphics_AMD_Intel: " + HasSwitchableGraphics_AMD_Intel.ToString(), true);
        }

        public static bool HasSwitchableGraphics_AMD_Intel { get; private set; }
    }
}
