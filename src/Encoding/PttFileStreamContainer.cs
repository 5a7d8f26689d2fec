/*
 * Exposes the audio, video and subtitle streams of a file-based source item by filtering every
 * descendant in its subtree by stream interface. Audio streams with the PCM_HD or Unknown format
 * are left out. Each property returns a lazy query that walks the tree again whenever it is
 * enumerated.
 */
using System.Linq;
using Ellemex.Framework.SmmContracts;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.CommonContracts.Encoding;

namespace Ellemex.Recode.Encoding
{
    internal class PttFileStreamContainer : PttFileItem, IStreamContainer
    {
        public PttFileStreamContainer(IPropertyContainer streamMetaData, NMTTranscoderLib.INMTranscoderItemConfigurator configurator, PttFileItem parent, PttFileItem previous, string uniqueId)
            : base(streamMetaData, configurator, parent, previous, uniqueId)
        {
        }

        public System.Collections.Generic.IEnumerable<IAudioStream> AudioStreams
        {
            get
            {
                return FilterItems<IAudioStream>().Where(item => item.Format != AudioEncoding.PCM_HD && item.Format != AudioEncoding.Unknown);
            }
        }

        public System.Collections.Generic.IEnumerable<IVideoStream> VideoStreams
        {
            get
            {
                return FilterItems<IVideoStream>();
            }
        }

        public System.Collections.Generic.IEnumerable<ISubtitleStream> SubtitleStreams
        {
            get
            {
                return FilterItems<ISubtitleStream>();
            }
        }

        /// <summary>
        /// Unlike the Blu-ray container, this searches all descendants rather than only immediate
        /// children. The class constraint allows the as cast after the is check.
        /// </summary>
        private System.Collections.Generic.IEnumerable<T> FilterItems<T>() where T : class
        {
            return this.Descendants().Where(item => item is T).Select(item => item as T);
        }
    }
}
