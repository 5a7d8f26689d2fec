// Stand-in for the encoding profiles of the maker's transcoding engine NMTTranscoderLib; not the real library.
// A profile is a set of property containers (general, video, audio per stream) holding typed values with their restrictions.
// An EllemexDigital profile gets the encoder tools (reference frames, GOP, deblocking, B-frames, CABAC) once an ND profile
// is named in NMT.GeneralProperty.NDProfileType, as the tools belong to the ND encoder profile.
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using NMCoFoundationLib;

namespace NMTTranscoderLib
{
    public interface INMTranscoderProfile
    {
    }

    public interface INMTranscoderProfileGeneric
    {
        string Type { get; }
        INMProfilePropertyContainer PropertyContainer { get; }
        INMProfilePropertyContainer get_VideoPropertyContainer(int index);
        INMProfilePropertyContainer get_AudioPropertyContainer(int index);
        int SupportedVideoStreamCount { get; }
        int SupportedAudioStreamCount { get; }
        int SupportedSubpictureStreamCount { get; }
        int CurrentAudioStreamCount { get; }
        void AddAudioStream();
    }

    public interface INMProfilePropertyContainer
    {
        int SupportedPropertyCount { get; }
        string get_SupportedPropertyByIndex(int lIndex);
        bool get_IsPropertySupported(string bstrProperty);
        bool get_IsPropertyReadOnly(string bstrProperty);
        object get_PropertyValue(string bstrProperty);
        void set_PropertyValue(string bstrProperty, object pvarValue);
        INMProfilePropertyValues get_CurrentValues(string bstrProperty);
    }

    /// <summary>RestrictionType is "RestrictionType.List", "RestrictionType.Range" or "RestrictionType.Infinite".</summary>
    public interface INMProfilePropertyValues
    {
        string RestrictionType { get; }
        INMProfilePropertyValueList ValueList { get; }
        object Min { get; }
        object Max { get; }
        object Alignment { get; }
    }

    public interface INMProfilePropertyValueList
    {
        int Count { get; }
        object get_ValueByIndex(int index);
    }

    public interface INMProfileFactoryGeneric
    {
        INMTranscoderProfileGeneric CreateProfileByType(string type);
        INMTranscoderProfileGeneric CreateProfileByXml(string xml);
    }

    public class NMProfileFactoryGenericClass : ComStandIn, INMProfileFactoryGeneric
    {
        static NMProfileFactoryGenericClass() { Register(); }

        public INMTranscoderProfileGeneric CreateProfileByType(string type) { return new Profile(type); }

        /// <summary>Reads &lt;Profile Type="..."&gt; with &lt;Property Container="General|Video|Audio" Name="..." Value="..."/&gt; children.</summary>
        public INMTranscoderProfileGeneric CreateProfileByXml(string xml)
        {
            XElement root;
            try { root = XElement.Parse(xml); }
            catch (Exception e) { throw new System.Runtime.InteropServices.COMException(e.Message, (int)NMT_ErrorCode.NMT_Error_NotValidProfileXML); }
            var profile = new Profile((string)root.Attribute("Type") ?? string.Empty);
            foreach (var p in root.Descendants("Property"))
            {
                string kind = (string)p.Attribute("Container") ?? "General";
                var container = kind == "Video" ? profile.Video : kind == "Audio" ? profile.Audio[0] : profile.General;
                string name = (string)p.Attribute("Name");
                if (name != null && container.get_IsPropertySupported(name))
                {
                    object current = container.get_PropertyValue(name);
                    container.set_PropertyValue(name, Convert.ChangeType((string)p.Attribute("Value"), current.GetType(), System.Globalization.CultureInfo.InvariantCulture));
                }
            }
            return profile;
        }
    }

    public class NMTranscoderProfileFactoryClass : ComStandIn
    {
        static NMTranscoderProfileFactoryClass() { Register(); }

        public INMTranscoderProfile CreateProfile(string type, object settings) { return new Profile(type); }
    }

