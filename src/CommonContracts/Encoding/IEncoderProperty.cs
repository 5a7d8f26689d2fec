// One setting of an encoder: its value and which values the encoder accepts for it.
using System.Collections.Generic;

namespace Ellemex.Recode.CommonContracts.Encoding
{
    public interface IEncoderProperty<T>
    {
        T Value { get; set; }

        bool IsSupported { get; }

        bool IsReadOnly { get; }

        PropertyRestriction Restriction { get; }

        IEnumerable<T> SupportedValues { get; }

        SupportedValueRange<T> SupportedRange { get; }

        bool SupportsValue(T value);

        bool SetValueIfSupported(T value);
    }
}
