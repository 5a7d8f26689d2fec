// Stand-in for the working part of the maker's transcoding engine NMTTranscoderLib; not the real library.
// A transcoder holds an item tree built from its source (see Analysis.cs), keeps the options set on the items, and on
// StartTranscoder runs a worker thread that reports progress, can be paused/resumed/cancelled, and writes each output
// (an item with an OutputFileName, or for DvdToDvd a VIDEO_TS folder in the TargetFolder) as a copy of the first bytes
// of the item's source files, at most the estimated size and at most OutputCap bytes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using NMCoFoundationLib;
using IStream = System.Runtime.InteropServices.ComTypes.IStream;

namespace NMTTranscoderLib
{
    internal sealed class Chapter
    {
        internal string Name, Language;
        internal long Start, End;
    }

    internal sealed class Node
    {
        internal Node(TranscoderCore core, Node parent, string kind, string metaType)
        {
            Core = core;
            Parent = parent;
            Kind = kind;
            Id = parent == null ? "0" : parent.Id + "." + parent.Children.Count;
            if (parent != null)
                parent.Children.Add(this);
            Meta["NMT.MetaData.Item.Type"] = metaType;
        }

        internal readonly TranscoderCore Core;
        internal readonly Node Parent;
        internal readonly string Kind;  // Root, Category, Title, Video, Audio, Subtitle
        internal readonly string Id;
        internal readonly List<Node> Children = new List<Node>();
        internal readonly Dictionary<string, object> Meta = new Dictionary<string, object>();
        internal readonly List<string> Files = new List<string>();
        internal long Duration, Size;   // milliseconds, bytes

        internal string OutputFileName;
        internal int Order;
        internal object Profile;
        internal bool AudioOnly;
        internal NMT_OPTION_USEITEM_STATE UseItem = NMT_OPTION_USEITEM_STATE.NMT_OPTION_USEITEM_STATE_ENABLED;
        internal readonly int[] Crop = new int[4];
        internal long RangeStart, RangeStop = -1;
        internal readonly List<Chapter> Chapters = new List<Chapter>();
        internal double Reducibility = 1.0, MinReducibility = 1.0;
        internal int DisableStrategy;

        internal bool IsTitle { get { return Kind == "Title"; } }
        internal bool InUse { get { return UseItem != NMT_OPTION_USEITEM_STATE.NMT_OPTION_USEITEM_STATE_DISABLED && DisableStrategy == 0 && (Parent == null || Parent.InUse); } }
        internal bool IsAudioOnly { get { return AudioOnly || (Parent != null && Parent.IsAudioOnly); } }
        internal object FindProfile() { return Profile ?? (Parent != null ? Parent.FindProfile() : null); }

        internal IEnumerable<Node> Subtree()
        {
            yield return this;
            foreach (var n in Children.SelectMany(c => c.Subtree()))
                yield return n;
        }

        internal bool Supports(string option)
        {
            switch (option)
            {
                case "UseItem": return !Core.IsShrink;
                case "Reducibility":
                case "DisableStrategy": return Core.IsShrink;
                case "Crop":
                case "Range":
                case "Chapters":
                case "VideoAnalysisResult": return IsTitle;
                case "OutputFileName":
                case "TargetFolder":
                case "EstimatedSize":
                case "ErrorCode":
                case "Order":
                case "GenericProfile":
                case "Serialization":
                case "CallbackRegistry": return true;
                default: return false;
            }
        }

        internal long OriginalSize { get { return Children.Count == 0 ? Size : Children.Sum(c => c.OriginalSize); } }

        internal long CompressedSize
        {
            get
            {
                if (!InUse)
                    return 0;
                return Children.Count == 0 ? (long)(Size * Reducibility) : Children.Sum(c => c.CompressedSize);
            }
        }

        internal double MinimumReducibility { get { return Children.Count == 0 ? MinReducibility : Children.Select(c => c.MinimumReducibility).DefaultIfEmpty(1.0).Min(); } }

