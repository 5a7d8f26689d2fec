/*
 * Three adding choices: Default, Add or Replace; no behavior lives here.
 */
namespace Ellemex.Recode.Helper
{
    public enum AddingStrategy
    {
        Default,
        Add,
        Replace
    }
}
