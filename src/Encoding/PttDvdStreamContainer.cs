/*
 * A DVD item exposed as an IStreamContainer. Its stream lists are lazy filters over all of its
 * descendants by interface type, so each enumeration walks the tree again.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ellemex.Recode.CommonContracts;
using NMTTranscoderLib;
using Ellemex.Recode.CommonContracts.Encoding;

namespace Ellemex.Recode.Encoding
{
    internal class PttDvdStreamContainer : PttDvdItem, IStreamContainer
    {
        public PttDvdStreamContainer(INMTranscoderItemConfigurator configurator, PttItem parent, PttItem previous)
            :base(configurator, parent, previous)
        {
        }
        private IEnumerable<T> GetStreams<T>()
        {
            // The cast goes through object because T is unconstrained; the is-test before it
            // ensures the cast succeeds.
            return this.Descendants().Where(a => a is T).Select(a => (T)(object)a);
        }

        public IEnumerable<IAudioStream> AudioStreams
        {
            get
            {
                // NAL_AUDIO and unknown formats are dropped, but unlike SelectedAudioTracks,
                // Enabled is not checked.
                return GetStreams<IAudioStream>().Where(item => item.Format != AudioEncoding.NAL_AUDIO && item.Format != AudioEncoding.AUDIO_CODEC_UNKNOWN);
            }
        }

        public IEnumerable<IVideoStream> VideoStreams
        {
            get
            {
                return GetStreams<IVideoStream>();
            }
        }

        public IEnumerable<ISubtitleStream> SubtitleStreams
        {
            get { return GetStreams<ISubtitleStream>(); }
        }
    }
}