        /// <summary>Size of the output: the source size (or shrunk size) without a profile, else the profile's bitrate over the trimmed duration.</summary>
        internal long EstimatedSize
        {
            get
            {
                if (Core.IsShrink)
                    return CompressedSize;
                if (!InUse)
                    return 0;
                if (!IsTitle)
                    return Children.Sum(c => c.EstimatedSize);
                long stop = RangeStop < 0 ? Duration * 10000 : Math.Min(RangeStop, Duration * 10000);
                long ms = Math.Max(0, stop - RangeStart) / 10000;
                var profile = FindProfile() as Profile;
                if (profile == null)
                    return Duration > 0 ? (long)(Size * (double)ms / Duration) : Size;
                bool video = !IsAudioOnly && Children.Any(c => c.Kind == "Video" && c.InUse);
                int audio = Math.Max(1, Children.Count(c => c.Kind == "Audio" && c.InUse));
                return profile.GetBitrate(video, audio) / 8 * ms / 1000;
            }
        }
    }

    internal sealed class TranscoderCore
    {
        internal const long OutputCap = 1 << 20;
        private static readonly string[] Kinds = { "FileAnalysis", "File", "DvdAnalysis", "DvdToFile", "DvdToDvd", "BdToFile", "Timeline" };

        private readonly object _lock = new object();
        private readonly Dictionary<int, object> _callbacks = new Dictionary<int, object>();
        private int _nextCookie = 1;
        private Thread _worker;
        private bool _cancel;

        internal TranscoderCore(string transcoderId)
        {
            const string prefix = "NMT.TranscoderId.";
            string kind = transcoderId != null && transcoderId.StartsWith(prefix) ? transcoderId.Substring(prefix.Length).Split('.')[0] : null;
            if (!Kinds.Contains(kind))
                throw new COMException("Unknown transcoder " + transcoderId, unchecked((int)0x80040154));
            Kind = kind;
            Root = new Node(this, null, "Root", "Root");
        }

        internal readonly string Kind;
        internal Node Root;
        internal string TargetFolder, SourcePath;
        internal NMTVideoDvd VideoDvd;
        internal object Timeline;
        internal NMT_ErrorCode Error;
        internal NMT_PROGRESS_JOBSTATE State;
        internal double Progress;

        internal bool IsShrink { get { return Kind == "DvdToDvd"; } }
        internal bool IsAnalysis { get { return Kind.EndsWith("Analysis"); } }

        internal Node Find(string id) { return Root.Subtree().FirstOrDefault(n => n.Id == id); }

        /// <summary>Builds the item tree from a folder (DVD, Blu-ray) or a file, as the transcoder kind asks.</summary>
        internal void SetSourcePath(string path)
        {
            SourcePath = path;
            if (Kind.StartsWith("Dvd"))
                Analysis.LoadDvd(this, Analysis.FindVideoTs(path));
            else if (Kind == "BdToFile")
                Analysis.LoadBd(this, path);
            else
                Analysis.AddFile(this, path);
        }

        internal int RegisterCallback(object callback)
        {
            lock (_callbacks)
            {
                _callbacks[_nextCookie] = callback;
                return _nextCookie++;
            }
        }

        internal void UnregisterCallback(int cookie)
        {
            lock (_callbacks)
                _callbacks.Remove(cookie);
        }

        private T[] CallbacksOf<T>()
        {
            lock (_callbacks)
                return _callbacks.Values.OfType<T>().ToArray();
        }

        internal void NotifyItemChanged(Node node)
        {
            var ids = node.Subtree().Select(n => n.Id).ToList();
            for (var p = node.Parent; p != null; p = p.Parent)
                ids.Add(p.Id);
            foreach (var cb in CallbacksOf<INMTCallbackVideoDvdItemChange>())
                foreach (var id in ids)
                    cb.OnVideoDvdItemChange(id);
        }

        #region running

        internal void Start()
        {
            lock (_lock)
            {
                if (State == NMT_PROGRESS_JOBSTATE.NMT_PROGRESS_JOBSTATE_PROCESSING || State == NMT_PROGRESS_JOBSTATE.NMT_PROGRESS_JOBSTATE_PAUSED)
                    return;
                State = NMT_PROGRESS_JOBSTATE.NMT_PROGRESS_JOBSTATE_PROCESSING;
                Error = 0;
                Progress = 0;
                _cancel = false;
                _worker = new Thread(Run) { IsBackground = true, Name = "NMT transcoder " + Kind };
                _worker.Start();
            }
        }

