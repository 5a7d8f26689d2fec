/*
 * A DVD title that is also an IDvdMenu, so MediaTitles leaves it out.
 */
using System.Text;
using Ellemex.Recode.CommonContracts;
using NMTTranscoderLib;

namespace Ellemex.Recode.Encoding
{
    internal class PttDvdMenu : PttDvdTitle, IDvdMenu
    {
        public PttDvdMenu(INMTranscoderItemConfigurator configurator, PttItem parent, PttItem previous)
            :base(configurator, parent, previous)
        {
        }
    }
}
