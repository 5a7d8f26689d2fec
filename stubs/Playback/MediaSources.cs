// Stand-in for the media sources and targets of the maker's playback engine (NMPlaybackComponentLib); not the real library.
// A source opens a file or stream, a DVD folder (VIDEO_TS), a Blu-ray folder (BDMV) or an audio CD folder and reads its
// titles: a file's duration is its size at a nominal bitrate, a DVD title's the size of its VOBs at a nominal bitrate,
// a Blu-ray title's the play items of its playlist. Nothing is decoded or rendered.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using NMCoFoundationLib;
using IStream = System.Runtime.InteropServices.ComTypes.IStream;

namespace NMPlaybackComponentLib
{
    public class NMPCMediaSourceFactoryClass : ComStandIn, NMPCMediaSourceFactory
    {
        static NMPCMediaSourceFactoryClass()
        {
            ExtensibleClassFactory.RegisterObjectCreationCallback(ComObject.Create);
        }

        public INMPCMediaSource CreateGenericMediaSource()
        {
            return new MediaSource(null);
        }

        public INMPCMediaSource CreateMediaSourceByUri(string path)
        {
            return new MediaSource(path);
        }

        public INMPCMediaSource CreateMediaSourceByStream(IStream stream)
        {
            var source = new MediaSource(null);
            source.SetFileStream(stream);
            return source;
        }
    }

    public class NMPCMediaTargetFactoryClass : ComStandIn, NMPCMediaTargetFactory
    {
        static NMPCMediaTargetFactoryClass()
        {
            ExtensibleClassFactory.RegisterObjectCreationCallback(ComObject.Create);
        }

        public INMPCMediaTarget CreateMediaTargetByWindowHandle(IntPtr window)
        {
            return new MediaTarget(false);
        }

        public INMPCMediaTarget CreateMediaTargetByD3DImageRendering(IntPtr referenceWindow, INMPCD3D9SurfaceRenderingCallback callback)
        {
            return new MediaTarget(true);
        }
    }

    internal sealed class MediaTarget : ComStandIn, INMPCMediaTarget
    {
        private readonly bool isD3DImage;

        static MediaTarget()
        {
            ExtensibleClassFactory.RegisterObjectCreationCallback(ComObject.Create);
        }

        internal MediaTarget(bool isD3DImage)
        {
            this.isD3DImage = isD3DImage;
        }

        internal bool IsD3DImage()
        {
            return isD3DImage;
        }
    }

    internal sealed class MediaSource : ComStandIn, INMPCMediaSource, INMPCGenericFileSource, INMPCGenericDiscSourceDirectAccess
    {
        private string path;
        private IStream stream;

        static MediaSource()
        {
            ExtensibleClassFactory.RegisterObjectCreationCallback(ComObject.Create);
        }

        internal MediaSource(string path)
        {
            this.path = path;
        }

        public bool DirectAccess { get; set; }

        public void SetFileStream(IStream fileStream)
        {
            stream = fileStream;
        }

        public void SetFileUri(string filePath)
        {
            path = filePath;
        }

        internal MediaContent Open()
        {
            return MediaContent.Open(path, stream);
        }
    }

    /// <summary>The stand-in objects are COM objects (callers release them with Marshal.ReleaseComObject); each class
    /// registers this creation callback from its own static constructor, as the runtime requires.</summary>
    internal static class ComObject
    {
        internal static IntPtr Create(IntPtr aggregator)
        {
            return Marshal.GetIUnknownForObject(new object());
        }
    }

    internal enum ContentKind
    {
        File,
        Dvd,
        Bd,
        AudioCd
    }

    internal sealed class Title
    {
        internal Title(long duration, int audioCount, int subtitleCount, DvdItem item)
        {
            Duration = duration;
            AudioCount = audioCount;
            SubtitleCount = subtitleCount;
            Item = item;
        }

        /// <summary>In 100 ns units.</summary>
        internal long Duration { get; private set; }

        internal int AudioCount { get; private set; }

        internal int SubtitleCount { get; private set; }

        /// <summary>The title's item in the DVD tree (DVD only).</summary>
        internal DvdItem Item { get; private set; }
    }

    /// <summary>What an opened source holds: its kind, titles and (DVD) item tree.</summary>
    internal sealed class MediaContent
    {
        internal const double FileBitrate = NominalMedia.VideoFileBitRate;
        internal const double DvdBitrate = 5000000;
        internal const double BdBitrate = 20000000;
        internal const double AudioCdBitrate = 1411200;
        private const string DvdType = "DvdItem.MetaData.Type.";

        private MediaContent(ContentKind kind, List<Title> titles, DvdItem dvdRoot = null)
        {
            if (titles.Count == 0)
            {
                throw new COMException("The source holds no playable title.", unchecked((int)0x80004005));
            }

            Kind = kind;
            Titles = titles;
            DvdRoot = dvdRoot;
        }

        internal ContentKind Kind { get; private set; }

        internal List<Title> Titles { get; private set; }

        internal DvdItem DvdRoot { get; private set; }

