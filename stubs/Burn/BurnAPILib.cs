// Stand-in for the maker's burn engine (BurnAPILib: recorders, DVD-Video compilations, burn progress); not the real library.
// The one recorder is a folder on this machine (DiscFolder): its "disc" is a rewritable 4.7 GB DVD.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace BurnAPILib
{
    public enum BurnAPIDiscStatus { BAS_NO_MEDIUM, BAS_EMPTY, BAS_COMPLETE, BAS_UNSUPPORTED }

    public enum BurnAPISessionStatus { BSS_EMPTY, BSS_INCOMPLETE, BSS_FINISHED }

    public enum BurnAPIMediaType { BMT_UNKNOWN, BMT_DVD_PLUS_RW, BMT_DVD_MINUS_RW_OVER, BMT_DVD_MINUS_RAM, BMT_DVD_MINUS_RAM_DL }

    public enum BurnAPILib_BurnPhase { BURN_PHASE_PREPARE, BURN_PHASE_BURN, BURN_PHASE_FINALIZE }

    public enum BurnAPILib_BurnError { BURN_ERROR_NONE, BURN_ERROR_USERABORT, BURN_ERROR_DISC_FULL, BURN_ERROR_WRITE_FAILED }

    public enum RecorderSpeed { eMax, eDomainSetting, eSlowestAvailable }

    public interface IOpticalDevice
    {
        string GetProductName();
        void GetDiscStatus(out BurnAPIDiscStatus discStatus, out BurnAPISessionStatus sessionStatus);
        BurnAPIMediaType GetDiscType();
        void GetDiscCapacity(out uint sectorsPerSide, out uint freeSectorsPerSide, out uint usedSectorsPerSide);
        uint[] GetCurrentWriteSpeeds();
        void SetWriteSpeed(uint speed);
        void TrayMove(bool open);
    }

    public interface IOpticalDeviceEnumerator
    {
        IOpticalDevice CreateOpticalDrive(string uniqueMountId);
    }

    public class OpticalDeviceEnumeratorClass : IOpticalDeviceEnumerator
    {
        /// <summary>The only recorder is the configured disc folder; any other id finds nothing.</summary>
        public IOpticalDevice CreateOpticalDrive(string uniqueMountId)
        {
            var folder = DiscFolder.Configured;
            return folder.HasId(uniqueMountId) ? new FolderRecorder(folder) : null;
        }
    }

    /// <summary>The recorder over the disc folder.</summary>
    internal sealed class FolderRecorder : IOpticalDevice
    {
        internal FolderRecorder(DiscFolder folder)
        {
            Folder = folder;
            WriteSpeed = DiscFolder.WriteSpeeds.Last();
        }

        internal DiscFolder Folder { get; private set; }

        internal uint WriteSpeed { get; private set; }

        public string GetProductName()
        {
            return "Folder recorder (" + Folder.Path + ")";
        }

        public void GetDiscStatus(out BurnAPIDiscStatus discStatus, out BurnAPISessionStatus sessionStatus)
        {
            if (!Folder.IsUsable())
            {
                discStatus = BurnAPIDiscStatus.BAS_UNSUPPORTED;
                sessionStatus = BurnAPISessionStatus.BSS_EMPTY;
            }
            else if (Folder.IsEmpty())
            {
                discStatus = BurnAPIDiscStatus.BAS_EMPTY;
                sessionStatus = BurnAPISessionStatus.BSS_EMPTY;
            }
            else
            {
                discStatus = BurnAPIDiscStatus.BAS_COMPLETE;
                sessionStatus = BurnAPISessionStatus.BSS_FINISHED;
            }
        }

        public BurnAPIMediaType GetDiscType()
        {
            return Folder.IsUsable() ? BurnAPIMediaType.BMT_DVD_PLUS_RW : BurnAPIMediaType.BMT_UNKNOWN;
        }

        public void GetDiscCapacity(out uint sectorsPerSide, out uint freeSectorsPerSide, out uint usedSectorsPerSide)
        {
            sectorsPerSide = Folder.IsUsable() ? DiscFolder.CapacitySectors : 0;
            usedSectorsPerSide = (uint)Math.Min(Folder.UsedSectors(), sectorsPerSide);
            freeSectorsPerSide = sectorsPerSide - usedSectorsPerSide;
        }

        public uint[] GetCurrentWriteSpeeds()
        {
            return Folder.IsUsable() ? DiscFolder.WriteSpeeds.ToArray() : new uint[0];
        }

        public void SetWriteSpeed(uint speed)
        {
            WriteSpeed = speed;
        }

        public void TrayMove(bool open)
        {
            // A folder has no tray: the disc stays where it is.
        }
    }

    /// <summary>A file or folder of a compilation, taken from the source tree on disk.</summary>
    public sealed class FileSystemNode
    {
        internal FileSystemNode(FileSystemInfo info)
        {
            Name = info.Name;
            SourcePath = info.FullName;
            Children = new List<FileSystemNode>();
            var directory = info as DirectoryInfo;
            if (directory == null)
            {
                Length = ((FileInfo)info).Length;
                return;
            }

            IsDirectory = true;
            foreach (var child in directory.EnumerateFileSystemInfos().OrderBy(i => i.Name, StringComparer.Ordinal))
            {
                Children.Add(new FileSystemNode(child));
            }
        }

        internal string Name { get; private set; }

        internal string SourcePath { get; private set; }

        internal bool IsDirectory { get; private set; }

        internal long Length { get; private set; }

        internal List<FileSystemNode> Children { get; private set; }

        /// <summary>Every node below this one with its path relative to this one ('/' separated), parents first.</summary>
        internal IEnumerable<KeyValuePair<string, FileSystemNode>> Descendants(string prefix = "")
        {
            foreach (var child in Children)
            {
                var path = prefix + child.Name;
                yield return new KeyValuePair<string, FileSystemNode>(path, child);
                foreach (var entry in child.Descendants(path + "/"))
                {
                    yield return entry;
                }
            }
        }
    }

    public interface IDataImportProgress
    {
        FileSystemNode RootNode { get; }
        bool WaitForThreadEnd(uint milliseconds);
    }

    public interface INodeFactory
    {
        IDataImportProgress CreateTreeFromPath(string path);
    }

    public class NodeFactoryClass : INodeFactory
    {
        /// <summary>Reads the folder tree at once; the returned progress is already finished.</summary>
        public IDataImportProgress CreateTreeFromPath(string path)
        {
            var directory = new DirectoryInfo(path);
            if (!directory.Exists)
            {
                throw new DirectoryNotFoundException("Compilation source not found: " + path);
            }

            return new DataImportProgress(new FileSystemNode(directory));
        }

        private sealed class DataImportProgress : IDataImportProgress
        {
            internal DataImportProgress(FileSystemNode root)
            {
                RootNode = root;
            }

            public FileSystemNode RootNode { get; private set; }

            public bool WaitForThreadEnd(uint milliseconds)
            {
                return true;
            }
        }
    }

    public interface IFileSystemSettings
    {
        string VolumeName { get; set; }
    }

    public interface IBurnProgress
    {
        /// <summary>Returns how much of the current phase is done (0..1).</summary>
        double GetCurrentBurnPhase(out BurnAPILib_BurnPhase phase);
        /// <summary>Waits for the end of the burn; true once it has ended.</summary>
        bool WaitForThreadEnd(uint milliseconds);
        void Abort();
        BurnAPILib_BurnError GetFinalError();
        string GetFinalErrorReport();
    }

    public interface IDVDVideoCompilation
    {
        FileSystemNode RootNode { get; set; }
        IFileSystemSettings FSSettings { get; }
        /// <summary>Size of the compilation in 2048-byte sectors.</summary>
        uint GetSize();
        IBurnProgress Burn(IOpticalDevice recorder, bool closeDisc, bool simulate);
        IBurnProgress BurnToImage(string imagePath);
    }

    public interface DVDVideoCompilation : IDVDVideoCompilation
    {
    }

    public class DVDVideoCompilationClass : DVDVideoCompilation, IFileSystemSettings
    {
        private const string ImageMagic = "RECODE-DISC-IMAGE 1";

        public FileSystemNode RootNode { get; set; }

        public IFileSystemSettings FSSettings
        {
            get { return this; }
        }

        public string VolumeName { get; set; }

        public uint GetSize()
        {
            // One sector for each folder record, whole sectors for each file.
            return (uint)Entries().Sum(e => e.Value.IsDirectory ? 1 : DiscFolder.Sectors(e.Value.Length)) + 1;
        }

        /// <summary>Writes the compilation's files into the disc folder, over what it held (rewritable disc).</summary>
        public IBurnProgress Burn(IOpticalDevice recorder, bool closeDisc, bool simulate)
        {
            var folderRecorder = recorder as FolderRecorder;
            if (folderRecorder == null)
            {
                throw new ArgumentException("Not a recorder of this engine.", "recorder");
            }

            var folder = folderRecorder.Folder;
            var entries = Entries().ToList();
            var size = GetSize();
            return new BurnProgress(progress =>
            {
                progress.Log("Recorder: " + folderRecorder.GetProductName() + ", write speed " + folderRecorder.WriteSpeed + " kB/s");
                progress.Log("Volume: " + VolumeName + ", " + entries.Count + " entries, " + size + " sectors");
                if (!folder.IsUsable())
                {
                    progress.Fail(BurnAPILib_BurnError.BURN_ERROR_WRITE_FAILED, "The disc cannot be written.");
                    return;
                }

                if (size > DiscFolder.CapacitySectors)
                {
                    progress.Fail(BurnAPILib_BurnError.BURN_ERROR_DISC_FULL, "The compilation does not fit on the disc (" + DiscFolder.CapacitySectors + " sectors).");
                    return;
                }

                if (simulate)
                {
                    progress.Log("Simulation: nothing written.");
                    return;
                }

                folder.Erase();
                Copy(progress, entries, null, (relativePath, isDirectory) =>
                {
                    var target = Path.Combine(folder.Path, relativePath.Replace('/', Path.DirectorySeparatorChar));
                    if (isDirectory)
                    {
                        Directory.CreateDirectory(target);
                        return null;
                    }

                    return File.Create(target);
                });
            });
        }

        /// <summary>Writes an image file: a header (magic, volume name, entry list) followed by the files' contents.</summary>
        public IBurnProgress BurnToImage(string imagePath)
        {
            var entries = Entries().ToList();
            return new BurnProgress(progress =>
            {
                progress.Log("Image: " + imagePath + ", volume " + VolumeName + ", " + entries.Count + " entries");
                var completed = false;
                try
                {
                    using (var image = new BinaryWriter(File.Create(imagePath), Encoding.UTF8))
                    {
                        image.Write(ImageMagic);
                        image.Write(VolumeName ?? string.Empty);
                        image.Write(entries.Count);
                        foreach (var entry in entries)
                        {
                            image.Write(entry.Key);
                            image.Write(entry.Value.IsDirectory ? -1L : entry.Value.Length);
                        }

                        Copy(progress, entries, image.BaseStream, null);
                    }

                    completed = true;
                }
                finally
                {
                    if (!completed && File.Exists(imagePath))
                    {
                        File.Delete(imagePath);
                    }
                }
            });
        }

        private IEnumerable<KeyValuePair<string, FileSystemNode>> Entries()
        {
            return RootNode == null ? Enumerable.Empty<KeyValuePair<string, FileSystemNode>>() : RootNode.Descendants();
        }

        /// <summary>Copies every file of the entries, into one stream or into a stream per entry, reporting the burn phase.</summary>
        private static void Copy(BurnProgress progress, IList<KeyValuePair<string, FileSystemNode>> entries, Stream single, Func<string, bool, Stream> open)
        {
            var total = Math.Max(1L, entries.Sum(e => e.Value.Length));
            var written = 0L;
            var buffer = new byte[1 << 20];
            progress.SetPhase(BurnAPILib_BurnPhase.BURN_PHASE_BURN, 0);
            foreach (var entry in entries)
            {
                progress.CheckAbort();
                var target = single ?? open(entry.Key, entry.Value.IsDirectory);
                if (entry.Value.IsDirectory)
                {
                    continue;
                }

                try
                {
                    using (var source = File.OpenRead(entry.Value.SourcePath))
                    {
                        int read;
                        while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            progress.CheckAbort();
                            target.Write(buffer, 0, read);
                            written += read;
                            progress.SetPhase(BurnAPILib_BurnPhase.BURN_PHASE_BURN, (double)written / total);
                        }
                    }
                }
                finally
                {
                    if (single == null)
                    {
                        target.Dispose();
                    }
                }
            }

            progress.SetPhase(BurnAPILib_BurnPhase.BURN_PHASE_FINALIZE, 1);
            progress.Log(written + " bytes written.");
        }
    }

    /// <summary>Runs one burn on its own thread and reports its phase, error and log.</summary>
    internal sealed class BurnProgress : IBurnProgress
    {
        private readonly object sync = new object();
        private readonly StringBuilder report = new StringBuilder();
        private readonly Thread thread;
        private volatile bool aborted;
        private BurnAPILib_BurnPhase phase = BurnAPILib_BurnPhase.BURN_PHASE_PREPARE;
        private double done;
        private BurnAPILib_BurnError error = BurnAPILib_BurnError.BURN_ERROR_NONE;

        internal BurnProgress(Action<BurnProgress> work)
        {
            thread = new Thread(() => Run(work)) { IsBackground = true, Name = "Burn" };
            thread.Start();
        }

        private void Run(Action<BurnProgress> work)
        {
            try
            {
                work(this);
            }
            catch (OperationCanceledException)
            {
                Fail(BurnAPILib_BurnError.BURN_ERROR_USERABORT, "Aborted by the user.");
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                Fail(BurnAPILib_BurnError.BURN_ERROR_WRITE_FAILED, ex.Message);
            }

            Log("Result: " + error);
        }

        internal void SetPhase(BurnAPILib_BurnPhase newPhase, double fraction)
        {
            lock (sync)
            {
                phase = newPhase;
                done = fraction;
            }
        }

        internal void CheckAbort()
        {
            if (aborted)
            {
                throw new OperationCanceledException();
            }
        }

        internal void Fail(BurnAPILib_BurnError burnError, string message)
        {
            error = burnError;
            Log("Error: " + message);
        }

        internal void Log(string line)
        {
            lock (sync)
            {
                report.AppendLine(DateTime.Now.ToString("HH:mm:ss") + " " + line);
            }
        }

        public double GetCurrentBurnPhase(out BurnAPILib_BurnPhase currentPhase)
        {
            lock (sync)
            {
                currentPhase = phase;
                return done;
            }
        }

        public bool WaitForThreadEnd(uint milliseconds)
        {
            return thread.Join(milliseconds == uint.MaxValue ? Timeout.Infinite : (int)Math.Min(milliseconds, int.MaxValue));
        }

        public void Abort()
        {
            aborted = true;
        }

        public BurnAPILib_BurnError GetFinalError()
        {
            return error;
        }

        public string GetFinalErrorReport()
        {
            lock (sync)
            {
                return report.ToString();
            }
        }
    }
}
