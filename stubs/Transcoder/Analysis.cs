// Stand-in for the source analysis of the maker's transcoding engine NMTTranscoderLib; not the real library.
// Builds the item tree from what is on disk: a media file by its extension and size (durations from nominal bitrates),
// a DVD-Video folder as one title per VTS set (streams from the VTS IFO when it is a real one), a Blu-ray/AVCHD folder as
// one title per stream file, a timeline as one title over its media files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using NMCoFoundationLib;

namespace NMTTranscoderLib
{
    internal static class Analysis
    {
        private static readonly string[] VideoExtensions = { ".avi", ".mp4", ".m4v", ".mkv", ".mov", ".wmv", ".asf", ".mpg", ".mpeg", ".m2v", ".vob", ".ts", ".mts", ".m2ts", ".flv", ".3gp", ".3g2", ".divx", ".webm", ".ogv" };
        private const long VideoBitrate = NominalMedia.VideoFileBitRate, AudioBitrate = NominalMedia.AudioBitRate, DvdBitrate = 5000000, BdBitrate = 20000000;

        private static long Milliseconds(long bytes, long bitsPerSecond) { return bytes * 8000 / bitsPerSecond; }

        /// <summary>The VIDEO_TS folder of a DVD-Video given as that folder or a folder/drive holding it; null if there is none.</summary>
        internal static string FindVideoTs(string path)
        {
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
                return null;
            string dir = string.Equals(Path.GetFileName(path.TrimEnd('\\', '/')), "VIDEO_TS", StringComparison.OrdinalIgnoreCase) ? path : Path.Combine(path, "VIDEO_TS");
            if (!Directory.Exists(dir))
                dir = Directory.GetDirectories(path).FirstOrDefault(d => string.Equals(Path.GetFileName(d), "VIDEO_TS", StringComparison.OrdinalIgnoreCase));
            return dir != null && Directory.GetFiles(dir).Any(f => f.EndsWith(".IFO", StringComparison.OrdinalIgnoreCase)) ? dir : null;
        }

        private static void Reset(TranscoderCore core, string metaType)
        {
            core.Root = new Node(core, null, "Root", metaType);
        }

        private static Node Stream(Node title, string kind, string metaType, long size)
        {
            return new Node(title.Core, title, kind, metaType) { Duration = title.Duration, Size = size };
        }

        /// <summary>A DVD or Blu-ray item (prefix "DvdItem" or "BdItem") with its type, id and name.</summary>
        private static Node ItemNode(string prefix, Node parent, string kind, string type, string name)
        {
            var n = new Node(parent.Core, parent, kind, prefix + ".MetaData.Type." + type);
            n.Meta[prefix + ".MetaData.Type"] = prefix + ".MetaData.Type." + type;
            n.Meta[prefix + ".MetaData.Id"] = n.Id;
            n.Meta[prefix + ".MetaData.Name"] = name;
            return n;
        }

        internal static void AddFile(TranscoderCore core, string path)
        {
            string ext = Path.GetExtension(path ?? string.Empty).ToLowerInvariant();
            bool audio = NominalMedia.SoundExtensions.Contains(ext), video = VideoExtensions.Contains(ext);
            if (!File.Exists(path) || !(audio || video))
                return;
            long size = new FileInfo(path).Length;
            var title = new Node(core, core.Root, "Title", "Title") { Size = size, Duration = Milliseconds(size, NominalMedia.FileBitRate(path)) };
            title.Files.Add(path);
            title.Meta["NMT.MetaData.Name"] = Path.GetFileNameWithoutExtension(path);
            if (video)
                Stream(title, "Video", "Video", size - Milliseconds(size, VideoBitrate) * AudioBitrate / 8000).Meta["NMT.MetaData.StreamLanguage"] = string.Empty;
            Stream(title, "Audio", "Audio", video ? Milliseconds(size, VideoBitrate) * AudioBitrate / 8000 : size).Meta["NMT.MetaData.StreamLanguage"] = string.Empty;
        }

        #region DVD

        private static string LanguageName(string code)
        {
            try { return code.Length == 2 ? new CultureInfo(code).EnglishName : code; }
            catch (CultureNotFoundException) { return code; }
        }

