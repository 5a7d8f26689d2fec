/*
 * Extension methods that drive a COM media playback component: most public operations ask the
 * player for one typed sub-interface, run a small delegate against it, and release it again. There
 * are three request paths: runtime control interfaces, which are checked with IsInterfaceSupported
 * first, setup interfaces and settings interfaces. Each interface is identified by the
 * GuidAttribute declared on the requested type. The Run helpers turn COM and InvalidCastException
 * failures into a false result or a silent no-op and rethrow anything else, so callers should read
 * false as "not available right now". Any interface obtained through a helper is released in a
 * finally block, so a delegate must not keep that reference after it returns.
 */
using Ellemex.Recode.Properties;
using Ellemex.Framework.Toolkit;
using NMPlaybackComponentLib;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;

namespace Ellemex.Recode.Helper
{
    internal static class MediaPlaybackExtensions
    {
        #region Seeking

        /// <summary>
        /// Passes TimeSpan.Ticks to the seeking interface without clamping. It returns false when
        /// the interface cannot be obtained or the call fails with a COM or cast exception.
        /// SeekToPosition, by contrast, clamps the position to the seek range.
        /// </summary>
        public static bool Seek(this NMPCAdvancedMediaPlaybackClass mediaPlayback, TimeSpan position)
        {
            return mediaPlayback.RunControlInterface<INMPCRTSeeking>(seeking =>
            {
                seeking.Seek(position.Ticks);
                // True only means Seek returned without throwing; any outcome the component
                // reports itself is not checked.
                return true;
            });
        }

        #endregion

        #region Playback

        /// <summary>
        /// True means Play was called without a COM or cast exception, not that playback has
        /// actually started.
        /// </summary>
        public static bool TryPlay(this NMPCAdvancedMediaPlaybackClass mediaPlayback)
        {
            return mediaPlayback.RunControlInterface<INMPCRTPlayback>(playback =>
            {
                playback.Play();
                return true;
            });
        }

        /// <summary>
        /// Same contract as TryPlay: true only means Stop returned without a COM or cast exception.
        /// </summary>
        public static bool TryStop(this NMPCAdvancedMediaPlaybackClass mediaPlayback)
        {
            return mediaPlayback.RunControlInterface<INMPCRTPlayback>(playback =>
            {
                playback.Stop();
                return true;
            });
        }

        /// <summary>
        /// Returns false both when playback is not paused and when the playback interface could not
        /// be obtained, so callers cannot tell these two cases apart.
        /// </summary>
        public static bool IsPaused(this NMPCAdvancedMediaPlaybackClass mediaPlayback)
        {
            return mediaPlayback.RunControlInterface<INMPCRTPlayback>(playback =>
            {
                return playback.IsPaused();
            });
        }

        /// <summary>
        /// A speed of exactly 1.0 goes through the generic setter. Other positive values use the
        /// forward setter and negative values use the backward setter. For example, 2.0 calls
        /// TrySetForwardPlaybackSpeedTo(2.0) and -0.5 calls TrySetBackwardPlaybackSpeedTo(-0.5). A
        /// speed of 0 makes the &amp;&amp; short-circuit to false without calling the component.
        /// </summary>
        public static bool TrySetPlaybackSpeedTo(this NMPCAdvancedMediaPlaybackClass mediaPlayback, double speed)
        {
            return mediaPlayback.RunControlInterface<INMPCRTPlaybackSpeed>(speedControl =>
            {
                if (speed != 1.0)
                {
                    return speed > 0 ? speedControl.TrySetForwardPlaybackSpeedTo(speed) : speed < 0 && speedControl.TrySetBackwardPlaybackSpeedTo(speed);
                }
                return speedControl.TrySetPlaybackSpeedTo(1.0);
            });
        }

        /// <summary>
        /// Uses the Action overload, so a missing interface or a COM failure is swallowed and
        /// callers get no feedback on whether the frame step happened.
        /// </summary>
        public static void FrameStepGoForward(this NMPCAdvancedMediaPlaybackClass mediaPlayback)
        {
            mediaPlayback.RunControlInterface<INMPCRTFrameStep>(framestep =>
            {
                framestep.FrameStepGoForward();
            });
        }

        /// <summary>
        /// Mirror of FrameStepGoForward with the same silent-failure behaviour.
        /// </summary>
        public static void FrameStepGoBackward(this NMPCAdvancedMediaPlaybackClass mediaPlayback)
        {
            mediaPlayback.RunControlInterface<INMPCRTFrameStep>(framestep =>
            {
                framestep.FrameStepGoBackward();
            });
        }

        #endregion

        #region Seeking

        /// <summary>
        /// The lambda writes the captured local. If the seeking interface is unavailable or the
        /// call fails, the method returns TimeSpan.Zero, which looks the same as a real position at
        /// the very start of the media.
        /// </summary>
        public static TimeSpan GetPosition(this NMPCAdvancedMediaPlaybackClass mediaPlayback)
        {
            var position = TimeSpan.Zero;
            mediaPlayback.RunControlInterface<INMPCRTSeeking>(seeking =>
            {
                position = TimeSpan.FromTicks(seeking.GetCurrentPosition());
            });
            return position;
        }
        
