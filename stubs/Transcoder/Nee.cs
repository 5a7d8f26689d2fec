// Stand-in for the maker's timeline/edit engine NEE and its effect property library NFX; not the real libraries.
// A timeline keeps the groups, tracks, sources and effects the caller adds; the parser writes them as XML; the
// transcoder's Timeline source takes a NeTimelineClass.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using NMCoFoundationLib;

namespace NEE
{
    public enum TLAspectRatio { TLAspectRatio_Other, TLAspectRatio_4x3, TLAspectRatio_16x9, TLAspectRatio_2_00 }

    public enum TLAudioChannels { TLAudioChannels_Stereo = 2 }

    public enum TLColorSpace { TLColorSpace_RGB_32bpp }

    public enum TLGroupType { TLGroupType_Video, TLGroupType_Audio }

    public struct REFERENCE_TIME_SPAN
    {
        public long StartTime;
        public long StopTime;
    }

    public struct TLVideoFormat
    {
        public int Width;
        public int Height;
        public int FrameDuration;
        public TLColorSpace Color;
        public TLAspectRatio AspectRatio;
    }

    public struct TLAudioFormat
    {
        public int SamplesPerSecond;
        public TLAudioChannels Channels;
        public int BitsPerSample;
    }

    public struct TLOutputFormat
    {
        public TLGroupType Type;
        public TLVideoFormat VideoFormat;
        public TLAudioFormat AudioFormat;
    }

    public interface INeTimeline
    {
        void AddGroup(INeTimelineGroup group);
    }

    public interface NeTimeline : INeTimeline
    {
    }

    public interface INeTimelineGroup
    {
        TLOutputFormat OutputFormat { get; set; }
        void AppendVideoTrack(NeTimelineTrack track);
        void AppendAudioTrack(NeTimelineTrack track);
    }

    public interface INeTimelineTrack
    {
        void AddSource(INeTimelineSource source);
    }

    public interface NeTimelineTrack : INeTimelineTrack
    {
        bool IsMixable { get; set; }
    }

    public interface INeTimelineSource
    {
    }

    public interface INeEffectable
    {
        void AddEffect(NeTimelineEffect effect);
    }

    public interface INeTLParser
    {
        void Timeline2XMLFile(NeTimeline timeline, string path);
    }

    public interface NeTLParser
    {
    }

    public class NeTimelineClass : ComStandIn, NeTimeline
    {
        static NeTimelineClass() { Register(); }

        internal List<NeTimelineGroup> Groups { get; } = new List<NeTimelineGroup>();

        public void AddGroup(INeTimelineGroup group) { Groups.Add((NeTimelineGroup)group); }
    }

    public class NeTimelineGroup : ComStandIn, INeTimelineGroup
    {
        static NeTimelineGroup() { Register(); }

        internal List<NeTimelineTrackClass> Tracks { get; } = new List<NeTimelineTrackClass>();

        public TLOutputFormat OutputFormat { get; set; }
        public void AppendVideoTrack(NeTimelineTrack track) { Tracks.Add((NeTimelineTrackClass)track); }
        public void AppendAudioTrack(NeTimelineTrack track) { Tracks.Add((NeTimelineTrackClass)track); }
    }

    public class NeTimelineTrackClass : ComStandIn, NeTimelineTrack
    {
        static NeTimelineTrackClass() { Register(); }

        internal List<NeTimelineSource> Sources { get; } = new List<NeTimelineSource>();

        public bool IsMixable { get; set; }
        public void AddSource(INeTimelineSource source) { Sources.Add((NeTimelineSource)source); }
    }

    public class NeTimelineSource : ComStandIn, INeTimelineSource, INeEffectable
    {
        static NeTimelineSource() { Register(); }

        internal List<NeTimelineEffect> Effects { get; } = new List<NeTimelineEffect>();

        public string MediaName { get; set; }
        public REFERENCE_TIME_SPAN MediaTime { get; set; }
        public REFERENCE_TIME_SPAN TimelineTime { get; set; }
        public int StreamIndex { get; set; }
        public void AddEffect(NeTimelineEffect effect) { Effects.Add(effect); }
    }

    /// <summary>An effect; its PropertyConfig holds the properties of the effect named by GUID (crop, rotate/zoom).</summary>
    public class NeTimelineEffect : ComStandIn
    {
        static NeTimelineEffect() { Register(); }

        private static readonly Dictionary<Guid, KeyValuePair<int, double>[]> Known = new Dictionary<Guid, KeyValuePair<int, double>[]>
        {
            { new Guid("5F07985D-F2B3-4f00-8F16-F1CABEBC72E2"), new[] { Pair(916, 0), Pair(918, 0), Pair(976, 0), Pair(977, 0) } },   // crop left, right, top, bottom (percent)
            { new Guid("52F11589-C16B-4465-A33A-930F55F9C8B4"), new[] { Pair(951, 0), Pair(953, 1), Pair(954, 1) } },                 // rotation (degrees), zoom x, zoom y
        };

        private static KeyValuePair<int, double> Pair(int id, double value) { return new KeyValuePair<int, double>(id, value); }

        private NFX.FXPropertySet _config;

