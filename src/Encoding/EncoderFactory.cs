/*
 * Turns a recode profile into settings on PTT encoder objects. CreateEncoder builds either a DVD
 * encoder or a file encoder from the profile. SetEncoderProperties then reads the profile together
 * with the source media item and pushes codec, frame rate, resolution, bitrate or quality, aspect,
 * deinterlacing and per-track audio values onto the encoder through SetValueIfSupported. Most
 * steps sit in their own try block that swallows exceptions, so one rejected property does not
 * stop the rest. Where the encoder refuses a profile value and keeps its own, the profile is
 * overwritten and OnPropertyChanged is raised. SetFitToTargetBitrate is a separate pass that
 * probes estimated sizes across a container's encoders to pick one shared video bitrate.
 */
using Ellemex.Framework.SmmBasics;
using Ellemex.Framework.SmmContracts;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.CommonContracts.Encoding;
using Ellemex.Recode.Encoding.PTT;
using Ellemex.Recode.JobManager;
using System;
using System.Linq;

namespace Ellemex.Recode.Encoding
{
    /// <summary>
    /// Holds extension methods on encoder interfaces; its only shared state is the lock used by
    /// CreateEncoder.
    /// </summary>
    public static class EncoderFactory
    {
        /// <summary>
        /// Writes the attribute's ID into the property only when the ID has a value. It returns
        /// false both when the value is missing and when the property rejects it, so the result
        /// cannot tell these two cases apart.
        /// </summary>
        public static bool SetAttributeIfSupported(this IEncoderProperty<int> encoderProperty, ProfileAttribute<int?> attribute)
        {
            if (attribute.ID.HasValue)
            {
                return encoderProperty.SetValueIfSupported(attribute.ID.Value);
            }
            return false;
        }
        /// <summary>
        /// Same null and rejection handling as the int overload above, for double-valued
        /// properties.
        /// </summary>
        public static bool SetAttributeIfSupported(this IEncoderProperty<double> encoderProperty, ProfileAttribute<double?> attribute)
        {
            if (attribute.ID.HasValue)
            {
                return encoderProperty.SetValueIfSupported(attribute.ID.Value);
            }
            return false;
        }

        /// <summary>
        /// Serializes every CreateEncoder call across threads; it guards only encoder construction,
        /// not the property setting done afterwards.
        /// </summary>
        static object _createEncoderLocker = new object();
        /// <summary>
        /// Create encoder object from profile and add audio encoders for each track if necessary.
        /// </summary>
        public static IEncoder CreateEncoder(RecodeBaseProfile baseProfile, int audioStreamCount = 1)
        {
            lock (_createEncoderLocker)
            {
                PttEncoder encoder = null;

                // Only the DVD video format selects the DVD encoder, which takes no audio stream
                // count; every other format, None included, gets a file encoder built for
                // audioStreamCount tracks.
                if (baseProfile.VideoFormatID.ID == VideoEncoding.DVD)
                {
                    encoder = new PttDvdEncoder(baseProfile);
                }
                else
                {
                    encoder = new PttFileEncoder(baseProfile,audioStreamCount);
                }

                // An encoder whose Profile came out null is dropped, so callers must be ready for
                // a null return.
                if (encoder != null && encoder.Profile != null)
                {
                    return encoder;
                }

                return null;
            }
        }