        /// <summary>
        /// Works on a seeking interface the caller already holds, so it does not release it; the
        /// caller keeps ownership. A null interface is logged and ignored rather than thrown.
        /// </summary>
        public static void SeekToPosition(this INMPCRTSeeking seeking, TimeSpan position)
        {
            if (seeking == null)
            {
                Trace.TraceInformation("INMPCRTSeeking was null in SeekToPosition {0}", position.ToString());
                return; // possible if graph was not ready yet
            }

            long lowerBound;
            long higherBound;
            // Both bounds are read, but only the higher bound is used below; a position under the
            // lower bound passes through unchanged.
            seeking.GetSeekRange(out lowerBound, out higherBound);

            //Seek back from end of media since the last 300ms couldn't be processed by video-decoder and will lead to "jump back to beginning of file"
            var suitableHigherBound = new TimeSpan(higherBound - 3000000);

            // 3,000,000 ticks is 300 ms. For example, if higherBound is 600,000,000 ticks (60 s),
            // the limit is 59.7 s. A request for 60 s becomes 59.7 s, while a request for 30 s is
            // sent unchanged.
            if (suitableHigherBound < position)
            {
                position = suitableHigherBound;
            }

            seeking.Seek(position.Ticks);
        }

        #endregion

        #region internal: Extended Interfaces

        /// <summary>
        /// Reads the GuidAttribute on the interface type, which is the COM interface id, and
        /// returns Guid.Empty when T has no such attribute. Every caller treats Guid.Empty as
        /// "cannot be requested" and returns false or does nothing.
        /// </summary>
        private static Guid GetTypeAttributeGuid<T>()
        {
            var guidAttribute = Attribute.GetCustomAttribute(typeof(T), typeof(GuidAttribute)) as GuidAttribute;
            return guidAttribute == null ? Guid.Empty : new Guid(guidAttribute.Value);
        }


        /// <summary>
        /// Returns true only when T has a GUID, the player returns an object castable to T, and the
        /// delegate finishes. It returns false for a null player or delegate, a missing attribute,
        /// a null or wrongly typed result, or a COM or cast exception. Any other exception
        /// propagates after the finally block has released the object.
        /// </summary>
        internal static bool RunSetupInterface<T>(this NMPCAdvancedMediaPlaybackClass mediaPlayback, Action<T> method) where T : class
        {
            T value = null;
            if (mediaPlayback == null || method == null)
            {
                return false;
            }

            try
            {
                var guid = GetTypeAttributeGuid<T>();
                if (guid != Guid.Empty)
                {
                    // The as cast yields null for an object that does not implement T, so that
                    // case falls through to false instead of throwing.
                    value = mediaPlayback.RequestSetupInterface(guid) as T;
                    if (value != null)
                    {
                        method(value);
                        return true;
                    }
                }
                
                return false;
            }
            catch (Exception ex)
            {
                // Exceptions that IsComException accepts, and failed casts, are reported as false.
                // Everything else, including exceptions raised inside the delegate, is rethrown.
                if (ex.IsComException() || ex is InvalidCastException)
                {
                    return false;
                }
                throw;
            }
            finally
            {
                if (value != null)
                {
                    // ReleaseComObject decrements the runtime callable wrapper's reference count
                    // right away instead of leaving the player's object alive until garbage
                    // collection. This is also why delegates must not keep the reference.
                    Marshal.ReleaseComObject(value);
                }
            }
        }

        /// <summary>
        /// Same contract as RunSetupInterface, but it requests through RequestSettingsInterface.
        /// All settings setters in this class route through it.
        /// </summary>
        internal static bool RunSettingsInterface<T>(this NMPCAdvancedMediaPlaybackClass mediaPlayback, Action<T> method) where T : class
        {
            T value = null;
            if (mediaPlayback == null || method == null)
            {
                return false;
            }

            try
            {
                var guid = GetTypeAttributeGuid<T>();
                if (guid != Guid.Empty)
                {
                    value = mediaPlayback.RequestSettingsInterface(guid) as T;
                    if (value != null)
                    {
                        method(value);
                        return true;
                    }
                }
                
                return false;
            }
            catch (Exception ex)
            {
                if (ex.IsComException() || ex is InvalidCastException)
                {
                    return false;
                }
                throw;
            }
            finally
            {
                if (value != null)
                {
                    Marshal.ReleaseComObject(value);
                }
            }
        }

