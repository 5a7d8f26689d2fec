/*
 * Runs a PttMediaPlayback session on a dedicated thread with its own Dispatcher loop. The tests
 * drive it from the test thread with the Begin* calls and poll State, Position, Duration and Speed
 * until they reach the expected values. Start creates the thread, waits for Setup to finish and
 * rethrows any Setup exception on the test thread. It stores thread, loop and session only after a
 * successful start. Dispose shuts the session down on its own thread before the base class deletes
 * the folder. Movie supplies setup arguments for a zero-filled file in the test folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Threading;
using Ellemex.Recode.Helper;
using Xunit;

namespace Ellemex.Recode.Tests
{
    // Under Mono: Player and the controllers cannot load here (Player holds a D3DImage), so these tests drive the
    // playback session they sit on, PttMediaPlayback, on its own thread the way Player.PlaybackThreadProc does.
    public sealed class PlaybackTests : TempFolderTestBase
    {
        /// <summary>
        /// Source type key for a plain file; SetupRefusesWhatItCannotPlay swaps it for an unknown
        /// key to force a failure.
        /// </summary>
        private const string FileSource = "NMPC.SourceType.File..{33E82F21-E596-4dce-B21E-9E6E38DCE7A9}";
        /// <summary>
        /// Size of the zero-filled movie file; the tests expect a session over it to report a
        /// duration above 60 s.
        /// </summary>
        private const long MovieBytes = 250000000;

        /// <summary>
        /// Set by Start only after Setup succeeds; Dispose joins it.
        /// </summary>
        private Thread thread;
        /// <summary>
        /// Dispatcher of the playback thread; Dispose queues the shutdown on it, and null means no
        /// session was started.
        /// </summary>
        private Dispatcher loop;
        /// <summary>
        /// The last session started; WaitUntil puts its state and position into failure messages.
        /// </summary>
        private PttMediaPlayback session;

        [Fact]
        public void PlayingSeekingAndPausingReportPositionAndState()
        {
            var playback = Start(Movie());
            // A position above zero shows that playback is really advancing, not only that the
            // state switched to Playing.
            WaitUntil(() => playback.State == MediaPlayerState.Playing && playback.Position > TimeSpan.Zero, "plays");
            Assert.True(playback.Duration > TimeSpan.FromSeconds(60));

            // Pause and seek are queued in this order; the wait below needs both to have taken
            // effect.
            playback.BeginPause();
            playback.BeginSeek(TimeSpan.FromSeconds(40));
            WaitUntil(() => playback.State == MediaPlayerState.Paused && playback.Position == TimeSpan.FromSeconds(40), "paused at 40 s");
            // Waiting and then checking again shows that a paused session does not move on from
            // the seek target.
            Thread.Sleep(300);
            Assert.Equal(TimeSpan.FromSeconds(40), playback.Position);

            playback.BeginPlay();
            WaitUntil(() => playback.State == MediaPlayerState.Playing && playback.Position > TimeSpan.FromSeconds(40), "plays on from 40 s");
        }

        [Fact]
        public void SeekingStaysInsideTheMedia()
        {
            var args = Movie();
            // Starting paused keeps Position still, so the seek targets can be compared exactly.
            args.IsPaused = true;
            var playback = Start(args);
            WaitUntil(() => playback.State == MediaPlayerState.Paused && playback.Duration > TimeSpan.Zero, "paused");

            // The last 300 ms are left out; a step back before the start is ignored.
            playback.BeginSeek(playback.Duration + TimeSpan.FromSeconds(10));
            // For example, with a Duration of 400 s the request for 410 s is expected to land at
            // 399.7 s.
            WaitUntil(() => playback.Position == playback.Duration - TimeSpan.FromMilliseconds(300), "at the end");
            playback.BeginSeek(TimeSpan.FromSeconds(0.5));
            WaitUntil(() => playback.Position == TimeSpan.FromSeconds(0.5), "at 0.5 s");
            // From 0.5 s this asks for -0.5 s; the step is expected to be dropped, not clamped to
            // zero.
            playback.IncreasePositionBy(TimeSpan.FromSeconds(-1));
            Thread.Sleep(300);
            Assert.Equal(TimeSpan.FromSeconds(0.5), playback.Position);
        }

        [Fact]
        public void SpeedBeyondTheEngineRangeIsTheFastestOffered()
        {
            var playback = Start(Movie());
            // Waits until more than one speed is offered, since the Max and Min of a single speed
            // would pass trivially.
            WaitUntil(() => playback.State == MediaPlayerState.Playing && playback.AvailableSpeeds.Count() > 1, "plays");

            playback.BeginSeek(TimeSpan.FromSeconds(500));
            // 1000 and -1000 lie outside every offered speed; the session is expected to settle on
            // the largest and the smallest entry of AvailableSpeeds.
            playback.BeginSetSpeed(1000);
            WaitUntil(() => playback.Speed == playback.AvailableSpeeds.Max(), "fastest forward");
            playback.BeginSetSpeed(-1000);
            WaitUntil(() => playback.Speed == playback.AvailableSpeeds.Min(), "fastest backward");
            // Play is expected to bring a session at a trick speed back to normal speed 1.
            playback.BeginPlay();
            WaitUntil(() => playback.Speed == 1, "normal speed");
        }

        [Fact]
        public void SetupRefusesWhatItCannotPlay()
        {
            // Each case fails in Setup on the playback thread, and Start rethrows it here with its
            // original type.
            var missing = Movie();
            missing.Source = new Uri(Path.Combine(Folder, "missing.mp4"));
            Assert.Throws<FileNotFoundException>(() => Start(missing));

            var noSource = Movie();
            noSource.Source = null;
            Assert.Throws<InvalidOperationException>(() => Start(noSource));

            var unknownType = Movie();
            unknownType.SourceType = "NMPC.SourceType.Unknown";
            Assert.Throws<InvalidOperationException>(() => Start(unknownType));
        }

        [Fact]
        public void DvdFolderOpensAlsoWhenItsParentNameHoldsVideoTs()
        {
            // The parent folder's name also contains video_ts, in a different case, so path
            // handling has to open the inner VIDEO_TS folder.
            string videoTs = Path.Combine(Folder, "Video_TS backup", "VIDEO_TS");
            Directory.CreateDirectory(videoTs);
            // A zero-filled title-set file of 10,000,000 bytes; the test expects it to be reported
            // as a title of 16 s.
            File.WriteAllBytes(Path.Combine(videoTs, "VTS_01_1.VOB"), new byte[10000000]);
            var args = Movie();
            args.Source = new Uri(videoTs);
            args.SourceType = "NMPC.SourceType.DVD..{4B4113EC-4603-4b89-BE65-F2DD971D15ED}";
            args.IsPaused = true;

            var playback = Start(args);
            WaitUntil(() => playback.State == MediaPlayerState.Paused && playback.Duration == TimeSpan.FromSeconds(16), "DVD title of 16 s");
        }

        public override void Dispose()
        {
            // PttMediaPlayback.BeginDispose ends its loop with Dispatcher.BeginInvokeShutdown, which Mono does not
            // implement: release the resources and leave the loop here instead (Mono runs one loop at a time).
            if (loop != null)
            {
                // Queued on the playback loop so that the resources are released on the thread
                // that owns the session.
                loop.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    session.ReleaseAllPlaybackResources();
                    // Ends every frame of the loop, so Run returns and the playback thread
                    // finishes.
                    Dispatcher.ExitAllFrames();
                }));
                // A bounded wait; the thread is a background thread, so one that hangs does not
                // keep the test process alive.
                thread.Join(5000);
            }

            // Runs after the session is released because it deletes the folder that holds the
            // media file.
            base.Dispose();
        }

        private MediaPlayerSetupEventArgs Movie()
        {
            var path = Path.Combine(Folder, "movie.mp4");
            // Created once per test folder; later calls in the same test reuse the file.
            if (!File.Exists(path))
            {
                using (var file = File.Create(path))
                {
                    // SetLength extends the empty file to MovieBytes without writing any content.
                    file.SetLength(MovieBytes);
                }
            }

            return new MediaPlayerSetupEventArgs
            {
                Source = new Uri(path),
                SourceType = FileSource,
                TargetType = RenderingTargetType.WinHandle,
                RenderingMode = "NMPC.RenderingMode.StretchAuto..{CAF8B9D2-CED1-4889-83E0-F5E9F608D171}",
                Volume = 1
            };
        }

        private PttMediaPlayback Start(MediaPlayerSetupEventArgs args)
        {
            PttMediaPlayback playback = null;
            Dispatcher dispatcher = null;
            Exception error = null;
            var ready = new ManualResetEventSlim();
            // The session and its Dispatcher are created on this thread, so the loop that Run
            // drives belongs to it.
            var playbackThread = new Thread(() =>
            {
                try
                {
                    // Reading CurrentDispatcher creates the Dispatcher for this thread; it is
                    // captured for Dispose.
                    dispatcher = Dispatcher.CurrentDispatcher;
                    playback = new PttMediaPlayback();
                    playback.Setup(args);
                }
                catch (Exception ex)
                {
                    error = ex;
                }

                // Signalled whether or not Setup threw, so the test thread is released as soon as
                // setup ends either way.
                ready.Set();
                if (error == null)
                {
                    // Blocks this thread in the Dispatcher loop until Dispose exits its frames.
                    playback.Run();
                }
            }) { IsBackground = true };
            playbackThread.Start();
            Assert.True(ready.Wait(5000), "setup ends");
            if (error != null)
            {
                // Rethrows with the original exception type and stack trace, so Assert.Throws sees
                // exactly what Setup threw.
                ExceptionDispatchInfo.Capture(error).Throw();
            }

            // Stored only after a successful setup, so Dispose has nothing to shut down when Setup
            // failed.
            thread = playbackThread;
            loop = dispatcher;
            return session = playback;
        }

        private void WaitUntil(Func<bool> condition, string what)
        {
            var clock = Stopwatch.StartNew();
            // Polls every 20 ms for up to 5 s.
            while (!condition() && clock.Elapsed < TimeSpan.FromSeconds(5))
            {
                Thread.Sleep(20);
            }

            // Checks once more after the loop, so a condition met right at the deadline still
            // passes; the message carries the current state and position.
            Assert.True(condition(), what + " (" + session.State + " at " + session.Position + ")");
        }
    }
}
