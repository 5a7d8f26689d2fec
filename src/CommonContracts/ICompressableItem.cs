// A DVD item whose size can be reduced by lowering its quality when the DVD is shrunk.
namespace Ellemex.Recode.CommonContracts
{
    public interface ICompressableItem : IItem
    {
        bool CanSetQuality { get; }

        double Quality { get; set; }

        double MinQuality { get; }

        double MaxQuality { get; }

        long CompressedSize { get; }

        double CompressionRatio { get; }
    }
}