        internal static void LoadDvd(TranscoderCore core, string videoTs)
        {
            Reset(core, "DvdItem.MetaData.Type.Dvd");
            if (videoTs == null)
                return;
            var root = core.Root;
            root.Meta["DvdItem.MetaData.Type"] = "DvdItem.MetaData.Type.Dvd";
            root.Meta["DvdItem.MetaData.Id"] = root.Id;
            root.Meta["DvdItem.MetaData.Name"] = "DVD";

            // one title per VTS set: VTS_nn_0.IFO with its VTS_nn_m.VOB parts (m >= 1)
            var sets = Directory.GetFiles(videoTs, "VTS_*_*.VOB")
                .Select(f => new { File = f, Parts = Path.GetFileNameWithoutExtension(f).Split('_') })
                .Where(x => x.Parts.Length == 3 && x.Parts[2] != "0")
                .GroupBy(x => x.Parts[1])
                .Select(g => new { Number = g.Key, Files = g.OrderBy(x => x.File, StringComparer.OrdinalIgnoreCase).Select(x => x.File).ToList() })
                .Select(s => new { s.Number, s.Files, Size = s.Files.Sum(f => new FileInfo(f).Length) })
                .OrderByDescending(s => s.Size).ToList();
            if (sets.Count == 0)
                return;

            var movie = ItemNode("DvdItem", root, "Category", "CategoryMovie", "Main movie");
            var extras = sets.Count > 1 ? ItemNode("DvdItem", root, "Category", "CategoryExtra", "Extras") : null;
            foreach (var set in sets)
            {
                var title = ItemNode("DvdItem", set == sets[0] ? movie : extras, "Title", "Title", "Title " + int.Parse(set.Number, CultureInfo.InvariantCulture));
                title.Files.AddRange(set.Files);
                title.Size = set.Size;
                title.Duration = Milliseconds(set.Size, DvdBitrate);
                AddDvdStreams(title, Path.Combine(videoTs, "VTS_" + set.Number + "_0.IFO"));
            }
            foreach (var n in root.Subtree().Where(n => n.Children.Count > 0 && !n.IsTitle).Reverse())
            {
                n.Size = n.Children.Sum(c => c.Size);
                n.Duration = n.Children.Sum(c => c.Duration);
            }
            foreach (var n in root.Subtree())
            {
                n.Meta["DvdItem.MetaData.Size"] = n.Size;
                n.Meta["DvdItem.MetaData.Duration"] = n.Duration;
            }
        }

