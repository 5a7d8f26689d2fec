// Stand-in for the maker's metadata and thumbnail data services NMDataServicesLib; not the real library.
// Metadata comes from the stream's first bytes (container signature), its length at the nominal bitrate and the nominal picture size.
using System;
using System.IO;
using System.Text;
using NMCoFoundationLib;
using IStream = System.Runtime.InteropServices.ComTypes.IStream;

namespace NMDataServicesLib
{
    public partial interface INMDSMetaDataFactoryRegistry2
    {
        /// <summary>
        /// Metadata comes from the stream's first 16 bytes and its length, read from either a .NET
        /// Stream or a COM IStream. The header's signature picks the stream formats, and an unknown
        /// signature throws a COMException. A video stream, when present, is added before the audio
        /// stream. Its duration is the length in bits over the nominal bitrate. The stream type is
        /// always set, but format, duration and resolution are set only when their ids were
        /// requested.
        /// </summary>
        void ExtractMetaDataFromStream(NMCFStringListClass ids, object stream, INMCFMediaObjectMetaData metaData);
    }

    public partial interface INMDSGetObjectThumbnail2
    {
        IStream GetThumbnailStream(string mode, int size, uint flags);
    }

    public partial interface INMDSCreateStream
    {
        IStream CreateStream();
    }

    public partial class NMDSMetaDataFactorySMCClass : ComStandIn, INMDSMetaDataFactoryRegistry2
    {
        static NMDSMetaDataFactorySMCClass() { Register(); }

        public void ExtractMetaDataFromStream(NMCFStringListClass ids, object stream, INMCFMediaObjectMetaData metaData)
        {
            var header = new byte[16];
            long length;
            var s = stream as Stream;
            if (s != null)
            {
                length = s.Length;
                s.Read(header, 0, header.Length);
            }
            else
            {
                var com = (IStream)stream;
                System.Runtime.InteropServices.ComTypes.STATSTG stat;
                com.Stat(out stat, 1);
                length = stat.cbSize;
                com.Read(header, header.Length, IntPtr.Zero);
            }

            string ascii = Encoding.ASCII.GetString(header);
            string video = null, audio = null;
            if (ascii.StartsWith("FLV")) { video = "FLV1"; audio = "MPEG1_L3"; }
            else if (ascii.Substring(4, 4) == "ftyp") { video = "AVC"; audio = "AAC"; }
            else if (header[0] == 0x1A && header[1] == 0x45 && header[2] == 0xDF && header[3] == 0xA3) { video = "VP8"; audio = "VORBIS"; }
            else if (ascii.StartsWith("ID3") || (header[0] == 0xFF && (header[1] & 0xE0) == 0xE0)) { audio = "MPEG1_L3"; }
            else if (ascii.StartsWith("OggS")) { audio = "VORBIS"; }
            else throw new System.Runtime.InteropServices.COMException("Unknown media format", unchecked((int)0x80004005));

            double seconds = length * 8.0 / (video != null ? NominalMedia.VideoFileBitRate : NominalMedia.AudioBitRate);
            var target = (NMCFMediaObjectMetaData)metaData;
            if (video != null)
            {
                var picture = MakeStream(ids, "VIDEO", video, seconds);
                if (ids.Items.Contains("NMDS.MetaData.Resolution"))
                    picture["NMDS.MetaData.Resolution"] = new[] { NominalMedia.Width, NominalMedia.Height };
                target.Streams.Add(picture);
            }
            target.Streams.Add(MakeStream(ids, "AUDIO", audio, seconds));
        }

        private static NMCFPropertyContainer MakeStream(NMCFStringListClass ids, string type, string format, double seconds)
        {
            var c = new NMCFPropertyContainer();
            c["NMDS.MetaData.StreamType"] = type;
            if (ids.Items.Contains("NMDS.MetaData.StreamFormat"))
                c["NMDS.MetaData.StreamFormat"] = format;
            if (ids.Items.Contains("NMDS.MetaData.DurationPrecise"))
                c["NMDS.MetaData.DurationPrecise"] = seconds;
            return c;
        }
    }
}

namespace NMDataServices.Interop.E2
{
    /// <summary>Placeholder: the namespace is imported but supplies nothing used.</summary>
    public static class NamespacePlaceholder
    {
    }
}