        internal void Cancel()
        {
            Thread worker;
            lock (_lock)
            {
                _cancel = true;
                Monitor.PulseAll(_lock);
                worker = _worker;
            }
            if (worker != null && worker != Thread.CurrentThread)
                worker.Join(5000);
        }

        internal bool CanPause { get { lock (_lock) return State == NMT_PROGRESS_JOBSTATE.NMT_PROGRESS_JOBSTATE_PROCESSING || State == NMT_PROGRESS_JOBSTATE.NMT_PROGRESS_JOBSTATE_PAUSED; } }

        internal void Pause()
        {
            lock (_lock)
                if (State == NMT_PROGRESS_JOBSTATE.NMT_PROGRESS_JOBSTATE_PROCESSING)
                    State = NMT_PROGRESS_JOBSTATE.NMT_PROGRESS_JOBSTATE_PAUSED;
        }

        internal void Resume()
        {
            lock (_lock)
            {
                if (State == NMT_PROGRESS_JOBSTATE.NMT_PROGRESS_JOBSTATE_PAUSED)
                    State = NMT_PROGRESS_JOBSTATE.NMT_PROGRESS_JOBSTATE_PROCESSING;
                Monitor.PulseAll(_lock);
            }
        }

        private void End(NMT_PROGRESS_JOBSTATE state, NMT_ErrorCode error)
        {
            lock (_lock)
            {
                State = state;
                Error = error;
                if (state == NMT_PROGRESS_JOBSTATE.NMT_PROGRESS_JOBSTATE_FINISHED)
                    Progress = 1.0;
                _worker = null;
            }
        }

        /// <summary>Waits while paused; false when cancelled.</summary>
        private bool Step()
        {
            lock (_lock)
            {
                while (State == NMT_PROGRESS_JOBSTATE.NMT_PROGRESS_JOBSTATE_PAUSED && !_cancel)
                    Monitor.Wait(_lock);
                return !_cancel;
            }
        }

        private void Run()
        {
            var outputs = new List<Output>();
            try
            {
                var titles = Root.Subtree().Where(n => n.IsTitle).ToList();
                if (titles.Count == 0 || titles.SelectMany(t => t.Files).Any(f => !File.Exists(f)))
                {
                    End(NMT_PROGRESS_JOBSTATE.NMT_PROGRESS_JOBSTATE_FAILED, NMT_ErrorCode.NMT_Error_NotValidSourceFile);
                    return;
                }
                if (!IsAnalysis)
                {
                    outputs = CollectOutputs();
                    if (outputs.Count == 0)
                    {
                        End(NMT_PROGRESS_JOBSTATE.NMT_PROGRESS_JOBSTATE_FAILED, NMT_ErrorCode.NMT_Error_NotValidTarget);
                        return;
                    }
                    foreach (var o in outputs)
                        if (!o.Open(this))
                        {
                            outputs.ForEach(x => x.Delete());
                            End(NMT_PROGRESS_JOBSTATE.NMT_PROGRESS_JOBSTATE_FAILED, NMT_ErrorCode.NMT_Error_TranscoderTargetPathAlreadyExists);
                            return;
                        }
                }

                int steps = IsAnalysis ? 10 : 30;
                for (int i = 1; i <= steps; i++)
                {
                    Thread.Sleep(IsAnalysis ? 20 : 50);
                    if (!Step())
                    {
                        outputs.ForEach(x => x.Delete());
                        End(NMT_PROGRESS_JOBSTATE.NMT_PROGRESS_JOBSTATE_CANCELED, NMT_ErrorCode.NMT_Error_UserAbort);
                        return;
                    }
                    foreach (var o in outputs)
                        o.WriteUpTo(o.Length * i / steps);
                    lock (_lock)
                        Progress = (double)i / steps;
                }

                outputs.ForEach(x => x.Close());
                if (Kind == "DvdAnalysis")
                    Analysis.FindChapters(this);
                End(NMT_PROGRESS_JOBSTATE.NMT_PROGRESS_JOBSTATE_FINISHED, 0);
            }
            catch (Exception e)
            {
                outputs.ForEach(x => x.Delete());
                End(NMT_PROGRESS_JOBSTATE.NMT_PROGRESS_JOBSTATE_FAILED, e is IOException && !(e is FileNotFoundException) ? NMT_ErrorCode.NMT_Error_NotEnoughSpace
                    : e is UnauthorizedAccessException || e is DirectoryNotFoundException ? NMT_ErrorCode.NMT_Error_NotValidTarget : NMT_ErrorCode.NMT_Error_TranscoderRuntime);
            }
        }

