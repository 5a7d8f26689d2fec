// Audio settings of a profile, and of each audio stream that is encoded with its own settings.
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using Ellemex.Recode.CommonContracts.Encoding;
using Ellemex.Recode.Utilities;

namespace Ellemex.Recode.JobManager
{
    /// <summary>
    /// The six typed settings are listed by Attributes() in a fixed order. CopyFrom, IsEqualTo,
    /// SaveToNode and Load all work through that list. The three int values are handled separately.
    /// </summary>
    public class ProfileAudioAttributes : INotifyPropertyChanged
    {
        public ProfileAudioAttributes()
        {
            AudioFormatID = new ProfileAttribute<AudioEncoding>(AudioEncoding.AUDIO_CODEC_UNKNOWN);
            AudioBitRateID = new ProfileAttribute<AudioBitRate>(AudioBitRate.Automatic);
            // The bitrate mode starts at default(BitrateMode), and BitsPerSample starts as null.
            AudioBitRateModeID = new ProfileAttribute<BitrateMode>();
            AudioChannelID = new ProfileAttribute<AudioChannel>(AudioChannel.Automatic);
            AudioSamplingRateID = new ProfileAttribute<AudioSamplingRate>(AudioSamplingRate.Automatic);
            BitsPerSample = new ProfileAttribute<int?>();
            // AmpFactor 1000 means unchanged gain. AudioQuality and CompressionLevel start at 0.
            AmpFactor = 1000;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ProfileAttribute<AudioEncoding> AudioFormatID { get; private set; }

        public ProfileAttribute<AudioBitRate> AudioBitRateID { get; private set; }

        public ProfileAttribute<BitrateMode> AudioBitRateModeID { get; private set; }

        public ProfileAttribute<AudioChannel> AudioChannelID { get; private set; }

        public ProfileAttribute<AudioSamplingRate> AudioSamplingRateID { get; private set; }

        public ProfileAttribute<int?> BitsPerSample { get; private set; }

        /// <summary>Gain in thousandths (1000 = unchanged).</summary>
        public int AmpFactor { get; set; }

        /// <summary>Quality in thousandths.</summary>
        public int AudioQuality { get; set; }

        /// <summary>Compression level in thousandths.</summary>
        public int CompressionLevel { get; set; }

        public void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public void CopyFrom(ProfileAudioAttributes source)
        {
            // Copying from null or from itself does nothing.
            if (source == null || source == this)
            {
                return;
            }
            // Settings are paired by position, so both sides must list the same settings in the
            // same order. That holds because both sides are this class.
            ProfileXml.CopyValues(Attributes(), source.Attributes());
            AmpFactor = source.AmpFactor;
            AudioQuality = source.AudioQuality;
            CompressionLevel = source.CompressionLevel;
        }

        public bool IsEqualTo(ProfileAudioAttributes other)
        {
            // Zip pairs the settings by position. ValueEquals compares both the ID and NumValue,
            // so a custom number also counts toward equality.
            return other != null
                && Attributes().Zip(other.Attributes(), (mine, theirs) => mine.Value.ValueEquals(theirs.Value)).All(equal => equal)
                && AmpFactor == other.AmpFactor
                && AudioQuality == other.AudioQuality
                && CompressionLevel == other.CompressionLevel;
        }

        /// <summary>
        /// Each name is both the XML attribute key and the Name matched on a &lt;Supported&gt;
        /// child. A new setting must be added here to be copied, compared or stored.
        /// </summary>
        internal IEnumerable<KeyValuePair<string, IProfileAttribute>> Attributes()
        {
            yield return Pair("AudioFormatID", AudioFormatID);
            yield return Pair("AudioBitRateID", AudioBitRateID);
            yield return Pair("AudioBitRateModeID", AudioBitRateModeID);
            yield return Pair("AudioChannelID", AudioChannelID);
            yield return Pair("AudioSamplingRateID", AudioSamplingRateID);
            yield return Pair("BitsPerSample", BitsPerSample);
        }

        internal XElement SaveToNode()
        {
            var node = new XElement("Audio",
                new XAttribute("AmpFactor", AmpFactor),
                new XAttribute("AudioQuality", AudioQuality),
                new XAttribute("CompressionLevel", CompressionLevel));
            foreach (var attribute in Attributes())
            {
                // Text gives the ID, with ":number" only for settings that carry a custom number.
                // A null BitsPerSample is written as an empty string.
                node.SetAttributeValue(attribute.Key, attribute.Value.Text);
            }
            return node;
        }

        internal void Load(XElement node)
        {
            if (node == null)
            {
                return;
            }
            // Settings missing from the node keep their current values, which on a new instance
            // are the constructor defaults.
            ProfileXml.ReadAttributes(node, Attributes());
            // Each current value serves as the fallback when the attribute is absent.
            AmpFactor = node.GetIntAttribute("AmpFactor", AmpFactor);
            AudioQuality = node.GetIntAttribute("AudioQuality", AudioQuality);
            CompressionLevel = node.GetIntAttribute("CompressionLevel", CompressionLevel);
        }

        private static KeyValuePair<string, IProfileAttribute> Pair(string name, IProfileAttribute attribute)
        {
            return new KeyValuePair<string, IProfileAttribute>(name, attribute);
        }
    }

    /// <summary>
    /// Reading and copying helpers shared by the profile classes.
    /// </summary>
    internal static class ProfileXml
    {
        /// <summary>
        /// Reads the value of each setting present as an XML attribute, and the allowed values of each setting
        /// listed in a &lt;Supported Name="..."&gt; child.
        /// </summary>
        public static void ReadAttributes(XElement node, IEnumerable<KeyValuePair<string, IProfileAttribute>> attributes)
        {
            foreach (var attribute in attributes)
            {
                var value = node.Attribute(attribute.Key);
                if (value != null)
                {
                    // The Text setter parses "ID[:number]". An ID that cannot be parsed leaves the
                    // old value in place.
                    attribute.Value.Text = value.Value;
                }
                // Only the first <Supported> child whose Name matches is read, and its text
                // replaces the whole allowed list.
                var supported = node.Elements("Supported").FirstOrDefault(e => (string)e.Attribute("Name") == attribute.Key);
                if (supported != null)
                {
                    attribute.Value.LoadSupported(supported.Value);
                }
            }
        }

        public static void CopyValues(IEnumerable<KeyValuePair<string, IProfileAttribute>> target, IEnumerable<KeyValuePair<string, IProfileAttribute>> source)
        {
            // Zip stops at the shorter list. When the types differ, CopyValue gets a null source,
            // and CopyFrom then does nothing.
            foreach (var pair in target.Zip(source, (mine, theirs) => new { mine, theirs }))
            {
                pair.mine.Value.CopyValue(pair.theirs.Value);
            }
        }
    }
}
