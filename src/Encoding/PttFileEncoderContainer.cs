/*
 * Serves file output from a media source that may hold several titles. A default encoder is built
 * up front for the largest count of active audio streams in any title. When the default cannot
 * serve an item's video size, frame rate, audio settings or crop, the indexer builds a dedicated
 * encoder, caches it by the item's UniqueId and assigns the chosen encoder's profile to the item.
 * InitEncoderForItem triggers that work ahead of use.
 */
using System.Collections.Generic;
using System.Linq;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.CommonContracts.Encoding;
using Resolution = Ellemex.Recode.CommonContracts.Encoding.Resolution;
using Ellemex.Recode.Encoding.PTT;
using Ellemex.Recode.JobManager;

namespace Ellemex.Recode.Encoding
{
    public class PttFileEncoderContainer : EncoderContainer
    {
        private RecodeBaseProfile _baseProfile;

        private Dictionary<string, IEncoder> _encodersMap = new Dictionary<string, IEncoder>();

        private IMediaSource _mediaSource;

        private int _titlesCount;

        public override IEncoder this[IItem mediaItem]
        {
            get
            {
                if (mediaItem == null)
                {
                    return null;
                }

                // With a single title no per-item encoder is built, and the item's profile is left
                // unchanged.
                if (_titlesCount == 1)
                {
                    return Default;
                }

                IEncoder value;
                if (!_encodersMap.TryGetValue(mediaItem.UniqueId, out value))
                {
                    IAudioStreamWithProfile[] audioStreams = (from a in mediaItem.Descendants()
                        where a is IAudioStreamWithProfile
                        select a as IAudioStreamWithProfile).ToArray();
                    // Example: two titles, profile resolution NONE, default encoder at 1920x1080
                    // and item video at 1280x720. A dedicated encoder is then created, sized to
                    // this item's audio stream count.
                    if (IsSeparateEncoderInstanceNeeded(mediaItem, audioStreams))
                    {
                        value = EncoderFactory.CreateEncoder(_baseProfile, audioStreams.Length);
                        // The encoder is cached before its properties are set, so later lookups
                        // for the same UniqueId return this instance.
                        _encodersMap[mediaItem.UniqueId] = value;
                        EncoderFactory.SetEncoderProperties(value, _baseProfile, mediaItem as IStreamContainer, false);
                        (mediaItem as PttItem).SetProfile((value as PttEncoder).Profile);
                        return value;
                    }
                    (mediaItem as PttItem).SetProfile((Default as PttEncoder).Profile);
                    return Default;
                }
                return value;
            }
        }

        /// <summary>
        /// Per-item encoders come first, so once any exist the base Default getter returns one of
        /// them. _default is yielded last, and only when it is set.
        /// </summary>
        public override IEnumerable<IEncoder> Encoders
        {
            get
            {
                foreach (IEncoder item in _encodersMap.Values)
                {
                    yield return item;
                }

                if (_default != null)
                {
                    yield return _default;
                }
            }
        }

        public PttFileEncoderContainer(RecodeBaseProfile baseProfile, IMediaSource mediaSource)
            : base(baseProfile)
        {
            _baseProfile = baseProfile;
            _mediaSource = mediaSource;
            _titlesCount = mediaSource.MediaTitles(false).Count();
            // Counts each title's audio streams whose format is neither DISABLED nor NONE and
            // takes the maximum. Max throws on an empty sequence, so the source needs at least one
            // title.
            int maxAudioStreams = mediaSource.MediaTitles(false).Select((PttItem a) => a.Descendants().Count((IItem o) => o is IAudioStream && ((IAudioStream)(object)o).Format != AudioEncoding.DISABLED && ((IAudioStream)(object)o).Format != AudioEncoding.NONE)).Max();
            base.Default = EncoderFactory.CreateEncoder(baseProfile, maxAudioStreams);
        }

        public override string DumpSettings()
        {
            string text = string.Empty;
            if (base.Default != null)
            {
                text = text + "Default Encoder\n" + base.Default.DumpSettings(true) + "\n\n";
            }

            foreach (KeyValuePair<string, IEncoder> item in _encodersMap)
            {
                text += $"Media Title {item.Key}\n{item.Value.DumpSettings(true)}\n\n";
            }

            return text;
        }

        private bool IsSeparateEncoderInstanceNeeded(IItem item, IAudioStreamWithProfile[] audioStreams)
        {
            if (item == null)
            {
                return false;
            }

            IVideoStream videoStream = item.Descendants().FirstOrDefault((IItem o) => o is IVideoStream) as IVideoStream;
            // Size and frame rate matter only when the profile leaves them open (NONE) and the
            // item has a video stream.
            if (videoStream != null && base.Default != null && _baseProfile != null)
            {
                if ((Resolution)((ProfileAttribute<Resolution>)_baseProfile.ResolutionID).ID == Resolution.NONE && (videoStream.VideoResolution.Horizontal != base.Default.Video.Width.Value || videoStream.VideoResolution.Vertical != base.Default.Video.Height.Value))
                {
                    return true;
                }

                if ((FrameRate)((ProfileAttribute<FrameRate>)_baseProfile.FrameRateID).ID == FrameRate.NONE && videoStream.FrameRate != base.Default.Video.Framerate.Value)
                {
                    return true;
                }
            }

            for (int i = 0; i < audioStreams.Length; i++)
            {
                // Any audio stream whose attributes differ from the profile's audio settings
                // forces a separate encoder.
                if (!audioStreams[i].AudioAttributes.IsEqualTo(_baseProfile.Audio))
                {
                    return true;
                }
            }

            IMediaItem mediaItem = item as IMediaItem;
            // A non-empty crop needs its own encoder when video is encoded and the default encoder
            // accepts only square pixels.
            if (mediaItem != null && (VideoEncoding)((ProfileAttribute<VideoEncoding>)_baseProfile.VideoFormatID).ID != VideoEncoding.None && mediaItem.Crop != null && !mediaItem.Crop.IsEmpty && base.Default.Video.SquarePixelsOnly.Value)
            {
                return true;
            }

            return false;
        }

        public override void InitEncoderForItem(IItem item)
        {
            if (item == null)
            {
                return;
            }

            if (item is IStreamContainer && !(item is IDvdMenu))
            {
                // The result is discarded; the call is made for the indexer's caching and profile
                // assignment.
                IEncoder encoder = this[item];
                return;
            }

            // For multi-angle titles, the same work is done on each child stream container
            // instead.
            if (item is IMultiAngleTitle)
            {
                foreach (IItem item2 in item.ImmediateChildren())
                {
                    if (item2 is IStreamContainer)
                    {
                        IEncoder encoder2 = this[item2];
                    }
                }
            }
        }
    }
}
