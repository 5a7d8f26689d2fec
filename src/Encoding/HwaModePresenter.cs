/*
 * Pairs a hardware acceleration mode with its localized description for display. The name is
 * resolved once, when the presenter is built, and only this assembly can build one.
 */
using Ellemex.Recode.CommonContracts.Encoding;
using Ellemex.Recode.Helper;

namespace Ellemex.Recode.Encoding
{
    public class HwaModePresenter
    {
        public string Name
        {
            get;
            private set;
        }

        public HardwareAccelerationMode HWAMode
        {
            get;
            private set;
        }

        internal HwaModePresenter(HardwareAccelerationMode hwaMode)
        {
            HWAMode = hwaMode;
            Name = Ellemex.Recode.Helper.Extensions.GetLocalizedDescription((System.Enum)HWAMode);
        }
    }
}
