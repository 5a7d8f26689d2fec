/*
 * Covers three DefaultPaths rules: picking a free numbered output name when the target is taken,
 * turning a title into a valid single-file target, and refusing unusable target folders. Each test
 * calls the static methods directly with the arguments the callers pass. Only the numbering test
 * touches the disk, inside the Folder from TempFolderTestBase.
 */
using System;
using System.IO;
using Ellemex.Recode.Helper;
using Xunit;

namespace Ellemex.Recode.Tests
{
    // The code that builds target paths (MediaContentJobVM.CurrentTargetPath, JobListVMBase.CurrentTargetPath,
    // PttTranscodingBase.PrepareItemsForTranscoding, RipDvdJobVM) cannot run under Mono (view models reach
    // RecodeJobStack or Locator.Options, the transcoding task StringLoader), so the DefaultPaths rules are
    // called here with the arguments those callers pass.
    public class DefaultPathsTests : TempFolderTestBase
    {
        [Fact]
        public void TargetThatExistsAlreadyGetsTheNextFreeNumber()
        {
            string target = Path.Combine(Folder, "Holiday.mp4");
            string unique;
            // With nothing on disk yet, the requested path comes back unchanged and the call
            // reports success.
            Assert.True(DefaultPaths.GetUniqueFilePath(target, out unique, 200));
            Assert.Equal(target, unique);

            File.WriteAllText(target, "old output");
            // A directory also takes up a number: the file blocks the bare name and this folder
            // blocks (1), so the next free name is Holiday(2).mp4.
            Directory.CreateDirectory(Path.Combine(Folder, "Holiday(1).mp4"));
            Assert.True(DefaultPaths.GetUniqueFilePath(target, out unique, 200));
            Assert.Equal(Path.Combine(Folder, "Holiday(2).mp4"), unique);

            File.WriteAllText(unique, "older output");
            // With the limit lowered to 2, and the bare name, (1) and (2) all taken, no name is
            // found: the call returns false and sets the out value to null.
            Assert.False(DefaultPaths.GetUniqueFilePath(target, out unique, 2));
            Assert.Null(unique);
        }

        /// <summary>
        /// Colons, quotes, question marks and asterisks each become one underscore, a trailing dot
        /// and space are dropped, and a device name such as aux gets an underscore appended.
        /// </summary>
        [Theory]
        [InlineData(@"C:\Out\Live: ""Best"" of?*.mp4", @"C:\Out\Live_ _Best_ of__.mp4")]
        [InlineData(@"C:\Out\Trailer. ", @"C:\Out\Trailer")]
        [InlineData(@"C:\Out\aux.mp4", @"C:\Out\aux_.mp4")]
        public void InvalidTitleBecomesAValidTargetFile(string targetPath, string expected)
        {
            string valid = DefaultPaths.MakePathValid(targetPath, OutputPath.SingleFile);

            Assert.Equal(expected, valid);
            // The repaired path must also pass the folder pre-check used below; the path itself is
            // the failure message.
            Assert.True(DefaultPaths.PreCheckPathValid(valid), valid);
        }

        [Fact]
        public void OverlongTitleIsShortenedKeepingRoomForNumberAndExtension()
        {
            // 300 title characters push the path past MaxPathLength; the title is cut, while the
            // folder and the extension are kept.
            string valid = DefaultPaths.MakePathValid(@"C:\Out\" + new string('x', 300) + ".mp4", OutputPath.SingleFile);

            Assert.StartsWith(@"C:\Out\xxx", valid);
            Assert.EndsWith("x.mp4", valid);
            // The result must leave at least 13 characters free below MaxPathLength.
            Assert.True(valid.Length + 13 <= DefaultPaths.MaxPathLength);
        }

        /// <summary>
        /// Absolute local and UNC folders pass; a relative folder, a server with no share, a device
        /// name, a '?' and a segment ending in a dot are refused.
        /// </summary>
        [Theory]
        [InlineData(@"C:\Users\me\Videos\", true)]
        [InlineData(@"\\server\share\Videos\", true)]
        [InlineData(@"Videos\", false)]
        [InlineData(@"\\server\", false)]
        [InlineData(@"C:\Out\CON\", false)]
        [InlineData(@"C:\Out\bad?name\", false)]
        [InlineData(@"C:\Out\dots.\", false)]
        public void TargetFolderIsCheckedBeforeItIsTaken(string folder, bool valid)
        {
            Assert.Equal(valid, DefaultPaths.PreCheckPathValid(folder));
        }

        [Fact]
        public void OverlongTargetFolderIsRefused()
        {
            // The folder is 265 characters long, and no segment is longer than 200.
            Assert.False(DefaultPaths.PreCheckPathValid(@"C:\" + new string('a', 200) + @"\" + new string('b', 60) + @"\"));
        }
    }
}
