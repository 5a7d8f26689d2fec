/*
 * Represents one DVD angle as a stream container built entirely by its base class, and hands crop
 * detection to the title's shared video crop helper.
 */
namespace Ellemex.Recode.Encoding
{
    using Ellemex.Recode.CommonContracts;
    using NMTTranscoderLib;

    internal class PttDvdAngle : PttDvdStreamContainer, IDvdAngle
    {
        #region Initialization

        public PttDvdAngle(INMTranscoderItemConfigurator configurator, PttItem parent, PttItem previous)
            : base(configurator, parent, previous)
        {

        }

        #endregion // Initialization

        public override CropRect GetAutoDetectedCrop()
        {
            return PttDvdTitle.GetVideoAutoDetectedCrop(this);
        }
    }
}
