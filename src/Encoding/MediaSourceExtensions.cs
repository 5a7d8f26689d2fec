/*
 * Extension methods over a media source tree and its items, each walking Descendants() to filter
 * streams by type, format or Enabled state. The license checks share GetSourceCodecLimitations,
 * which gathers the distinct limitation IDs of video and then audio streams. IsAllowedByLicense
 * only reads those IDs, while ConsumeActivateLimitations may change license counters through
 * LicenseHelper. The other members count or renumber streams, copy profile audio settings into
 * streams, and write a per-title summary through a callback supplied by the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.CommonContracts.Encoding;
using Ellemex.Recode.Helper;
using Ellemex.Framework.SmmContracts;
using Ellemex.Framework.SmmBasics;
using Ellemex.License;
using Ellemex.Recode.Core;
using Ellemex.Recode.Core.Adaptables;
using Ellemex.Recode;
using Ellemex.Recode.JobManager;

namespace Ellemex.Recode.Encoding
{
    public static class MediaSourceExtensions
    {
        /// <summary>
        /// Disabled streams are included unless selectedItemsOnly is set, and NMLI_UNKNOWN is
        /// dropped. Distinct returns each ID once, so three AC3 streams yield one entry, and the
        /// lazy query walks the tree again on every enumeration.
        /// </summary>
        private static IEnumerable<LicenseLimitationId> GetSourceCodecLimitations(IMediaSource mediaSource, bool selectedItemsOnly)
        {
            var audioCodecs = mediaSource.Descendants().OfType<IAudioStream>().Where(a => (!selectedItemsOnly || a.Enabled) && a.LicenseLimitation != LicenseLimitationId.NMLI_UNKNOWN).Select(a => a.LicenseLimitation);
            var videoCodecs = mediaSource.Descendants().OfType<IVideoStream>().Where(a => (!selectedItemsOnly || a.Enabled) && a.LicenseLimitation != LicenseLimitationId.NMLI_UNKNOWN).Select(a => a.LicenseLimitation);
            return videoCodecs.Concat(audioCodecs).Distinct();
        }

        public static bool HasAC3AudioCodec( this IMediaSource mediaSource)
        {
            // True when at least one audio stream anywhere under the source, enabled or not, has
            // AC3 format.
            return mediaSource.Descendants().OfType<IAudioStream>().Where(a => a.Format == AudioEncoding.AC3).Select(a => a.Format).Count() > 0;
        }

        public static bool HasOtherAudioCodecExceptHDAudio(this IMediaSource mediaSource)
        {
            // True when any audio stream has a format other than NAL_AUDIO; a source with no audio
            // streams gives false.
            return mediaSource.Descendants().OfType<IAudioStream>().Where(a => a.Format != AudioEncoding.NAL_AUDIO).Select(a => a.Format).Count() > 0;
        }

        public static bool HasOtherAudioCodecExceptUNKNOWNAudio(this IMediaSource mediaSource)
        {
            return mediaSource.Descendants().OfType<IAudioStream>().Where(a => a.Format != AudioEncoding.AUDIO_CODEC_UNKNOWN).Select(a => a.Format).Count() > 0;
        }

        /// <summary>
        /// Disabled streams count too, and the first ID that EncoderLicenseHandling reports as
        /// anything but NO_LIMITATION fails the check. A source with no known codec IDs passes.
        /// </summary>
        public static bool IsAllowedByLicense(this IMediaSource mediaSource)
        {
            var codecs = GetSourceCodecLimitations(mediaSource, false);
            foreach (var codec in codecs)
            {
                if(codec != LicenseLimitationId.NMLI_UNKNOWN)
                {
                    var limitation = EncoderLicenseHandling.CheckLimitationID(codec, true);
                    if (limitation != RecodeLimitationState.NO_LIMITATION)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public static bool ConsumeActivateLimitations(this IMediaSource mediaSource)
        {
            bool consumed = false;
            var codecs = GetSourceCodecLimitations(mediaSource, false);
            foreach (var codec in codecs)
            {
                if (codec != LicenseLimitationId.NMLI_UNKNOWN)
                {
                    // GetLimitation is called with 1 only when the call with 2 returns 0 and the
                    // call with 34 returns a positive value. The method returns true if this
                    // happened for at least one ID.
                    int lhRemaining = LicenseHelper.GetLimitation(codec, 2);
                    if (lhRemaining == 0 && LicenseHelper.GetLimitation(codec, 34) > 0)
                    {
                        LicenseHelper.GetLimitation(codec, 1);
                        consumed = true;
                    }
                }
            }
            return consumed;
        }

        public static void ReindexStreams(this IEnumerable<IItem> items)
        {
            // Audio streams are numbered from 0 in order of Language, then Format, so the streams
            // of one language end up next to each other.
            var sortedAudioStreams = items.Where(a => a is IAudioStream).OrderBy(a => (a as IAudioStream).Language).ThenBy(a => (a as IAudioStream).Format).ToArray();
            int index = 0;
            foreach (IItem item in sortedAudioStreams)
            {
                item.Index = index++;
            }
            // Grouping keeps the sorted order, so two streams both named English become English
            // (1) and English (2) in index order. Name is changed in place, so every call appends
            // a further suffix.
            var audioGroupes = sortedAudioStreams.GroupBy(a => a.Name).Where(g => g.Count() > 1);
            foreach (var groupFiltered in audioGroupes)
            { //same language but differnt format
                int i = 1;
                foreach (var item in groupFiltered)
                {
                    item.Name += string.Format(" ({0})", i++);
                }
            }


            // Subtitles get their own numbering from 0, ordered by Name and separate from the
            // audio indexes.
            var sortedSubtitles = items.Where(a => a is ISubtitleStream).OrderBy(a => a.Name).ToArray();
            index = 0;
            foreach (IItem item in sortedSubtitles)
            {
                item.Index = index++;
            }
        }


        public static IEnumerable<PttItem> MediaTitles(this IMediaSource mediaSource, bool onlySelected = false)
        {
            // Stream containers are kept and DVD menus are left out; the as-cast yields null for
            // any match that is not a PttItem.
            return mediaSource.Descendants().Where(a => (!onlySelected || a.Enabled) && a is IStreamContainer && !(a is IDvdMenu)).Select(a => a as PttItem);
        }

        public static int SelectedAudioTracks( this PttItem mediaItem)
        {
            // Uses the same format exclusion as PttDvdStreamContainer.AudioStreams, but also
            // requires Enabled and looks at every descendant of the title.
            return mediaItem.Descendants().Where(a => a is IAudioStream && a.Enabled && ((IAudioStream)a).Format != AudioEncoding.NAL_AUDIO && ((IAudioStream)a).Format != AudioEncoding.AUDIO_CODEC_UNKNOWN).Count();
        }

        public static int SelectedSubtitles(this PttItem mediaItem)
        {
            return mediaItem.Descendants().Where(a => a is ISubtitleStream && a.Enabled).Count();
        }

        public static bool HasSquarePixels( this IVideoStream videoStream)
        {
            // Width divided by height is compared with AspectRatio to within 0.01. For 1920x1080
            // that gives 1.7778, which matches 16:9, while 720x576 gives 1.25 and fails. A zero
            // height gives infinity or NaN, so the result is false and no exception is thrown.
            return Math.Abs((double)videoStream.VideoResolution.Horizontal / (double)videoStream.VideoResolution.Vertical - videoStream.AspectRatio) < 0.01;
        }


        public static void SetDefaultAudioAttributes(this IMediaSource mediaSource, RecodeBaseProfile baseProfile, bool forceUpdate)
        {
            // Does nothing without a source or a profile, or when the profile's video format is
            // None.
            if (mediaSource != null && baseProfile != null && baseProfile.VideoFormatID.ID != VideoEncoding.None)
            {
                var audioStreamWithProfiles = mediaSource.Descendants().OfType<IAudioStreamWithProfile>().Select(a => a as IAudioStreamWithProfile).ToArray();
                foreach (var audioStream in audioStreamWithProfiles)
                {
                    // Without forceUpdate, only streams whose audio format is still
                    // AUDIO_CODEC_UNKNOWN take the profile's audio settings, so choices already
                    // made are kept.
                    if (forceUpdate || audioStream.AudioAttributes.AudioFormatID.ID == AudioEncoding.AUDIO_CODEC_UNKNOWN)
                    {
                        audioStream.AudioAttributes.CopyFrom(baseProfile.Audio);
                    }
                }
            }
        }

        public static void LogTitleSelection(this IMediaSource mediaSource, Action<string> action)
        {
            if (mediaSource == null || action == null)
            {
                return;
            }

            foreach (var row in mediaSource.MediaTitles(onlySelected: true))
            {
                action(string.Format("{0} - Type: {1}, UId: {2}", row.Name, row.GetType().ToString(), row.UniqueId));
                NMTTranscoderLib.INMTranscoderOptions options = row.PttConfigurator.GetItemOptions();
                // Children are listed only for titles whose configurator returns options.
                if (options != null)
                {
                    // An exception while reading options skips only the crop and range line; the
                    // children are still logged.
                    try
                    {
                        // Crop and range keep their default and zero values when the options do
                        // not support them.
                        CropRect cropping = new Ellemex.Recode.CommonContracts.CropRect();

                        if (OptionsHelper.IsOptionSupported(options, "NMT.Option.Crop..{7CC64DC8-AA47-4825-9231-72CAD6B82E2A}"))
                        {
                            OptionsHelper.GetCrop(options, ref cropping);
                        }

                        long rangeStart = 0;
                        long rangeEnd = 0;
                        if (OptionsHelper.IsOptionSupported(options, "NMT.Option.Range..{90A21290-3F23-4786-A246-3D4C8E64AB30}"))
                        {
                            OptionsHelper.GetRange(options, ref rangeStart, ref rangeEnd);
                        }
                        // The COM reference is released once both values have been read, before
                        // the line is logged.
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(options);
                        action(string.Format("  Crop: [{0},{1},{2},{3}], Range: [{4},{5}], Rotate: {6}", cropping.Left, cropping.Top, cropping.Right, cropping.Bottom, rangeStart, rangeEnd, row.Rotate));
                    }
                    catch
                    {
                    }

                    // Only direct, enabled children are listed, each as UniqueId: type name, then
                    // Index, then name.
                    foreach (var item in row.Children)
                    {
                        if(item.Enabled)
                        {
                            action(string.Format("  {2}: {1},\tIndex: {3}\t- {0}", item.Name, item.GetType().Name, item.UniqueId, item.Index));
                        }
                    }
                }
            }
        }
    }
}
