/*
 * Two DVD source modes: DVD to a file, or DVD to DVD.
 */
using System.Text;

namespace Ellemex.Recode.Encoding
{
    public enum PttDvdMediaSourceType
    {
        DvdToFile,
        DvdToDvd
    }
}
