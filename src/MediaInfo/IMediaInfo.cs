/*
 * Read-only description of a media item: title, audio stream properties, the media source, and
 * file name, folder, size and last-modified time.
 */
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.CommonContracts.Encoding;

namespace Ellemex.Recode.MediaInfo
{
    public interface IMediaInfo
    {
        string Title { get; }
        int AudioChannels { get; }
        BitrateMode AudioBitRateMode { get; }
        int AudioBitRate { get; }
        int AudioMaxBitRate { get; }
        int AudioSampleRate { get; }
        string AudioCodec { get; }
        IMediaSource MediaSource { get; }
        string FileName { get; }
        string FolderPath { get; }
        /// <summary>
        /// The suppression only silences code analysis rule CA1720 about the word long; it has no
        /// effect at run time.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "long", Justification = "MAGESY-9627: CR Passed. Update problem in FxCop dictionary.")]
        long FileSize { get; }
        System.DateTime LastModified { get; }
    }
}
