// What a target path given to DefaultPaths.MakePathValid stands for; it decides how many characters
// are kept free for what the transcoder appends to the path.
namespace Ellemex.Recode.Helper
{
    public enum OutputPath
    {
        /// <summary>A single output file; an index, a "(n)" and the extension may still be added.</summary>
        SingleFile,
    }
}
