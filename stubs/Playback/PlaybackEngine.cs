// Stand-in for the maker's playback engine (NMPlaybackComponentLib: the advanced media playback object); not the real
// library. It opens the source handed over, plays, pauses, stops and seeks, moves the position with the wall clock times
// the speed set, and selects the title and audio/subtitle streams asked for; it decodes and renders nothing.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using NMCoFoundationLib;
using IStream = System.Runtime.InteropServices.ComTypes.IStream;

namespace NMPlaybackComponentLib
{
    /// <summary>The state of one playback: content, transport, selection and settings.</summary>
    internal sealed class PlaybackCore
    {
        internal const long FrameTicks = TimeSpan.TicksPerSecond / 25;
        internal const double MinBackwards = -32, MaxBackwards = -2, MinForwards = 0.5, MaxForwards = 32;

        internal static readonly string[] RenderingModes =
        {
            "NMPC.RenderingMode.Stretch..{B571BEB6-EABD-49AD-B6FB-37236A312E1E}",
            "NMPC.RenderingMode.StretchNonlinear..{DC9A548B-DBF6-4303-9E63-722951A2DEE2}",
            "NMPC.RenderingMode.StretchFreeAr..{41BE1B72-984D-4082-96F8-B9E5FA0D336A}",
            "NMPC.RenderingMode.StretchAuto..{CAF8B9D2-CED1-4889-83E0-F5E9F608D171}",
            "NMPC.RenderingMode.Free..{D43F5B11-8F6F-4bd5-B67F-947594732211}",
            "NMPC.RenderingMode.SourceSize..{9687460E-5820-41DB-9251-28205B47D191}",
            "NMPC.RenderingMode.SourceSizeFlexible..{484970C7-9736-49B6-95CC-AEEC093D9164}",
            "NMPC.RenderingMode.SourceSizeFlexibleFreeAr..{4BDD8DFD-EA33-4320-B3CA-A7045093F887}"
        };

        private readonly Stopwatch clock = Stopwatch.StartNew();
        private readonly Dictionary<string, object> settings = new Dictionary<string, object>();
        private MediaContent content;
        private bool isD3DImage;
        private bool isShutDown;
        private bool isPlaying;
        private bool isPaused;
        private long basePosition;
        private long baseClock;
        private double speed = 1;
        private int externalSubtitles;

        internal bool SetupEnded { get; private set; }

        internal int TitleIndex { get; private set; }

        internal int AudioIndex { get; set; }

        internal int SubtitleIndex { get; set; } = -1;

        internal int BdTitle { get; set; }

        internal int BdAngle { get; set; }

        internal int BdAudioStream { get; set; }

        internal ContentKind Kind
        {
            get { return content.Kind; }
        }

        internal DvdItem DvdRoot
        {
            get { return content.DvdRoot; }
        }

        internal Title Title
        {
            get { return content.Titles[TitleIndex]; }
        }

        internal long Duration
        {
            get { return Title.Duration; }
        }

        internal double Speed
        {
            get
            {
                return speed;
            }
            set
            {
                Settle();
                speed = value;
            }
        }

        /// <summary>The position now; at the end the playback stops, at the start a backward run goes on at normal speed.</summary>
        internal long Position
        {
            get
            {
                if (!isPlaying)
                {
                    return basePosition;
                }

                var position = basePosition + (long)((clock.Elapsed.Ticks - baseClock) * speed);
                if (position >= Duration)
                {
                    isPlaying = false;
                    basePosition = Duration;
                    return Duration;
                }

                if (position <= 0)
                {
                    basePosition = 0;
                    baseClock = clock.Elapsed.Ticks;
                    speed = 1;
                    return 0;
                }

                return position;
            }
        }

        internal bool IsPaused
        {
            get { return isPaused; }
        }

        internal bool IsStopped
        {
            get
            {
                Settle();
                return !isPlaying && !isPaused;
            }
        }

        internal bool IsPlaying
        {
            get
            {
                Settle();
                return isPlaying;
            }
        }

