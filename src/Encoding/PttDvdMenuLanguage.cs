/*
 * A DVD item exposed as an IDvdMenuLanguageUnit, with the configurator, parent and previous item
 * passed unchanged to PttDvdItem.
 */
using System.Text;
using Ellemex.Recode.CommonContracts;
using NMTTranscoderLib;

namespace  Ellemex.Recode.Encoding
{
    internal class PttDvdMenuLanguage : PttDvdItem, IDvdMenuLanguageUnit
    {
        public PttDvdMenuLanguage(INMTranscoderItemConfigurator configurator, PttItem parent, PttItem previous)
            :base(configurator, parent, previous)
        {
        }

        public string Language
        {
            get 
            { 
                return "TODO: Fix me";  
            }
        }
    }
}
