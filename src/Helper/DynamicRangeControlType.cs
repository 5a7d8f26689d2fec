/*
 * Auto, On and Off each carry a Description attribute that holds a dotted identifier ending in a
 * braced GUID, readable through reflection on the field.
 */
using System;
using System.ComponentModel;

namespace Ellemex.Recode.Helper
{
    /// <summary>
    /// Represents an enumeration of available dynamic range controls (DRC) settings.
    /// </summary>
    public enum DynamicRangeControlType
    {
        /// <summary>
        /// The attribute text, not the member name, is the identifier; renaming a member leaves its
        /// Description unchanged.
        /// </summary>
        [DescriptionAttribute("NMPC.Settings.Value.Mode.Audio.Dynamic.Range.Control.Auto..{DA3862F3-4F3C-4452-A4E4-6EA71B56F9D4}")]
        Auto,

        [DescriptionAttribute("NMPC.Settings.Value.Mode.Audio.Dynamic.Range.Control.On..{BABD6357-5B5D-49C0-8C54-019F08620A3A}")]
        On,

        [DescriptionAttribute("NMPC.Settings.Value.Mode.Audio.Dynamic.Range.Control.Off..{8F369D30-E7A3-4F3A-AE9C-931D13351A4B}")]
        Off
    }
}