        internal void Open(MediaContent openedContent, bool renderToD3DImage)
        {
            content = openedContent;
            isD3DImage = renderToD3DImage;
        }

        /// <summary>Whether the interface is offered for the content opened.</summary>
        internal bool Supports(Type type)
        {
            if (isShutDown || content == null)
            {
                return false;
            }

            if (type == typeof(INMPCRTDirectAccessDvdItem))
            {
                return content.Kind == ContentKind.Dvd;
            }

            if (type == typeof(INMPCBDItemSelector))
            {
                return content.Kind == ContentKind.Bd;
            }

            if (type == typeof(INMPCRTD3D9SurfaceRendering))
            {
                return isD3DImage;
            }

            return type != typeof(INMPCRTVideoWindow) || !isD3DImage;
        }

        /// <summary>Takes over the title and streams selected during setup.</summary>
        internal void EndSetup()
        {
            SetupEnded = true;
            if (content.Kind == ContentKind.Bd)
            {
                TitleIndex = Math.Max(0, Math.Min(BdTitle, content.Titles.Count - 1));
                AudioIndex = Math.Max(0, BdAudioStream);
            }
            else if (content.Kind == ContentKind.Dvd)
            {
                var selected = content.Titles.FindIndex(t => t.Item.IsSelected || t.Item.Children.Any(c => c.IsSelected));
                TitleIndex = Math.Max(0, selected);
                var streams = Title.Item.Descendants().Where(i => i.IsSelected).ToList();
                var audio = streams.FirstOrDefault(i => i.Type.EndsWith("StreamAudio", StringComparison.Ordinal));
                var subtitle = streams.FirstOrDefault(i => i.Type.EndsWith("StreamSubtitle", StringComparison.Ordinal));
                AudioIndex = audio == null ? 0 : audio.Index;
                SubtitleIndex = subtitle == null ? -1 : subtitle.Index;
            }
        }

        internal void Play()
        {
            Settle();
            if (!isPlaying)
            {
                if (!isPaused && basePosition >= Duration)
                {
                    basePosition = 0;
                }

                isPlaying = true;
                isPaused = false;
            }
        }

        internal void Pause()
        {
            Settle();
            isPlaying = false;
            isPaused = true;
        }

        internal void Stop()
        {
            isPlaying = false;
            isPaused = false;
            basePosition = 0;
        }

        internal void Seek(long position)
        {
            Settle();
            basePosition = Math.Max(0, Math.Min(position, Duration));
        }

        internal void StepFrame(int frames)
        {
            Pause();
            Seek(basePosition + frames * FrameTicks);
        }

        internal void AddExternalSubtitle()
        {
            externalSubtitles++;
        }

        internal int ElementCount(bool audio)
        {
            return audio ? Title.AudioCount : Title.SubtitleCount + externalSubtitles;
        }

        internal void Shutdown()
        {
            Stop();
            isShutDown = true;
            content = null;
        }

        internal T Get<T>(string name, T defaultValue)
        {
            object value;
            return settings.TryGetValue(name, out value) ? (T)value : defaultValue;
        }

        internal void Set(string name, object value)
        {
            settings[name] = value;
        }

        /// <summary>Fixes the position reached so far as the base of the next run.</summary>
        private void Settle()
        {
            basePosition = Position;
            baseClock = clock.Elapsed.Ticks;
        }
    }

