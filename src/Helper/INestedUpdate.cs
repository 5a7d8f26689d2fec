/*
 * Exposes a read-write integer counter that implementers keep for nested updates.
 */
namespace Ellemex.Recode.Helper
{
    public interface INestedUpdate
    {
        int UpdateReferenceCounter { get; set; }
    }
}
