// Aspect ratio helpers of the timeline code, the video format a timeline is made in, and the export of
// jobs as a movie project (a timeline of their sources stored as XML) for the editing application.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ellemex.Framework.SmmContracts;
using Ellemex.Recode.ViewModels;

namespace Ellemex.Recode.Helper.JobProcessing
{
    /// <summary>
    /// Holds the aspect ratio constants and the tolerance test that the timeline code matches
    /// ratios with. Export writes the given jobs to a movie project file, and CreateVideoFormat
    /// works out the video format of that timeline. The format comes from a target when one is
    /// given, otherwise from the first usable video stream, and otherwise from fixed defaults. It
    /// ends as a frame size, a frame duration in 100 ns ticks and one of four aspect ratio kinds.
    /// </summary>
    public static class MovieProjectHelper
    {
        public const double AspectRatio4x3 = 4.0 / 3.0;
        public const double AspectRatio16x9 = 16.0 / 9.0;

        /// <summary>
        /// An absolute difference, so 1.78 against 16/9 (1.7778) differs by about 0.002 and
        /// matches, while 1.85 does not.
        /// </summary>
        private const double AspectRatioTolerance = 0.01;

        public static bool AreClose(double value1, double value2)
        {
            return Math.Abs(value1 - value2) < AspectRatioTolerance;
        }

        public static MovieProject Export(IEnumerable<JobVMBase> jobs)
        {
            // Only media content jobs go into the timeline; any other job type is dropped. With no
            // target, the format comes from these jobs.
            var videoJobs = jobs.OfType<MediaContentJobVM>().ToList();
            var timeline = NVTimelineHelper.Create(videoJobs, CreateVideoFormat(videoJobs, null));
            // A fresh GUID in the temp folder gives each export its own file name.
            string projectPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString().ToUpper() + ".movieproject.xml");
            timeline.StoreToXml(projectPath);
            return new MovieProject(projectPath);
        }

        /// <summary>
        /// The format of the target, or else that of the first video of the jobs (1920x1080, 25 fps, 16:9
        /// when there is none).
        /// </summary>
        internal static TimelineVideoFormat CreateVideoFormat(IEnumerable<MediaContentJobVM> jobs, TargetReference target)
        {
            int width = 1920, height = 1080;
            double frameRate = 25.0, aspectRatio = AspectRatio16x9;
            if (target != null)
            {
                width = target.Resolution.Horizontal;
                height = target.Resolution.Vertical;
                frameRate = target.FrameRate;
                aspectRatio = target.AspectRatio;
            }
            else
            {
                // This takes the first video stream of the jobs in order, across every job whose
                // source has a main title, so a job without video streams is passed over.
                var video = jobs.Where(j => j.MediaSource != null && j.MediaSource.MainTitle != null)
                    .SelectMany(j => j.MediaSource.MainTitle.VideoStreams).FirstOrDefault();
                // The stream's values are only used when both sides of its frame size are
                // positive; otherwise every default stays.
                if (video != null && video.VideoResolution != null && video.VideoResolution.Horizontal > 0 && video.VideoResolution.Vertical > 0)
                {
                    width = video.VideoResolution.Horizontal;
                    height = video.VideoResolution.Vertical;
                    frameRate = video.FrameRate > 0 ? video.FrameRate : frameRate;
                    // With no stored aspect ratio, the pixel ratio stands in: 720x576 gives 1.25,
                    // which maps to TLAspectRatio_Other below.
                    aspectRatio = video.AspectRatio > 0 ? video.AspectRatio : (double)width / height;
                }
            }

            // If the rate maps to no known duration, the fallback is a rounded 10^7 / rate: 12 fps
            // gives 833333 ticks.
            FrameDuration frameDuration = NeeHelpers.ToFrameDuration(frameRate);
            return new TimelineVideoFormat
            {
                Resolution = new System.Windows.Size(width, height),
                FrameDuration = frameDuration != FrameDuration.Invalid ? (int)frameDuration : (int)Math.Round(10000000 / frameRate),
                AspectRatio = AreClose(aspectRatio, AspectRatio4x3) ? NEE.TLAspectRatio.TLAspectRatio_4x3
                    : AreClose(aspectRatio, AspectRatio16x9) ? NEE.TLAspectRatio.TLAspectRatio_16x9
                    : AreClose(aspectRatio, 2.0) ? NEE.TLAspectRatio.TLAspectRatio_2_00 : NEE.TLAspectRatio.TLAspectRatio_Other,
            };
        }
    }
}
