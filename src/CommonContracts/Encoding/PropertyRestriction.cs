// How the values an encoder property accepts are restricted: any value, a list (SupportedValues) or a
// range (SupportedRange).
namespace Ellemex.Recode.CommonContracts.Encoding
{
    public enum PropertyRestriction
    {
        NotSupported = 0,
        Infinite,
        List,
        Range,
    }
}
