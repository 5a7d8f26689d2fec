// Marks a node that stands for a part of a source's directory structure (the DVD categories).
namespace Ellemex.Recode.CommonContracts
{
    public interface IDirectoryDependency
    {
    }
}
