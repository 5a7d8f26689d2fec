/*
 * Extends IItem with a read-only PttConfigurator of type INMTranscoderItemConfigurator.
 */
using Ellemex.Recode.CommonContracts;
using NMTTranscoderLib;

namespace Ellemex.Recode.Encoding
{
    public interface IPttConfigurableItem : IItem
    {
        INMTranscoderItemConfigurator PttConfigurator { get; }
    }
}
