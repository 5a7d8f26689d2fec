using System;
using System.IO;
using System.Linq;
using System.Threading;
using CommonContracts;
using Ellemex.Framework.SmmAppConfig;
using Ellemex.Framework.SmmBasics;
using Ellemex.Framework.SmmContracts;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Encoding;
using Ellemex.Recode.Encoding.PTT.Helpers;
using Ellemex.Recode.Encoding.PTT.MediaSource;
using Ellemex.Recode.Helper;
using Ellemex.Recode.Helper.JobProcessing;
using Ellemex.Recode.ViewModels;
using NMTTranscoderLib;
using Xunit;

namespace Ellemex.Recode.Tests
{
    // Source analysis of the imports: a media file and a DVD-Video folder. The file import
    // itself (FileImportTask, PttFileMediaSource) can't be built under Mono.
    public class AnalysisTests : TempFolderTestBase
    {
        [Fact]
        public void FileAnalysisSucceedsOnAMediaFileAndFailsOnAMissingOrNonMediaFile()
        {
            string clip = Path.Combine(Folder, "clip.mp4");
            File.WriteAllBytes(clip, new byte[1 << 20]);
            string text = Path.Combine(Folder, "notes.txt");
            File.WriteAllText(text, "not media");
            var analysis = new FileAnalysis(clip);
            double reported = 0;
            analysis.PropertyChanged += (s, e) => { if (e.PropertyName == "Progress") reported = analysis.Progress; };

            analysis.Start();

            Assert.Equal(ProgressedOperationResult.ProgressedOperationResult_Succeeded, analysis.State);
            Assert.Equal(1.0, reported);
            Assert.NotNull(analysis.CropRectangle);
            Assert.NotNull(analysis.Chapters);
            foreach (string path in new[] { Path.Combine(Folder, "gone.mp4"), text })
            {
                var failed = new FileAnalysis(path);
                failed.Start();
                Assert.Equal(ProgressedOperationResult.ProgressedOperationResult_Failed, failed.State);
            }
        }

        // The trim handles are placed on the job's timeline (the length the media library gives the file, taken by
        // PttFileMediaSource from its first title) and the transcoder cuts by its own reading of the file. The file source
        // needs SmmHelper (App) and StringLoader, not under Mono: the title is made as it makes it, the library composed as
        // SmmHelper composes it, and the transcode run as PrepareItemsForTranscoding and StartAndWaitTranscoder run it.
        [Fact]
        public void TrimOfTheMiddleHalfOfAFileGivesHalfTheOutput()
        {
            string clip = Path.Combine(Folder, "clip.mp4");
            File.WriteAllBytes(clip, new byte[800000]);

            long whole = Transcode(clip, "whole.mp4", title => { });
            long middle = Transcode(clip, "middle.mp4", title =>
            {
                var trim = new VideoTrimVM(title, TimeSpan.FromMilliseconds(title.Duration));
                trim.RangeStart = TimeSpan.FromMilliseconds(title.Duration / 4);
                trim.RangeEnd = TimeSpan.FromMilliseconds(title.Duration * 3 / 4);
                trim.UpdateMediaItem();
            });

            Assert.InRange(middle / (double)whole, 0.45, 0.55);
        }

        // For sound only: the media library, the transcoder and the preview's playback session give a song
        // one length, so trim handles placed on the duration the preview reports (MasterPlaybackVM hands it to
        // VideoTrimVM) cut the middle half. The playback session is set up paused, as the job view does before playing.
        [Fact]
        public void SongHasOneLengthAndTrimOnThePreviewDurationGivesHalfTheOutput()
        {
            foreach (string name in new[] { "song.mp3", "song.wav" })
            {
                string song = Path.Combine(Folder, name);
                File.WriteAllBytes(song, new byte[1000000]);
                var playback = new PttMediaPlayback();
                playback.Setup(new MediaPlayerSetupEventArgs { Source = new Uri(song), SourceType = "NMPC.SourceType.File..{33E82F21-E596-4dce-B21E-9E6E38DCE7A9}", IsPaused = true });
                playback.UpdateDuration();
                TimeSpan preview = playback.Duration;
                playback.ReleaseAllPlaybackResources();

                long whole = Transcode(song, "whole" + name, title => Assert.InRange(title.Duration - preview.TotalMilliseconds, -1, 1));
                long middle = Transcode(song, "middle" + name, title =>
                {
                    var trim = new VideoTrimVM(title, preview);
                    trim.RangeStart = TimeSpan.FromTicks(preview.Ticks / 4);
                    trim.RangeEnd = TimeSpan.FromTicks(preview.Ticks * 3 / 4);
                    trim.UpdateMediaItem();
                });

                Assert.InRange(middle / (double)whole, 0.45, 0.55);
            }
        }

        private long Transcode(string path, string targetName, Action<PttItem> edit)
        {
            IObjectMetadata metadata = new SmmDependencyBuilder().CreateCompositionContainer(0, PolicyParameters.None).GetExportedValue<IGlobalMetadataProvider>()
                .GetMetadata(new MediaPath(path), MetadataHelper.PropertySets.All, null, GmdsUpdate.DoNotPerformUpdate);
            INMTranscoder transcoder = new NMTranscoderManagerOutProcClass().CreateTranscoder("NMT.TranscoderId.File..{3E857FFE-9C32-4BC5-A1A7-016B2C4926EB}");
            TranscodeHelper.AddSourceFile(transcoder, path);
            INMTranscoderItemConfigurator root = transcoder.GetRootItemConfigurator();
            var title = new PttFileStreamContainer(metadata.GetStreamMetadata(0), root.GetChildItemConfigurator(root.GetChildItemId(0)), null, null, "Title0");
            edit(title);

            string target = Path.Combine(Folder, targetName);
            OptionsHelper.SetOutputFileName(title.PttConfigurator.GetItemOptions(), target, false);
            TranscodeHelper.SetTargetFolder(transcoder, Folder);
            transcoder.StartTranscoder();
            INMTranscoderProgress progress = transcoder.GetTranscoderProgress();
            Assert.True(SpinWait.SpinUntil(() => progress.GetJobState() == NMT_PROGRESS_JOBSTATE.NMT_PROGS_Completed, 5000));
            return new FileInfo(target).Length;
        }