        private List<Output> CollectOutputs()
        {
            var outputs = new List<Output>();
            if (IsShrink)
            {
                if (string.IsNullOrEmpty(TargetFolder))
                    return outputs;
                string source = Analysis.FindVideoTs(SourcePath ?? (VideoDvd != null ? VideoDvd.VideoDvdPath : null));
                var skipped = new HashSet<string>(Root.Subtree().Where(n => n.IsTitle && !n.InUse).SelectMany(n => n.Files), StringComparer.OrdinalIgnoreCase);
                foreach (var file in Directory.GetFiles(source).Where(f => !skipped.Contains(f)))
                {
                    long length = new FileInfo(file).Length;
                    outputs.Add(new Output(Path.Combine(TargetFolder, "VIDEO_TS", Path.GetFileName(file)), new[] { file },
                        file.EndsWith(".VOB", StringComparison.OrdinalIgnoreCase) ? Math.Min(length, OutputCap) : length));
                }
                return outputs;
            }
            foreach (var node in Root.Subtree().Where(n => !string.IsNullOrEmpty(n.OutputFileName) && n.InUse))
            {
                var files = node.Subtree().SelectMany(n => n.Files).Distinct().ToArray();
                long available = files.Sum(f => new FileInfo(f).Length);
                long estimated = node.EstimatedSize;
                outputs.Add(new Output(node.OutputFileName, files, Math.Min(Math.Min(available, OutputCap), estimated > 0 ? estimated : OutputCap)) { Node = node });
            }
            return outputs;
        }

        private sealed class Output
        {
            internal Output(string target, string[] sources, long length)
            {
                Target = target;
                _sources = sources;
                Length = length;
            }

            internal Node Node;
            internal string Target;
            internal readonly long Length;
            private readonly string[] _sources;
            private int _next;
            private long _written;
            private Stream _in, _out;

            /// <summary>Creates the target; an existing one is offered to the registered callbacks for another path.</summary>
            internal bool Open(TranscoderCore core)
            {
                while (File.Exists(Target))
                {
                    var action = NMT_TranscoderAction.NMT_TA_Abort;
                    string newPath = null;
                    foreach (var cb in core.CallbacksOf<INMTCallbackTargetFileError>())
                    {
                        cb.OnTargetFileError(NMT_ErrorCode.NMT_Error_TranscoderTargetPathAlreadyExists, _sources.FirstOrDefault(), Target, out action, out newPath);
                        if (action == NMT_TranscoderAction.NMT_TA_ChangePath)
                            break;
                    }
                    if (action != NMT_TranscoderAction.NMT_TA_ChangePath || string.IsNullOrEmpty(newPath) || newPath == Target)
                        return false;
                    Target = newPath;
                    if (Node != null)
                        Node.OutputFileName = newPath;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(Target)));
                _out = new FileStream(Target, FileMode.CreateNew, FileAccess.Write);
                return true;
            }

            internal void WriteUpTo(long count)
            {
                var buffer = new byte[81920];
                while (_written < count)
                {
                    if (_in == null)
                    {
                        if (_next >= _sources.Length)
                            return;
                        _in = File.OpenRead(_sources[_next++]);
                    }
                    int read = _in.Read(buffer, 0, (int)Math.Min(buffer.Length, count - _written));
                    if (read == 0)
                    {
                        _in.Dispose();
                        _in = null;
                        continue;
                    }
                    _out.Write(buffer, 0, read);
                    _written += read;
                }
            }