        /// <summary>
        /// Runtime control interfaces are checked with IsInterfaceSupported first, so an
        /// unsupported interface gives false without ever being requested. This method has no
        /// try/catch. Exceptions reach the RunControlInterface overloads, whose finally can still
        /// release the out value because it is assigned as soon as the request returns.
        /// </summary>
        private static bool RequestRuntimeControlInterface<T>(this NMPCAdvancedMediaPlaybackClass mediaPlayback, out T value) where T : class
        {
            value = null;
            if (mediaPlayback == null)
            {
                return false;
            }

            var guid = GetTypeAttributeGuid<T>();
            if (guid != Guid.Empty && mediaPlayback.IsInterfaceSupported(guid))
            {
                value = mediaPlayback.RequestRuntimeControlInterface(guid) as T;
            }
            // Success is judged only by whether the returned object could be cast to T.
            return value != null;
        }

        /// <summary>
        /// The &amp;&amp; chain short-circuits: a null delegate or a failed request returns false
        /// before the delegate runs; otherwise the delegate's own boolean becomes the result.
        /// Because value is filled through the out parameter, the finally block releases it even
        /// when the delegate throws.
        /// </summary>
        internal static bool RunControlInterface<T>(this NMPCAdvancedMediaPlaybackClass mediaPlayback, Predicate<T> method) where T : class
        {
            T value = null;
            try
            {
                return method != null && mediaPlayback.RequestRuntimeControlInterface(out value) && method.Invoke(value);
            }
            catch (Exception ex)
            {
                if (ex.IsComException() || ex is InvalidCastException)
                {
                    return false;
                }
                throw;
            }
            finally
            {
                if (value != null)
                {
                    Marshal.ReleaseComObject(value);
                }
            }
        }

        /// <summary>
        /// Same acquire-and-release sequence as the Predicate overload, but nothing is returned.
        /// Success and failure look identical to callers, which suits fire-and-forget commands.
        /// </summary>
        internal static void RunControlInterface<T>(this NMPCAdvancedMediaPlaybackClass mediaPlayback, Action<T> method) where T : class
        {
            T value = null;
            try
            {
                if (method != null && mediaPlayback.RequestRuntimeControlInterface(out value))
                {
                    method(value);
                };
            }
            catch (Exception ex)
            {
                if (ex.IsComException() || ex is InvalidCastException)
                {
                    // do nothing
                }
                else
                {
                    throw;
                }
            }
            finally
            {
                if (value != null)
                {
                    Marshal.ReleaseComObject(value);
                }
            }
        }
        #endregion internal: Extended Interfaces


        #region Settings

        /// <summary>
        /// True means the settings interface was obtained and the property was written. Whether
        /// decoding really uses hardware can be read back later with IsHardwareAccelerationSet.
        /// </summary>
        public static bool TrySetHardwareAcceleration(this NMPCAdvancedMediaPlaybackClass mediaPlayback, bool enabled)
        {
            return mediaPlayback.RunSettingsInterface<INMPCSABasicVideo>(mode => mode.UseHardwareAcceleration = enabled);
        }


        public static bool TrySetFrameRateOptimization(this NMPCAdvancedMediaPlaybackClass mediaPlayback, bool enabled)
        {
            // When enabled, sets the interpolating conversion method and turns on matching to the
            // refresh rate. When disabled, it only sets the None method and leaves
            // MatchFramerateToRefreshrate as it was.
            return mediaPlayback.RunSettingsInterface<INMPCSAForcedFramerate>(framerate =>
            {
                if (enabled)
                {
                    framerate.FramerateConversionMethod = "NMPC.Settings.Value.Framerate.Conversion.Method.Interpolate..{E9ABC976-E982-4064-ABBA-6ACC838F1362}";
                    framerate.MatchFramerateToRefreshrate = true;
                }
                else
                {
                    framerate.FramerateConversionMethod = "NMPC.Settings.Value.Framerate.Conversion.Method.None..{4AFD8896-F5EC-4006-9661-6F63FC5EBF3B}";
                }
            });
        }

        /// <summary>
        /// Reports the DXVA flag of the current video stream. It returns false when the codec-info
        /// interface, the stream info or the call is unavailable.
        /// </summary>
        public static bool IsHardwareAccelerationSet(this NMPCAdvancedMediaPlaybackClass mediaPlayback)
        {
            return mediaPlayback.RunControlInterface<INMPCRTVideoCodecInfo>(videoCodecInfo =>
            {
                var dxva = false;
                var videoStreamInfo = videoCodecInfo.GetVideoStreamInfo();
                if (videoStreamInfo != null)
                {
                    dxva = videoStreamInfo.GetDXVA();
                    // The stream info is a separate COM object that RunControlInterface's finally
                    // does not cover, so it is released here after the flag is read.
                    Marshal.ReleaseComObject(videoStreamInfo);
                }
                return dxva;
            });
        }

        /// <summary>
        /// The result of RunSettingsInterface is discarded, so failing to reach the audio settings
        /// goes unnoticed.
        /// </summary>
        public static void SetMute(this NMPCAdvancedMediaPlaybackClass mediaPlayback, bool mute)
        {
            mediaPlayback.RunSettingsInterface<INMPCSABasicAudio>(basicAudio =>
            {
                basicAudio.Mute = mute;
            });
        }