    /// <summary>
    /// The interfaces of the playback object. They are implemented explicitly, so the members do not hide the callers'
    /// extension methods of the same names; each requested interface is a new COM object over the same playback core.
    /// </summary>
    public abstract class PlaybackObject : ComStandIn,
        INMPCSetupEventQueue, INMPCBDItemSelector, INMPCRTDirectAccessDvdItem,
        INMPCRTPlayback, INMPCRTSeeking, INMPCRTPlaybackSpeed, INMPCRTFrameStep, INMPCRTItemSelection, INMPCRTElementSelectionProvider,
        INMPCRTVideoWindow, INMPCRTD3D9SurfaceRendering, INMPCRTRenderingModeControl, INMPCRTHandleExternalSubpictures,
        INMPCRTVideoRotation, INMPCRTVideoCodecInfo, INMPCRTPerformanceData,
        INMPCSABasicVideo, INMPCSAForcedFramerate, INMPCSABasicAudio, INMPCSAAudioDrc, INMPCSAAudioRemix, INMPCSAAudioRemixSystemSettings,
        INMPCSAVideoRendererSelection, INMPCSASmartSharpen, INMPCSASmartColor, INMPCSASmartResize, INMPCSADeinterlacing
    {
        private const string DefaultSpeakers = "NMPC.Settings.Value.Preferred.Output.Hardware.Default..{CCFED861-AA06-49e0-A084-BDFCCC1B384D}";
        private readonly PlaybackCore core;

        internal PlaybackObject(PlaybackCore core)
        {
            this.core = core;
        }

        internal PlaybackCore Core()
        {
            return core;
        }

        void INMPCSetupEventQueue.SetupEventQueue(INMCFEventQueue queue, object eventFilter)
        {
            // This engine posts no events.
        }

        int INMPCBDItemSelector.SelectTitle
        {
            get { return core.BdTitle; }
            set { core.BdTitle = value; }
        }

        int INMPCBDItemSelector.SelectAngle
        {
            get { return core.BdAngle; }
            set { core.BdAngle = value; }
        }

        int INMPCBDItemSelector.SelectAudioStream
        {
            get { return core.BdAudioStream; }
            set { core.BdAudioStream = value; }
        }

        /// <summary>The DVD container: its one child is the disc item.</summary>
        int INMPCRTDirectAccessDvdItem.ChildItemCount
        {
            get { return core.DvdRoot == null ? 0 : 1; }
        }

        INMCFConstStringVariantDictionary INMPCRTDirectAccessDvdItem.ItemMetaInformation
        {
            get { return new NMCFPropertyContainer(); }
        }

        INMPCRTDirectAccessDvdItem INMPCRTDirectAccessDvdItem.get_ChildItemByIndex(int index)
        {
            if (index != 0 || core.DvdRoot == null)
            {
                throw new ArgumentOutOfRangeException("index");
            }

            return core.DvdRoot;
        }

        void INMPCRTPlayback.Play()
        {
            core.Play();
        }

        void INMPCRTPlayback.Pause()
        {
            core.Pause();
        }

        void INMPCRTPlayback.Stop()
        {
            core.Stop();
        }

        bool INMPCRTPlayback.IsPaused()
        {
            return core.IsPaused;
        }

        bool INMPCRTPlayback.IsStopped()
        {
            return core.IsStopped;
        }

        bool INMPCRTSeeking.CanSeek()
        {
            return true;
        }

        long INMPCRTSeeking.GetDuration()
        {
            return core.Duration;
        }

        long INMPCRTSeeking.GetCurrentPosition()
        {
            return core.Position;
        }

        void INMPCRTSeeking.GetSeekRange(out long lowerBound, out long higherBound)
        {
            lowerBound = 0;
            higherBound = core.Duration;
        }

        void INMPCRTSeeking.Seek(long position)
        {
            core.Seek(position);
        }

        bool INMPCRTPlaybackSpeed.CanSetPlaybackSpeed(double speed)
        {
            return (speed >= PlaybackCore.MinBackwards && speed <= PlaybackCore.MaxBackwards)
                   || (speed >= PlaybackCore.MinForwards && speed <= PlaybackCore.MaxForwards);
        }

        double INMPCRTPlaybackSpeed.GetCurrentPlaybackSpeed()
        {
            return core.Speed;
        }

        double INMPCRTPlaybackSpeed.GetNearestPossiblePlaybackSpeed(double speed)
        {
            return speed < 0
                       ? Math.Max(PlaybackCore.MinBackwards, Math.Min(PlaybackCore.MaxBackwards, speed))
                       : Math.Max(PlaybackCore.MinForwards, Math.Min(PlaybackCore.MaxForwards, speed));
        }

        void INMPCRTPlaybackSpeed.GetPlaybackSpeedRanges(out double minBackwards, out double maxBackwards, out double minForwards, out double maxForwards)
        {
            minBackwards = PlaybackCore.MinBackwards;
            maxBackwards = PlaybackCore.MaxBackwards;
            minForwards = PlaybackCore.MinForwards;
            maxForwards = PlaybackCore.MaxForwards;
        }

        void INMPCRTPlaybackSpeed.SetPlaybackSpeed(double speed)
        {
            if (!((INMPCRTPlaybackSpeed)this).CanSetPlaybackSpeed(speed))
            {
                throw new COMException("Playback speed not supported: " + speed, unchecked((int)0x80070057));
            }

            core.Speed = speed;
        }

        bool INMPCRTFrameStep.FrameStepCanGoForward()
        {
            return true;
        }

        bool INMPCRTFrameStep.FrameStepCanGoBackward()
        {
            return true;
        }

        void INMPCRTFrameStep.FrameStepGoForward()
        {
            core.StepFrame(1);
        }

        void INMPCRTFrameStep.FrameStepGoBackward()
        {
            core.StepFrame(-1);
        }

        int INMPCRTItemSelection.GetCurrentSubItem()
        {
            return core.TitleIndex;
        }

        INMPCRTElementSelection INMPCRTElementSelectionProvider.GetElementSelection(string selectionType)
        {
            if (selectionType.StartsWith("NMPC.ElementSelection.AudioPrimary", StringComparison.Ordinal))
            {
                return new ElementSelection(core, true);
            }

            return selectionType.StartsWith("NMPC.ElementSelection.SubpicturePrimary", StringComparison.Ordinal)
                       ? new ElementSelection(core, false)
                       : null;
        }

        void INMPCRTVideoWindow.SetWindowHandle(IntPtr window)
        {
            core.Set("Window", window);
        }

        void INMPCRTVideoWindow.SetDisplayArea(int left, int top, int width, int height)
        {
            core.Set("DisplayArea", new[] { left, top, width, height });
        }

        void INMPCRTD3D9SurfaceRendering.SetReferenceResolution(tagSIZE size)
        {
            core.Set("ReferenceResolution", size);
        }

        void INMPCRTD3D9SurfaceRendering.SetReferenceWindow(IntPtr window)
        {
            core.Set("ReferenceWindow", window);
        }

        int INMPCRTRenderingModeControl.GetRenderingModeCount()
        {
            return PlaybackCore.RenderingModes.Length;
        }

        string INMPCRTRenderingModeControl.GetRenderingModeByIndex(int index)
        {
            return PlaybackCore.RenderingModes[index];
        }

        void INMPCRTRenderingModeControl.SetCurrentRenderingMode(string mode, object parameters)
        {
            if (!PlaybackCore.RenderingModes.Contains(mode))
            {
                throw new COMException("Rendering mode not supported: " + mode, unchecked((int)0x80070057));
            }

            core.Set("RenderingMode", mode);
        }

        void INMPCRTHandleExternalSubpictures.HandleExternalSubpicturesAddFromStream(IStream stream, string language)
        {
            core.AddExternalSubtitle();
        }

        void INMPCRTVideoRotation.RotateVideo(NMPCVideoRotation rotation)
        {
            core.Set("Rotation", rotation);
        }

        INMPCRTVideoStreamInfo INMPCRTVideoCodecInfo.GetVideoStreamInfo()
        {
            return core.Kind == ContentKind.AudioCd ? null : new VideoStreamInfo();
        }

        object INMPCRTPerformanceData.PerformanceDataGetValue(string key)
        {
            if (!key.StartsWith("Performance.Data.Video.AverageFrameRate", StringComparison.Ordinal))
            {
                throw new COMException("Unknown performance value: " + key, unchecked((int)0x80070057));
            }

            // Frames per second times 100: the nominal 25 fps while playing, none otherwise.
            return core.IsPlaying ? (int)(TimeSpan.TicksPerSecond / PlaybackCore.FrameTicks * 100) : 0;
        }

        bool INMPCSABasicVideo.UseHardwareAcceleration
        {
            get { return core.Get("UseHardwareAcceleration", false); }
            set { core.Set("UseHardwareAcceleration", value); }
        }

        string INMPCSAForcedFramerate.FramerateConversionMethod
        {
            get { return core.Get("FramerateConversionMethod", string.Empty); }
            set { core.Set("FramerateConversionMethod", value); }
        }

        bool INMPCSAForcedFramerate.MatchFramerateToRefreshrate
        {
            get { return core.Get("MatchFramerateToRefreshrate", false); }
            set { core.Set("MatchFramerateToRefreshrate", value); }
        }

        bool INMPCSABasicAudio.Mute
        {
            get { return core.Get("Mute", false); }
            set { core.Set("Mute", value); }
        }

        double INMPCSABasicAudio.Volume
        {
            get { return core.Get("Volume", 1d); }
            set { core.Set("Volume", value); }
        }

        string INMPCSAAudioDrc.Mode
        {
            get { return core.Get("DrcMode", string.Empty); }
            set { core.Set("DrcMode", value); }
        }

        int INMPCSAAudioDrc.ScaleLow
        {
            get { return core.Get("DrcScaleLow", 100); }
            set { core.Set("DrcScaleLow", value); }
        }

        int INMPCSAAudioDrc.ScaleHigh
        {
            get { return core.Get("DrcScaleHigh", 100); }
            set { core.Set("DrcScaleHigh", value); }
        }

        string INMPCSAAudioRemix.PreferredOutputHardware
        {
            get { return core.Get("PreferredOutputHardware", DefaultSpeakers); }
            set { core.Set("PreferredOutputHardware", value); }
        }

        string INMPCSAAudioRemix.DownmixMode
        {
            get { return core.Get("DownmixMode", string.Empty); }
            set { core.Set("DownmixMode", value); }
        }

        string INMPCSAAudioRemix.UpmixMode
        {
            get { return core.Get("UpmixMode", string.Empty); }
            set { core.Set("UpmixMode", value); }
        }

        /// <summary>No audio is played, so no speaker layout is known: the default.</summary>
        string INMPCSAAudioRemixSystemSettings.SystemSpeakerConfig
        {
            get { return DefaultSpeakers; }
        }

        string INMPCSAVideoRendererSelection.SelectedRenderer
        {
            get { return core.Get("SelectedRenderer", string.Empty); }
            set { core.Set("SelectedRenderer", value); }
        }

        bool INMPCSASmartSharpen.EnableSmartSharpenPlugin
        {
            get { return core.Get("EnableSmartSharpenPlugin", false); }
            set { core.Set("EnableSmartSharpenPlugin", value); }
        }

        int INMPCSASmartSharpen.SmartSharpenStrength
        {
            get { return core.Get("SmartSharpenStrength", 0); }
            set { core.Set("SmartSharpenStrength", Math.Max(0, Math.Min(100, value))); }
        }

        int INMPCSASmartSharpen.SmartSharpenStrength_Min
        {
            get { return 0; }
        }

        int INMPCSASmartSharpen.SmartSharpenStrength_Max
        {
            get { return 100; }
        }

        bool INMPCSASmartColor.EnableSmartColorPlugin
        {
            get { return core.Get("EnableSmartColorPlugin", false); }
            set { core.Set("EnableSmartColorPlugin", value); }
        }

        bool INMPCSASmartColor.UseAutoEnhancement
        {
            get { return core.Get("UseAutoEnhancement", false); }
            set { core.Set("UseAutoEnhancement", value); }
        }

        bool INMPCSASmartResize.EnableSmartResizePlugin
        {
            get { return core.Get("EnableSmartResizePlugin", false); }
            set { core.Set("EnableSmartResizePlugin", value); }
        }

        string INMPCSADeinterlacing.DeinterlacingMode
        {
            get { return core.Get("DeinterlacingMode", string.Empty); }
            set { core.Set("DeinterlacingMode", value); }
        }
    }

