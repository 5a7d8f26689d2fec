/*
 * Job kinds numbered from DiscRippingJob at 0 to AudioFileTranscodingJob at 3.
 */
using System.Diagnostics.CodeAnalysis;

namespace Ellemex.Recode.ViewModels
{
    public enum RecodeJobType
    {
        DiscRippingJob = 0,
        VideoFileTranscodingJob,
        BDDiscRippingJob,
        AudioFileTranscodingJob
    }
}
