/*
 * Chooses a transcoder profile for an output container by calling TranscodeHelper.CreateProfileNG
 * with a fixed profile id. The video argument decides whether the video table or the audio-only
 * table is consulted, and the audio argument matters only for MP3. Any container missing from the
 * chosen table is logged and yields null.
 */
namespace Ellemex.Recode.Encoding
{
    using Ellemex.Recode.CommonContracts;
    using Ellemex.Recode.CommonContracts.Encoding;
    using Ellemex.Recode.Helper;
    using Ellemex.Framework.Toolkit;
    using NMTTranscoderLib;

    /// <summary>
    /// Defines the <see cref="Ellemex.Recode.Encoding.PttProfileFactory" />.
    /// </summary>
    public static class PttProfileFactory
    {
        /// <summary>
        /// Callers must handle a null return. For example, WAVE with a video encoding is not in the
        /// video table, so it falls through to the warning.
        /// </summary>
        public static INMTranscoderProfileGeneric CreateProfile(ContainerFormats container, AudioEncoding audio, VideoEncoding video)
        {
            if (video != VideoEncoding.NoVideo)
            {
                // Six container types share one generic profile here, while MPEG_4 and WMV each
                // get their own.
                switch (container)
                {
                    case ContainerFormats.MPEG:
                    case ContainerFormats.VCD:
                    case ContainerFormats.SVCD:
                    case ContainerFormats.MPEG_PS:
                    case ContainerFormats.M2TS:
                    // MP4 appears in both tables: with video it gets this generic profile, and
                    // without video it gets the AAC audio profile below.
                    case ContainerFormats.MP4:
                        return TranscodeHelper.CreateProfileNG("NMT.ProfileType.EllemexDigital.Generic..{3A1C53C4-A946-4218-939F-B744F03318F3}");
                    case ContainerFormats.MPEG_4:
                        return TranscodeHelper.CreateProfileNG("NMT.ProfileType.Video.MPEG..{8A09E08B-3357-4107-96EE-31A8418A33F6}");
                    case ContainerFormats.WMV:
                        // WMV uses the same profile id as WMA in the audio table.
                        return TranscodeHelper.CreateProfileNG("NMT.ProfileType.WindowsMedia.Generic..{C541A5C6-985F-4266-8D6B-BDD107D24900}");
                }
            }
            else
            {
                switch (container)
                {
                    case ContainerFormats.MP3:
                        // Only AudioEncoding.MP3Pro selects the Mp3Hd profile. Any other audio
                        // value, including one unrelated to MP3, selects the plain Mp3 profile.
                        return audio == AudioEncoding.MP3Pro
                            ? TranscodeHelper.CreateProfileNG("NMT.ProfileType.Audio.Mp3Hd..{5FFFC79B-AFA7-48C9-8295-6A8353A18A3A}")
                            : TranscodeHelper.CreateProfileNG("NMT.ProfileType.Audio.Mp3..{14B282E9-A688-40d0-B2F9-6267C93ED5FF}");
                    case ContainerFormats.OGG:
                        return TranscodeHelper.CreateProfileNG("NMT.ProfileType.Audio.OGG.Vorbis..{990E624F-78F5-4861-A5AA-B9BA28DFE609}");
                    case ContainerFormats.AIFF:
                        return TranscodeHelper.CreateProfileNG("NMT.ProfileType.Audio.AIFF..{B6EE74E4-0402-452a-87A0-79A739C31579}");
                    case ContainerFormats.APE:
                        return TranscodeHelper.CreateProfileNG("NMT.ProfileType.Audio.Ape..{C61C6AE2-9C0B-40D2-9E37-C45E339576C3}");
                    case ContainerFormats.FLAC:
                        return TranscodeHelper.CreateProfileNG("NMT.ProfileType.Audio.Flac..{108BA89D-6003-44ea-927C-8A8C9DC25B08}");
                    case ContainerFormats.WMA:
                        return TranscodeHelper.CreateProfileNG("NMT.ProfileType.WindowsMedia.Generic..{C541A5C6-985F-4266-8D6B-BDD107D24900}");
                    case ContainerFormats.ADTS:
                    case ContainerFormats.MP4:
                        return TranscodeHelper.CreateProfileNG("NMT.ProfileType.Audio.AAC..{2BCD688E-F531-40d3-9431-577B4ECD3454}");

                    case ContainerFormats.WAVE:
                        return TranscodeHelper.CreateProfileNG("NMT.ProfileType.Audio.Wave..{19307486-26A9-4515-A8BF-D1B9A299B41C}");
                }
            }


            // Reached when the container is absent from whichever table the video argument
            // selected.
            Logger.Warn("Not able to create a transcoder profile! Unknown container: " + container);
            return null;
        }




    }
}