        /// <summary>
        /// The volume is written as given; no range check or scaling happens here.
        /// </summary>
        public static void SetVolume(this NMPCAdvancedMediaPlaybackClass mediaPlayback, double volume)
        {
            mediaPlayback.RunSettingsInterface<INMPCSABasicAudio>(basicAudio =>
            {
                basicAudio.Volume = volume;
            });
        }

        /// <summary>
        /// One compressionLevel sets both ScaleLow and ScaleHigh, so low and high scaling always
        /// match. The mode string is passed through unchanged.
        /// </summary>
        public static void SetDynamicRangeControl(this NMPCAdvancedMediaPlaybackClass mediaPlayback, string mode, int compressionLevel)
        {
            mediaPlayback.RunSettingsInterface<INMPCSAAudioDrc>(drcSettings =>
            {
                drcSettings.Mode = mode;
                drcSettings.ScaleLow = compressionLevel;
                drcSettings.ScaleHigh = compressionLevel;
            });
        }

        /// <summary>
        /// Obtains the remix settings and hands them to the overload below, which does the actual
        /// mapping.
        /// </summary>
        public static void SetAudioOutputMode(this NMPCAdvancedMediaPlaybackClass mediaPlayback, AudioOutputMode mode)
        {
            mediaPlayback.RunSettingsInterface<INMPCSAAudioRemix>(remixSettings => remixSettings.SetAudioOutputMode(mode));
        }

