/*
 * Builds a small DVD-Video folder for each test and opens it through the program's factory as a
 * DvdToFile source. The tests then check how categories, titles and streams link up, and how the
 * trim and crop view models write their values onto the main title. The asserted durations and
 * target durations follow from those edits. Dispose releases the source before the base class
 * cleans up.
 */
using System;
using System.IO;
using System.Linq;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Encoding;
using Ellemex.Recode.ViewModels;
using Xunit;

namespace Ellemex.Recode.Tests
{
    // The media item tree and the trim/crop values of the editing jobs, over a DVD folder opened
    // through the program's own factory (the file source needs SmmHelper, which needs App: not under Mono).
    public class ContractsTests : TempFolderTestBase
    {
        private readonly PttDvdMediaSource _source;
        private readonly PttItem _main;

        public ContractsTests()
        {
            // A 16:9 PAL title set of 10 s in two parts (main movie) and one of 2 s (extras); no audio streams.
            string videoTs = Path.Combine(Folder, "MOVIE", "VIDEO_TS");
            Directory.CreateDirectory(videoTs);
            var ifo = new byte[0x400];
            System.Text.Encoding.ASCII.GetBytes("DVDVIDEO-VTS").CopyTo(ifo, 0);
            // The same video byte that WriteTitleSetIfo in AnalysisTests sets; both title sets
            // share these IFO bytes and carry no audio entry.
            ifo[0x200] = 0x5C;
            File.WriteAllBytes(Path.Combine(videoTs, "VTS_01_0.IFO"), ifo);
            File.WriteAllBytes(Path.Combine(videoTs, "VTS_02_0.IFO"), ifo);
            // Sizes follow the durations the tests assert, 625,000 bytes per second: 3,750,000 +
            // 2,500,000 bytes for the 10 s main movie and 1,250,000 bytes for the 2 s extra.
            MakeFile(Path.Combine(videoTs, "VTS_01_1.VOB"), 3750000);
            MakeFile(Path.Combine(videoTs, "VTS_01_2.VOB"), 2500000);
            MakeFile(Path.Combine(videoTs, "VTS_02_1.VOB"), 1250000);

            _source = PttDvdMediaSourceFactory.CreateFromVideoDvd(null, PttDvdMediaSourceType.DvdToFile, videoTs);
            // The first title under the main-movie category, which is the same object as
            // MainTitle.
            _main = (PttItem)((IItem)_source.MainMovies).FirstChild;
        }

        public override void Dispose()
        {
            _source.Dispose();
            base.Dispose();
        }

        private static void MakeFile(string path, long length)
        {
            using (var file = File.Create(path))
            {
                // SetLength sizes the file without writing data.
                file.SetLength(length);
            }
        }

        [Fact]
        public void DvdTreeLinksCategoriesTitlesAndStreams()
        {
            IItem movie = (IItem)_source.MainMovies;
            IItem extras = (IItem)_source.Extras;

            Assert.True(_source.IsRoot);
            Assert.Equal("MOVIE", _source.Name);
            Assert.Same(movie, _source.FirstChild);
            Assert.Same(extras, movie.Next);
            Assert.Same(movie, extras.Previous);
            Assert.Null(extras.Next);
            Assert.Same(movie, _main.Parent);
            Assert.Same(_main, _source.MainTitle);

            IItem video = _main.Descendants().OfType<IVideoStream>().Single();
            Assert.Same(_source, ((PttItem)video).GetRoot());
            // Depth-first, parent before children: each category, then its title, then the title's
            // stream.
            Assert.Equal(new IItem[] { movie, _main, video, extras, extras.FirstChild, extras.FirstChild.FirstChild }, _source.Descendants());
            Assert.Equal(new IItem[] { _main, extras.FirstChild }, _source.MediaTitles());
            Assert.Equal(10000, _main.Duration);
            // The 10 s title plus the 2 s extra.
            Assert.Equal(12000, _source.Duration);
        }

