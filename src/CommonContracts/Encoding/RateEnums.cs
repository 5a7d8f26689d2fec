// Bitrate modes and encoding passes of the encoders.
namespace Ellemex.Recode.CommonContracts.Encoding
{
    public enum BitrateMode
    {
        Unknown = 0,
        Constant,
        Variable,
        Average,
        VBR = Variable,
        CRF,
        Lossless,
    }

    public enum EncodingPassValues
    {
        Unknown = 0,
        OnePass,
        Pass1,
        Pass2,
    }
}
