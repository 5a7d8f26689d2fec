/*
 * Represents a DVD item tagged with a DvdCategoryType. Everything else comes from PttDvdItem, and
 * the type is fixed once the constructor assigns it through the private setter.
 */
namespace Ellemex.Recode.Encoding
{
    using Ellemex.Recode.CommonContracts;
    using NMTTranscoderLib;

    internal class PttDvdCategory : PttDvdItem, IDvdCategory
    {

        #region Initialization

        public PttDvdCategory(INMTranscoderItemConfigurator _configurator, PttItem parent, PttItem previous,
            DvdCategoryType type)
            : base(_configurator, parent, previous)
        {
            Type = type;
        }

        #endregion // Initialization

        #region Properties

        public DvdCategoryType Type { get; private set; }

        #endregion // Properties
    }
}