        /// <summary>
        /// Each explicit AudioOutputMode maps to a fixed triple of output hardware, downmix and
        /// upmix identifiers. A null argument throws before any property is written. Any mode
        /// without its own case goes to the default branch, which derives the triple from the
        /// system speaker configuration.
        /// </summary>
        public static void SetAudioOutputMode(this INMPCSAAudioRemix remixSettings, AudioOutputMode mode)
        {
            if (remixSettings == null)
                throw new ArgumentNullException(nameof(remixSettings));
            
            switch (mode)
            {
                // The two-channel modes pair two-channel hardware with a specific downmix and the
                // default upmix.
                case AudioOutputMode.AC3SurroundCompatible20:
                    remixSettings.PreferredOutputHardware = "NMPC.Settings.Value.Preferred.Output.Hardware.Two.Channel..{48DC5550-04C7-4639-B4B5-C692C93B3676";
                    remixSettings.DownmixMode = "NMPC.Settings.Value.Downmix.Mode.Ac3.Surround.Compatible..{2C92797B-677C-44fa-9622-ECC94CC213A4}";
                    remixSettings.UpmixMode = "NMPC.Settings.Value.Upmix.Mode.Default..{8C5381D4-CAC4-44df-B2DA-CC0F1A7BD73F}";
                    break;
                // The six- and eight-channel modes keep the default downmix and choose a specific
                // upmix identifier.
                case AudioOutputMode.AC3ProLogic51:
                    remixSettings.PreferredOutputHardware = "NMPC.Settings.Value.Preferred.Output.Hardware.Six.Channel..{CB23104F-B945-4bbc-81CF-609D96971D70}";
                    remixSettings.DownmixMode = "NMPC.Settings.Value.Downmix.Mode.Default..{A4FFF17F-5948-4bff-9921-D88E6993DCA9}";
                    remixSettings.UpmixMode = "NMPC.Settings.Value.Upmix.Mode.Ac3.Prologic2..{4CF2C603-00EC-4c95-9395-2D59AC70CFE2}";
                    break;
                case AudioOutputMode.AC3EX71:
                    remixSettings.PreferredOutputHardware = "NMPC.Settings.Value.Preferred.Output.Hardware.Eight.Channel..{983C47AA-5A67-4b61-835F-5DE01B8D178E}";
                    remixSettings.DownmixMode = "NMPC.Settings.Value.Downmix.Mode.Default..{A4FFF17F-5948-4bff-9921-D88E6993DCA9}";
                    remixSettings.UpmixMode = "NMPC.Settings.Value.Upmix.Mode.Ac3.DigitalEx..{B8611816-B4FD-44f9-928F-AC354926E71C}";
                    break;
                case AudioOutputMode.EllemexSurround20:
                    remixSettings.PreferredOutputHardware = "NMPC.Settings.Value.Preferred.Output.Hardware.Two.Channel..{48DC5550-04C7-4639-B4B5-C692C93B3676";
                    remixSettings.DownmixMode = "NMPC.Settings.Value.Downmix.Mode.Ellemex.Surround..{07438BAD-3A53-42a4-AC22-E8C7885EBE26}";
                    remixSettings.UpmixMode = "NMPC.Settings.Value.Upmix.Mode.Default..{8C5381D4-CAC4-44df-B2DA-CC0F1A7BD73F}";
                    break;
                case AudioOutputMode.EllemexSurround51:
                    remixSettings.PreferredOutputHardware = "NMPC.Settings.Value.Preferred.Output.Hardware.Six.Channel..{CB23104F-B945-4bbc-81CF-609D96971D70}";
                    remixSettings.DownmixMode = "NMPC.Settings.Value.Downmix.Mode.Default..{A4FFF17F-5948-4bff-9921-D88E6993DCA9}";
                    remixSettings.UpmixMode = "NMPC.Settings.Value.Upmix.Mode.Ellemex.Surround..{C5EE77F7-E322-47ec-944C-A20BE114E0AB}";
                    break;
                case AudioOutputMode.EllemexSurround71:
                    remixSettings.PreferredOutputHardware = "NMPC.Settings.Value.Preferred.Output.Hardware.Eight.Channel..{983C47AA-5A67-4b61-835F-5DE01B8D178E}";
                    remixSettings.DownmixMode = "NMPC.Settings.Value.Downmix.Mode.Default..{A4FFF17F-5948-4bff-9921-D88E6993DCA9}";
                    remixSettings.UpmixMode = "NMPC.Settings.Value.Upmix.Mode.Ellemex.Surround..{C5EE77F7-E322-47ec-944C-A20BE114E0AB}";
                    break;
                // SPDIF output uses default downmix and default upmix.
                case AudioOutputMode.SPDIF:
                    remixSettings.PreferredOutputHardware = "NMPC.Settings.Value.Preferred.Output.Hardware.Spdif..{6AAD389E-D722-474f-B44C-BFF5A0F2D439}";
                    remixSettings.DownmixMode = "NMPC.Settings.Value.Downmix.Mode.Default..{A4FFF17F-5948-4bff-9921-D88E6993DCA9}";
                    remixSettings.UpmixMode = "NMPC.Settings.Value.Upmix.Mode.Default..{8C5381D4-CAC4-44df-B2DA-CC0F1A7BD73F}";
                    break;
                default:
                    // For unlisted modes, the same remix object is viewed through its
                    // system-settings interface. Its SystemSpeakerConfig is then mirrored into
                    // PreferredOutputHardware.
                    var remixSys = remixSettings as INMPCSAAudioRemixSystemSettings;
                    // Each comparison needs the whole identifier to match, so any other value
                    // falls through to the final else.
                    if (remixSys.SystemSpeakerConfig.Equals("NMPC.Settings.Value.Preferred.Output.Hardware.Spdif..{6AAD389E-D722-474f-B44C-BFF5A0F2D439}"))
                    {
                        remixSettings.PreferredOutputHardware = "NMPC.Settings.Value.Preferred.Output.Hardware.Spdif..{6AAD389E-D722-474f-B44C-BFF5A0F2D439}";
                        remixSettings.DownmixMode = "NMPC.Settings.Value.Downmix.Mode.Default..{A4FFF17F-5948-4bff-9921-D88E6993DCA9}";
                        remixSettings.UpmixMode = "NMPC.Settings.Value.Upmix.Mode.Default..{8C5381D4-CAC4-44df-B2DA-CC0F1A7BD73F}";
                    }
                    else if (remixSys.SystemSpeakerConfig.Equals("NMPC.Settings.Value.Preferred.Output.Hardware.Eight.Channel..{983C47AA-5A67-4b61-835F-5DE01B8D178E}"))
                    {
                        // The eight-channel, six-channel, 220 and 310 speaker configurations all
                        // get the surround downmix and surround upmix pair.
                        remixSettings.PreferredOutputHardware = "NMPC.Settings.Value.Preferred.Output.Hardware.Eight.Channel..{983C47AA-5A67-4b61-835F-5DE01B8D178E}";
                        remixSettings.DownmixMode = "NMPC.Settings.Value.Downmix.Mode.Ellemex.Surround..{07438BAD-3A53-42a4-AC22-E8C7885EBE26}";
                        remixSettings.UpmixMode = "NMPC.Settings.Value.Upmix.Mode.Ellemex.Surround..{C5EE77F7-E322-47ec-944C-A20BE114E0AB}";
                    }
                    else if (remixSys.SystemSpeakerConfig.Equals("NMPC.Settings.Value.Preferred.Output.Hardware.Six.Channel..{CB23104F-B945-4bbc-81CF-609D96971D70}"))
                    {
                        remixSettings.PreferredOutputHardware = "NMPC.Settings.Value.Preferred.Output.Hardware.Six.Channel..{CB23104F-B945-4bbc-81CF-609D96971D70}";
                        remixSettings.DownmixMode = "NMPC.Settings.Value.Downmix.Mode.Ellemex.Surround..{07438BAD-3A53-42a4-AC22-E8C7885EBE26}";
                        remixSettings.UpmixMode = "NMPC.Settings.Value.Upmix.Mode.Ellemex.Surround..{C5EE77F7-E322-47ec-944C-A20BE114E0AB}";
                    }
                    else if (remixSys.SystemSpeakerConfig.Equals("NMPC.Settings.Value.Preferred.Output.Hardware.220..{9AD0B8AB-EE93-4e67-8F3A-856185F8A240}"))
                    {
                        remixSettings.PreferredOutputHardware = "NMPC.Settings.Value.Preferred.Output.Hardware.220..{9AD0B8AB-EE93-4e67-8F3A-856185F8A240}";
                        remixSettings.DownmixMode = "NMPC.Settings.Value.Downmix.Mode.Ellemex.Surround..{07438BAD-3A53-42a4-AC22-E8C7885EBE26}";
                        remixSettings.UpmixMode = "NMPC.Settings.Value.Upmix.Mode.Ellemex.Surround..{C5EE77F7-E322-47ec-944C-A20BE114E0AB}";
                    }
                    else if (remixSys.SystemSpeakerConfig.Equals("NMPC.Settings.Value.Preferred.Output.Hardware.310..{8BBDDF54-BBA2-4bdd-8FBD-0F700B8152E7}"))
                    {
                        remixSettings.PreferredOutputHardware = "NMPC.Settings.Value.Preferred.Output.Hardware.310..{8BBDDF54-BBA2-4bdd-8FBD-0F700B8152E7}";
                        remixSettings.DownmixMode = "NMPC.Settings.Value.Downmix.Mode.Ellemex.Surround..{07438BAD-3A53-42a4-AC22-E8C7885EBE26}";
                        remixSettings.UpmixMode = "NMPC.Settings.Value.Upmix.Mode.Ellemex.Surround..{C5EE77F7-E322-47ec-944C-A20BE114E0AB}";
                    }
                    else if (remixSys.SystemSpeakerConfig.Equals("NMPC.Settings.Value.Preferred.Output.Hardware.Two.Channel..{48DC5550-04C7-4639-B4B5-C692C93B3676"))
                    {
                        // Two-channel and headphone configurations get the surround downmix but
                        // keep the default upmix.
                        remixSettings.PreferredOutputHardware = "NMPC.Settings.Value.Preferred.Output.Hardware.Two.Channel..{48DC5550-04C7-4639-B4B5-C692C93B3676";
                        remixSettings.DownmixMode = "NMPC.Settings.Value.Downmix.Mode.Ellemex.Surround..{07438BAD-3A53-42a4-AC22-E8C7885EBE26}";
                        remixSettings.UpmixMode = "NMPC.Settings.Value.Upmix.Mode.Default..{8C5381D4-CAC4-44df-B2DA-CC0F1A7BD73F}";
                    }
                    else if (remixSys.SystemSpeakerConfig.Equals("NMPC.Settings.Value.Preferred.Output.Hardware.Headphone..{187DDBD1-F5A8-422f-B4EC-A60F14BFCD74}"))
                    {
                        remixSettings.PreferredOutputHardware = "NMPC.Settings.Value.Preferred.Output.Hardware.Headphone..{187DDBD1-F5A8-422f-B4EC-A60F14BFCD74}";
                        remixSettings.DownmixMode = "NMPC.Settings.Value.Downmix.Mode.Ellemex.Surround..{07438BAD-3A53-42a4-AC22-E8C7885EBE26}";
                        remixSettings.UpmixMode = "NMPC.Settings.Value.Upmix.Mode.Default..{8C5381D4-CAC4-44df-B2DA-CC0F1A7BD73F}";
                    }
                    else
                    {
                        // An unrecognised speaker configuration falls back to default hardware
                        // with default downmix and upmix.
                        remixSettings.PreferredOutputHardware = "NMPC.Settings.Value.Preferred.Output.Hardware.Default..{CCFED861-AA06-49e0-A084-BDFCCC1B384D}";
                        remixSettings.DownmixMode = "NMPC.Settings.Value.Downmix.Mode.Default..{A4FFF17F-5948-4bff-9921-D88E6993DCA9}";
                        remixSettings.UpmixMode = "NMPC.Settings.Value.Upmix.Mode.Default..{8C5381D4-CAC4-44df-B2DA-CC0F1A7BD73F}";

                    }
                    remixSys = null;
                    break;
            }
        }