        /// <summary>Streams from the VTS IFO (video, audio and subpicture attributes); a file that is no VTS IFO gives one stereo AC-3 track.</summary>
        private static void AddDvdStreams(Node title, string ifoPath)
        {
            var ifo = new byte[0x400];
            int length = 0;
            if (File.Exists(ifoPath))
                using (var s = File.OpenRead(ifoPath))
                    length = s.Read(ifo, 0, ifo.Length);
            bool valid = length >= 0x300 && Encoding.ASCII.GetString(ifo, 0, 12) == "DVDVIDEO-VTS";
            int videoAttr = valid ? (ifo[0x200] << 8) | ifo[0x201] : 0x1000;
            bool pal = ((videoAttr >> 12) & 3) == 1, wide = ((videoAttr >> 10) & 3) == 3;
            int audioCount = valid ? Math.Min(8, (ifo[0x202] << 8) | ifo[0x203]) : 1;
            int subCount = valid ? Math.Min(32, (ifo[0x254] << 8) | ifo[0x255]) : 0;
            double seconds = title.Duration / 1000.0;

            var audios = new List<Node>();
            for (int i = 0; i < audioCount; i++)
            {
                int o = 0x204 + 8 * i;
                int coding = valid ? ifo[o] >> 5 : 0;
                string code = valid && (ifo[o] & 0x0C) == 0x04 ? Encoding.ASCII.GetString(ifo, o + 2, 2).ToLowerInvariant() : string.Empty;
                int channels = valid ? (ifo[o + 1] & 7) + 1 : 2;
                string codec = coding == 0 ? "AC3" : coding == 4 ? "LPCM" : coding == 6 ? "DTS" : "MPEG2";
                int bitrate = coding == 4 ? 48000 * 16 * channels : coding == 6 ? 768000 : channels > 2 ? 448000 : 192000;
                int ext = valid ? ifo[o + 5] : 1;
                var a = ItemNode("DvdItem", title, "Audio", "StreamAudio", LanguageName(code));
                a.Size = (long)(bitrate / 8 * seconds);
                a.Meta["DvdItem.MetaData.Audio.Codec"] = "DvdItem.MetaData.Audio.Codec." + codec;
                a.Meta["DvdItem.MetaData.Audio.Channels"] = channels;
                a.Meta["DvdItem.MetaData.Audio.SampleRate"] = 48000;
                a.Meta["DvdItem.MetaData.Audio.BitRate"] = bitrate;
                a.Meta["DvdItem.MetaData.Audio.Extension"] = "DvdItem.MetaData.Audio.Extension." + (ext == 2 ? "VisualImpaired" : ext == 3 ? "DirComments1" : ext == 4 ? "DirComments2" : "Normal");
                a.Meta["DvdItem.MetaData.Audio.Language"] = LanguageName(code);
                a.Meta["DvdItem.MetaData.Audio.ISO639Alpha2"] = code;
                a.Meta["DvdItem.MetaData.Index"] = i;
                audios.Add(a);
            }

            var video = ItemNode("DvdItem", title, "Video", "StreamVideo", "Video");
            title.Children.Remove(video);
            title.Children.Insert(0, video);
            video.Size = Math.Max(0, title.Size - audios.Sum(a => a.Size));
            video.MinReducibility = 0.3;
            video.Meta["DvdItem.MetaData.Video.Codec"] = ((videoAttr >> 14) & 3) == 0 ? "MPEG1" : "MPEG2";
            video.Meta["DvdItem.MetaData.Video.Width"] = 720;
            video.Meta["DvdItem.MetaData.Video.Height"] = pal ? 576 : 480;
            video.Meta["DvdItem.MetaData.Video.FrameRate"] = pal ? 25.0 : 29.97;
            video.Meta["DvdItem.MetaData.Video.AspectX"] = wide ? 16 : 4;
            video.Meta["DvdItem.MetaData.Video.AspectY"] = wide ? 9 : 3;
            video.Meta["DvdItem.MetaData.Video.BitRate"] = seconds > 0 ? (int)(video.Size * 8 / seconds) : 0;
            video.Meta["DvdItem.MetaData.Video.Interlaced"] = 1;
            foreach (var side in new[] { "Left", "Top", "Right", "Bottom" })
                video.Meta["DvdItem.MetaData.Video.Crop" + side] = 0;

            for (int i = 0; i < subCount; i++)
            {
                int o = 0x256 + 6 * i;
                string code = ifo[o + 2] != 0 ? Encoding.ASCII.GetString(ifo, o + 2, 2).ToLowerInvariant() : string.Empty;
                var s = ItemNode("DvdItem", title, "Subtitle", "StreamSubtitle", LanguageName(code));
                s.Meta["DvdItem.MetaData.Subtitle.Language"] = LanguageName(code);
                s.Meta["DvdItem.MetaData.Subtitle.ISO639Alpha2"] = code;
                s.Meta["DvdItem.MetaData.Subtitle.Extension"] = "DvdItem.MetaData.Subtitle.Extension.Normal";
                s.Meta["DvdItem.MetaData.Index"] = i;
            }
            foreach (var s in title.Children)
                s.Duration = title.Duration;
        }

        /// <summary>DVD analysis: a chapter per VOB part of each title, timed by the parts' sizes (100 ns units).</summary>
        internal static void FindChapters(TranscoderCore core)
        {
            foreach (var title in core.Root.Subtree().Where(n => n.IsTitle && n.Size > 0))
            {
                title.Chapters.Clear();
                long done = 0, ticks = title.Duration * 10000;
                foreach (var file in title.Files)
                {
                    long size = new FileInfo(file).Length;
                    title.Chapters.Add(new Chapter { Name = "Chapter " + (title.Chapters.Count + 1), Language = string.Empty, Start = ticks * done / title.Size, End = ticks * (done + size) / title.Size });
                    done += size;
                }
            }
        }

        #endregion

        #region Blu-ray

        private static void BdSizes(Node n)
        {
            n.Meta["BdItem.MetaData.Duration"] = n.Duration;
            n.Meta["BdItem.MetaData.Size"] = n.Size;
        }

