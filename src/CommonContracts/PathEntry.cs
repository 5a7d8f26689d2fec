// A path found by the import scanner together with the kind of media found there.
namespace Ellemex.Recode.CommonContracts
{
    public class PathEntry
    {
        public PathEntry(MediaSourceType type, string path)
        {
            Type = type;
            Path = path;
        }

        public MediaSourceType Type { get; private set; }

        public string Path { get; private set; }
    }
}
