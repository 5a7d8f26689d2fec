/*
 * Presents a set of audio streams as one IAudioStream. Name, Language and Format come from the
 * first item the base group holds. Channels, sample rate, bit rate, extension, language code,
 * license limitation and index return fixed zero, empty or default values. Name is copied once at
 * construction and can be reassigned afterwards.
 */
using System.Collections.Generic;
using Ellemex.License;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.CommonContracts.Encoding;
using Ellemex.Recode.Encoding;
using Ellemex.Recode.Encoding.MediaOutputSequence;
using Ellemex.Recode.Encoding.Profile.AutoProfile;

namespace Ellemex.Recode.MediaInfo
{
    public partial class AudioStreamGroup : MediaItemGroup, IAudioStream
    {
        public AudioStreamGroup(IEnumerable<IAudioStream> streams)
            : base(streams)
        {
            // The code reads _items[0] here and in the getters below, so the group needs at least
            // one stream.
            Name = _items[0].Name;
        }

        public override string Name { get; set; }

        public string Language
        {
            get { return (_items[0] as IAudioStream).Language; }
        }

        public AudioEncoding Format
        {
            get { return (_items[0] as IAudioStream).Format; }
        }

        public int Channels
        {
            // These values are not aggregated over the grouped streams. The group reports 0, and
            // Extension reports AudioExtension.None.
            get { return 0; }
        }

        public int SampleRate
        {
            get { return 0; }
        }

        public int BitRate
        {
            get { return 0; }
        }

        public AudioExtension Extension
        {
            get { return AudioExtension.None; }
        }

        public string TwoLetterLC { get { return ""; } }

        public LicenseLimitationId LicenseLimitation { get { return default(LicenseLimitationId); } }

        public int InternalIndex { get { return 0; } }
    }
}
