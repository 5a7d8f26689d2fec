/*
 * Builds a preview NeTimeline from a list of jobs, with one video track in the requested format
 * and one non-mixable audio track in a 48 kHz stereo group. Jobs are laid end to end. For each
 * MediaContentJobVM, AddMediaSource reads the file's stream metadata, adds the first video stream
 * with crop, rotation and a fit-to-screen scale, and adds the first audio stream. It then advances
 * a shared offset by the longest clip it added. The scale comes from GetFitToScreenScale, which
 * uses VMDHelper's overscan table for real display ratios and hands one overscan case to
 * CalcScaleAndFitValues.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;

using NEE;

using Ellemex.Framework.SmmBasics;
using Ellemex.Framework.SmmContracts;

using Ellemex.Recode.Encoding;
using Ellemex.Recode.CommonContracts;

using Ellemex.Recode.JobManager.Common;
using Ellemex.Recode.ViewModels;
using Ellemex.Recode.Encoding.APIEncoding;

namespace Ellemex.Recode.Helper.JobProcessing
{
    /// <summary>
    /// A helper class to create simple <see cref="NeTimeline"/>
    /// </summary>
    public class NVTimelineHelper
    {
        /// <summary>
        /// Creates a new timeline based on a job enumeration
        /// </summary>
        /// <param name="jobs">Jobs to be added to the timeline for previewing</param>
        /// <param name="format">Output format</param>
        /// <returns>New NvTimeline instance</returns>
        public static NEE.NeTimeline Create(IEnumerable<JobVMBase> jobs, TimelineVideoFormat format)
        {
            // A null list throws ArgumentNullException here; an empty list passes this check and
            // throws ArgumentException in CreateCore.
            if (jobs == null)
            {
                throw new ArgumentNullException("jobs");
            }
            Trace.TraceInformation("#### CreateCore: " + System.DateTime.Now.ToLongTimeString());
            NeTimeline tl = CreateCore(jobs, format);
            Trace.TraceInformation("#### ret timeline: " + System.DateTime.Now.ToLongTimeString());
            return tl;
        }

        /// <summary>
        /// Checks 4:3, then 16:9, then 2.00, each with AreClose. Anything else is
        /// TLAspectRatio_Other, for which VMDHelper finds no overscan and measures the ratio from
        /// pixel counts.
        /// </summary>
        private static NEE.TLAspectRatio ToAspectRatio ( double sourceAspectRatio )
        {
            if (MovieProjectHelper.AreClose(sourceAspectRatio, MovieProjectHelper.AspectRatio4x3))
                return NEE.TLAspectRatio.TLAspectRatio_4x3;

            if (MovieProjectHelper.AreClose(sourceAspectRatio, MovieProjectHelper.AspectRatio16x9))
                return NEE.TLAspectRatio.TLAspectRatio_16x9;

            if (MovieProjectHelper.AreClose(sourceAspectRatio, 2.00))
                return NEE.TLAspectRatio.TLAspectRatio_2_00;


            return NEE.TLAspectRatio.TLAspectRatio_Other;
        }

        /// <summary>
        /// True only when the canvas has overscan, the clip's pixel ratio is close to the canvas's
        /// nominal ratio but not to its real display ratio, and rotation % 2π is zero. A rotation
        /// value of 0 passes; 90 does not.
        /// </summary>
        private static Boolean CheckSetValueForOverScan(double dTimelineDAR, double dClipDAR, double rotation, Boolean hasOverscanTimeline, double movieAspectRatio)
        {
            // there are only two aspect ratios that we support for overscan 4:3 and 16:9
            if ( hasOverscanTimeline && 
                // we always want to stick to our canvases aspect ratio in case of a crop 
                MovieProjectHelper.AreClose(dClipDAR, movieAspectRatio ) && ! MovieProjectHelper.AreClose(dClipDAR, dTimelineDAR) && 
                rotation % (2*Math.PI) == 0)
                return true;

            return false;
        }

        /// <summary>
        /// Returns a scale in percent that fits the rotated clip into the canvas. The overscan case
        /// accepted by CheckSetValueForOverScan goes to CalcScaleAndFitValues instead. Otherwise
        /// the clip ratio stays width/height only when neither side has overscan and the canvas's
        /// nominal ratio is close to the source ratio; in every other case it comes from the
        /// overscan table.
        /// </summary>
        private static double GetFitToScreenScale(Size  sourceResolution, Size movieResolution, double sourceAspectRatio, NEE.TLAspectRatio movieAspectRatio, double rotationValue)
        {
            double result;

            double realTimelineDAR = VMDHelper.GetRealDisplayAspectRatio(movieResolution, movieAspectRatio);

            double dClipDAR = sourceResolution.Width / sourceResolution.Height;

            Boolean bHasSourceOverScan = VMDHelper.HasOverScan(sourceResolution, ToAspectRatio(sourceAspectRatio));
            Boolean bHasTimelineOverScan = VMDHelper.HasOverScan(movieResolution, movieAspectRatio);
            // Any canvas ratio other than 16:9, including 2.00 and Other, is treated here as
            // nominal 4:3.
            double dTimelineAR = movieAspectRatio == NEE.TLAspectRatio.TLAspectRatio_16x9 ? MovieProjectHelper.AspectRatio16x9 : MovieProjectHelper.AspectRatio4x3;

            if (CheckSetValueForOverScan(realTimelineDAR, dClipDAR, rotationValue, bHasTimelineOverScan, dTimelineAR))
                return CalcScaleAndFitValues(sourceResolution, movieResolution, sourceAspectRatio, movieAspectRatio, rotationValue);

            // use clip display aspect ratio
            Boolean bUseDdsDisplayAspectRatio = false;

            if (bHasSourceOverScan == false && MovieProjectHelper.AreClose(dTimelineAR, sourceAspectRatio) && bHasTimelineOverScan == false)
                bUseDdsDisplayAspectRatio = true;

            if (!bUseDdsDisplayAspectRatio)
                dClipDAR = VMDHelper.GetRealDisplayAspectRatio(sourceResolution, ToAspectRatio(sourceAspectRatio));

            // size of the clip in the canvas
            double stretchedSourceSize = sourceResolution.Width;
            double stretchedSourceSizeVertical = sourceResolution.Width / dClipDAR;

            double angleRad = rotationValue * Math.PI / 180.0;
            // Bounding box of the clip rotated by angleRad, using its display height
            // Width/dClipDAR. At 90 degrees width and height swap; at 45 degrees both become about
            // 0.707·(W + W/dClipDAR).
            double rotatedSourceSizeWidth = Math.Abs(Math.Cos(angleRad)) * sourceResolution.Width + Math.Abs(Math.Sin(angleRad)) * sourceResolution.Width / dClipDAR;
            double rotatedSourceSizeHeight = Math.Abs(Math.Sin(angleRad)) * sourceResolution.Width + Math.Abs(Math.Cos(angleRad)) * sourceResolution.Width / dClipDAR;
            //calc ratio
            double rotatedSourceRatio = rotatedSourceSizeWidth / rotatedSourceSizeHeight;

            // canvas size and display aspect ratio
            double timelineAspectRatio = movieResolution.Width;
            double timelineDisplayAspectRatioHeight = movieResolution.Width / realTimelineDAR;

            // determine the scale factor
            double scaleFactor;
            // Fits by canvas height when the rotated clip is no wider in ratio than the canvas,
            // else by width. Example: a 1920-wide clip with ratio 16/9 on a 1280-wide canvas with
            // real DAR 16/9, unrotated, gives scaleFactor = 720/1080 ≈ 0.667.
            if (rotatedSourceRatio <= realTimelineDAR)
            {
                scaleFactor = timelineDisplayAspectRatioHeight / rotatedSourceSizeHeight;
            }
            else
            {
                scaleFactor = timelineAspectRatio / rotatedSourceSizeWidth;
            }

            // The result is measured against canvas width, corrected by realTimelineDAR/dClipDAR
            // for narrower clips. Continuing the example, the ratios are equal, so
            // 0.667·1920/1280·100 = 100. A 640x480 clip at 4/3 on the same canvas gives
            // scaleFactor 720/480 = 1.5, and 1.5·640·(16/9)/(1280·4/3)·100 = 100 as well.
            if (dClipDAR < realTimelineDAR)
            {                
                result = (scaleFactor * sourceResolution.Width * realTimelineDAR / (movieResolution.Width * dClipDAR)) * 100;
            }
            else
            {
                result = (scaleFactor * sourceResolution.Width / movieResolution.Width) * 100;
            }
                                 
            return result;
        }

        /// <summary>
        /// Overscan variant: instead of rotating the clip, it rotates the canvas's display
        /// rectangle and fits the clip's display ratio into it. It applies the same final
        /// percentage correction as GetFitToScreenScale. The clip ratio falls back to the
        /// table-based real ratio under the same condition used there.
        /// </summary>
        private static double CalcScaleAndFitValues(Size sourceResolution, Size movieResolution, double sourceAspectRatio, NEE.TLAspectRatio movieAspectRatio, double rotationValue)
        {
            double result;

            // canvas size the clip gets scaled to
            double realTimelineDAR = VMDHelper.GetRealDisplayAspectRatio(movieResolution, movieAspectRatio);
            // default clip display aspect ratio
            double dOriginalClipDAR = sourceResolution.Width / sourceResolution.Height;

            Boolean bHasSourceOverScan = VMDHelper.HasOverScan(sourceResolution, ToAspectRatio(sourceAspectRatio));
            Boolean bHasTimelineOverScan = VMDHelper.HasOverScan(movieResolution, movieAspectRatio);
            double dTimelineAR = movieAspectRatio == NEE.TLAspectRatio.TLAspectRatio_16x9 ? MovieProjectHelper.AspectRatio16x9 : MovieProjectHelper.AspectRatio4x3;

            // use clip display aspect ratio
            Boolean bUseDdsDisplayAspectRatio = false;

            if (bHasSourceOverScan == false && MovieProjectHelper.AreClose(dTimelineAR, sourceAspectRatio) && bHasTimelineOverScan == false)
                bUseDdsDisplayAspectRatio = true;

            if (!bUseDdsDisplayAspectRatio)
            {
                NEE.TLAspectRatio dar = ToAspectRatio(sourceAspectRatio);

                // get parsed dar from DDS
                dOriginalClipDAR = VMDHelper.GetRealDisplayAspectRatio(sourceResolution, dar);
            }

            // calc the rotated size of the canvas
            double canvasWidth = movieResolution.Width;
            // The canvas display height is its width divided by the real DAR; the rotated box is
            // then computed like the clip's box in GetFitToScreenScale.
            double canvasHeight = movieResolution.Width / realTimelineDAR;

            double angleRad = rotationValue * Math.PI / 180.0;
            double rotatedCanvasWidth = Math.Abs(Math.Cos(angleRad)) * movieResolution.Width + Math.Abs(Math.Sin(angleRad)) * movieResolution.Width / realTimelineDAR;
            double rotatedCanvasHeight = Math.Abs(Math.Sin(angleRad)) * movieResolution.Width + Math.Abs(Math.Cos(angleRad)) * movieResolution.Width / realTimelineDAR;
            double rotatedCanvasRatio = rotatedCanvasWidth / rotatedCanvasHeight;

            // size of the clip in the canvas
            double stretchedSourceSize = sourceResolution.Width;
            double stretchedSourceSizeVertical = sourceResolution.Width / dOriginalClipDAR;

            // determine the scale factor
            double scaleFactor;
            // If the rotated canvas ratio is below the clip's, the clip width becomes the rotated
            // canvas height × clip ratio; otherwise it becomes the rotated canvas width.
            if (rotatedCanvasRatio < dOriginalClipDAR)
            {
                scaleFactor = rotatedCanvasHeight * dOriginalClipDAR / sourceResolution.Width;
            }
            else
            {
                scaleFactor = rotatedCanvasWidth / sourceResolution.Width;
            }

            if (dOriginalClipDAR < realTimelineDAR)
            {
                result = (scaleFactor * sourceResolution.Width * realTimelineDAR / (movieResolution.Width * dOriginalClipDAR)) * 100;                
            }
            else
            {
                result = (scaleFactor * sourceResolution.Width / movieResolution.Width)*100;

            }
            return result;
        }

        /// <summary>
        /// Returns false only for a null job and true otherwise, even when no metadata is found; in
        /// that case nothing is added and offset is unchanged. Trim, rotation and crop come from
        /// the descendant whose UniqueId is RootTitleName + "0". Without that descendant the clip
        /// starts at 0, has no trim end and is not rotated.
        /// </summary>
        private static bool AddMediaSource(
            MediaContentJobVM videoJob,
            INeTimelineTrack videoTrack, NeTimelineTrack primaryAudio, 
            ref TimeSpan offset, 
            bool needMoreThumnbails, TimelineVideoFormat format, TargetReference target = null)
        {
            if (videoJob == null)
                return false;

            var meta = MetadataHelper.GetFileMetaData(videoJob.Job.MediaSourcePath, TimelineHelpers.PropertyKeys);
            if (meta == null)
                return true;

            var set = videoJob.MediaSource.Descendants().ToArray();
            var mediaItem = set.
                Where(a => (a.UniqueId == PttFileMediaSource.RootTitleName + "0" && a is IMediaItem)).
                Select(a => a as IMediaItem).
                FirstOrDefault() as IMediaItem;
            TimeSpan tsMediaStart = mediaItem == null ? TimeSpan.FromSeconds(0) : mediaItem.Trim.Start;
            // new TimeSpan(-1), one tick below zero, marks the absence of a trim end; it is tested
            // later to fall back to the longest stream duration.
            TimeSpan tsMediaStop = mediaItem == null ? new TimeSpan(-1) : mediaItem.Trim.End;
            int angle = mediaItem == null ? 0 : mediaItem.Rotate;

            // Descendants named "Stream<n>", in Index order; the number after the prefix is the
            // metadata stream index.
            var connected = from it in set
                            where it.UniqueId.StartsWith("Stream")
                            orderby it.Index
                            select it;

            TimeSpan tsMaxDuration = new TimeSpan(0);

            bool isStopSet = false;
            bool isRotated = false;
            bool hasAudio = false;
            List<int> streamIndex = new List<int>();
            long lPlayLength = 0;
            //first read the longest play length in all streams as long as stream 0 which may also be
            //the only stream may have no duration
            foreach (var item in connected)
            {
                int index;
                // Entries whose suffix is not a number, whose index is at or beyond
                // meta.StreamCount, or that have no stream metadata are skipped and never reach
                // the second loop.
                if (Int32.TryParse(item.UniqueId.Substring("Stream".Length), out index) && index < meta.StreamCount)
                {
                    var streamMeta = meta.GetStreamMetadata(index);
                    if (streamMeta != null)
                    {
                        // Durations in seconds become whole milliseconds, rounded up, so 12.3456 s
                        // gives 12346 ms. The maximum over the kept streams is the clip end when
                        // there is no trim end.
                        lPlayLength = Math.Max(lPlayLength, (long)Math.Ceiling(1000 * streamMeta.GetDoubleValue(PredefinedPropertyKey.DurationInSeconds)));
                        streamIndex.Add(index);
                    }
                }
            }

            //now walk through the remaining streams(normally audio or subtitle)
            //and add them to the timeline
            foreach (int index in streamIndex)
            {
                var streamMeta = meta.GetStreamMetadata(index);

                // Every stream gets the same media range, from trim start to trim end or
                // lPlayLength, placed at offset. Trim 5–20 s at offset 60 s gives media 5–20 s and
                // timeline 60–75 s.
                TimeSpan tsClipStop = tsMediaStop != new TimeSpan(-1) ? tsMediaStop : TimeSpan.FromMilliseconds(lPlayLength);
                TimeSpan tsClipLength = tsClipStop - tsMediaStart;
                var mediaTime = NeeHelpers.ToReferenceTimeSpan(tsMediaStart, tsClipStop);
                var timelineTime = NeeHelpers.ToReferenceTimeSpan(offset, offset + tsClipLength);

                var mediaType = streamMeta.GetStringValue(PredefinedPropertyKey.MediaStreamType);

                switch (mediaType)
                {
                    case "VIDEO":
                        // isRotated is set after the first VIDEO stream, so only that stream
                        // reaches the video track; later video streams still count toward
                        // tsMaxDuration.
                        if (!isRotated)
                        {
                            CropRectD crop = null;
                            var dim = streamMeta.GetDimension(PropertyKeyFactory.Create(PredefinedPropertyKey.Dimension));

                            //cropping is only allowed for single item scenaries
                            if (mediaItem != null && mediaItem.Crop != null && !mediaItem.Crop.IsEmpty)
                            {
                                try
                                {
                                    // Crop pixels become fractions of the stream dimension: 96 px
                                    // of left crop on a 1920-wide stream gives 0.05, which
                                    // AddEffectCrop stores as 5. A zero width or height leaves
                                    // crop null, and any exception in this step is ignored.
                                    if (dim.Height != 0 && dim.Width != 0)
                                    {
                                        crop = new CropRectD
                                        {
                                            Left = mediaItem.Crop.Left / (double)dim.Width,
                                            Top = mediaItem.Crop.Top / (double)dim.Height,
                                            Right = mediaItem.Crop.Right / (double)dim.Width,
                                            Bottom = mediaItem.Crop.Bottom / (double)dim.Height
                                        };
                                    }
                                }
                                catch (Exception)
                                { }
                            }

                            // The video source uses stream index 0, and the returned source
                            // receives the effects below.
                            var vSource = videoTrack.AddSource(0, videoJob.Job.MediaSourcePath, mediaTime, timelineTime, needMoreThumnbails);
                            // The stream's display aspect ratio serves as the source ratio for the
                            // fit-to-screen scale.
                            var sar = streamMeta.GetDouble(PropertyKeyFactory.Create(PredefinedPropertyKey.DisplayAspectRatio));
                            var scaleFactor = GetFitToScreenScale(new Size(dim.Width, dim.Height), format.Resolution, sar, format.AspectRatio, angle);

                            if (crop != null)
                            {
                                // Crop is added only when at least one edge is non-zero. The
                                // rotate effect is added in every case, even for angle 0, because
                                // it also carries the scale.
                                if (crop.Left != 0 || crop.Right != 0 || crop.Top != 0 || crop.Bottom != 0)
                                    vSource.AddEffectCrop(timelineTime, crop);
                            }
                            vSource.AddEffectRotate(timelineTime, angle, scaleFactor);
                        }
                        isRotated = true;
                        break;

                    // Audio is added to primaryAudio with stream index 1, whatever the metadata
                    // index was.
                    case "AUDIO":
                        //to avoid "multilanguage" audio problems we always use the first audio stream only
                        if (!hasAudio)
                        {
                            ((INeTimelineTrack)primaryAudio).AddSource(1, videoJob.Job.MediaSourcePath, mediaTime, timelineTime, false);
                        }
                        hasAudio = true;                       
                        break;

                    // Other stream types skip the duration update through continue.
                    default:
                        continue;
                }
                if (tsClipLength > tsMaxDuration)
                {
                    tsMaxDuration = tsClipLength;
                }
            }

            // The next job starts where the longest added clip ends; if no stream was added, the
            // offset stays where it was.
            offset += tsMaxDuration;
            return true;
        }

        /// <summary>
        /// Non-media jobs are skipped without moving the offset. A timeline whose jobs contain no
        /// MediaContentJobVM is still returned, with empty tracks.
        /// </summary>
        private static NeTimeline CreateCore(IEnumerable<JobVMBase> jobs, TimelineVideoFormat format)
        {
            if (jobs == null || jobs.Count() <= 0)
            {
                throw new ArgumentException("jobs was empty or null");
            }
            NeTimeline tl = new NeTimelineClass();
            INeTimelineTrack video = tl.AppendNewVideoTrack(format);

            NeTimelineGroup audioGroup = tl.AddNewAudioGroup();
            // The audio track is not mixable and is appended to the 48 kHz stereo group before any
            // sources are added to it.
            NeTimelineTrack audio = new NeTimelineTrackClass() { IsMixable = false };
            audioGroup.AppendAudioTrack(audio);
            
            //make timeline
            if (jobs != null)
            {
                var currentStart = TimeSpan.Zero;
                // The counter starts at 4 and drops for each media job, so only the first four
                // media jobs get needMore true.
                uint thumbnailCount = 4;
                foreach (var job in jobs)
                {
                    var title = job as MediaContentJobVM;

                    if (title != null)
                    {
                        bool needMore = thumbnailCount != 0;
                        if (needMore)
                            thumbnailCount--;

                        AddMediaSource(
                            title, 
                            video, audio,
                            ref currentStart, 
                            needMore, format, null);
                    }
                }
            }

            return tl;
        }
    }
}