    public class NMPCAdvancedMediaPlaybackClass : PlaybackObject
    {
        static NMPCAdvancedMediaPlaybackClass()
        {
            ExtensibleClassFactory.RegisterObjectCreationCallback(ComObject.Create);
        }

        public NMPCAdvancedMediaPlaybackClass()
            : base(new PlaybackCore())
        {
        }

        /// <summary>Opens the source for the target; a source or target of another engine is refused.</summary>
        public void CreateContentHandler(INMPCMediaSource mediaSource, INMPCMediaTarget mediaTarget)
        {
            var source = mediaSource as MediaSource;
            var target = mediaTarget as MediaTarget;
            if (source == null || target == null)
            {
                throw new ArgumentException("Source and target must come from this engine's factories.");
            }

            Core().Open(source.Open(), target.IsD3DImage());
        }

        public void EndSetup()
        {
            Core().EndSetup();
        }

        public void Shutdown()
        {
            Core().Shutdown();
        }

        public bool IsInterfaceSupported(Guid interfaceId)
        {
            var type = typeof(PlaybackObject).GetInterfaces().FirstOrDefault(i => i.GUID == interfaceId);
            return type != null && Core().Supports(type);
        }

        /// <summary>Setup interfaces are offered until EndSetup.</summary>
        public object RequestSetupInterface(Guid interfaceId)
        {
            return Core().SetupEnded ? null : RequestRuntimeControlInterface(interfaceId);
        }

