// One camera angle of a multi-angle DVD title.
namespace Ellemex.Recode.CommonContracts
{
    public interface IDvdAngle : IItem
    {
    }
}
