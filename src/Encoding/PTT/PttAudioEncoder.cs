/*
 * Exposes one audio stream of a transcoder profile as typed encoder properties. The constructor
 * fetches that stream's property container once, and every getter then builds a fresh wrapper over
 * it, so reads and writes go straight to the container with no caching across accesses. The
 * encoding property alone can fall back to a value derived from the owning encoder's base profile.
 */
namespace Ellemex.Recode.Encoding.PTT
{
    using System;

    using Ellemex.Recode.CommonContracts.Encoding;

    using NMTTranscoderLib;

    internal class PttAudioEncoder : IAudioEncoder
    {
        private INMProfilePropertyContainer _audioPropertyContainer;
        private PttEncoder _encoder;

        /// <summary>
        /// Delegates to the object returned by the Encoding property.
        /// </summary>
        public override string ToString()
        {
            return this.Encoding.ToString();
        }

        public IEncoderProperty<int> Bitrate
        {
            get
            {
                return new PttIntProperty(this._audioPropertyContainer, "NMT.AudioProperty.Bitrate");
            }
        }

        public IEncoderProperty<int> SampleRate
        {
            get
            {
                return new PttIntProperty(this._audioPropertyContainer, "NMT.AudioProperty.SampleRate");
            }
        }

        public IEncoderProperty<int> BitsPerSample
        {
            get
            {
                return new PttIntProperty(this._audioPropertyContainer, "NMT.AudioProperty.BitsPerSample");
            }
        }

        public IEncoderProperty<AudioChannel> Channels
        {
            get
            {
                return PttEncoderPropertyFactory.CreateAudioChannelsProperty(this._audioPropertyContainer);
            }
        }

        /// <summary>
        /// When the container does not support the encoding property, the code synthesizes an
        /// in-memory property. It starts from the profile's audio format, which Avi, VCD, DVD and
        /// MP4 containers then override. Example: DVD with AAC selected gives MPEG_2_Layer_II,
        /// while DVD with Dolby_AC3 keeps AC3.
        /// </summary>
        public IEncoderProperty<AudioEncoding> Encoding
        {
            get
            {
                IEncoderProperty<AudioEncoding> ret = PttEncoderPropertyFactory.CreateAudioEncodingProperty(this._audioPropertyContainer);
                if (!ret.IsSupported)
                {
                    var audioEncoding = this._encoder.BaseProfile.Audio.AudioFormatID.ID;
                    var container = this._encoder.BaseProfile.ContainerID.ID;
                    if (container == ContainerFormats.Avi || container == ContainerFormats.VCD)
                    {
                        audioEncoding = AudioEncoding.MPEG_1_Layer_II;
                    }

                    if (container == ContainerFormats.DVD)
                    {
                        audioEncoding = this._encoder.BaseProfile.Audio.AudioFormatID.ID
                                        == AudioEncoding.Dolby_AC3
                                            ? AudioEncoding.Dolby_AC3
                                            : AudioEncoding.MPEG_2_Layer_II;
                    }

                    if (container == ContainerFormats.MP4)
                    {
                        audioEncoding = AudioEncoding.AAC;
                    }

                    // The fake property holds its value only in memory, so setting it never
                    // reaches the transcoder profile.
                    ret = new PttEncodingPropertyFake<AudioEncoding>(
                        audioEncoding);
                }

                return ret;
            }
        }

        public IEncoderProperty<double> Quality
        {
            get
            {
                // The quality wrapper receives the bitrate-mode property, not a bitrate-mode
                // value.
                return new PttAudioQualityProperty(this._audioPropertyContainer, this.BitrateMode);
            }
        }

        public IEncoderProperty<double> Compression
        {
            get
            {
                return new PttDoubleProperty(this._audioPropertyContainer, "NMT.AudioProperty.CompressionLevel");
            }
        }

        public IEncoderProperty<BitrateMode> BitrateMode
        {
            get
            {
                return
                    PttEncoderPropertyFactory.CreateBitrateModeProperty(
                        this._audioPropertyContainer, "NMT.AudioProperty.BitrateMode");
            }
        }

        public IEncoderProperty<bool> Passthrough
        {
            get
            {
                return PttEncoderPropertyFactory.CreatePassthroughProperty(this._audioPropertyContainer);
            }
        }

        public IEncoderProperty<double> AmpFactor
        {
            get
            {
                return new PttDoubleProperty(this._audioPropertyContainer, "NMT.AudioProperty.AmpFactor");
            }
        }

        /// <summary>
        /// index selects which audio stream container is fetched from the encoder's profile.
        /// </summary>
        public PttAudioEncoder(PttEncoder encoder, int index)
        {
            this._encoder = encoder;

            this._audioPropertyContainer = null;
            try
            {
                // Any exception from this lookup is discarded and the field stays null.
                this._audioPropertyContainer = encoder.Profile.get_AudioPropertyContainer(index);
            }
            catch (Exception)
            {
            }
        }
    }
}
