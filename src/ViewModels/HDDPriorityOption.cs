/*
 * Holds only one member, Unknown, with the value 0.
 */
namespace Ellemex.Recode.ViewModels
{
    public enum HDDPriorityOption
    {
        Unknown = 0
    }
}