        [Fact]
        public void TrimSetInTheEditorMakesTheTargetDurationOfEnabledTitles()
        {
            var trim = new VideoTrimVM(_main, TimeSpan.FromMilliseconds(_main.Duration));
            trim.RangeStart = TimeSpan.FromSeconds(2);
            trim.RangeEnd = TimeSpan.FromSeconds(5);
            trim.UpdateMediaItem();

            Assert.Equal(TimeSpan.FromSeconds(2), _main.Trim.Start);
            Assert.Equal(TimeSpan.FromSeconds(5), _main.Trim.End);
            _source.UpdateEstimatedSize();
            // The trimmed 3 s of the main title plus the untrimmed 2 s extra.
            Assert.Equal(TimeSpan.FromSeconds(3 + 2), _source.TargetDuration);

            ((IItem)_source.Extras).Enabled = false;
            // With the extras disabled, only the trimmed main title counts.
            Assert.Equal(TimeSpan.FromSeconds(3), _source.TargetDuration);
        }

        [Fact]
        public void TrimOutsideTheTitleIsClampedToIt()
        {
            var trim = new VideoTrimVM(_main, TimeSpan.FromMilliseconds(_main.Duration));

            trim.RangeEnd = TimeSpan.FromSeconds(11);
            trim.RangeStart = TimeSpan.FromSeconds(-1);
            trim.UpdateMediaItem();
            // An end past the 10 s title is stored as -1 ticks, while RangeDuration still reports
            // the full 10 s.
            Assert.Equal(TimeSpan.FromTicks(-1), _main.Trim.End);
            Assert.Equal(TimeSpan.Zero, _main.Trim.Start);
            Assert.Equal(TimeSpan.FromSeconds(10), trim.RangeDuration);

            trim.RangeStart = TimeSpan.FromSeconds(4);
            trim.RangeEnd = TimeSpan.FromSeconds(3);
            trim.UpdateMediaItem();
            _source.UpdateEstimatedSize();
            // A start after the end leaves zero duration, so only the 2 s extra remains.
            Assert.Equal(TimeSpan.Zero, trim.RangeDuration);
            Assert.Equal(TimeSpan.FromSeconds(0 + 2), _source.TargetDuration);

            // a range kept from a longer source (as VideoEditCache restores it) ends with the title
            _main.Trim = new TrimRange { Start = TimeSpan.FromSeconds(8), End = TimeSpan.FromSeconds(30) };
            _source.UpdateEstimatedSize();
            // A 30 s end counts only up to the title's 10 s, so 8 s to 10 s gives 2 s.
            Assert.Equal(TimeSpan.FromSeconds(2 + 2), _source.TargetDuration);
        }

        [Fact]
        public void CropToAnAspectRatioIsStoredOnTheTitleAndRevertClearsIt()
        {
            var crop = new VideoCropVM(_main);
            Assert.Equal(new Resolution(720, 576), crop.SourceResolution);

            // 4:3 out of an anamorphic 16:9 picture keeps 540 of the 720 stored pixels, centred
            crop.AspectRatio = CropAspectRatio.Ratio_4_3;
            crop.UpdateMediaItem();
            CropRect stored = _main.Crop;
            // Width kept = 720 × (4/3) / (16/9) = 540, so 180 pixels are cut, split as 90 on each
            // side.
            Assert.Equal(new[] { 90, 0, 90, 0 }, new[] { stored.Left, stored.Top, stored.Right, stored.Bottom });
            Assert.Equal(CropAspectRatio.Ratio_4_3, _main.CropAspect);

            crop.RevertToOriginal();
            crop.UpdateMediaItem();
            Assert.True(_main.Crop.IsEmpty);
            Assert.Equal(CropAspectRatio.Source, _main.CropAspect);
        }

        [Fact]
        public void CropMarginsKeepAtLeastTwentyPixelsInsideThePicture()
        {
            var crop = new VideoCropVM(_main) { AspectRatio = CropAspectRatio.Adaptive };

            crop.Right = 1000;
            crop.Left = 50;
            crop.Top = -10;

            // Right is held to 720 - 20 = 700 pixels.
            Assert.Equal(700, crop.Right);
            // With Right at 700 only 20 pixels remain, so any Left margin would leave fewer than
            // 20 and Left stays at 0; a negative Top is raised to 0.
            Assert.Equal(0, crop.Left);
            Assert.Equal(0, crop.Top);
        }
    }
}