            internal void Close()
            {
                if (_in != null)
                    _in.Dispose();
                if (_out != null)
                    _out.Dispose();
                _in = _out = null;
            }

            internal void Delete()
            {
                bool created = _out != null;
                Close();
                if (created && File.Exists(Target))
                    File.Delete(Target);
            }
        }

        #endregion

        #region serialization

        /// <summary>Writes the chapters of all items, one line each: id, name, language, start, end.</summary>
        internal void Serialize(IStream stream)
        {
            var text = new StringBuilder();
            foreach (var n in Root.Subtree())
                foreach (var c in n.Chapters)
                    text.AppendLine(string.Join("\t", n.Id, c.Name, c.Language, c.Start, c.End));
            var bytes = Encoding.UTF8.GetBytes(text.ToString());
            stream.Write(bytes, bytes.Length, IntPtr.Zero);
        }

        internal void Deserialize(IStream stream)
        {
            System.Runtime.InteropServices.ComTypes.STATSTG stat;
            stream.Stat(out stat, 1);
            var bytes = new byte[stat.cbSize];
            stream.Read(bytes, bytes.Length, IntPtr.Zero);
            var lines = Encoding.UTF8.GetString(bytes).Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Split('\t')).Where(p => p.Length == 5).ToList();
            foreach (var group in lines.GroupBy(p => p[0]))
            {
                var node = Find(group.Key);
                if (node == null)
                    continue;
                node.Chapters.Clear();
                node.Chapters.AddRange(group.Select(p => new Chapter { Name = p[1], Language = p[2], Start = long.Parse(p[3]), End = long.Parse(p[4]) }));
            }
        }

        #endregion
    }

    #region COM objects handed to the callers (a new one per call, as a COM server hands out interface pointers)

    internal sealed class Transcoder : ComStandIn, INMTranscoder
    {
        static Transcoder() { Register(); }

        private readonly TranscoderCore _core;

        internal Transcoder(TranscoderCore core) { _core = core; }

        public INMTranscoderItemConfigurator GetRootItemConfigurator() { return new ItemConfigurator(_core.Root); }
        public INMTranscoderOptions GetTranscoderOptions() { return new Options(_core.Root); }
        public INMTranscoderProgress GetTranscoderProgress() { return new Progress(_core); }
        public INMTranscoderSource GetTranscoderSource() { return new Source(_core); }
        public void StartTranscoder() { _core.Start(); }
        public void CancelTranscoder() { _core.Cancel(); }
        public bool CanPauseTranscoder() { return _core.CanPause; }
        public void PauseTranscoder() { _core.Pause(); }
        public void ResumeTranscoder() { _core.Resume(); }
    }

    internal sealed class Source : ComStandIn, INMTranscoderSource, INMTranscoderConfiguratorSourceVideoDvd, INMTranscoderConfiguratorSourceFile, INMTranscoderConfiguratorSourceTimeline
    {
        static Source() { Register(); }

        private readonly TranscoderCore _core;

        internal Source(TranscoderCore core) { _core = core; }

        public object GetSourceConfigurator(string configuratorId) { return new Source(_core); }

        public NMTVideoDvd VideoDvd
        {
            get { return _core.VideoDvd; }
            set
            {
                _core.VideoDvd = value;
                Analysis.LoadDvd(_core, value != null ? value.VideoDvdPath : null);
            }
        }

        public void AddSourceFile(string path) { Analysis.AddFile(_core, path); }

        public string SourcePath
        {
            get { return _core.SourcePath; }
            set { _core.SetSourcePath(value); }
        }

        public object Timeline
        {
            get { return _core.Timeline; }
            set
            {
                _core.Timeline = value;
                Analysis.LoadTimeline(_core, value as NEE.NeTimelineClass);
            }
        }
    }

    internal sealed class ItemConfigurator : ComStandIn, INMTranscoderItemConfigurator
    {
        static ItemConfigurator() { Register(); }

        private readonly Node _node;

        internal ItemConfigurator(Node node) { _node = node; }

        public int GetChildItemCount() { return _node.Children.Count; }
        public string GetChildItemId(int index) { return _node.Children[index].Id; }

        public INMTranscoderItemConfigurator GetChildItemConfigurator(string itemId)
        {
            var child = _node.Children.FirstOrDefault(c => c.Id == itemId);
            if (child == null)
                throw new COMException("No item " + itemId, unchecked((int)0x80070057));
            return new ItemConfigurator(child);
        }

        public INMCFConstStringVariantDictionary GetItemMetaInformation() { return new NMCFPropertyContainer(_node.Meta); }
        public INMTranscoderOptions GetItemOptions() { return new Options(_node); }
    }

    internal sealed class Progress : ComStandIn, INMTranscoderProgress
    {
        static Progress() { Register(); }

        private readonly TranscoderCore _core;

        internal Progress(TranscoderCore core) { _core = core; }

        public double GetProgress() { return _core.Progress; }
        public NMT_PROGRESS_JOBSTATE GetJobState() { return _core.State; }
        public INMTranscoderOptions GetProgressOptions() { return new Options(_core.Root); }
        public int GetChildProgressCount() { return _core.Root.Subtree().Count(n => !string.IsNullOrEmpty(n.OutputFileName) && n.InUse); }
        public INMTranscoderProgress GetChildProgress(int index) { return new Progress(_core); }
    }

    internal sealed class Options : ComStandIn, INMTranscoderOptions
    {
        static Options() { Register(); }

        private readonly Node _node;

        internal Options(Node node) { _node = node; }

        public object GetOption(string optionId)
        {
            string name = optionId ?? string.Empty;
            int end = name.IndexOf("..", StringComparison.Ordinal);
            if (end >= 0)
                name = name.Substring(0, end);
            if (name.StartsWith("NMT.Option."))
                name = name.Substring("NMT.Option.".Length);
            if (!_node.Supports(name))
                return null;
            switch (name)
            {
                case "Serialization":
                case "CallbackRegistry": return new TranscoderOption(_node.Core);
                case "OutputFileName":
                case "TargetFolder":
                case "EstimatedSize":
                case "ErrorCode":
                case "Order":
                case "GenericProfile": return new ValueOption(_node, name);
                default: return new ItemOption(_node);
            }
        }

        public void SetAudioOnly(bool audioOnly) { _node.AudioOnly = audioOnly; }
    }

    internal sealed class ValueOption : ComStandIn, INMTranscoderOptionValue
    {
        static ValueOption() { Register(); }

        private readonly Node _node;
        private readonly string _name;

        internal ValueOption(Node node, string name)
        {
            _node = node;
            _name = name;
        }

        public object Value
        {
            get
            {
                switch (_name)
                {
                    case "OutputFileName": return _node.OutputFileName;
                    case "TargetFolder": return _node.Core.TargetFolder;
                    case "EstimatedSize": return _node.EstimatedSize;
                    case "ErrorCode": return _node.Core.Error;
                    case "Order": return _node.Order;
                    default: return _node.Profile;
                }
            }
            set
            {
                switch (_name)
                {
                    case "OutputFileName": _node.OutputFileName = (string)value; break;
                    case "TargetFolder": _node.Core.TargetFolder = (string)value; break;
                    case "Order": _node.Order = Convert.ToInt32(value); break;
                    case "GenericProfile": _node.Profile = value; break;
                    default: throw new COMException("Option is read only: " + _name, unchecked((int)0x80070005));
                }
            }
        }
    }

    internal sealed class TranscoderOption : ComStandIn, INMTranscoderOptionSerialization, INMTranscoderOptionCallbackRegistry
    {
        static TranscoderOption() { Register(); }

        private readonly TranscoderCore _core;

        internal TranscoderOption(TranscoderCore core) { _core = core; }

        public void Serialize(IStream stream, NMT_SerializationType type) { _core.Serialize(stream); }
        public void Deserialize(IStream stream, NMT_SerializationType type) { _core.Deserialize(stream); }
        public int Register(object callback) { return _core.RegisterCallback(callback); }
        public void Unregister(int cookie) { _core.UnregisterCallback(cookie); }
    }

    /// <summary>The typed options of an item. Video analysis finds nothing the stand-in could detect: no crop, progressive.</summary>
    internal sealed class ItemOption : ComStandIn, INMTranscoderOptionCrop, INMTranscoderOptionRange, INMTranscoderOptionChapters, INMTranscoderOptionUseItem,
        INMTranscoderOptionReducibility, INMTranscoderOptionDisableStrategy, INMTranscoderOptionVideoAnalysisResult
    {
        static ItemOption() { Register(); }

        private readonly Node _n;

        internal ItemOption(Node node) { _n = node; }

        public int CropLeft { get { return _n.Crop[0]; } set { _n.Crop[0] = value; } }
        public int CropTop { get { return _n.Crop[1]; } set { _n.Crop[1] = value; } }
        public int CropRight { get { return _n.Crop[2]; } set { _n.Crop[2] = value; } }
        public int CropBottom { get { return _n.Crop[3]; } set { _n.Crop[3] = value; } }
        public long StartTime { get { return _n.RangeStart; } set { _n.RangeStart = value; } }
        public long StopTime { get { return _n.RangeStop; } set { _n.RangeStop = value; } }

        public int ChapterCount { get { return _n.Chapters.Count; } }

        public void GetChapterByIndex(int index, out string name, out string language, out long start, out long end)
        {
            var c = _n.Chapters[index];
            name = c.Name;
            language = c.Language;
            start = c.Start;
            end = c.End;
        }

        public void AddChapter(string name, string language, long start, long end) { _n.Chapters.Add(new Chapter { Name = name, Language = language, Start = start, End = end }); }
        public void RemoveAllChapters() { _n.Chapters.Clear(); }

        public NMT_OPTION_USEITEM_STATE GetUseItem()
        {
            return _n.InUse ? NMT_OPTION_USEITEM_STATE.NMT_OPTION_USEITEM_STATE_ON : NMT_OPTION_USEITEM_STATE.NMT_OPTION_USEITEM_STATE_DISABLED;
        }

        public void SetUseItem(NMT_OPTION_USEITEM_STATE state) { _n.UseItem = state; }

        public void GetReducibilityRange(out double min, out double max, out double current)
        {
            min = _n.MinimumReducibility;
            max = 1.0;
            long original = _n.OriginalSize;
            current = original > 0 && _n.InUse ? (double)_n.CompressedSize / original : 1.0;
        }

        public double Reducibility
        {
            get { double min, max, cur; GetReducibilityRange(out min, out max, out cur); return cur; }
            set
            {
                foreach (var leaf in _n.Subtree().Where(x => x.Children.Count == 0))
                    leaf.Reducibility = Math.Max(leaf.MinReducibility, Math.Min(1.0, value));
                _n.Core.NotifyItemChanged(_n);
            }
        }

        public long OriginalSize { get { return _n.OriginalSize; } }
        public long CompressedSize { get { return _n.CompressedSize; } }

        public int CurrentDisableStrategy { get { return _n.DisableStrategy; } }

        public void ApplyDelete()
        {
            _n.DisableStrategy = 1;
            _n.Core.NotifyItemChanged(_n);
        }

        public void RemoveDisableStrategy()
        {
            _n.DisableStrategy = 0;
            _n.Core.NotifyItemChanged(_n);
        }

        public bool IsInterlaced { get { return false; } }
        public bool IsTelecined { get { return false; } }
        public bool IsTopFieldFirst { get { return false; } }
        int INMTranscoderOptionVideoAnalysisResult.CropLeft { get { return 0; } }
        int INMTranscoderOptionVideoAnalysisResult.CropTop { get { return 0; } }
        int INMTranscoderOptionVideoAnalysisResult.CropRight { get { return 0; } }
        int INMTranscoderOptionVideoAnalysisResult.CropBottom { get { return 0; } }
    }

    #endregion
}
