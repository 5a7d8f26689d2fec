/*
 * Extension methods that build and adjust NEE timeline objects. They save a timeline to XML
 * through a COM parser, add sources to tracks, attach rotate/scale and crop effects to a source,
 * and set video or audio output formats on groups. Each effect helper creates a NeTimelineEffect
 * with a fixed GUID and walks every dynamic property set of its property config. It overwrites the
 * double properties whose NameID matches, then attaches the effect through INeEffectable. The
 * output-format setters read the group's TLOutputFormat, change its type and format, and assign it
 * back.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

using NEE;
using NFX;
using Ellemex.Framework.SmmContracts;
using Ellemex.Recode.ViewModels;

namespace Ellemex.Recode.Helper.JobProcessing
{    
    public static class NeeExtensions
    {
        /// <summary>
        /// The parser is released in finally, so the COM reference is freed even when
        /// Timeline2XMLFile throws. If construction itself fails, parser stays null, which the null
        /// check covers.
        /// </summary>
        public static void StoreToXml(this NeTimeline timeline, string path)
        {
            NeTLParser parser = null;

            try
            {
                parser = new NeTLParserClass();
                var parser2 = (INeTLParser)parser;

                parser2.Timeline2XMLFile(timeline, path);
            }
            finally
            {
                if (parser != null)
                    Marshal.ReleaseComObject(parser);
            }
        }

        /// <summary>
        /// Builds a NeTimelineSource whose MediaName is the local file path and whose media and
        /// timeline ranges are the given spans, then passes it to the overload below, which adds it
        /// to the track. The returned object is the added source, so callers can attach effects to
        /// it.
        /// </summary>
        internal static NeTimelineSource AddSource(
            this INeTimelineTrack timelineTrack, int streamIndex, string itemLocalPath, REFERENCE_TIME_SPAN mediaTime, REFERENCE_TIME_SPAN timelineTime, bool addThumbnail)
        {
            var mediaName = itemLocalPath;
            var source = new NeTimelineSource()
            {
                MediaName = mediaName,
                MediaTime = mediaTime,
                TimelineTime = timelineTime,
                StreamIndex = streamIndex
            };

            return AddSource(timelineTrack, streamIndex, source, addThumbnail);
        }

        /// <summary>
        /// The as-cast relies on the runtime object also implementing INeEffectable; it gives null
        /// otherwise, and the call then throws NullReferenceException.
        /// </summary>
        internal static void AddEffect(this INeTimelineSource source, NeTimelineEffect timelineEffect)
        {
            //No INeEffectable interface for INeTimelineSource!?
            (source as INeEffectable).AddEffect(timelineEffect);
        }

        /// <summary>
        /// Builds an effect with a fixed GUID and priority 1. The property with NameID 951 receives
        /// the rotate value, and those with NameID 953 and 954 both receive the scale rounded to
        /// two decimals.
        /// </summary>
        internal static void AddEffectRotate(this INeTimelineSource source, REFERENCE_TIME_SPAN timelineTime, int rotate, double scale)
        {
            INeEffectable effectSource = source as INeEffectable;

            NeTimelineEffect effect = new NeTimelineEffect();
            effect.GUID = Guid.Parse("52F11589-C16B-4465-A33A-930F55F9C8B4");
            effect.Priority = 1;
            effect.TimelineTime = timelineTime;

            // Any exception during the property walk, including a null from one of the as-casts,
            // is only traced. The effect is still added with whatever values were already set.
            try
            {
                IFXPropertyConfigEx pcX = effect.PropertyConfig as IFXPropertyConfigEx;
                // Visits every property of every set of every dynamic property manager; matching
                // is by NameID alone, so each matching property anywhere in the config is changed.
                for (uint nManager = 0; nManager < pcX.DynamicPropertyManagersCount; nManager++)
                {
                    IFXDynamicPropertyManager manager = pcX.GetDynamicPropertyManager(nManager);
                    uint count = manager.DynamicPropertySetCount;
                    for (uint nSet = 0; nSet < count; nSet++)
                    {
                        IFXDynamicPropertySet set = manager.GetDynamicPropertySet(nSet);
                        uint propCount = set.PropertyCount;
                        for (uint nProp = 0; nProp < propCount; nProp++)
                        {
                            IFXProperty property = set.GetProperty(nProp);
                            if (property.NameID == 951)
                            {
                                IFXPropertyDouble propDouble = property as IFXPropertyDouble;
                                propDouble.Value = rotate;
                                // The changed property is written back at the same index with
                                // SetProperty.
                                set.SetProperty(nProp, propDouble);
                            }
                            else if (property.NameID == 953 ||
                                     property.NameID == 954)
                            {
                                IFXPropertyDouble propDouble = property as IFXPropertyDouble;
                                // we need to round the zoom ratio due to the limitations of the xml based flow for
                                // the server side encoding because this adds additional precision issues 
                                // (we round to 100 instead of 10000 because we only use two decimals) 
                                int ratio = (int)Math.Round(scale * 100);
                                // Example: a scale of 87.456 gives Math.Round(8745.6) = 8746,
                                // stored as 87.46.
                                propDouble.Value = ratio/100.0;
                                set.SetProperty(nProp, propDouble);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
            // The effect is attached only after its properties are set, through the AddEffect
            // extension above.
            source.AddEffect(effect);
        }

        /// <summary>
        /// Same property walk as AddEffectRotate, but with another fixed GUID and priority 0. Crop
        /// edges arrive as fractions of the frame and are stored multiplied by 100, so a left crop
        /// of 0.05 becomes 5.
        /// </summary>
        internal static void AddEffectCrop(this INeTimelineSource source, REFERENCE_TIME_SPAN timelineTime, CropRectD crop)
        {
            INeEffectable effectSource = source as INeEffectable;

            NeTimelineEffect effect = new NeTimelineEffect();
            effect.GUID = Guid.Parse("5F07985D-F2B3-4f00-8F16-F1CABEBC72E2");
            effect.Priority = 0;
            effect.TimelineTime = timelineTime;
            
            try
            {
                IFXPropertyConfigEx pcX = effect.PropertyConfig as IFXPropertyConfigEx;

                for (uint nManager = 0; nManager < pcX.DynamicPropertyManagersCount; nManager++)
                {
                    IFXDynamicPropertyManager manager = pcX.GetDynamicPropertyManager(nManager);
                    uint count = manager.DynamicPropertySetCount;
                    for (uint nSet = 0; nSet < count; nSet++)
                    {
                        IFXDynamicPropertySet set = manager.GetDynamicPropertySet(nSet);
                        uint propCount = set.PropertyCount;

                        for (uint nProp = 0; nProp < propCount; nProp++)
                        {
                            IFXProperty property = set.GetProperty(nProp);
                            // NameIDs 916, 918, 976 and 977 receive Left, Right, Top and Bottom
                            // respectively; the checks are independent ifs, not else-ifs.
                            if (property.NameID == 916)
                            {
                                IFXPropertyDouble propDouble = property as IFXPropertyDouble;
                                propDouble.Value = crop.Left * 100;
                                set.SetProperty(nProp, propDouble);
                            }
                            if (property.NameID == 918)
                            {
                                IFXPropertyDouble propDouble = property as IFXPropertyDouble;
                                propDouble.Value = crop.Right * 100;
                                set.SetProperty(nProp, propDouble);
                            }
                            if (property.NameID == 976)
                            {
                                IFXPropertyDouble propDouble = property as IFXPropertyDouble;
                                propDouble.Value = crop.Top * 100;
                                set.SetProperty(nProp, propDouble);
                            }
                            if (property.NameID == 977)
                            {
                                IFXPropertyDouble propDouble = property as IFXPropertyDouble;
                                propDouble.Value = crop.Bottom * 100;
                                set.SetProperty(nProp, propDouble);
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
            source.AddEffect(effect);
        }

        /// <summary>
        /// StreamIndex is overwritten with the given index before the source is added, so this
        /// argument wins over any index already on the source.
        /// </summary>
        internal static NeTimelineSource AddSource(
            this INeTimelineTrack timelineTrack, int streamIndex, NeTimelineSource source, bool addThumbnail)
        {
            source.StreamIndex = streamIndex;
            timelineTrack.AddSource(source);

            return source;
        }

        /// <summary>
        /// Throws ArgumentNullException for a null group; otherwise it copies the current output
        /// format, switches it to video with the converted format, and assigns it back.
        /// </summary>
        public static void SetVideoOutputFormat(this INeTimelineGroup group, TimelineVideoFormat outputFormat)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }
            TLOutputFormat format = group.OutputFormat;
            format.Type = TLGroupType.TLGroupType_Video;
            format.VideoFormat = ToVideoFormat(outputFormat);
            group.OutputFormat = format;
        }

        /// <summary>
        /// Width, height and FrameDuration are truncated to int, the color space is always 32-bit
        /// RGB, and AspectRatio is copied as is; a 1920x1080 resolution gives Width 1920 and Height
        /// 1080.
        /// </summary>
        public static TLVideoFormat ToVideoFormat(this TimelineVideoFormat format)
        {
            if (format == null)
            {
                throw new ArgumentNullException("format");
            }
            return new TLVideoFormat()
            {
                Width = (int)format.Resolution.Width,
                Height = (int)format.Resolution.Height,
                FrameDuration = (int)format.FrameDuration,
                Color = TLColorSpace.TLColorSpace_RGB_32bpp,
                AspectRatio = format.AspectRatio
            };
        }

        /// <summary>
        /// The default audio format is set before the group joins the timeline; the group is
        /// returned so callers can append tracks to it.
        /// </summary>
        internal static NeTimelineGroup AddNewAudioGroup(this INeTimeline timeline)
        {
            NeTimelineGroup group = new NeTimelineGroup();

            SetAudioOutputFormat(group, DefaultAudioOutputFormat);
            timeline.AddGroup(group);

            return group;
        }

        /// <summary>
        /// Audio counterpart of SetVideoOutputFormat; reads and writes OutputFormat through the
        /// INeTimelineGroup interface on the concrete group.
        /// </summary>
        static void SetAudioOutputFormat(this NeTimelineGroup timelineGroup, TLAudioFormat format)
        {
            TLOutputFormat outputFormat = (timelineGroup as INeTimelineGroup).OutputFormat;
            outputFormat.Type = TLGroupType.TLGroupType_Audio;
            outputFormat.AudioFormat = format;

            (timelineGroup as INeTimelineGroup).OutputFormat = outputFormat;
        }

        /// <summary>
        /// A new value is built on each get: 48000 Hz, stereo, 16 bits per sample.
        /// </summary>
        static TLAudioFormat DefaultAudioOutputFormat
        {
            get
            {
                return new TLAudioFormat()
                {
                    SamplesPerSecond = 48000,//48000 Hz
                    Channels = TLAudioChannels.TLAudioChannels_Stereo,
                    BitsPerSample = 16
                };
            }
        }
    }
}
