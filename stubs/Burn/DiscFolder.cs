// Stand-in for the optical drive of the maker's burn engine (BurnAPILib); not the real library.
// The disc in the one recorder is the folder named by RECODE_DISC_FOLDER (default: <temp>/RecodeDisc).
using System;
using System.IO;
using System.Linq;

namespace BurnAPILib
{
    internal sealed class DiscFolder
    {
        internal const string EnvironmentVariable = "RECODE_DISC_FOLDER";
        internal const int SectorSize = 2048;
        /// <summary>A single-layer DVD (4.7 GB).</summary>
        internal const uint CapacitySectors = 2295104;
        /// <summary>2x, 4x, 8x and 16x DVD speed in kB/s.</summary>
        internal static readonly uint[] WriteSpeeds = { 2770, 5540, 11080, 22160 };

        private DiscFolder(string path)
        {
            Path = path;
        }

        /// <summary>The disc folder configured now.</summary>
        internal static DiscFolder Configured
        {
            get
            {
                var path = Environment.GetEnvironmentVariable(EnvironmentVariable);
                if (string.IsNullOrEmpty(path))
                {
                    path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "RecodeDisc");
                }

                return new DiscFolder(Normalize(path));
            }
        }

        /// <summary>Full path without a trailing separator; it is the recorder's unique mount id.</summary>
        internal string Path { get; private set; }

        internal static uint Sectors(long bytes)
        {
            return (uint)((bytes + SectorSize - 1) / SectorSize);
        }

        internal bool HasId(string id)
        {
            return !string.IsNullOrEmpty(id)
                   && string.Equals(Normalize(id), Path, System.IO.Path.DirectorySeparatorChar == '\\' ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
        }

        /// <summary>A usable disc is a folder that exists (or can be created) and takes a file.</summary>
        internal bool IsUsable()
        {
            try
            {
                Directory.CreateDirectory(Path);
                var probe = System.IO.Path.Combine(Path, ".recode-disc-probe");
                File.WriteAllBytes(probe, new byte[0]);
                File.Delete(probe);
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                return false;
            }
        }

        internal bool IsEmpty()
        {
            return !Directory.Exists(Path) || !Directory.EnumerateFileSystemEntries(Path).Any();
        }

        internal long UsedSectors()
        {
            if (!Directory.Exists(Path))
            {
                return 0;
            }

            var root = new DirectoryInfo(Path);
            return root.EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => (long)Sectors(f.Length))
                   + root.EnumerateDirectories("*", SearchOption.AllDirectories).Count();
        }

        /// <summary>Empties the folder (a rewritable disc being erased).</summary>
        internal void Erase()
        {
            var root = new DirectoryInfo(Path);
            if (!root.Exists)
            {
                return;
            }

            foreach (var directory in root.GetDirectories())
            {
                directory.Delete(true);
            }

            foreach (var file in root.GetFiles())
            {
                file.Delete();
            }
        }

        private static string Normalize(string path)
        {
            var full = System.IO.Path.GetFullPath(path);
            var trimmed = full.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
            return trimmed.Length == 0 || trimmed.EndsWith(":", StringComparison.Ordinal) ? full : trimmed;
        }
    }
}
