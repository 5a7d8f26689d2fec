/*
 * Probes the supported hardware acceleration modes once, in the static constructor, and exposes
 * them together with display presenters, a default mode and a flag for whether more than one mode
 * exists.
 */
using System.Collections.Generic;
using System.Linq;
using Ellemex.Recode.CommonContracts.Encoding;
using Ellemex.Recode.Helper;

namespace Ellemex.Recode.Encoding
{
    internal sealed class EncoderGlobalSettings
    {
        public static IEnumerable<HardwareAccelerationMode> SupportedHWA
        {
            get;
            private set;
        }

        public static IEnumerable<HwaModePresenter> SupportedHWAPresenters
        {
            get;
            private set;
        }

        public static HardwareAccelerationMode DefaultHwaMode
        {
            get;
            private set;
        }

        public static bool MultipleHWAModes
        {
            get;
            private set;
        }

        static EncoderGlobalSettings()
        {
            SupportedHWA = TranscodeHelper.CreateAccelerationEnumeratorOOP();
            // When the probe returns null, every property keeps its default value: the lists stay
            // null, the mode is the enum's default value and the flag is false.
            if (SupportedHWA != null)
            {
                SupportedHWAPresenters = (from o in SupportedHWA
                    select new HwaModePresenter(o)).ToArray();
                // An empty result falls back to NoneOnly.
                DefaultHwaMode = ((SupportedHWA.Any()) ? SupportedHWA.First() : HardwareAccelerationMode.NoneOnly);
                MultipleHWAModes = (SupportedHWA.Count() > 1);
            }
        }
    }
}