    internal sealed class Profile : ComStandIn, INMTranscoderProfileGeneric, INMTranscoderProfile
    {
        static Profile() { Register(); }

        private static readonly string[] Modes = { "BitrateMode.Average", "BitrateMode.Constant", "BitrateMode.Variable" };

        internal Profile(string type)
        {
            Type = type;
            string[] video, audio;
            if (type.StartsWith("NMT.ProfileType.Dvd.")) { video = new[] { "Encoding.Video.Mpeg2" }; audio = new[] { "Encoding.Audio.Ac3", "Encoding.Audio.Lpcm", "Encoding.Audio.Mpeg2" }; }
            else if (type.StartsWith("NMT.ProfileType.EllemexDigital.")) { video = new[] { "Encoding.Video.Avc", "Encoding.Video.Mpeg4", "Encoding.Video.Mpeg2", "Encoding.Video.H263" }; audio = new[] { "Encoding.Audio.Aac", "Encoding.Audio.Aac.LowComplexity", "Encoding.Audio.Aac.HighEfficiency", "Encoding.Audio.Ac3", "Encoding.Audio.Mp3" }; }
            else if (type.StartsWith("NMT.ProfileType.Video.")) { video = new[] { "Encoding.Video.Mpeg4", "Encoding.Video.Avc" }; audio = new[] { "Encoding.Audio.Aac", "Encoding.Audio.Mp3" }; }
            else if (type.StartsWith("NMT.ProfileType.WindowsMedia.")) { video = new[] { "Encoding.Video.Wmv9.MainProfile", "Encoding.Video.Wmv9.AdvancedProfile.VC-1" }; audio = null; }
            else if (type.StartsWith("NMT.ProfileType.Audio.Mp3Hd")) { video = null; audio = new[] { "Encoding.Audio.Mp3.Pro" }; }
            else if (type.StartsWith("NMT.ProfileType.Audio.Mp3")) { video = null; audio = new[] { "Encoding.Audio.Mp3" }; }
            else if (type.StartsWith("NMT.ProfileType.Audio.AAC")) { video = null; audio = new[] { "Encoding.Audio.Aac", "Encoding.Audio.Aac.LowComplexity", "Encoding.Audio.Aac.HighEfficiency", "Encoding.Audio.Aac.ParametricStereo", "Encoding.Audio.Aac.HighDefinition" }; }
            else if (type.StartsWith("NMT.ProfileType.")) { video = null; audio = null; }
            else throw new System.Runtime.InteropServices.COMException("Unknown profile type " + type, (int)NMT_ErrorCode.NMT_Error_NotValidProfileXML);

            _audioEncodings = audio;
            HasVideo = video != null;
            var general = new PropertyContainer();
            general.Add("NMT.GeneralProperty.NDProfileType", string.Empty);
            general.Add("NMT.GeneralProperty.EncodingPass", 1L, new object[] { 1L, 2L });
            general.Add("NMT.GeneralProperty.HardwareAcceleration", "HardwareAcceleration.None", new object[] { "HardwareAcceleration.None" });
            general.Add("NMT.GeneralProperty.TargetSize", 0L);
            general.Add("NMT.GeneralProperty.SplitSize", 0L);
            general.Add("NMT.GeneralProperty.QualityFocus", "QualityFocus.None", new object[] { "QualityFocus.None", "QualityFocus.MainMovie", "QualityFocus.ExtraTitles" });
            general.Add("NMT.GeneralProperty.KeepMenus", 0L);
            general.Add("NMT.GeneralProperty.Puo", 1L);
            general.Add("NMT.GeneralProperty.LayerBreak", 1L);
            General = general;
            if (HasVideo)
            {
                var v = new PropertyContainer();
                v.Add("NMT.VideoProperty.Encoding", video[0], video);
                v.Add("NMT.VideoProperty.Width", 0);
                v.Add("NMT.VideoProperty.Height", 0);
                v.Add("NMT.VideoProperty.AspectRatioX", 0);
                v.Add("NMT.VideoProperty.AspectRatioY", 0);
                v.Add("NMT.VideoProperty.FrameRate", 0.0);
                v.Add("NMT.VideoProperty.Bitrate", 2000, null, 100, 20000, 100);
                v.Add("NMT.VideoProperty.BitrateMode", Modes[0], Modes);
                v.Add("NMT.VideoProperty.EncodingQuality", 0.5, null, 0.0, 1.0, 0.01);
                v.Add("NMT.VideoProperty.SquarePixel", 1L);
                v.Add("NMT.VideoProperty.Resizing", "Resizing.Bicubic", new object[] { "Resizing.Bilinear", "Resizing.Bicubic", "Resizing.Lanczos" });
                v.Add("NMT.VideoProperty.Deinterlacing", "Deinterlacing.Blend", new object[] { "Deinterlacing.Weave", "Deinterlacing.Blend", "Deinterlacing.Interpolate" });
                v.Add("NMT.VideoProperty.FramePlacement", "FramePlacement.Letterbox", new object[] { "FramePlacement.Letterbox", "FramePlacement.PanAndScan", "FramePlacement.Stretch" });
                v.Add("NMT.VideoProperty.SignalType", "SignalType.Progressive", new object[] { "SignalType.Progressive", "SignalType.TopFieldFirst", "SignalType.BottomFieldFirst", "SignalType.PassThrough" });
                Video = v;
                if (type.StartsWith("NMT.ProfileType.EllemexDigital."))
                    general.OnSet(name => { if (name == "NMT.GeneralProperty.NDProfileType") AddEncoderTools(); });
            }
            AddAudioStream();
        }

