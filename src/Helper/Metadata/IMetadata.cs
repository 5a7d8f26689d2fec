/*
 * Reads a metadata value as a string by Property key, and lists the available keys.
 */
using System.Collections.Generic;

namespace Ellemex.Recode.Helper.Metadata
{
    public interface IMetadata
    {
        string GetProperty(Property property);
        IEnumerable<Property> Properties { get; }
    }
}