        public Guid GUID { get; set; }
        public int Priority { get; set; }
        public REFERENCE_TIME_SPAN TimelineTime { get; set; }

        public object PropertyConfig
        {
            get
            {
                KeyValuePair<int, double>[] defaults;
                if (_config == null)
                    _config = new NFX.FXPropertySet(Known.TryGetValue(GUID, out defaults) ? defaults : new KeyValuePair<int, double>[0]);
                return _config;
            }
        }

        internal IEnumerable<NFX.IFXPropertyDouble> Properties { get { return _config != null ? _config.Properties : Enumerable.Empty<NFX.IFXPropertyDouble>(); } }
    }

    public class NeTLParserClass : ComStandIn, NeTLParser, INeTLParser
    {
        static NeTLParserClass() { Register(); }

        private static XElement Span(string name, REFERENCE_TIME_SPAN span) { return new XElement(name, new XAttribute("Start", span.StartTime), new XAttribute("Stop", span.StopTime)); }

        public void Timeline2XMLFile(NeTimeline timeline, string path)
        {
            new XDocument(new XElement("Timeline", ((NeTimelineClass)timeline).Groups.Select(ToXml))).Save(path);
        }

        private static XElement ToXml(NeTimelineGroup g)
        {
            var f = g.OutputFormat;
            var group = new XElement("Group", new XAttribute("Type", f.Type == TLGroupType.TLGroupType_Video ? "Video" : "Audio"));
            if (f.Type == TLGroupType.TLGroupType_Video)
                group.Add(new XElement("VideoFormat", new XAttribute("Width", f.VideoFormat.Width), new XAttribute("Height", f.VideoFormat.Height),
                    new XAttribute("FrameDuration", f.VideoFormat.FrameDuration), new XAttribute("AspectRatio", f.VideoFormat.AspectRatio), new XAttribute("Color", f.VideoFormat.Color)));
            else
                group.Add(new XElement("AudioFormat", new XAttribute("SamplesPerSecond", f.AudioFormat.SamplesPerSecond),
                    new XAttribute("Channels", (int)f.AudioFormat.Channels), new XAttribute("BitsPerSample", f.AudioFormat.BitsPerSample)));
            group.Add(g.Tracks.Select(t => new XElement("Track", new XAttribute("IsMixable", t.IsMixable), t.Sources.Select(ToXml))));
            return group;
        }

        private static XElement ToXml(NeTimelineSource s)
        {
            return new XElement("Source", new XAttribute("MediaName", s.MediaName ?? string.Empty), new XAttribute("StreamIndex", s.StreamIndex),
                Span("MediaTime", s.MediaTime), Span("TimelineTime", s.TimelineTime),
                s.Effects.Select(e => new XElement("Effect", new XAttribute("GUID", e.GUID), new XAttribute("Priority", e.Priority), Span("TimelineTime", e.TimelineTime),
                    e.Properties.Select(p => new XElement("Property", new XAttribute("NameID", p.NameID), new XAttribute("Value", p.Value))))));
        }
    }
}

namespace NFX
{
    public interface IFXPropertyConfigEx
    {
        uint DynamicPropertyManagersCount { get; }
        IFXDynamicPropertyManager GetDynamicPropertyManager(uint index);
    }

    public interface IFXDynamicPropertyManager
    {
        uint DynamicPropertySetCount { get; }
        IFXDynamicPropertySet GetDynamicPropertySet(uint index);
    }

    public interface IFXDynamicPropertySet
    {
        uint PropertyCount { get; }
        IFXProperty GetProperty(uint index);
        void SetProperty(uint index, IFXProperty property);
    }

    public interface IFXProperty
    {
        int NameID { get; }
    }

    public interface IFXPropertyDouble : IFXProperty
    {
        double Value { get; set; }
    }

    /// <summary>The properties of one effect, as a single manager holding a single set.</summary>
    internal sealed class FXPropertySet : IFXPropertyConfigEx, IFXDynamicPropertyManager, IFXDynamicPropertySet
    {
        private readonly List<IFXPropertyDouble> _properties;

        internal FXPropertySet(IEnumerable<KeyValuePair<int, double>> properties)
        {
            _properties = properties.Select(p => (IFXPropertyDouble)new FXPropertyDouble(p.Key) { Value = p.Value }).ToList();
        }

        internal IEnumerable<IFXPropertyDouble> Properties { get { return _properties; } }

        public uint DynamicPropertyManagersCount { get { return 1; } }
        public IFXDynamicPropertyManager GetDynamicPropertyManager(uint index) { return this; }
        public uint DynamicPropertySetCount { get { return 1; } }
        public IFXDynamicPropertySet GetDynamicPropertySet(uint index) { return this; }
        public uint PropertyCount { get { return (uint)_properties.Count; } }
        public IFXProperty GetProperty(uint index) { return _properties[(int)index]; }
        public void SetProperty(uint index, IFXProperty property) { _properties[(int)index] = (IFXPropertyDouble)property; }

        private sealed class FXPropertyDouble : IFXPropertyDouble
        {
            internal FXPropertyDouble(int nameId) { NameID = nameId; }

            public int NameID { get; private set; }
            public double Value { get; set; }
        }
    }
}
