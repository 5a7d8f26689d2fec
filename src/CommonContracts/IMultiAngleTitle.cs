// A title with several camera angles; its children are the angles.
namespace Ellemex.Recode.CommonContracts
{
    public interface IMultiAngleTitle : IItem
    {
    }
}
