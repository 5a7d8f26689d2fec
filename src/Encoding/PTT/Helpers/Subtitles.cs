/*
 * Lists the subtitle formats the PTT sources tell apart, and separates text-based formats from
 * picture-based ones.
 */
namespace Ellemex.Recode.Encoding.PTT.Helpers
{
    internal static class Subtitles
    {
        // If changed also change CommonContracts.SubtitleExtension
        public enum SubtitleFormat
        {
            Unknown,
            Dvd_Subpicture,
            Text_Utf8,
            Text_Srt,
            Text_Ssa,
            Text_Ass,
        }

        /// <summary>
        /// Every Text_ member counts as text. Dvd_Subpicture and Unknown return false.
        /// </summary>
        public static bool IsTextSubtitleFormat(this SubtitleFormat format)
        {
            return format == SubtitleFormat.Text_Utf8 ||
                   format == SubtitleFormat.Text_Srt ||
                   format == SubtitleFormat.Text_Ass ||
                   format == SubtitleFormat.Text_Ssa;
        }
    }
}