        // As DVDImportTask opens it: the VIDEO_TS folder as a shrinking (DvdToDvd) source whose titles carry the
        // streams of their title set; a folder without DVD-Video gives no source (the import then fails).
        [Fact]
        public void DvdImportOpensAVideoTsFolderIntoItsTitlesAndAnyOtherFolderIntoNothing()
        {
            using (PttDvdMediaSource source = PttDvdMediaSourceFactory.Create(MakeDvdFolder(), PttDvdMediaSourceType.DvdToDvd))
            {
                Assert.IsType<PttDvdShrinkingMediaSource>(source);
                Assert.Equal("MYMOVIE", source.Name);
                Assert.Equal(2, source.MediaTitles(false).Count());
                IItem main = source.MainTitle;
                Assert.Same(main, ((IItem)source.MainMovies).FirstChild);
                Assert.Single(main.ImmediateChildren().OfType<IVideoStream>());
                Assert.Equal("English AC3 5.1", main.ImmediateChildren().OfType<IAudioStream>().Single().Name);
            }
            string photos = Directory.CreateDirectory(Path.Combine(Folder, "Photos")).FullName;
            Assert.Null(PttDvdMediaSourceFactory.Create(photos, PttDvdMediaSourceType.DvdToDvd));
        }

        // The chapters the DVD analysis finds (here one per VOB part) are put on the source's titles, where the
        // program reads them back through PttItem.GetChapters (JobListVMBase.WarnAboutIncompatibleSettings).
        [Fact]
        public void DvdAnalysisChaptersReachTheTitles()
        {
            using (PttDvdMediaSource source = PttDvdMediaSourceFactory.Create(MakeDvdFolder(), PttDvdMediaSourceType.DvdToDvd))
            {
                var analysis = new DvdAnalysis(source);

                Assert.True(analysis.Run(new ProgressTask()));
                analysis.ApplyChapters(source);

                Assert.Equal(2, ((PttItem)source.MainTitle).GetChapters().Count());
            }
        }

        // A DVD analysis the user paused and then stops ends, aborted, instead of waiting on the paused job for ever.
        [Fact]
        public void PausedDvdAnalysisEndsWhenStopped()
        {
            using (PttDvdMediaSource source = PttDvdMediaSourceFactory.Create(MakeDvdFolder(), PttDvdMediaSourceType.DvdToDvd))
            {
                var analysis = new DvdAnalysis(source);
                var run = System.Threading.Tasks.Task.Run(() => analysis.Run(new ProgressTask()));
                Assert.True(SpinWait.SpinUntil(() => analysis.IsRunning, 5000));
                analysis.Pause();
                Assert.True(analysis.IsPaused);

                analysis.Stop();

                bool ended = run.Wait(5000);
                analysis.Resume();
                Assert.True(ended);
                Assert.False(run.Result);
                Assert.True(analysis.Aborted);
            }
        }

        /// <summary>
        /// MYMOVIE\VIDEO_TS: title set 1 (two VOB parts, 1 MB) and title set 2 (0.1 MB), each with an IFO giving
        /// PAL 16:9 MPEG-2 video and one English AC-3 5.1 track (5.1: a mono or stereo track is named through
        /// StringLoader, which needs Application, not under Mono).
        /// </summary>
        private string MakeDvdFolder()
        {
            string videoTs = Path.Combine(Folder, "MYMOVIE", "VIDEO_TS");
            Directory.CreateDirectory(videoTs);
            File.WriteAllBytes(Path.Combine(videoTs, "VIDEO_TS.IFO"), new byte[2048]);
            WriteTitleSetIfo(Path.Combine(videoTs, "VTS_01_0.IFO"));
            File.WriteAllBytes(Path.Combine(videoTs, "VTS_01_0.VOB"), new byte[1000]);
            File.WriteAllBytes(Path.Combine(videoTs, "VTS_01_1.VOB"), new byte[600000]);
            File.WriteAllBytes(Path.Combine(videoTs, "VTS_01_2.VOB"), new byte[400000]);
            WriteTitleSetIfo(Path.Combine(videoTs, "VTS_02_0.IFO"));
            File.WriteAllBytes(Path.Combine(videoTs, "VTS_02_1.VOB"), new byte[100000]);
            return videoTs;
        }

        private static void WriteTitleSetIfo(string path)
        {
            var ifo = new byte[0x400];
            System.Text.Encoding.ASCII.GetBytes("DVDVIDEO-VTS").CopyTo(ifo, 0);
            ifo[0x200] = 0x5C;                       // video: MPEG-2, PAL, 16:9
            ifo[0x203] = 1;                          // one audio stream:
            ifo[0x204] = 0x04;                       //   AC-3, language given
            ifo[0x205] = 5;                          //   6 channels
            ifo[0x206] = (byte)'e';
            ifo[0x207] = (byte)'n';
            File.WriteAllBytes(path, ifo);
        }

        private sealed class ProgressTask : RecodeTask
        {
            public ProgressTask()
                : base(1)
            {
            }
        }
    }
}