        internal static MediaContent Open(string path, IStream stream)
        {
            if (string.IsNullOrEmpty(path))
            {
                if (stream == null)
                {
                    throw new InvalidOperationException("The media source has neither a path nor a stream.");
                }

                System.Runtime.InteropServices.ComTypes.STATSTG stat;
                stream.Stat(out stat, 1);
                return SingleTitle(stat.cbSize, FileBitrate);
            }

            if (File.Exists(path))
            {
                return SingleTitle(new FileInfo(path).Length, NominalMedia.FileBitRate(path));
            }

            if (!Directory.Exists(path))
            {
                throw new FileNotFoundException("Media source not found.", path);
            }

            var name = Path.GetFileName(path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
            var videoTs = string.Equals(name, "VIDEO_TS", StringComparison.OrdinalIgnoreCase) ? path : Child(path, "VIDEO_TS");
            if (videoTs != null)
            {
                return OpenDvd(videoTs);
            }

            var bdmv = string.Equals(name, "BDMV", StringComparison.OrdinalIgnoreCase) ? path : Child(path, "BDMV");
            if (bdmv != null)
            {
                return OpenBd(bdmv);
            }

            // Any other folder is an audio CD whose tracks are its files.
            var tracks = Directory.GetFiles(path).OrderBy(f => f, StringComparer.OrdinalIgnoreCase);
            return new MediaContent(ContentKind.AudioCd, tracks.Select(f => new Title(Ticks(new FileInfo(f).Length, AudioCdBitrate), 1, 0, null)).ToList());
        }

        private static MediaContent SingleTitle(long bytes, double bitrate)
        {
            return new MediaContent(ContentKind.File, new List<Title> { new Title(Ticks(bytes, bitrate), 1, 0, null) });
        }

        private static long Ticks(long bytes, double bitrate)
        {
            return (long)(bytes * 8 / bitrate * TimeSpan.TicksPerSecond);
        }

        /// <summary>Titles from the title table of VIDEO_TS.IFO (or one per title set), streams from the title sets' IFO headers.</summary>
        private static MediaContent OpenDvd(string videoTs)
        {
            var entries = new List<int[]>();
            var vmg = ReadIfo(Child(videoTs, "VIDEO_TS.IFO"), "DVDVIDEO-VMG");
            try
            {
                var table = vmg == null ? 0 : (int)BE32(vmg, 0xC4) * 2048;
                for (var i = 0; vmg != null && i < BE16(vmg, table); i++)
                {
                    var entry = table + 8 + 12 * i;
                    entries.Add(new int[] { vmg[entry + 6], Math.Max(1, (int)vmg[entry + 1]) });
                }
            }
            catch (IndexOutOfRangeException)
            {
                entries.Clear();
            }

            if (entries.Count == 0)
            {
                for (var vts = 1; vts < 100; vts++)
                {
                    if (Child(videoTs, string.Format("VTS_{0:00}_0.IFO", vts)) != null || Child(videoTs, string.Format("VTS_{0:00}_1.VOB", vts)) != null)
                    {
                        entries.Add(new[] { vts, 1 });
                    }
                }
            }

            var root = new DvdItem("Dvd", DvdType + "Dvd", 0);
            var titles = new List<Title>();
            foreach (var entry in entries)
            {
                var vts = entry[0];
                var angles = entry[1];
                var ifo = ReadIfo(Child(videoTs, string.Format("VTS_{0:00}_0.IFO", vts)), "DVDVIDEO-VTS");
                var audio = ifo != null && ifo.Length > 0x256 ? BE16(ifo, 0x202) : 1;
                var subtitles = ifo != null && ifo.Length > 0x256 ? BE16(ifo, 0x254) : 0;
                var bytes = Enumerable.Range(1, 9)
                                      .Select(part => Child(videoTs, string.Format("VTS_{0:00}_{1}.VOB", vts, part)))
                                      .Where(file => file != null)
                                      .Sum(file => new FileInfo(file).Length);
                var id = "Title" + (titles.Count + 1);
                var item = root.Add(id, DvdType + (angles > 1 ? "TitleMultiAngle" : "Title"), titles.Count);
                for (var angle = 1; angle <= angles; angle++)
                {
                    var holder = angles > 1 ? item.Add(id + ".Angle" + angle, DvdType + "Angle", angle - 1) : item;
                    var prefix = holder == item ? id : id + ".Angle" + angle;
                    holder.Add(prefix + ".Video", DvdType + "StreamVideo", 0);
                    for (var i = 0; i < audio; i++)
                    {
                        holder.Add(prefix + ".Audio" + i, DvdType + "StreamAudio", i);
                    }

                    for (var i = 0; i < subtitles; i++)
                    {
                        holder.Add(prefix + ".Subtitle" + i, DvdType + "StreamSubtitle", i);
                    }
                }

                titles.Add(new Title(Ticks(bytes, DvdBitrate), audio, subtitles, item));
            }

            return new MediaContent(ContentKind.Dvd, titles, root);
        }

        /// <summary>One title per playlist (BDMV/PLAYLIST/*.mpls), or one over all clips when no playlist can be read.</summary>
        private static MediaContent OpenBd(string bdmv)
        {
            var playlists = Child(bdmv, "PLAYLIST");
            var titles = (playlists == null ? new string[0] : Directory.GetFiles(playlists))
                .Where(f => f.EndsWith(".mpls", StringComparison.OrdinalIgnoreCase))
                .OrderBy(f => f, StringComparer.OrdinalIgnoreCase)
                .Select(f => ReadPlaylist(File.ReadAllBytes(f)))
                .Where(t => t != null)
                .ToList();
            if (titles.Count == 0)
            {
                var streams = Child(bdmv, "STREAM");
                var bytes = streams == null ? 0 : new DirectoryInfo(streams).GetFiles("*.m2ts").Sum(f => f.Length);
                titles.Add(new Title(Ticks(bytes, BdBitrate), 1, 0, null));
            }

            return new MediaContent(ContentKind.Bd, titles);
        }

        /// <summary>Duration from the play items' in and out times (45 kHz), stream counts from the first item's stream table.</summary>
        private static Title ReadPlaylist(byte[] mpls)
        {
            try
            {
                if (Encoding.ASCII.GetString(mpls, 0, 4) != "MPLS")
                {
                    return null;
                }

                var item = (int)BE32(mpls, 8);
                var count = BE16(mpls, item + 6);
                item += 10;
                long duration = 0;
                int audio = 0, subtitles = 0;
                for (var i = 0; i < count; i++)
                {
                    duration += ((long)BE32(mpls, item + 18) - BE32(mpls, item + 14)) * TimeSpan.TicksPerSecond / 45000;
                    if (i == 0)
                    {
                        var table = item + 34 + ((mpls[item + 12] & 0x10) != 0 ? 2 + (mpls[item + 34] - 1) * 10 : 0);
                        audio = mpls[table + 5];
                        subtitles = mpls[table + 6];
                    }

                    item += 2 + BE16(mpls, item);
                }

                return new Title(Math.Max(0, duration), audio, subtitles, null);
            }
            catch (Exception ex) when (ex is IndexOutOfRangeException || ex is ArgumentException)
            {
                return null;
            }
        }

        private static byte[] ReadIfo(string path, string magic)
        {
            if (path == null)
            {
                return null;
            }

            var bytes = File.ReadAllBytes(path);
            return bytes.Length >= 12 && Encoding.ASCII.GetString(bytes, 0, 12) == magic ? bytes : null;
        }

        /// <summary>The entry of the folder with the given name in any letter case, or null.</summary>
        private static string Child(string folder, string name)
        {
            return Directory.EnumerateFileSystemEntries(folder)
                            .FirstOrDefault(p => string.Equals(Path.GetFileName(p), name, StringComparison.OrdinalIgnoreCase));
        }

        private static int BE16(byte[] b, int offset)
        {
            return (b[offset] << 8) | b[offset + 1];
        }

        private static uint BE32(byte[] b, int offset)
        {
            return (uint)((b[offset] << 24) | (b[offset + 1] << 16) | (b[offset + 2] << 8) | b[offset + 3]);
        }
    }

