// Stand-in for the maker's general toolkit (step availability pair); not the real library.
namespace Ellemex.Framework.Toolkit
{
    /// <summary>
    /// Whether a step forward and a step backward are possible.
    /// </summary>
    public class CanNextPrevious
    {
        public bool CanNext { get; set; }

        public bool CanPrevious { get; set; }
    }
}
