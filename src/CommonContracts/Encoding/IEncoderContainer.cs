// The encoders of a job: a default one and the one used for each media item.
namespace Ellemex.Recode.CommonContracts.Encoding
{
    public interface IEncoderContainer
    {
        IEncoder Default { get; }

        IEncoder this[IItem mediaItem] { get; }
    }
}
