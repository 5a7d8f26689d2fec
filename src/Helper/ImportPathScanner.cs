/*
 * Walks import paths recursively and collects every recognised media source into the list it
 * inherits, counting hits per MediaSourceType in FoundTypes. A directory is tested first as a DVD
 * video folder, then as an AVCHD folder, then as a Blu-ray folder. A match is recorded and the
 * folder is not descended into; otherwise the folder may be noted as an audio CD root, and each of
 * its entries is checked in turn. Files are classified by lower-cased extension, and ambiguous
 * container extensions are resolved through MetadataHelper. StartScan must run first, because it
 * seeds the counters that AddFoundItem increments, and the first non-Ok result ends the whole
 * scan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Ellemex.Recode.Utilities;
using Ellemex.Recode.CommonContracts;
using AppFormatCOM.Interop;
using Ellemex.Recode.ViewModels;

namespace Ellemex.Recode.Helper
{
    public class ImportPathScanner : List<PathEntry>
    {
        /// <summary>
        /// True when the OS major version is below 6. Only then does CheckPath probe paths that are
        /// neither a folder nor a file with the app format detector.
        /// </summary>
        protected static bool IsWindowsXP = (Environment.OSVersion.Version.Major < 6);
        private static string[] _allowedDVDExtensions = new string[] { ".BUP", ".IFO", ".VOB" };
        /// <summary>
        /// Matched against lower-cased extensions that include the dot, so each entry must be lower
        /// case with a leading dot.
        /// </summary>
        private static string[] _supportedVideoFormats = { ".3gp", ".asf", ".avi", ".divx", ".f4a", ".f4b", ".f4p", ".f4v", ".flv", ".m2ts", ".m2t", ".mts", ".ts",
                                                             ".mkv", ".mov", ".mpg", ".mpeg", ".vob", ".m4v", ".tod", ".trp", ".wmv", ".f4a", ".f4b", ".f4p",
                                                             ".f4v", ".xvid", ".ts4", ".dat", ".ifo", ".m1v", ".m2p", ".m2t", ".m2v", ".m4v", ".mmv", ".mod",
                                                             ".mpv2", ".nd", ".nvavi", ".ogm", ".dvr-ms", ".dv", ".ogv", ".wtv" };
        private static string[] _supportedAudioFormats = { ".mp3", ".wav", ".wave", ".wma", ".flac", ".aiff", ".aif", ".amr", ".m4a", ".ape", ".oga", ".mp2", ".ac3",
                                                             ".mka" };
        /// <summary>
        /// These extensions may carry video or audio, so files with them are classified by reading
        /// their metadata rather than by extension.
        /// </summary>
        private static string[] _supportedMixedFormats = { ".ogg", ".mp4", ".mpe"};

        private string[] _importPaths;

        public string Progress { get; private set; }
        public MediaSourceType RequestedSouceTypes { get; private set; }
        /// <summary>
        /// Count of recorded entries per source type. StartScan refills it with a zero for every
        /// enum value before scanning.
        /// </summary>
        public Dictionary<MediaSourceType, int> FoundTypes = new Dictionary<MediaSourceType, int>();

        public static IEnumerable<string> SupportedAudioExtensions
        {
            get
            {
                // Yields the audio extensions followed by the mixed ones, lazily on each
                // enumeration.
                foreach (string extension in _supportedAudioFormats.Concat(_supportedMixedFormats))
                {
                    yield return extension;
                }
            }
        }

        public static IEnumerable<string> SupportedVideoExtensions
        {
            get
            {
                foreach (string extension in _supportedVideoFormats.Concat(_supportedMixedFormats))
                {
                    yield return extension;
                }
            }
        }

        /// <summary>
        /// Only stores the arguments; nothing is scanned until StartScan is called.
        /// </summary>
        public ImportPathScanner(MediaSourceType sourceTypes, string[] importPaths)
        {
            this.RequestedSouceTypes = sourceTypes;
            _importPaths = importPaths;
        }

        internal PathScannerResult StartScan()
        {
            // Clears earlier results, so calling StartScan again rescans from scratch.
            this.Clear();
            FoundTypes.Clear();
            // Seeding every key with zero lets AddFoundItem increment without a missing-key check.
            foreach (var type in Enum.GetValues(typeof(MediaSourceType)))
            {
                FoundTypes.Add((MediaSourceType)type, 0);
            }

            foreach (var path in _importPaths)
            {
                // Stops at the first path that reports a failure and leaves the entries found so
                // far in the list.
                PathScannerResult result = CheckPath(path);
                if (result != PathScannerResult.Ok)
                {
                    return result;
                }
            }

            return PathScannerResult.Ok;
        }

        public void RemoveAllButThis(MediaSourceType AllowedType)
        {
            // Walks backwards so that removing an item does not shift the items still to be
            // visited. An entry is kept only if its Type shares at least one flag bit with
            // AllowedType, so passing None removes everything.
            for (int i = Count - 1; i >= 0; i--)
            {
                if (this[i] == null || (this[i].Type & AllowedType) == MediaSourceType.None)
                {
                    Remove(this[i]);
                }
            }
        }

        public void RemoveAllButThis(PathEntry AllowedEntry)
        {
            // Keeps only the entries that the != operator of PathEntry reports as equal to
            // AllowedEntry.
            for (int i = Count - 1; i >= 0; i--)
            {
                if (this[i] != AllowedEntry)
                {
                    Remove(this[i]);
                }
            }
        }

        public string[] ToStringArray()
        {
            // Returns the paths in list order, or an empty array when nothing was found.
            if (Count > 0)
            {
                string[] items = new string[Count];
                int i = 0;
                foreach (var entry in this)
                {
                    items[i++] = entry.Path;
                }
                return items;
            }
            return new string[0];
        }

        bool IsValidAudioCD(string fullPath, IEnumerable<string> names)
        {
            // Only a drive root qualifies, such as D:\, for which GetPathRoot returns the path
            // unchanged.
            if (Path.GetPathRoot(fullPath) == fullPath)
            {
                // Only the first name is examined. It must be TRACK01.CDA, which CheckPath has
                // already upper-cased; any other first entry ends the loop and yields false.
                foreach (string name in names)
                {
                    if (name.Equals("TRACK01.CDA"))
                    {
                        return true;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            return false;
        }

        private bool IsValidBD_AVCHDFolderContent(IEnumerable<string> names, string path, string[] containedItems)
        {
            // Requires a BDMV entry in the folder and then lists that entry's contents. If BDMV is
            // not a readable directory, the folder is rejected.
            if (names.Contains("BDMV"))
            {
                string[] bdmvContent = null;
                if (GetDirectoryEntries(Path.Combine(path, "BDMV"), ref bdmvContent))
                {
                    IEnumerable<string> bdmvNames = ((from a in bdmvContent
                                                      select Path.GetFileName(a).ToUpper()).ToArray());

                    // Every required name must appear among the upper-cased BDMV entries, and
                    // extra entries are allowed. For Blu-ray, a BDMV holding STREAM and PLAYLIST
                    // but no MOVIEOBJECT.BDMV leaves one required name missing, so the check
                    // returns false.
                    IEnumerable<string> results = containedItems.Where(a => !bdmvNames.Contains(a));
                    return !results.Any();
                }
            }
            return false;
        }

        private bool IsValidBDFolderContent(IEnumerable<string> names, string path)
        {
            return IsValidBD_AVCHDFolderContent(names, path, new string[] { "MOVIEOBJECT.BDMV", "STREAM", "PLAYLIST" });
        }

        private bool IsValidAVCHDFolderContent(IEnumerable<string> names, string path)
        {
            // CheckPath runs this before the Blu-ray variant, so a BDMV holding both the AVCHD and
            // the Blu-ray files is recorded as AVCHD.
            return IsValidBD_AVCHDFolderContent(names, path, new string[] { "INDEX.BDM", "MOVIEOBJ.BDM", "STREAM", "PLAYLIST" });
        }

        private bool IsValidDVDVideoFolderContent(IEnumerable<string> names)
        {
            // The names are upper-case file names of this folder itself, so the path must point at
            // the folder that directly holds VIDEO_TS.IFO.
            if (!names.Contains("VIDEO_TS.IFO") || !names.Contains("VIDEO_TS.BUP"))
            {
                return false;
            }
            // Every title set with an info file must also have its backup copy; a set with neither
            // file passes.
            for (int n = 1; n <= 99; ++n)
            {
                string file = string.Format("VTS_{0:D2}_0.", n);
                if (names.Contains(file + "IFO") && !names.Contains(file + "BUP"))
                {
                    return false;
                }
            }
            // Within each title set, VOB parts must run without gaps from 1 up to the highest part
            // present. Parts 1 and 3 without part 2 fail, while a set with no VOB parts passes.
            for (int n = 1; n <= 99; ++n)
            {
                int lastTitle = 0;
                for (int i = 1; i <= 9; ++i)
                {
                    if (names.Contains(string.Format("VTS_{0:D2}_{1:D}.VOB", n, i)))
                    {
                        lastTitle = i;
                    }
                }
                for (int i = 1; i <= lastTitle; ++i)
                {
                    if (!names.Contains(string.Format("VTS_{0:D2}_{1:D}.VOB", n, i)))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private void AddFoundItem(MediaSourceType type, string path)
        {
            // None is never recorded, so unclassified files leave both the list and the counters
            // unchanged.
            if (type == MediaSourceType.None) return;
            Add(new PathEntry(type, path));
            FoundTypes[type]++;
        }

        private PathScannerResult CheckPath(string path)
        {
            // Exposes the path currently being examined while the scan runs.
            Progress = path;

            string[] subItems = null;

            if (GetDirectoryEntries(path, ref subItems))
            {
                // Bare upper-cased names feed the folder tests, while subItems keeps the full
                // paths used for recursion.
                IEnumerable<string> names = subItems.Select(a => Path.GetFileName(a).ToUpper()).ToArray();

                if (IsValidDVDVideoFolderContent(names))
                {
                    AddFoundItem(MediaSourceType.DVD, path);
                    return PathScannerResult.Ok;
                }
                else if (IsValidAVCHDFolderContent(names, path))
                {
                    AddFoundItem(MediaSourceType.AVCHD, path);
                    return PathScannerResult.Ok;
                }
                else if (IsValidBDFolderContent(names, path))
                {
                    AddFoundItem(MediaSourceType.BD, path);
                    return PathScannerResult.Ok;
                }
                else
                {
                    // An audio CD root is recorded, but unlike the disc folders above, its entries
                    // are still scanned below.
                    if (IsValidAudioCD(path, names))
                    {
                        AddFoundItem(MediaSourceType.CD, path);
                    }

                    foreach (var entry in subItems)
                    {
                        // Recursion depth follows folder depth, and a failure from any descendant
                        // ends this level at once.
                        PathScannerResult subResult = CheckPath(entry);
                        if (subResult != PathScannerResult.Ok)
                        {
                            return subResult;
                        }
                    }
                }
            }
            else if (File.Exists(path))
            {
                // GetExtension keeps the dot, so Movie.MKV gives .mkv, which matches the
                // lower-case lists.
                string pathExtension = Path.GetExtension(path).ToLower();

                MediaSourceType type = MediaSourceType.None;
                if (_supportedVideoFormats.Contains(pathExtension))
                {
                    type = MediaSourceType.ContentVideo;
                }
                else if (_supportedAudioFormats.Contains(pathExtension))
                {
                    type = MediaSourceType.ContentAudio;
                }
                else if (_supportedMixedFormats.Contains(pathExtension))
                {
                    type = MetadataHelper.DetermineMediaSourceType(path);
                }

                // Metadata may report both flags for a mixed container. Video is checked first, so
                // such a file is recorded as ContentVideo only.
                if ((type & MediaSourceType.ContentVideo) == MediaSourceType.ContentVideo)
                {
                    AddFoundItem(MediaSourceType.ContentVideo, path);
                }
                else if ((type & MediaSourceType.ContentAudio) == MediaSourceType.ContentAudio)
                {
                    AddFoundItem(MediaSourceType.ContentAudio, path);
                }
            }
            else if (IsWindowsXP)
            {
                // Reached for paths that are neither a listable folder nor an existing file, which
                // includes folders whose listing threw.
                if (RequestedSouceTypes == MediaSourceType.AVCHDBluray || Utils.IsOpticalDrive(path))
                {
                    AppFormatDetectorClass appDetector = new AppFormatDetectorClass();

                    IAppFormat appFormat = appDetector.Detect(path);
                    AppTypes result = appFormat.ApplicationType;

                    // These detector results end the scan with XPUdfAccessFailure; any other
                    // result falls through to Ok.
                    if (result == AppTypes.AT_RE_WORKS ||
                        result == AppTypes.AT_RE_UNKNOWN_APP ||
                        result == AppTypes.AT_RE_WORKS_EX ||
                        result == AppTypes.AT_RE_WORKS_EMBEDDED)
                    {
                        return PathScannerResult.XPUdfAccessFailure;
                    }
                }
            }

            return PathScannerResult.Ok;
        }

        /// <summary>
        /// Returns true with full entry paths only when the path is a directory and listing
        /// succeeds. Any exception, such as a missing path or denied access, yields false and
        /// leaves subItems unchanged.
        /// </summary>
        private static bool GetDirectoryEntries(string path, ref string[] subItems)
        {
            try
            {
                if ((File.GetAttributes(path) & FileAttributes.Directory) == FileAttributes.Directory)
                {
                    subItems = Directory.GetFileSystemEntries(path);
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }
    }
}
