// The root of a media tree: an imported file, DVD or Blu-ray, with its estimated output size.
using System;
using System.Drawing;
using Ellemex.Recode.CommonContracts.Encoding;

namespace Ellemex.Recode.CommonContracts
{
    public interface IMediaSource : IMediaItem
    {
        Uri Uri { get; }

        MediaSourceType SourceType { get; }

        Bitmap Thumbnail { get; }

        IStreamContainer MainTitle { get; }

        bool IsAudioOnly { get; set; }

        long CompressedSize { get; }

        void UpdateEstimatedSize();

        void SetEncoderProfile(IEncoderContainer encoderContainer);
    }
}
