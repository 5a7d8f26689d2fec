// Stand-ins for the maker's PCM audio reader (NeAudioPCMLib), disc format detector (AppFormatCOM.Interop) and the
// PTT playback wrapper namespaces (PTT.Interop, PttManagedWrapper, TranscodeApi); not the real libraries.
using System;
using System.IO;
using System.Linq;
using System.Text;
using NMCoFoundationLib;

namespace NeAudioPCMLib
{
    public interface NeAudioPCMStream
    {
        uint Read(byte[] buffer);
    }

    public interface NeAudioPCMStreamFactory
    {
        void SetOutputFormat(int bitsPerSample, int samplesPerSecond, int channelMask);
        NeAudioPCMStream GetStreamFromFile(string fileName);
    }

    public class NeAudioPCMStreamFactoryClass : ComStandIn, NeAudioPCMStreamFactory
    {
        static NeAudioPCMStreamFactoryClass() { Register(); }

        public void SetOutputFormat(int bitsPerSample, int samplesPerSecond, int channelMask)
        {
        }

        /// <summary>The file's bytes taken as the samples; for a RIFF/WAVE file those of its data chunk.</summary>
        public NeAudioPCMStream GetStreamFromFile(string fileName)
        {
            var file = File.OpenRead(fileName);
            long end = file.Length;
            var header = new byte[12];
            if (file.Read(header, 0, 12) == 12 && Encoding.ASCII.GetString(header, 0, 4) == "RIFF" && Encoding.ASCII.GetString(header, 8, 4) == "WAVE")
            {
                var chunk = new byte[8];
                while (file.Read(chunk, 0, 8) == 8)
                {
                    long size = BitConverter.ToUInt32(chunk, 4);
                    if (Encoding.ASCII.GetString(chunk, 0, 4) == "data")
                    {
                        end = Math.Min(end, file.Position + size);
                        break;
                    }
                    file.Seek(size + (size & 1), SeekOrigin.Current);
                }
            }
            else
                file.Position = 0;
            return new PcmStream(file, end);
        }

        private sealed class PcmStream : ComStandIn, NeAudioPCMStream
        {
            static PcmStream() { Register(); }

            private readonly long _end;
            private Stream _file;

            internal PcmStream(Stream file, long end)
            {
                _file = file;
                _end = end;
            }

            public uint Read(byte[] buffer)
            {
                if (_file == null)
                    return 0;
                int read = _file.Read(buffer, 0, (int)Math.Min(buffer.Length, _end - _file.Position) & ~3);
                if (read <= 0)
                {
                    _file.Dispose();
                    _file = null;
                }
                return (uint)Math.Max(0, read);
            }
        }
    }
}

namespace AppFormatCOM.Interop
{
    public enum AppTypes
    {
        AT_RE_UNKNOWN_APP, AT_RE_WORKS, AT_RE_WORKS_EX, AT_RE_WORKS_EMBEDDED, UPA_BINARY_DVD, UPA_BINARY_DVD_3D, UPA_BINARY_BD, AppTypeBdvMux
    }

    public interface IAppFormat
    {
        AppTypes ApplicationType { get; }
    }

    /// <summary>Tells the disc format by folder structure: VIDEO_TS (DVD-Video), BDMV (Blu-ray), AVCHD (camcorder BD structure).
    /// A plain object: callers use it as `new AppFormatDetectorClass().Detect(path)`, which Mono's COM proxies do not take.</summary>
    public class AppFormatDetectorClass
    {
        public IAppFormat Detect(string path)
        {
            Func<string[], bool> has = parts => Directory.Exists(Path.Combine(new[] { path }.Concat(parts).ToArray()));
            AppTypes type = AppTypes.AT_RE_UNKNOWN_APP;
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
                type = AppTypes.AT_RE_UNKNOWN_APP;
            else if (has(new[] { "PRIVATE", "AVCHD", "BDMV" }) || has(new[] { "AVCHD" }) || (has(new[] { "BDMV", "STREAM" }) && !File.Exists(Path.Combine(path, "BDMV", "index.bdmv"))))
                type = AppTypes.AppTypeBdvMux;
            else if (has(new[] { "BDMV" }) || string.Equals(Path.GetFileName(path.TrimEnd('\\', '/')), "BDMV", StringComparison.OrdinalIgnoreCase))
                type = AppTypes.UPA_BINARY_BD;
            else if (NMTTranscoderLib.Analysis.FindVideoTs(path) != null)
                type = AppTypes.UPA_BINARY_DVD;
            return new AppFormat(type);
        }

        private sealed class AppFormat : IAppFormat
        {
            internal AppFormat(AppTypes type) { ApplicationType = type; }

            public AppTypes ApplicationType { get; private set; }
        }
    }
}

namespace PttManagedWrapper
{
    /// <summary>Arguments of a failed playback: the error the player reports.</summary>
    public class PlaybackFailedEventArgs : EventArgs
    {
        public PlaybackFailedEventArgs(Enum error) { Error = error; }

        public Enum Error { get; private set; }
    }
}

namespace PTT.Interop
{
    /// <summary>Placeholder: the namespace is imported but supplies nothing used.</summary>
    public static class NamespacePlaceholder
    {
    }
}

namespace TranscodeApi
{
    /// <summary>Placeholder: the namespace is imported but supplies nothing used.</summary>
    public static class NamespacePlaceholder
    {
    }
}