        /// <summary>A folder holding BDMV/STREAM (or PRIVATE/AVCHD/BDMV/STREAM): a title per .m2ts/.mts file, largest first.</summary>
        internal static void LoadBd(TranscoderCore core, string path)
        {
            Reset(core, "BdItem.MetaData.Type.Bd");
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
                return;
            string bdmv = new[] { path, Path.Combine(path, "BDMV"), Path.Combine(path, "PRIVATE", "AVCHD", "BDMV") }
                .FirstOrDefault(d => Directory.Exists(Path.Combine(d, "STREAM")));
            if (bdmv == null)
                return;
            var streams = Directory.GetFiles(Path.Combine(bdmv, "STREAM"))
                .Where(f => f.EndsWith(".m2ts", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".mts", StringComparison.OrdinalIgnoreCase))
                .Select(f => new FileInfo(f)).OrderByDescending(f => f.Length).ToList();
            if (streams.Count == 0)
                return;

            var root = core.Root;
            var folder = new DirectoryInfo(path);
            string name = string.Equals(folder.Name, "BDMV", StringComparison.OrdinalIgnoreCase) && folder.Parent != null ? folder.Parent.Name : folder.Name;
            root.Meta["BdItem.MetaData.Type"] = "BdItem.MetaData.Type.Bd";
            root.Meta["BdItem.MetaData.Id"] = root.Id;
            root.Meta["BdItem.MetaData.Name"] = name.TrimEnd('\\', '/', ':');
            foreach (var file in streams)
            {
                var title = ItemNode("BdItem", root, "Title", "Title", Path.GetFileNameWithoutExtension(file.Name));
                title.Files.Add(file.FullName);
                title.Size = file.Length;
                title.Duration = Milliseconds(file.Length, BdBitrate);
                long audioSize = title.Duration * 640000 / 8000;
                var video = ItemNode("BdItem", title, "Video", "StreamVideo", "Video");
                video.Duration = title.Duration;
                video.Size = Math.Max(0, title.Size - audioSize);
                video.Meta["BdItem.MetaData.Video.Codec"] = "BdItem.MetaData.Video.Codec.H264";
                video.Meta["BdItem.MetaData.Video.Width"] = 1920;
                video.Meta["BdItem.MetaData.Video.Height"] = 1080;
                video.Meta["BdItem.MetaData.Video.FrameRate"] = 23.976;
                video.Meta["BdItem.MetaData.Video.AspectX"] = 16;
                video.Meta["BdItem.MetaData.Video.AspectY"] = 9;
                video.Meta["BdItem.MetaData.Video.BitRate"] = title.Duration > 0 ? (int)(video.Size * 8000 / title.Duration) : 0;
                video.Meta["BdItem.MetaData.Video.Interlaced"] = 0;
                var audio = ItemNode("BdItem", title, "Audio", "StreamAudio", string.Empty);
                audio.Duration = title.Duration;
                audio.Size = Math.Min(audioSize, title.Size);
                audio.Meta["BdItem.MetaData.Audio.Codec"] = "BdItem.MetaData.Audio.Codec.AC3";
                audio.Meta["BdItem.MetaData.Audio.Channels"] = 6;
                audio.Meta["BdItem.MetaData.Audio.SampleRate"] = 48000;
                audio.Meta["BdItem.MetaData.Audio.BitRate"] = 640000;
                audio.Meta["BdItem.MetaData.Audio.Language"] = string.Empty;
                audio.Meta["BdItem.MetaData.Audio.ISO639Alpha2"] = string.Empty;
                foreach (var n in title.Subtree())
                    BdSizes(n);
            }
            root.Size = root.Children.Sum(c => c.Size);
            root.Duration = root.Children.Sum(c => c.Duration);
            BdSizes(root);
        }

        #endregion

        /// <summary>The timeline as one title: its media files, lasting until the end of its last source.</summary>
        internal static void LoadTimeline(TranscoderCore core, NEE.NeTimelineClass timeline)
        {
            Reset(core, "Root");
            if (timeline == null)
                return;
            var sources = timeline.Groups.SelectMany(g => g.Tracks).SelectMany(t => t.Sources).ToList();
            if (sources.Count == 0)
                return;
            var title = new Node(core, core.Root, "Title", "Timeline");
            title.Files.AddRange(sources.Select(s => s.MediaName).Distinct(StringComparer.OrdinalIgnoreCase));
            title.Size = title.Files.Where(File.Exists).Sum(f => new FileInfo(f).Length);
            title.Duration = sources.Max(s => s.TimelineTime.StopTime) / 10000;
            if (timeline.Groups.Any(g => g.OutputFormat.Type == NEE.TLGroupType.TLGroupType_Video && g.Tracks.Any(t => t.Sources.Count > 0)))
                Stream(title, "Video", "Video", title.Size);
            Stream(title, "Audio", "Audio", 0);
        }
    }
}