        private readonly string[] _audioEncodings;

        private void AddEncoderTools()
        {
            if (Video.get_IsPropertySupported("NMT.VideoProperty.Cabac"))
                return;
            Video.Add("NMT.VideoProperty.MaxReferenceFrames", 1, null, 1, 16, 1);
            Video.Add("NMT.VideoProperty.MaxGopSize", 300, null, 1, 600, 1);
            Video.Add("NMT.VideoProperty.Deblocking", 1, new object[] { 0, 1 });
            Video.Add("NMT.VideoProperty.MaxConsecutiveBFrames", 0, new object[] { 0, 1, 2, 3 });
            Video.Add("NMT.VideoProperty.Cabac", 0, new object[] { 0, 1 });
        }

        internal List<PropertyContainer> Audio { get; } = new List<PropertyContainer>();
        internal PropertyContainer General { get; private set; }
        internal PropertyContainer Video { get; private set; }
        internal bool HasVideo { get; private set; }

        public string Type { get; private set; }
        public INMProfilePropertyContainer PropertyContainer { get { return General; } }
        public INMProfilePropertyContainer get_VideoPropertyContainer(int index) { return index == 0 && HasVideo ? Video : null; }
        public INMProfilePropertyContainer get_AudioPropertyContainer(int index) { return Audio[index]; }
        public int SupportedVideoStreamCount { get { return HasVideo ? 1 : 0; } }
        public int SupportedAudioStreamCount { get { return HasVideo ? 8 : 1; } }
        public int SupportedSubpictureStreamCount { get { return Type.StartsWith("NMT.ProfileType.Dvd.") ? 32 : 0; } }
        public int CurrentAudioStreamCount { get { return Audio.Count; } }

        public void AddAudioStream()
        {
            if (Audio.Count >= SupportedAudioStreamCount)
                throw new InvalidOperationException("No more audio streams supported");
            var c = new PropertyContainer();
            c.Add("NMT.AudioProperty.Bitrate", 128, null, 32, 320, 32);
            c.Add("NMT.AudioProperty.BitrateMode", Modes[1], Modes);
            c.Add("NMT.AudioProperty.SampleRate", 48000, new object[] { 44100, 48000 });
            c.Add("NMT.AudioProperty.Channels", 2L, new object[] { 0L, 1L, 2L, 6L });
            c.Add("NMT.AudioProperty.BitsPerSample", 16, new object[] { 16, 24 });
            c.Add("NMT.AudioProperty.PassThrough", "PassThrough.Disabled", new object[] { "PassThrough.Enabled", "PassThrough.Disabled" });
            c.Add("NMT.AudioProperty.Quality", 0.5, null, 0.0, 1.0, 0.01);
            c.Add("NMT.AudioProperty.VbrQuality", 0.5, null, 0.0, 1.0, 0.01);
            c.Add("NMT.AudioProperty.CompressionLevel", 5.0, null, 0.0, 8.0, 1.0);
            c.Add("NMT.AudioProperty.AmpFactor", 1.0);
            if (_audioEncodings != null)
                c.Add("NMT.AudioProperty.Encoding", _audioEncodings[0], _audioEncodings);
            Audio.Add(c);
        }

