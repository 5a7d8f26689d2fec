// The range of values an encoder property accepts: Min to Max in steps of Step (0: any value in between).
namespace Ellemex.Recode.CommonContracts.Encoding
{
    public class SupportedValueRange<T>
    {
        public SupportedValueRange(T min, T max, T step)
        {
            Min = min;
            Max = max;
            Step = step;
        }

        public T Min { get; private set; }

        public T Max { get; private set; }

        public T Step { get; private set; }
    }
}