    /// <summary>An item of a DVD's tree (disc, title, angle, stream) with its meta information and selection.</summary>
    internal sealed class DvdItem : INMPCRTDirectAccessDvdItem, INMPCRTDirectAccessDvdItemSelector
    {
        private readonly List<DvdItem> children = new List<DvdItem>();
        private readonly NMCFPropertyContainer meta = new NMCFPropertyContainer();

        internal DvdItem(string id, string type, int index)
        {
            Type = type;
            Index = index;
            meta["DvdItem.MetaData.Id"] = id;
            meta["DvdItem.MetaData.Type"] = type;
            meta["DvdItem.MetaData.Index"] = index;
        }

        internal string Type { get; private set; }

        internal int Index { get; private set; }

        internal IEnumerable<DvdItem> Children
        {
            get { return children; }
        }

        public int ChildItemCount
        {
            get { return children.Count; }
        }

        public INMCFConstStringVariantDictionary ItemMetaInformation
        {
            get { return meta; }
        }

        public bool IsSelected { get; private set; }

        public bool Select
        {
            get { return IsSelected; }
            set { IsSelected = value; }
        }

        public bool SelectRecursive
        {
            get
            {
                return IsSelected && children.All(c => c.SelectRecursive);
            }
            set
            {
                IsSelected = value;
                children.ForEach(c => c.SelectRecursive = value);
            }
        }

        public INMPCRTDirectAccessDvdItem get_ChildItemByIndex(int index)
        {
            return children[index];
        }

        internal DvdItem Add(string id, string type, int index)
        {
            var child = new DvdItem(id, type, index);
            children.Add(child);
            return child;
        }

        internal IEnumerable<DvdItem> Descendants()
        {
            return children.SelectMany(c => new[] { c }.Concat(c.Descendants()));
        }
    }
}
