/*
 * Marks a DVD title that holds several angles as an IMultiAngleTitle, with no behaviour beyond
 * PttDvdItem.
 */
using Ellemex.Recode.CommonContracts;
using NMTTranscoderLib;
using Nfx.Toolkit;
using NMCoFoundationLib;
using Ellemex.Recode.Helper;

namespace Ellemex.Recode.Encoding
{
    class PttDvdMultiAngleTitle : PttDvdItem, IMultiAngleTitle
    {
        public PttDvdMultiAngleTitle(INMTranscoderItemConfigurator _configurator, PttItem parent, PttItem previous)
            : base(_configurator, parent, previous)
        {
        }
    }
}
