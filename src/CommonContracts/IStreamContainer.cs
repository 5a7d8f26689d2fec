// A title: the audio, video and subtitle streams it holds.
using System.Collections.Generic;

namespace Ellemex.Recode.CommonContracts
{
    public interface IStreamContainer : IMediaItem
    {
        IEnumerable<IAudioStream> AudioStreams { get; }

        IEnumerable<IVideoStream> VideoStreams { get; }

        IEnumerable<ISubtitleStream> SubtitleStreams { get; }
    }
}
