/*
 * Checks what LaunchInfoManager makes of the paths and launch files handed to the program, and how
 * ImportPathScanner classifies disc folders and clips. Paths are sorted into source kinds and
 * reported through the LaunchInfoAdding event of the shared Instance. Launch files are read for a
 * view mode, with a fallback when they are damaged or missing. Scan results are filtered to the
 * kinds that were asked for.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Helper;
using Xunit;

namespace Ellemex.Recode.Tests
{
    // What LaunchInfoManager makes of the paths handed to the program. The file lists themselves
    // (LoadD2DXml, ParseKwikFileList, LoadFromEllemexLaunch) go only to App/HomeVM and cannot run under Mono.
    public class LaunchInfoTests : TempFolderTestBase
    {
        [Fact]
        public void HandedOverPathsAreClassifiedByPrefixAndName()
        {
            string d2d = Path.Combine(Folder, "Disc.LaunchInfo.XML");
            string kwikProject = Path.Combine(Folder, "Kwik2RecodeProject.launchinfo.xml");
            string other = Path.Combine(Folder, "list.xml");
            string launched = Path.Combine(Folder, "a.mp4") + "|" + Path.Combine(Folder, "b.mp4");
            var received = new ConcurrentDictionary<string, SourceType>();
            // The handler may run on other threads, so results go into a concurrent dictionary and
            // the test waits until all four paths have arrived.
            var all = new CountdownEvent(4);
            LaunchInfoManager.LaunchInfoAddEventHandler handler = (sender, e) =>
            {
                received[e.FilePath] = e.SourceType;
                all.Signal();
            };

            LaunchInfoManager.Instance.LaunchInfoAdding += handler;
            try
            {
                // The last path has the /NeroLaunchImportFile prefix, with two files joined by
                // '|'; the test expects the event's FilePath to be the text after the prefix.
                foreach (string path in new[] { d2d, kwikProject, other, "/NeroLaunchImportFile" + launched })
                {
                    LaunchInfoManager.Instance.FireLaunchInfoAddingEvent(path);
                }
                Assert.True(all.Wait(TimeSpan.FromSeconds(5)));
            }
            finally
            {
                // Instance is shared, so the handler is removed even when the wait fails, and
                // later tests do not feed it.
                LaunchInfoManager.Instance.LaunchInfoAdding -= handler;
            }

            // A .LaunchInfo.XML name (of any case) counts as D2D, the Kwik2RecodeProject launch
            // file and any other xml count as Kwik, and the prefixed list counts as a launch from
            // the program.
            Assert.Equal(SourceType.FromD2D, received[d2d]);
            Assert.Equal(SourceType.FromKwik, received[kwikProject]);
            Assert.Equal(SourceType.FromKwik, received[other]);
            Assert.Equal(SourceType.FromEllemexLaunch, received[launched]);
        }

        [Fact]
        public void LaunchFileWithoutARippingTypeKeepsTheDefaultView()
        {
            string unknown = Path.Combine(Folder, "hd.launchinfo.xml");
            // The Type has padding and a value with no ripping view, so the undefined mode comes
            // back. A broken file, or a file that does not exist, returns the default the caller
            // passed.
            File.WriteAllText(unknown, "<LaunchInfo Type=\" HDDVD \" SourcePath=\"E:\\\" />");
            string broken = Path.Combine(Folder, "broken.launchinfo.xml");
            File.WriteAllText(broken, "<LaunchInfo Type=\"dvd\"");

            Assert.Equal("MainViewMode.Undefined", LaunchInfoManager.Instance.GetViewModeFromXml(unknown));
            Assert.Equal("Home", LaunchInfoManager.Instance.GetViewModeFromXml(broken, "Home"));
            Assert.Equal("Home", LaunchInfoManager.Instance.GetViewModeFromXml(Path.Combine(Folder, "none.xml"), "Home"));
        }
        // The scan HomeVM.ImportMedia starts for LoadD2DXml and ParseKwikFileList: ThreadedPathScanner counts only
        // the found kinds that were asked for, and the kind it accepts picks the job list (HomeVM.GetJobList).
        // A launch file's VIDEO_TS or BDMV folder must count as DVD or BD, a Kwik list's files as video files.
        [Fact]
        public void LaunchFileDiscAndKwikFilesAreFoundAsAskedForKinds()
        {
            // A VIDEO_TS folder with empty IFO, BUP and VOB files, a BDMV tree and two clips are
            // enough for the scanner to tell the kinds apart.
            string videoTs = Directory.CreateDirectory(Path.Combine(Folder, "MYMOVIE", "VIDEO_TS")).FullName;
            foreach (string name in new[] { "VIDEO_TS.IFO", "VIDEO_TS.BUP", "VTS_01_0.IFO", "VTS_01_0.BUP", "VTS_01_1.VOB" })
            {
                File.WriteAllBytes(Path.Combine(videoTs, name), new byte[16]);
            }
            string bd = Path.Combine(Folder, "MYBD");
            Directory.CreateDirectory(Path.Combine(bd, "BDMV", "STREAM"));
            Directory.CreateDirectory(Path.Combine(bd, "BDMV", "PLAYLIST"));
            File.WriteAllBytes(Path.Combine(bd, "BDMV", "MovieObject.bdmv"), new byte[16]);
            string[] clips = { Path.Combine(Folder, "a.avi"), Path.Combine(Folder, "b.mkv") };
            foreach (string clip in clips)
            {
                File.WriteAllBytes(clip, new byte[16]);
            }
            // The launch file scan also asks for Folder; the Kwik scan asks only for file kinds.
            const MediaSourceType launchFile = MediaSourceType.Video | MediaSourceType.Audio | MediaSourceType.Photo | MediaSourceType.Folder;
            const MediaSourceType kwik = MediaSourceType.Video | MediaSourceType.Audio | MediaSourceType.Photo;

            Assert.Equal(new[] { MediaSourceType.DVD + ":" + videoTs }, Counted(launchFile, videoTs));
            Assert.Equal(new[] { MediaSourceType.BD + ":" + bd }, Counted(launchFile, bd));
            // Sorted so that the result does not depend on the order the scanner reports files in.
            Assert.Equal(clips.Select(clip => MediaSourceType.ContentVideo + ":" + clip), Counted(kwik, clips).OrderBy(entry => entry));
        }

        private static string[] Counted(MediaSourceType asked, params string[] paths)
        {
            var scanner = new ImportPathScanner(asked, paths);
            // The scan must report Ok before its entries are read.
            Assert.Equal(PathScannerResult.Ok, scanner.StartScan());
            // Entries whose Type shares no flag with the requested kinds are dropped.
            return scanner.Where(entry => (scanner.RequestedSouceTypes & entry.Type) != MediaSourceType.None)
                          .Select(entry => entry.Type + ":" + entry.Path).ToArray();
        }
    }
}
