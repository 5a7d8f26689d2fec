// Stand-in for the maker's COM foundation library NMCoFoundationLib (dictionaries, events, metadata containers); not the real library.
// Also holds the nominal media values by which all the stand-ins read a media file without decoding it (NominalMedia).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace NMCoFoundationLib
{
    [ComImport, Guid("6E3C2B5A-0D41-4C8E-9A77-5B1F0E2D3C41")]
    public class ComStandInBase
    {
    }

    /// <summary>Base of the stand-in engine objects: they are COM objects (so callers may Marshal.ReleaseComObject them).
    /// Each concrete class calls Register() from its static constructor.</summary>
    public abstract class ComStandIn : ComStandInBase
    {
        protected static void Register()
        {
            ExtensibleClassFactory.RegisterObjectCreationCallback(aggregator => Marshal.GetIUnknownForObject(new object()));
        }
    }

    public partial interface INMCFConstStringVariantDictionary
    {
        object GetValue(string key);
    }

    public partial interface INMCFPropertyContainer2
    {
        bool HasProperty(string key);
        string GetString(string key);
        double GetDouble(string key);
        int GetDimension(string key, ref int width);
    }

    public partial interface INMCFEvent
    {
    }

    public partial interface INMCFEventQueue
    {
        bool GetNonBlockingMode();
        bool HasEvents();
        INMCFEvent PeekEvent();
        void SetNonBlockingMode(bool vbNonBLockingMode);
        INMCFEvent WaitEvent(int nTimeOutMillis);
    }

    public partial interface INMCFMediaObjectMetaData
    {
        int GetStreamCount();
        object GetStreamMetaData(int index);
    }

    public partial interface NMCFMediaObjectMetaDataFactory
    {
        INMCFMediaObjectMetaData CreateContainer();
    }

    /// <summary>Key/value store behind the dictionaries and property containers; a dimension is stored as int[] { width, height }.</summary>
    public partial class NMCFPropertyContainer : ComStandIn, INMCFConstStringVariantDictionary, INMCFPropertyContainer2
    {
        static NMCFPropertyContainer() { Register(); }

        private readonly Dictionary<string, object> _values;

        public NMCFPropertyContainer() : this(new Dictionary<string, object>())
        {
        }

        /// <summary>A container over the given values (shared, not copied).</summary>
        public NMCFPropertyContainer(Dictionary<string, object> values)
        {
            _values = values;
        }

        public object this[string key]
        {
            get { object v; return _values.TryGetValue(key, out v) ? v : null; }
            set { _values[key] = value; }
        }

        public object GetValue(string key) { return this[key]; }

        public bool HasProperty(string key) { return _values.ContainsKey(key); }

        public string GetString(string key) { return Convert.ToString(this[key]); }

        public double GetDouble(string key) { return Convert.ToDouble(Require(key)); }

        public int GetDimension(string key, ref int width)
        {
            var d = (int[])Require(key);
            width = d[0];
            return d[1];
        }

        private object Require(string key)
        {
            if (!HasProperty(key))
                throw new COMException("Property not found: " + key, unchecked((int)0x80070490));
            return _values[key];
        }
    }

    public partial class NMCFMediaObjectMetaData : ComStandIn, INMCFMediaObjectMetaData
    {
        static NMCFMediaObjectMetaData() { Register(); }

        internal List<NMCFPropertyContainer> Streams { get; } = new List<NMCFPropertyContainer>();

        public int GetStreamCount() { return Streams.Count; }

        public object GetStreamMetaData(int index) { return Streams[index]; }
    }

    public partial class NMCFMediaObjectMetaDataFactoryClass : ComStandIn, NMCFMediaObjectMetaDataFactory
    {
        static NMCFMediaObjectMetaDataFactoryClass() { Register(); }

        public INMCFMediaObjectMetaData CreateContainer() { return new NMCFMediaObjectMetaData(); }
    }

    /// <summary>What the stand-ins take a media file to be, so that they all give it one length and picture: a file with
    /// video runs at VideoFileBitRate in all, AudioBitRate of it for its sound; a file of sound only at AudioBitRate,
    /// a .wav at PcmBitRate.</summary>
    internal static class NominalMedia
    {
        internal const int VideoFileBitRate = 2000000;
        internal const int AudioBitRate = 128000;
        internal const int SampleRate = 48000;
        internal const int Channels = 2;
        /// <summary>16-bit PCM at SampleRate and Channels.</summary>
        internal const int PcmBitRate = SampleRate * Channels * 16;
        internal const int Width = 1280;
        internal const int Height = 720;

        /// <summary>The extensions of the files of sound only.</summary>
        internal static readonly string[] SoundExtensions = { ".mp3", ".mp2", ".wav", ".wma", ".aac", ".m4a", ".flac", ".ogg", ".oga", ".ape", ".aif", ".aiff", ".ac3", ".amr", ".mpc", ".opus" };

        /// <summary>The bitrate at which the whole file runs, by its extension.</summary>
        internal static int FileBitRate(string path)
        {
            string extension = Path.GetExtension(path ?? string.Empty).ToLowerInvariant();
            return extension == ".wav" ? PcmBitRate : SoundExtensions.Contains(extension) ? AudioBitRate : VideoFileBitRate;
        }
    }

    public partial class NMCFStringListClass : ComStandIn
    {
        static NMCFStringListClass() { Register(); }

        internal List<string> Items { get; } = new List<string>();

        public void Add(string value) { Items.Add(value); }
    }
}

namespace NMCoFoundation
{
    /// <summary>Placeholder: the namespace is imported but supplies nothing used.</summary>
    public static class NamespacePlaceholder
    {
    }
}