        /// <summary>
        /// Applies the profile's audio format to the encoder. If the encoder rejects it, the
        /// profile is rewritten to the encoder's current format and a change is raised, so the
        /// passthrough decision below uses the format that will actually be encoded.
        /// </summary>
        static void SetAudioEncoding(this IAudioEncoder audioEncoder, ProfileAudioAttributes audioAttributes, IAudioStream audioStream)
        {
            try
            {
                var encoding = audioEncoder.Encoding;
                if (!encoding.SetValueIfSupported(audioAttributes.AudioFormatID.ID))
                {
                    audioAttributes.AudioFormatID.ID = encoding.Value;
                    audioAttributes.OnPropertyChanged("AudioFormatID");
                }
            }
            catch (Exception) { }
            // This reads the possibly corrected format ID, so it has to run after the encoding
            // step above.
            bool isPassThrough = ProfileExtensions.PassThroughFormats.Contains(audioAttributes.AudioFormatID.ID);


            try
            {
                audioEncoder.Passthrough.SetValueIfSupported(isPassThrough);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Resolves the output channel layout from the profile, the source stream and the master
        /// profile, then sets it on the encoder. With a null stream, the profile's channel value is
        /// sent unchanged, Automatic included.
        /// </summary>
        static void SetAudioChannels(this IAudioEncoder audioEncoder, RecodeBaseProfile masterProfile, ProfileAudioAttributes audioAttributes, IAudioStream audioStream)
        {
            try
            {
                var channelProperty = audioAttributes.AudioChannelID.ID;
                if (audioStream != null)
                {
                    // Automatic maps the source channel count to a layout, after clamping it to
                    // the master profile's allowed range when a master exists: 1, 2, 6 and 8
                    // channels become mono, stereo, 5.1 and 7.1. Any other count leaves Automatic
                    // in place.
                    if (channelProperty == AudioChannel.Automatic)
                    {
                        int numChannels = masterProfile != null ? masterProfile.Audio.AudioChannelID.GetValueWithinAllowedRange(audioStream.Channels) : audioStream.Channels;
                        if (numChannels == 1)
                        {
                            channelProperty = AudioChannel.Mono;
                        }
                        else if (numChannels == 2)
                        {
                            channelProperty = AudioChannel.Stereo;
                        }
                        else if (numChannels == 6)
                        {
                            channelProperty = AudioChannel.FiveOne;
                        }
                        else if (numChannels == 8)
                        {
                            channelProperty = AudioChannel.SevenOne;
                        }
                    }
                    // src channels override setting
                    if (audioStream.Channels < (int)channelProperty)
                    {
                        // Compares the layout's integer value with the source channel count. A
                        // larger setting is lowered only when the source count equals the FiveOne,
                        // Stereo or Mono value; for any other count the setting stays as it is.
                        if (audioStream.Channels == (int)AudioChannel.FiveOne)
                            channelProperty = AudioChannel.FiveOne;
                        else if (audioStream.Channels == (int)AudioChannel.Stereo)
                            channelProperty = AudioChannel.Stereo;
                        else if (audioStream.Channels == (int)AudioChannel.Mono)
                            channelProperty = AudioChannel.Mono;
                    }
                }
                var encoderProperty = audioEncoder.Channels;
                // The fallback runs only for list-restricted properties; when a range-restricted
                // property rejects the value, it is left unset.
                if (!encoderProperty.SetValueIfSupported(channelProperty) && encoderProperty.Restriction == PropertyRestriction.List)
                {
                    // Fallback for inconsistent selected profiles (SCKM return a more complex supported channel list on dual audio tracks than the profile settings)
                    AudioChannel supported = AudioChannel.Mono;
                    // Walks the supported values and keeps the last one reached before a larger
                    // value. At the first larger value it picks whichever of the two is nearer,
                    // and on a tie it takes the larger. Example: wanted 6 with list 2, 8 gives a
                    // distance of 2 up and 4 down, so 8 is chosen. An empty list leaves Mono.
                    foreach (AudioChannel channel in encoderProperty.SupportedValues)
                    {
                        if (channel > channelProperty)
                        {
                            supported = ((int)channel - (int)channelProperty) > ((int)channelProperty - (int)supported) ? supported : channel;
                            break;
                        }
                        supported = channel;
                    }
                    encoderProperty.SetValueIfSupported(supported);
                }

                // The profile is rewritten only when it held a fixed layout; an Automatic profile
                // stays Automatic even though a concrete layout was chosen for this stream.
                if (audioAttributes.AudioChannelID.ID != AudioChannel.Automatic && channelProperty != audioAttributes.AudioChannelID.ID)
                {
                    audioAttributes.AudioChannelID.ID = channelProperty;
                    audioAttributes.OnPropertyChanged("AudioChannelID");
                }

            }
            catch (Exception) { }
        }

        /// <summary>
        /// The order matters. The passthrough codec check and the format come first. The default
        /// bitrate further down reads the channel value the encoder accepted in the channel step.
        /// AmpFactor, quality and compression are stored in thousandths in the profile, so a stored
        /// 1500 becomes 1.5.
        /// </summary>
        public static void SetProfileAudioAttributes(this IAudioEncoder audioEncoder, RecodeBaseProfile masterProfile, ProfileAudioAttributes audioAttributes, IAudioStream audioStream)
        {            
            audioEncoder.ValidateAudioPassthroughCodec(masterProfile, audioAttributes, audioStream);
            
            audioEncoder.SetAudioEncoding(audioAttributes, audioStream);

            // A stored amplification of 1000 becomes a factor of 1.0.
            audioEncoder.AmpFactor.SetValueIfSupported(((double)audioAttributes.AmpFactor) / 1000);

            try
            {
                audioEncoder.BitrateMode.SetValueIfSupported(audioAttributes.AudioBitRateModeID.ID);
            }
            catch (Exception) { }

            audioEncoder.SetAudioChannels(masterProfile, audioAttributes, audioStream);

            try
            {
                AudioSamplingRate sampleRateProperty = audioAttributes.AudioSamplingRateID.ID;
                // Automatic takes the source stream's sample rate. Without a stream, the Automatic
                // enum value itself is cast to int and handed to the best-match helper.
                int samplingRateProperty = sampleRateProperty == AudioSamplingRate.Automatic && audioStream != null ? audioStream.SampleRate : (int)sampleRateProperty;

                NumericPropertiesHelper.SetBestMatchingSupportedValue(audioEncoder.SampleRate, samplingRateProperty);
            }
            catch (Exception) { }

            try
            {
                // The fallback for an Automatic bitrate depends on the channel layout the encoder
                // accepted above: Bps128000 by default, Bps256000 for 5.1 and Bps320000 for 7.1.
                AudioBitRate rateProperty = AudioBitRate.Bps128000;
                if (audioEncoder.Channels.IsSupported)
                {
                    if (audioEncoder.Channels.Value == AudioChannel.FiveOne)
                    {
                        rateProperty = AudioBitRate.Bps256000;
                    }
                    else if (audioEncoder.Channels.Value == AudioChannel.SevenOne)
                    {
                        rateProperty = AudioBitRate.Bps320000;
                    }
                }

                var rate = audioAttributes.AudioBitRateID.ID;
                // Automatic prefers the source stream's bitrate when it is positive and otherwise
                // uses the channel-based fallback. A fixed profile bitrate is used as given and is
                // never clamped by the master profile.
                int bitrateProperty = rate == AudioBitRate.Automatic ?
                                        (audioStream != null && audioStream.BitRate > 0 ? audioStream.BitRate : (int)rateProperty)
                                        : (int)rate;
                if (rate == AudioBitRate.Automatic && masterProfile != null)
                {
                    bitrateProperty = masterProfile.Audio.AudioBitRateID.GetValueWithinAllowedRange(bitrateProperty);
                }

                NumericPropertiesHelper.SetBestMatchingSupportedValue(audioEncoder.Bitrate, bitrateProperty);
            }
            catch (Exception) { }

            try
            {
                audioEncoder.Quality.SetValueIfSupported(((double)audioAttributes.AudioQuality) / 1000);
            }
            catch (Exception) { }

            try
            {
                audioEncoder.Compression.SetValueIfSupported(((double)audioAttributes.CompressionLevel) / 1000);
            }
            catch (Exception) { }

            // Falls back to 16 bits when the profile has no value or one of zero or less.
            int bitsPerSampleProperty = 16;
            if (audioAttributes.BitsPerSample.ID.HasValue)
            {
                if (audioAttributes.BitsPerSample.ID.Value > 0)
                {
                    bitsPerSampleProperty = audioAttributes.BitsPerSample.ID.Value;
                }
            }

            try
            {
                NumericPropertiesHelper.SetBestMatchingSupportedValue(audioEncoder.BitsPerSample, bitsPerSampleProperty);
            }
            catch (Exception) { }

        }

        /// <summary>
        /// Set encoding to one or two pass.
        /// </summary>
        public static void SetEncodingPass(this IEncoder encoder, EncodingPassValues value)
        {
            try
            {
                // Exceptions from encoders that lack this property are swallowed.
                encoder.Video.EncodingPass.SetValueIfSupported(value);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Select the video codec of the profile, falling back to a codec the encoder supports.
        /// </summary>
        public static void SetVideoFormat(this IEncoder encoder, RecodeBaseProfile profile)
        {
            try
            {
                var codingProperty = encoder.Video.Encoding;
                // The supported codecs are copied into an array once, so they can be searched and
                // indexed below.
                var supportedValues = codingProperty.SupportedValues.ToArray();

                // The fallback runs when the profile codec is not listed or the set fails. It
                // keeps the encoder's current codec if that is listed, otherwise the first listed
                // one. It writes the choice back to the profile with a change notification and
                // then sets it again. An empty list leaves both the profile and the encoder
                // untouched.
                if (!supportedValues.Contains(profile.VideoFormatID.ID) || !codingProperty.SetValueIfSupported(profile.VideoFormatID.ID))
                {
                    if (supportedValues.Length > 0)
                    {
                        profile.VideoFormatID.ID = supportedValues.Contains(codingProperty.Value) ? codingProperty.Value : supportedValues[0];
                        profile.OnPropertyChanged("VideoFormatID");
                        codingProperty.SetValueIfSupported(profile.VideoFormatID.ID);
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Set quality or bitrate Values depended on the current state of the profile.
        /// </summary>
        public static void SetVideoBitrate(this IEncoder encoder, RecodeBaseProfile profile)
        {
            try
            {
                // Every mode other than Variable derives an explicit bitrate; Variable only sets a
                // quality factor in the else branch.
                if (profile.VideoBitRateModeID.ID != BitrateMode.Variable)
                {
                    int bitrate = 0;
                    // Video bitrate target size
                    if (profile.OutputSizeTypeID.ID == OutputSizeTypes.TargetSize)
                    {
                        // For TargetSize, the profile's quality value is converted to a bitrate
                        // against the master profile's size type, or against LargeSize when there
                        // is no master.
                        var masterProfile = RecodeJobManager.GetMasterProfile(profile);
                        if (masterProfile != null)
                        {
                            bitrate = encoder.QualityValueToBitrate(profile.VideoQuality, masterProfile.OutputSizeTypeID.ID);
                        }
                        else
                        {
                            bitrate = encoder.QualityValueToBitrate(profile.VideoQuality, OutputSizeTypes.LargeSize);
                        }
                    }
                    // Video bitrate quality factor            
                    else if (profile.OutputSizeTypeID.ID != OutputSizeTypes.OriginalSize)
                    {
                        // Preset size types use a quality factor looked up per codec and size
                        // type. OriginalSize skips both branches and leaves the bitrate at 0.
                        double qualityFactor = EncoderQuality.GetQualityFactorForQualityPreset(profile.VideoFormatID.ID, profile.OutputSizeTypeID.ID);
                        bitrate = encoder.QualityFactorToBitrate(qualityFactor);
                    }

                    // A bitrate of 0 means none was derived, so the encoder keeps its current
                    // bitrate.
                    if (bitrate != 0)
                    {
                        var masterProfile = RecodeJobManager.GetMasterProfile(profile);
                        VideoEncoding codec = profile.VideoFormatID.ID;
                        if (masterProfile != null && masterProfile.HasBitrateLimitation(codec))
                        {
                            var limitation = masterProfile.GetBitrateLimitation(codec);
                            // Item1 acts as the minimum and Item2 as the maximum. The maximum is
                            // applied last, so it wins if the two overlap. Example: limits (500,
                            // 2000) turn 3000 into 2000 and 300 into 500.
                            if (limitation.Item1 > bitrate)
                            {
                                bitrate = limitation.Item1;
                            }
                            if (limitation.Item2 < bitrate)
                            {
                                bitrate = limitation.Item2;
                            }
                        }
                        NumericPropertiesHelper.SetBestMatchingSupportedValue(encoder.Video.Bitrate, bitrate);
                    }
                    // The precision attribute goes to Quality in every non-variable mode, even
                    // when no bitrate was set.
                    encoder.Video.Quality.SetAttributeIfSupported(profile.EncodingPrecisionID);
                }
                else
                {
                    double factor = 0;
                    // In variable mode, TargetSize uses the profile's own VBR quality directly.
                    // Other size types map to a preset level, and OriginalSize or any unlisted
                    // type falls to Good.
                    if (profile.OutputSizeTypeID.ID == OutputSizeTypes.TargetSize)
                    {
                        factor = profile.VBRVideoQuality;
                    }
                    else
                    {
                        switch (profile.OutputSizeTypeID.ID)
                        {
                            case OutputSizeTypes.SmallSize:
                                factor = EncoderQuality.EncodingVBRQualityMap[EncoderQuality.QualityFactor.Low];
                                break;
                            case OutputSizeTypes.MediumSize:
                                factor = EncoderQuality.EncodingVBRQualityMap[EncoderQuality.QualityFactor.Moderate];
                                break;
                            case OutputSizeTypes.LargeSize:
                                factor = EncoderQuality.EncodingVBRQualityMap[EncoderQuality.QualityFactor.Good];
                                break;
                            case OutputSizeTypes.VeryLarge:
                                factor = EncoderQuality.EncodingVBRQualityMap[EncoderQuality.QualityFactor.VeryGood];
                                break;
                            default:
                                factor = EncoderQuality.EncodingVBRQualityMap[EncoderQuality.QualityFactor.Good];
                                break;
                        }
                    }
                    encoder.Video.Quality.SetValueIfSupported(factor);
                }
            }
            catch (Exception) { }

        }

        /// <summary>
        /// Sets the bitrate on every encoder in the container, asks the media source to
        /// re-estimate, and returns the compressed size divided by 1024 twice and truncated. The
        /// encoders stay at the probed bitrate, so the caller must set the final value afterwards.
        /// </summary>
        static int GetSizeAtSelectedBitrate(EncoderContainer encoderContainer, int bitrate, IMediaSource mediaSource)
        {
            foreach (IEncoder encoder in encoderContainer.Encoders)
            {
                encoder.Video.Bitrate.SetValueIfSupported(bitrate);
            }
            mediaSource.UpdateEstimatedSize();
            return (int)(mediaSource.CompressedSize / 1024 / 1024);
        }

        /// <summary>
        /// Picks one bitrate expected to yield targetSize, in the same unit the probe returns. It
        /// interpolates linearly between the sizes estimated at the range minimum and maximum. It
        /// returns without changes when the default encoder's bitrate is unsupported, has no range,
        /// or is currently 0.
        /// </summary>
        public static void SetFitToTargetBitrate(this EncoderContainer encoderContainer, int targetSize, IMediaSource mediaSource)
        {
            var propertyBitrate = encoderContainer.Default.Video.Bitrate;
            if (!propertyBitrate.IsSupported || propertyBitrate.SupportedRange == null || propertyBitrate.Value == 0)
            {
                return;
            }
            int minBitrate = propertyBitrate.SupportedRange.Min;
            int maxBitrate = propertyBitrate.SupportedRange.Max;
            int step = propertyBitrate.SupportedRange.Step;
            int minBitrateSize = 0;
            int maxBitrateSize = 0;

            // Both probes change the encoders' bitrates as a side effect; the final loop below
            // overwrites them.
            minBitrateSize = GetSizeAtSelectedBitrate(encoderContainer, minBitrate, mediaSource);
            maxBitrateSize = GetSizeAtSelectedBitrate(encoderContainer, maxBitrate, mediaSource);
            // Clamps the target into the span of sizes that can be reached, so the interpolation
            // stays within the bitrate range.
            if (targetSize < minBitrateSize)
            {
                targetSize = minBitrateSize;
            }
            if (targetSize > maxBitrateSize)
            {
                targetSize = maxBitrateSize;
            }
            // Equal probe sizes take the minimum and avoid a division by zero. Example: range 500
            // to 5000, sizes 10 and 100, target 40 gives 30/90 of 4500, which is 1500, plus 500,
            // so 2000.
            int adaptedBitrate = maxBitrateSize == minBitrateSize ? minBitrate : (int)(((double)(targetSize - minBitrateSize) / (maxBitrateSize - minBitrateSize)) * (maxBitrate - minBitrate)) + minBitrate;
            // Rounds to the nearest multiple of step, with halves going up. With step 100, 2049
            // becomes 2000 and 2050 becomes 2100.
            adaptedBitrate = ((adaptedBitrate + step / 2) / step) * step;

            // Applies the final bitrate to all encoders, replacing the last probed value.
            foreach (IEncoder encoder in encoderContainer.Encoders)
            {
                encoder.Video.Bitrate.SetValueIfSupported(adaptedBitrate);
            }
        }

        /// <summary>
        /// Set each encoder property from profile  
        /// </summary>
        public static void SetEncoderProperties(this IEncoder encoder, RecodeBaseProfile profile, IStreamContainer mediaItem,  bool audioOnly = false)
        {
            // Fetched once and reused below to clamp frame rate, resolution and audio values.
            var masterProfile = RecodeJobManager.GetMasterProfile(profile);
            try
            {
                // DVD can only be encoded with audio only or with both audio and video streams ---> ignore mediaItem and profiles audio only setting
                if (!audioOnly)
                {
                    // Target size output
                    if (profile.OutputSizeTypeID.ID == OutputSizeTypes.OriginalSize)
                    {
                        // The fit-to-target value is multiplied by 1024 twice as a long; only the
                        // OriginalSize output type sets it, and every other type resets the target
                        // size to 0.
                        encoder.TargetSize.SetValueIfSupported(profile.OutputFitToTargetSizeID.NumValue * 1024L * 1024L);                        
                    }
                    else
                    {
                        encoder.TargetSize.SetValueIfSupported(0L);
                    }

                    // A None codec skips every video setting; the audio tracks below are still
                    // configured.
                    if (profile.VideoFormatID.ID != VideoEncoding.None)
                    {
                        IVideoStream videoStream = null;
                        // WORKAROUND: Retreive (first) source video stream. In case of a wmv with audio and video in one stream only this stream is returned
                        // For other formats, e.g. avi or mp4, multiple video streams may be present
                        if (mediaItem != null)
                        {
                            // Only the first video stream among the item's descendants drives
                            // frame rate, resolution and deinterlacing.
                            videoStream = mediaItem.Descendants().FirstOrDefault(o => o is IVideoStream) as IVideoStream;
                        }

                        // Codec format
                        encoder.SetVideoFormat(profile);

                        // Framerate
                        try
                        {
                            // Automatic uses the source frame rate; otherwise the profile value is
                            // in thousandths, so 29970 becomes 29.97. Automatic without a stream
                            // also falls back to the profile value.
                            double framerate = profile.FrameRateID.ID == FrameRate.Automatic && videoStream != null ? videoStream.FrameRate : (double)(profile.FrameRateID.NumValue) / 1000;
                            if (profile.FrameRateID.ID == FrameRate.Automatic && masterProfile != null)
                            {
                                // The rate is scaled to thousandths for the master profile's range
                                // check and scaled back afterwards.
                                framerate = masterProfile.FrameRateID.GetValueWithinAllowedRange((int)(1000 * framerate)) / 1000d;
                            }
                            NumericPropertiesHelper.SetBestMatchingSupportedValue(encoder.Video.Framerate, framerate);
                        }
                        catch (Exception) { }

                        // Resolution
                        try
                        {
                            if (videoStream != null)
                            {
                                // Resolution is set only when a source video stream exists, and
                                // the item's rotation is passed along with both profiles.
                                ResolutionHelper.SetCorrectedResolution(encoder, profile, masterProfile, videoStream, ((IMediaItem)mediaItem).Rotate);
                            }
                        }
                        catch (Exception) { }

                        // Bitrate mode
                        try
                        {
                            // The bitrate mode is set before SetVideoBitrate, which branches on
                            // the profile's mode.
                            encoder.Video.BitrateMode.SetValueIfSupported(profile.VideoBitRateModeID.ID);
                        }
                        catch (Exception) { }

                        // Video bitrate and quality
                        encoder.SetVideoBitrate(profile);

                        // Aspect ratio
                        try
                        {
                            // A null media item uses a default CropRect, which makes the item
                            // count as uncropped below.
                            var crop = mediaItem != null ? ((IMediaItem)mediaItem).Crop : new CropRect();

                            // A rotation of 90 or 270 counts as a switched orientation; the flag
                            // is inverted when passed to SetAspectValue.
                            bool bSwitch = mediaItem != null ? ((IMediaItem)mediaItem).Rotate == 90 || ((IMediaItem)mediaItem).Rotate == 270 : false;
                            bool bIsCropped = !crop.IsEmpty;

                            // Automatic becomes Calculate only when the item has a non-empty crop;
                            // any other selection is used as given.
                            AspectSelection selection = profile.AspectRatioID.ID == AspectSelection.Automatic && bIsCropped ? AspectSelection.Calculate : profile.AspectRatioID.ID;

                            PttAspectProperty property = encoder.Video.AspectRatio as PttAspectProperty;

                            PttFileStreamContainer container = mediaItem as PttFileStreamContainer;
                            double d = 0.0;
                            if (container != null && container.StreamMetaData != null)
                            {
                                d = container.StreamMetaData.GetDouble(PropertyKeyFactory.Create(PredefinedPropertyKey.AspectRatio));
                                container.StreamMetaData.GetDimension(PropertyKeyFactory.Create(PredefinedPropertyKey.DisplayDimension));
                            }


                            // The metadata aspect is pushed through the PTT aspect property only
                            // when both exist and the value is positive. Otherwise only the
                            // selection is set.
                            if (property != null && d > 0)
                            {
                                property.SetAspectValue(d, !bSwitch);
                                property.SetValueIfSupported(selection);
                            }
                            else
                            {
                                encoder.Video.AspectRatio.SetValueIfSupported(selection);
                            }
                        }
                        catch (Exception) { }

                        // Encoding pass
                        encoder.SetEncodingPass(profile.EncodingMethodID.ID);

                        // Deinterlacing
                        try
                        {
                            // AutoDetect deinterlaces only interlaced sources, using
                            // CopyFieldsHalfSize. An explicit method always marks the signal
                            // interlaced, and None marks it progressive.
                            if (profile.DeinterlaceID.ID == Deinterlacing.AutoDetect)
                            {
                                if (videoStream != null && videoStream.ScanType == VideoScanType.Interlaced)
                                {
                                    encoder.Video.Deinterlacing.SetValueIfSupported(Deinterlacing.CopyFieldsHalfSize);
                                    encoder.Video.SignalType.SetValueIfSupported(VideoSignalType.Interlaced);
                                }
                                else
                                {
                                    encoder.Video.SignalType.SetValueIfSupported(VideoSignalType.Progressive);
                                }
                            }
                            else if (profile.DeinterlaceID.ID != Deinterlacing.None)
                            {
                                encoder.Video.Deinterlacing.SetValueIfSupported(profile.DeinterlaceID.ID);
                                encoder.Video.SignalType.SetValueIfSupported(VideoSignalType.Interlaced);
                            }
                            else
                            {
                                encoder.Video.SignalType.SetValueIfSupported(VideoSignalType.Progressive);
                            }
                        }
                        catch (Exception) { }

                        // Resizing method
                        try
                        {
                            encoder.Video.ResizingMethod.SetValueIfSupported(profile.ResizingMethodID.ID);
                        }
                        catch (Exception) { }

                        // Experimental EllemexDigital properties
                        if (encoder.EncoderType == "NMT.ProfileType.EllemexDigital.Generic..{3A1C53C4-A946-4218-939F-B744F03318F3}")
                        {
                            try
                            {
                                encoder.SetMaxKeyframeInterval(profile);
                                encoder.Video.MaxReferenceFrames.SetAttributeIfSupported(profile.MaxReferenceFrames);
                                encoder.Video.UMotionVectors.SetAttributeIfSupported(profile.UMotionVectors);
                                encoder.Video.Deblocking.SetAttributeIfSupported(profile.Deblocking);
                                encoder.Video.DeblockingStrength.SetAttributeIfSupported(profile.DeblockingStrength);
                                encoder.Video.FourMotionVectorsPM.SetAttributeIfSupported(profile.FourMotionVectorsPM);
                                encoder.Video.BidirectPrediction.SetAttributeIfSupported(profile.BidirectPrediction);
                                encoder.Video.MaxConsBFrames.SetAttributeIfSupported(profile.MaxConsBFrames);
                                encoder.Video.Cabac.SetAttributeIfSupported(profile.Cabac);
                                encoder.Video.WPrediction.SetAttributeIfSupported(profile.WPrediction);
                                encoder.Video.InterlacedEnc.SetAttributeIfSupported(profile.InterlacedEnc);
                                encoder.Video.QuaterPixelPrecision.SetAttributeIfSupported(profile.QuaterPixelPrecision);
                                encoder.Video.GMotionCompensation.SetAttributeIfSupported(profile.GMotionCompensation);
                                encoder.Video.Transform8x8.SetAttributeIfSupported(profile.Transform8x8);
                                encoder.Video.PictureLevel.SetAttributeIfSupported(profile.PictureLevel);
                                encoder.Video.MacroblockLevel.SetAttributeIfSupported(profile.MacroblockLevel);
                            }
                            catch (Exception) { }
                        }
                    } // VideoFormatID
                }

                // Runs in audio-only mode too. Enabled audio streams are ordered by Index and
                // paired by position with encoder audio slots 0, 1, 2 and so on; disabled streams
                // take no slot. A stream without profile attributes, or a slot the encoder does
                // not return, is skipped but still uses up an index.
                var audioStreams = mediaItem.Descendants().Where(a => a is IAudioStream && a.Enabled).OrderBy(a => a.Index).Select(a => a as IAudioStream);
                int index = 0;
                foreach (IAudioStream audioStream in audioStreams)
                {
                    IAudioEncoder audioEncoder = encoder.Audio(index++);
                    ProfileAudioAttributes audioAttributes = audioStream is IAudioStreamWithProfile ? (audioStream as IAudioStreamWithProfile).AudioAttributes : null;

                    if (audioEncoder != null && audioAttributes != null)
                    {
                        audioEncoder.SetProfileAudioAttributes(masterProfile, audioAttributes, audioStream);
                    }
                }
            }
            catch (Exception) { }
        }


        /// <summary>
        /// An explicit profile value wins. A null or 0 value derives the interval from the output
        /// resolution: 300 at or below 320x240, 30 at or above 1280x720, and linear in between.
        /// </summary>
        static void SetMaxKeyframeInterval(this IEncoder encoder, RecodeBaseProfile profile)
        {
            var prop = encoder.Video.MaxKeyframeInterval;
            // Leaves unsupported or read-only properties untouched.
            if (prop.IsSupported && !prop.IsReadOnly)
            {
                long MinResolution = 320*240;
                long MaxResolution = 1280*720;
                int value = 149;
                if (profile.MaxKeyframeInterval.ID == null || profile.MaxKeyframeInterval.ID == 0)
                {
                    long resolution = profile.ResolutionX*profile.ResolutionY;
                    if (resolution <= MinResolution)
                    {
                        value = 300;
                    }
                    else if (resolution >= MaxResolution)
                    {
                        // 1 Sec
                        value = 30;
                    }
                    else
                    {
                        // Example for 640x480 = 307200: 270 times 230400 is 62208000, and integer
                        // division by 844800 gives 73, so the value is 227.
                        value = (int)(300 - (270)*(resolution - MinResolution) / (MaxResolution - MinResolution));
                    }
                }
                else
                {
                    value = profile.MaxKeyframeInterval.ID.Value;
                }

                prop.SetValueIfSupported(value);
            }
        }
    }
}
