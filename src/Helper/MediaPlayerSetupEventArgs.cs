/*
 * The settings a new playback session is set up with. Player fills them from its stored values,
 * hands them to its OnSetup listeners (who may change them) and then to PttMediaPlayback.Setup.
 */
using System;
using System.Windows;

namespace Ellemex.Recode.Helper
{
    public class MediaPlayerSetupEventArgs : EventArgs
    {
        public Uri Source { get; set; }

        /// <summary>One of the "NMPC.SourceType.*" identifiers (File, DVD, BDAV, AudioCD, Timeline).</summary>
        public string SourceType { get; set; }

        public RenderingTargetType TargetType { get; set; }

        public IntPtr TargetWindow { get; set; }

        public IntPtr WindowHandle { get; set; }

        public Size DisplayArea { get; set; }

        public TimeSpan StartPosition { get; set; }

        public bool IsPaused { get; set; }

        public string RenderingMode { get; set; }

        public string VideoRenderer { get; set; }

        public bool HardwareAcceleration { get; set; }

        public int VideoRotation { get; set; }

        public double Volume { get; set; }

        public bool Mute { get; set; }

        public string DynamicRangeControl { get; set; }

        public int CompressionLevel { get; set; }

        public AudioOutputMode AudioOutputMode { get; set; }

        public bool IsAudioPostProcessingDisabled { get; set; }

        public string DefaultAudioTrackName { get; set; }

        public bool IsHighDefUpscaleEnabled { get; set; }

        public bool IsFrameRateOptimizationEnabled { get; set; }

        public bool IsAutoColorEnabled { get; set; }
    }
}