        /// <summary>
        /// Acts only when isDisabled is true. Passing false changes nothing, so restoring
        /// post-processing needs another call such as SetAudioOutputMode.
        /// </summary>
        public static void SetAudioPostProcessing(this NMPCAdvancedMediaPlaybackClass mediaPlayback, bool isDisabled)
        {
            // downmix.mode.basic = default value
            if (isDisabled)
            {
                mediaPlayback.RunSettingsInterface<INMPCSAAudioRemix>(remixSettings =>
                {
                    remixSettings.DownmixMode = "NMPC.Settings.Value.Downmix.Mode.Basic..{4E288968-84F6-45b9-A91C-4839EACFD073}";
                    remixSettings.UpmixMode = "NMPC.Settings.Value.Downmix.Mode.Basic..{C03482B0-C230-4419-BB21-D462CA28B0B2}";
                });
            }
        }

        /// <summary>
        /// Works on a provider the caller already holds and throws on null. It returns true
        /// whenever the primary subpicture selection exists, even when the index is out of range or
        /// cannot be selected. It returns false only when that selection is missing.
        /// </summary>
        public static bool TrySelectSubtitle(this INMPCRTElementSelectionProvider selectionProvider, int index)
        {
            if (selectionProvider == null)
            {
                throw new ArgumentNullException(nameof(selectionProvider));
            }

            var selectionSubpicturePrimary = selectionProvider.GetElementSelection("NMPC.ElementSelection.SubpicturePrimary..{69AB40C7-FC13-488C-8121-A12FB96AE845}"); // supicture streams
            if (selectionSubpicturePrimary != null)
            {
                if (selectionSubpicturePrimary.GetCurrentElement() != index) // we should only turnoff subtitles if active stream has changed
                {
                    // Example: the current element is 1, the index is 2 and there are 3 streams.
                    // The state is switched off here, element 2 is selected and the state is
                    // switched back on. With an out-of-range index such as -1 or 5, only the
                    // switch-off happens.
                    selectionSubpicturePrimary.SetElementState(-1, false);
                }

                // select subtitle stream
                var streams = selectionSubpicturePrimary.GetElementCount();
                if (index >= 0 && index < streams)
                {
                    // If the current element already equals the index, the switch-off above is
                    // skipped. The element is still reselected and switched on when
                    // CanSelectElement allows it.
                    if (selectionSubpicturePrimary.CanSelectElement(index))
                    {
                        selectionSubpicturePrimary.SelectElement(index);
                        selectionSubpicturePrimary.SetElementState(-1, true);
                    }
                }
                // The selection is a COM object separate from the provider, so it is released here
                // before returning.
                Marshal.ReleaseComObject(selectionSubpicturePrimary);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Selects element index in the AudioPrimary selection. It returns true only when the index
        /// lies within the element count and SelectElement does not throw. Unlike
        /// TrySelectSubtitle, it does not check CanSelectElement first.
        /// </summary>
        public static bool TrySelectVideoLanguage(this NMPCAdvancedMediaPlaybackClass mediaPlayback, int index) 
        {
            INMPCRTElementSelection selectionAudioPrimary = null;

            try
            {
                return mediaPlayback.RunControlInterface<INMPCRTElementSelectionProvider>(elementSelectionProvider =>
                {
                    // Assigned to the outer local instead of a lambda variable, so the outer
                    // finally can release the selection on every return path and on exceptions.
                    selectionAudioPrimary = elementSelectionProvider.GetElementSelection("NMPC.ElementSelection.AudioPrimary..{913C1397-C6FE-4C72-906B-75D4D706D646}");
                    if (selectionAudioPrimary != null)
                    {
                        var streams = selectionAudioPrimary.GetElementCount();
                        if (index >= 0 && index < streams)
                        {
                            selectionAudioPrimary.SelectElement(index);
                            return true;
                        }
                        return false;
                    }
                    return false;
                });
            }
            finally
            {
                if (selectionAudioPrimary != null)
                {
                    Marshal.ReleaseComObject(selectionAudioPrimary);
                }
            }
        }
        #endregion


        #region Runtime

        /// <summary>
        /// WPF Size holds doubles; the int casts truncate, so a width of 640.7 becomes 640. The
        /// area is always anchored at 0,0.
        /// </summary>
        public static void SetDisplayArea(this NMPCAdvancedMediaPlaybackClass mediaPlayback, Size displayArea)
        {
            mediaPlayback.RunControlInterface<INMPCRTVideoWindow>(videoWindow =>
            {
                videoWindow.SetDisplayArea(0, 0, (int)displayArea.Width, (int)displayArea.Height);
            });
        }

        /// <summary>
        /// Starts at NaN so that "no data" differs from a real reading of 0.
        /// </summary>
        public static double GetCurrentFrameRate(this NMPCAdvancedMediaPlaybackClass mediaPlayback)
        {
            var frameRate = Double.NaN;
            mediaPlayback.RunControlInterface<INMPCRTPerformanceData>(performance =>
            {
                var value = performance.PerformanceDataGetValue("Performance.Data.Video.AverageFrameRate..{00766A61-2A1C-4e22-99CA-1C2DA0033859}");
                // The reading is turned into an integer by GetHashCode and divided by 100.0, so an
                // integer of 2997 yields 29.97.
                frameRate = value.GetHashCode() / 100.0;
            });
            return frameRate;
        }

        /// <summary>
        /// The renderer identifier is written as given, with no validation.
        /// </summary>
        public static void SetVideoRenderer(this NMPCAdvancedMediaPlaybackClass mediaPlayback, string renderer)
        {
            mediaPlayback.RunSettingsInterface<INMPCSAVideoRendererSelection>(rendererSelection =>
            {
                rendererSelection.SelectedRenderer = renderer;
            });
        }

        /// <summary>
        /// Returns true whenever the settings interface was obtained, including when the plugin was
        /// already enabled. The flag is only written when it is currently off.
        /// </summary>
        public static bool TryEnableSmartSharpen(this NMPCAdvancedMediaPlaybackClass mediaPlayback)
        {
            return mediaPlayback.RunSettingsInterface<INMPCSASmartSharpen>(smartSharpen =>
            {
                if (!smartSharpen.EnableSmartSharpenPlugin)
                {
                    smartSharpen.EnableSmartSharpenPlugin = true; // enable plugin, we need it.
                }
            });
        }

        /// <summary>
        /// Same pattern as TryEnableSmartSharpen, applied to the colour plugin flag.
        /// </summary>
        public static bool TryEnableSmartColor(this NMPCAdvancedMediaPlaybackClass mediaPlayback)
        {
            return mediaPlayback.RunSettingsInterface<INMPCSASmartColor>(smartColor =>
            {
                if (!smartColor.EnableSmartColorPlugin)
                {
                    smartColor.EnableSmartColorPlugin = true; // enable plugin, we need it.
                }
            });
        }

        /// <summary>
        /// Same pattern again for the resize plugin flag.
        /// </summary>
        public static bool TryEnableSmartResize(this NMPCAdvancedMediaPlaybackClass mediaPlayback)
        {
            return mediaPlayback.RunSettingsInterface<INMPCSASmartResize>(smartResize =>
            {
                if (!smartResize.EnableSmartResizePlugin)
                {
                    smartResize.EnableSmartResizePlugin = true; // enable plugin, we need it.
                }
            });
        }

        /// <summary>
        /// The deinterlacing mode identifier is passed through unchanged. True means it was written
        /// without a COM or cast failure.
        /// </summary>
        public static bool TryEnableDeinterlacingMode(this NMPCAdvancedMediaPlaybackClass mediaPlayback, string mode)
        {
            return mediaPlayback.RunSettingsInterface<INMPCSADeinterlacing>(deinterlacing =>
            {
                deinterlacing.DeinterlacingMode = mode;
            });
        }

        /// <summary>
        /// Only toggles auto-enhancement. It does not enable the plugin itself; TryEnableSmartColor
        /// does that.
        /// </summary>
        public static void SetSmartColor(this NMPCAdvancedMediaPlaybackClass mediaPlayback, bool enabled)
        {
            mediaPlayback.RunSettingsInterface<INMPCSASmartColor>(smartColor =>
            {
                smartColor.UseAutoEnhancement = enabled;
            });
        }

        /// <summary>
        /// Enabling sets the strength to half the reported maximum, for example 50 for a maximum of
        /// 100. Disabling sets the reported minimum. Both limits are read from the same interface
        /// before the write.
        /// </summary>
        public static void SetSmartSharpen(this NMPCAdvancedMediaPlaybackClass mediaPlayback, bool enabled)
        {
            mediaPlayback.RunSettingsInterface<INMPCSASmartSharpen>(smartSharpen =>
            {
                smartSharpen.SmartSharpenStrength = enabled ? smartSharpen.SmartSharpenStrength_Max / 2 : smartSharpen.SmartSharpenStrength_Min; // disable = min, enable = max / 2
            });
        }


        /// <summary>
        /// Only 90, 180 and 270 map to a rotation: 90 turns right, 270 turns left. Any other angle,
        /// including 0, -90 or 360, keeps NONE and so resets the rotation.
        /// </summary>
        public static void SetVideoRotation(this NMPCAdvancedMediaPlaybackClass mediaPlayback, int angle)
        {
            var nmpcAngle = NMPCVideoRotation.NMPCVIDEOROTATION_NONE;
            switch (angle)
            {
                case 90:
                    nmpcAngle = NMPCVideoRotation.NMPCVIDEOROTATION_90_DEGREES_RIGHT;
                    break;

                case 180:
                    nmpcAngle = NMPCVideoRotation.NMPCVIDEOROTATION_180_DEGREES;
                    break;

                case 270:
                    nmpcAngle = NMPCVideoRotation.NMPCVIDEOROTATION_90_DEGREES_LEFT;
                    break;
            }
            mediaPlayback.RunControlInterface<INMPCRTVideoRotation>(videoRotation =>
            {
                videoRotation.RotateVideo(nmpcAngle);
            });
        }

        /// <summary>
        /// True means the rotation interface is supported and could be obtained; nothing is rotated
        /// by this call.
        /// </summary>
        public static bool CanRotateVideo(this NMPCAdvancedMediaPlaybackClass mediaPlayback)
        {
            return mediaPlayback.RunControlInterface<INMPCRTVideoRotation>(videoRotation =>
            {
                // do nothing, returning true is enough if this interface is implemented
                return true;
            });
        }
        #endregion
    }
}