        /// <summary>Bits per second of the encoded streams: video (when the profile has it and it is wanted) plus each audio stream.</summary>
        internal long GetBitrate(bool withVideo, int audioStreams)
        {
            long kbps = withVideo && HasVideo ? Convert.ToInt64(Video.get_PropertyValue("NMT.VideoProperty.Bitrate")) : 0;
            for (int i = 0; i < audioStreams; i++)
                kbps += Convert.ToInt64(Audio[Math.Min(i, Audio.Count - 1)].get_PropertyValue("NMT.AudioProperty.Bitrate"));
            return kbps * 1000;
        }
    }

    internal sealed class PropertyContainer : ComStandIn, INMProfilePropertyContainer
    {
        static PropertyContainer() { Register(); }

        private readonly List<string> _names = new List<string>();
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private readonly Dictionary<string, PropertyValues> _restrictions = new Dictionary<string, PropertyValues>();

        private Action<string> _set;

        /// <summary>Calls <paramref name="set"/> with the name of each property set.</summary>
        internal void OnSet(Action<string> set) { _set = set; }

        internal void Add(string name, object value, object[] list = null, object min = null, object max = null, object step = null)
        {
            _names.Add(name);
            _values[name] = value;
            _restrictions[name] = new PropertyValues(list != null ? "RestrictionType.List" : min != null ? "RestrictionType.Range" : "RestrictionType.Infinite", list, min, max, step);
        }

        public int SupportedPropertyCount { get { return _names.Count; } }
        public string get_SupportedPropertyByIndex(int lIndex) { return _names[lIndex]; }
        public bool get_IsPropertySupported(string bstrProperty) { return _values.ContainsKey(bstrProperty); }
        public bool get_IsPropertyReadOnly(string bstrProperty) { return false; }
        public object get_PropertyValue(string bstrProperty) { return _values[Check(bstrProperty)]; }
        public INMProfilePropertyValues get_CurrentValues(string bstrProperty) { return _restrictions[Check(bstrProperty)]; }

        public void set_PropertyValue(string bstrProperty, object pvarValue)
        {
            object old = _values[Check(bstrProperty)];
            _values[bstrProperty] = Convert.ChangeType(pvarValue, old.GetType(), System.Globalization.CultureInfo.InvariantCulture);
            _set?.Invoke(bstrProperty);
        }

        private string Check(string name)
        {
            if (!_values.ContainsKey(name))
                throw new System.Runtime.InteropServices.COMException("Property not supported: " + name, unchecked((int)0x80070057));
            return name;
        }
    }

    internal sealed class PropertyValues : ComStandIn, INMProfilePropertyValues, INMProfilePropertyValueList
    {
        static PropertyValues() { Register(); }

        private readonly object[] _list;

        internal PropertyValues(string restriction, object[] list, object min, object max, object step)
        {
            RestrictionType = restriction;
            _list = list;
            Min = min;
            Max = max;
            Alignment = step;
        }

        public string RestrictionType { get; private set; }
        public INMProfilePropertyValueList ValueList { get { return _list != null ? this : null; } }
        public object Min { get; private set; }
        public object Max { get; private set; }
        public object Alignment { get; private set; }
        public int Count { get { return _list.Length; } }
        public object get_ValueByIndex(int index) { return _list[index]; }
    }
}
