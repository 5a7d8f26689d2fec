// A node of a media source tree (titles, streams, categories): name, selection state and tree links.
namespace Ellemex.Recode.CommonContracts
{
    public interface IItem
    {
        string Name { get; set; }

        bool Enabled { get; set; }

        int Index { get; set; }

        long Size { get; }

        string UniqueId { get; }

        bool CanSetName { get; }

        bool CanChangeEnabled { get; }

        IItem Parent { get; }

        IItem Next { get; }

        IItem Previous { get; }

        IItem FirstChild { get; }
    }
}
