// Resolution choice of a profile. Listed resolutions have width * 10000 + height as value; the named
// members below are the choices without a fixed size (Custom: the profile's ResolutionX/ResolutionY).
namespace Ellemex.Recode.CommonContracts.Encoding
{
    public enum Resolution
    {
        NONE = 0,
        Unknown = 1,
        SameAsSource = 2,
        Custom = 3,
    }
}
