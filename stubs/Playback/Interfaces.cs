// Stand-in for the maker's playback engine NMPlaybackComponentLib (COM interfaces of the playback object, its media
// sources and targets); not the real library. Each interface carries a Guid: callers request interfaces by it.
using System;
using System.Runtime.InteropServices;
using NMCoFoundationLib;
using IStream = System.Runtime.InteropServices.ComTypes.IStream;

namespace NMPlaybackComponentLib
{
    public enum NMPCVideoRotation
    {
        NMPCVIDEOROTATION_NONE,
        NMPCVIDEOROTATION_90_DEGREES_RIGHT,
        NMPCVIDEOROTATION_180_DEGREES,
        NMPCVIDEOROTATION_90_DEGREES_LEFT
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct tagSIZE
    {
        public int cx;
        public int cy;
    }

    [Guid("E6CA3C44-3445-4996-B4C7-94510039A71A")]
    public interface INMPCMediaSource
    {
    }

    [Guid("BD288633-B2CC-4887-BE47-B4E9BC87C3C7")]
    public interface INMPCMediaTarget
    {
    }

    [Guid("C3137B51-E1BE-44EE-B465-41BCEEDF7049")]
    public interface INMPCGenericFileSource
    {
        void SetFileStream(IStream stream);
        void SetFileUri(string path);
    }

    [Guid("1B5AA738-87FC-42CA-8D70-B56EAC90E6DC")]
    public interface INMPCGenericDiscSourceDirectAccess
    {
        bool DirectAccess { get; set; }
    }

    [Guid("B025DDAE-8906-42CB-B7C3-6B480EEE21BA")]
    public interface INMPCMediaSourceFactory
    {
        INMPCMediaSource CreateGenericMediaSource();
        INMPCMediaSource CreateMediaSourceByUri(string path);
        INMPCMediaSource CreateMediaSourceByStream(IStream stream);
    }

    [Guid("3BC43EB3-2E88-44D9-A642-17DFF599B16B")]
    public interface NMPCMediaSourceFactory : INMPCMediaSourceFactory
    {
    }

    [Guid("58D57EF2-52C4-4B97-B39E-58CFF4E81725")]
    public interface INMPCD3D9SurfaceRenderingCallback
    {
        void RenderSurface(object pSurface);
    }

    [Guid("1176520A-81D6-4558-AF7B-0749733E7214")]
    public interface NMPCMediaTargetFactory
    {
        INMPCMediaTarget CreateMediaTargetByWindowHandle(IntPtr window);
        INMPCMediaTarget CreateMediaTargetByD3DImageRendering(IntPtr referenceWindow, INMPCD3D9SurfaceRenderingCallback callback);
    }

    [Guid("C8899BC0-BCBA-455C-AC07-6071321929AD")]
    public interface INMPCSetupEventQueue
    {
        void SetupEventQueue(INMCFEventQueue queue, object eventFilter);
    }

    [Guid("59C4187E-3A23-496D-9F09-2CD55766B015")]
    public interface INMPCBDItemSelector
    {
        int SelectTitle { get; set; }
        int SelectAngle { get; set; }
        int SelectAudioStream { get; set; }
    }

    [Guid("A123C152-E8E5-413D-AA6A-E128B5E98EE4")]
    public interface INMPCRTDirectAccessDvdItem
    {
        int ChildItemCount { get; }
        INMCFConstStringVariantDictionary ItemMetaInformation { get; }
        INMPCRTDirectAccessDvdItem get_ChildItemByIndex(int index);
    }

    [Guid("79D22E6C-03EF-4B11-B193-8EBE3185DB81")]
    public interface INMPCRTDirectAccessDvdItemSelector
    {
        bool IsSelected { get; }
        /// <summary>Selects or deselects this item only.</summary>
        bool Select { get; set; }
        /// <summary>Selects or deselects this item and everything below it.</summary>
        bool SelectRecursive { get; set; }
    }

    [Guid("2DE3635C-92AC-49CA-B520-9DA10AB84F63")]
    public interface INMPCRTPlayback
    {
        void Play();
        void Pause();
        void Stop();
        bool IsPaused();
        bool IsStopped();
    }

    /// <summary>Positions are in 100 ns units.</summary>
    [Guid("CFACFF4E-A73D-4153-9102-5B81818F561A")]
    public interface INMPCRTSeeking
    {
        bool CanSeek();
        long GetDuration();
        long GetCurrentPosition();
        void GetSeekRange(out long lowerBound, out long higherBound);
        void Seek(long position);
    }

    [Guid("41290FC8-A4B2-4261-B15F-195F213F50D8")]
    public interface INMPCRTPlaybackSpeed
    {
        bool CanSetPlaybackSpeed(double speed);
        double GetCurrentPlaybackSpeed();
        double GetNearestPossiblePlaybackSpeed(double speed);
        void GetPlaybackSpeedRanges(out double minBackwards, out double maxBackwards, out double minForwards, out double maxForwards);
        void SetPlaybackSpeed(double speed);
    }

    [Guid("1D69E0E7-B98B-42E1-B911-1288264201B1")]
    public interface INMPCRTFrameStep
    {
        bool FrameStepCanGoForward();
        bool FrameStepCanGoBackward();
        void FrameStepGoForward();
        void FrameStepGoBackward();
    }

