// Stand-in for the maker's advertising centre proxy (AdvrCntrProxy); not the real library. Only its namespace is imported.
namespace AdvrCntrProxy
{
    internal class NamespacePlaceholder
    {
    }
}