        public object RequestSettingsInterface(Guid interfaceId)
        {
            return RequestRuntimeControlInterface(interfaceId);
        }

        public object RequestRuntimeControlInterface(Guid interfaceId)
        {
            return IsInterfaceSupported(interfaceId) ? new PlaybackInterface(Core()) : null;
        }
    }

    /// <summary>An interface handed out by the playback object.</summary>
    internal sealed class PlaybackInterface : PlaybackObject
    {
        static PlaybackInterface()
        {
            ExtensibleClassFactory.RegisterObjectCreationCallback(ComObject.Create);
        }

        internal PlaybackInterface(PlaybackCore core)
            : base(core)
        {
        }
    }

    internal sealed class ElementSelection : ComStandIn, INMPCRTElementSelection
    {
        private readonly PlaybackCore core;
        private readonly bool isAudio;

        static ElementSelection()
        {
            ExtensibleClassFactory.RegisterObjectCreationCallback(ComObject.Create);
        }

        internal ElementSelection(PlaybackCore core, bool isAudio)
        {
            this.core = core;
            this.isAudio = isAudio;
        }

        public int GetElementCount()
        {
            return core.ElementCount(isAudio);
        }

        public int GetCurrentElement()
        {
            return isAudio ? core.AudioIndex : core.SubtitleIndex;
        }

        public bool CanSelectElement(int index)
        {
            return index >= 0 && index < GetElementCount();
        }

        public void SelectElement(int index)
        {
            if (!CanSelectElement(index))
            {
                throw new COMException("No such element: " + index, unchecked((int)0x80070057));
            }

            if (isAudio)
            {
                core.AudioIndex = index;
            }
            else
            {
                core.SubtitleIndex = index;
            }
        }

        public void SetElementState(int index, bool enabled)
        {
            // Subtitles are not drawn here, so there is nothing to show or hide.
        }
    }

    internal sealed class VideoStreamInfo : ComStandIn, INMPCRTVideoStreamInfo
    {
        static VideoStreamInfo()
        {
            ExtensibleClassFactory.RegisterObjectCreationCallback(ComObject.Create);
        }

        /// <summary>Nothing is decoded, so no hardware decoding is in use.</summary>
        public bool GetDXVA()
        {
            return false;
        }
    }
}