    [Guid("F39E43A6-03F0-4A8B-BE5D-B314A344D0C2")]
    public interface INMPCRTItemSelection
    {
        /// <summary>Index of the title being played.</summary>
        int GetCurrentSubItem();
    }

    [Guid("0BBEDE25-CE4F-4411-8D41-0AB89BAB746F")]
    public interface INMPCRTElementSelection
    {
        int GetElementCount();
        int GetCurrentElement();
        bool CanSelectElement(int index);
        void SelectElement(int index);
        /// <summary>Turns an element (or, with index -1, the whole selection) on or off.</summary>
        void SetElementState(int index, bool enabled);
    }

    [Guid("7DEF181B-AAC6-4882-9BFC-D21EC8A615D1")]
    public interface INMPCRTElementSelectionProvider
    {
        /// <summary>The selection of "NMPC.ElementSelection.AudioPrimary.." or "..SubpicturePrimary.."; null for others.</summary>
        INMPCRTElementSelection GetElementSelection(string selectionType);
    }

    [Guid("719819C6-3C35-4439-87E1-1AFA8D754EA3")]
    public interface INMPCRTVideoWindow
    {
        void SetWindowHandle(IntPtr window);
        void SetDisplayArea(int left, int top, int width, int height);
    }

    [Guid("D4A04A12-A213-4516-933A-327BA8287056")]
    public interface INMPCRTD3D9SurfaceRendering
    {
        void SetReferenceResolution(tagSIZE size);
        void SetReferenceWindow(IntPtr window);
    }

    [Guid("2514B1D7-BA2A-42C4-8CBB-6F03E38DB02C")]
    public interface INMPCRTRenderingModeControl
    {
        int GetRenderingModeCount();
        string GetRenderingModeByIndex(int index);
        void SetCurrentRenderingMode(string mode, object parameters);
    }

    [Guid("70FF008F-8E45-4A80-BD16-312C5B0B6AFD")]
    public interface INMPCRTHandleExternalSubpictures
    {
        void HandleExternalSubpicturesAddFromStream(IStream stream, string language);
    }

    [Guid("C4B1F00D-A15D-4A77-AF2F-971A90578E3C")]
    public interface INMPCRTVideoRotation
    {
        void RotateVideo(NMPCVideoRotation rotation);
    }

    [Guid("30D2A407-9E9B-4734-90EC-F7A8155BF8EB")]
    public interface INMPCRTVideoStreamInfo
    {
        bool GetDXVA();
    }

    [Guid("CA24F99B-ADCD-41AC-84EF-895EE47C99C5")]
    public interface INMPCRTVideoCodecInfo
    {
        INMPCRTVideoStreamInfo GetVideoStreamInfo();
    }

    [Guid("743FF775-96EF-42DE-B2B5-C1B05B055669")]
    public interface INMPCRTPerformanceData
    {
        object PerformanceDataGetValue(string key);
    }

    [Guid("D94D1D04-987E-4488-B9CD-D822720CB685")]
    public interface INMPCSABasicVideo
    {
        bool UseHardwareAcceleration { get; set; }
    }

    [Guid("04A9E6B1-0697-498C-8C53-7E3F4B8E701F")]
    public interface INMPCSAForcedFramerate
    {
        string FramerateConversionMethod { get; set; }
        bool MatchFramerateToRefreshrate { get; set; }
    }

    [Guid("0D2DFF08-F0AA-476B-B78B-943B2676BF29")]
    public interface INMPCSABasicAudio
    {
        bool Mute { get; set; }
        double Volume { get; set; }
    }

    [Guid("06726484-0AC9-4A95-B6BC-C96C002A3B5F")]
    public interface INMPCSAAudioDrc
    {
        string Mode { get; set; }
        int ScaleLow { get; set; }
        int ScaleHigh { get; set; }
    }

    [Guid("7BE77B3C-0F7F-4B61-912D-6DF49D3C26DF")]
    public interface INMPCSAAudioRemix
    {
        string PreferredOutputHardware { get; set; }
        string DownmixMode { get; set; }
        string UpmixMode { get; set; }
    }

    [Guid("457FEC0B-4110-44B9-B2B3-DD6715F9384A")]
    public interface INMPCSAAudioRemixSystemSettings
    {
        string SystemSpeakerConfig { get; }
    }

    [Guid("1CF72967-7365-4832-B759-C990608563E8")]
    public interface INMPCSAVideoRendererSelection
    {
        string SelectedRenderer { get; set; }
    }

    [Guid("30CD5CCB-8B32-4B85-9246-170333BB3825")]
    public interface INMPCSASmartSharpen
    {
        bool EnableSmartSharpenPlugin { get; set; }
        int SmartSharpenStrength { get; set; }
        int SmartSharpenStrength_Min { get; }
        int SmartSharpenStrength_Max { get; }
    }

    [Guid("77FF716B-30F9-43F7-B297-5AD7D3E5CEE4")]
    public interface INMPCSASmartColor
    {
        bool EnableSmartColorPlugin { get; set; }
        bool UseAutoEnhancement { get; set; }
    }

    [Guid("DC31FAFB-6260-44C3-905A-BF1190C1A072")]
    public interface INMPCSASmartResize
    {
        bool EnableSmartResizePlugin { get; set; }
    }

    [Guid("33B811B7-E3DB-4971-97A5-9D65A4BCC9D9")]
    public interface INMPCSADeinterlacing
    {
        string DeinterlacingMode { get; set; }
    }
}
