using System.Collections.Generic;
using System.Linq;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.CommonContracts.Encoding;
using Ellemex.Recode.Helper;
using Ellemex.Recode.JobManager;

namespace Ellemex.Recode.Encoding
{
    public static class ProfileExtensions
    {
        public static AudioEncoding[] PassThroughFormats = new AudioEncoding[] { AudioEncoding.AC3, AudioEncoding.PCM_HD };

        public static Dictionary<AudioEncoding, string> PassThroughStrings = new Dictionary<AudioEncoding, string>() { { AudioEncoding.PCM_HD, "HD Audio" }, { AudioEncoding.AC3, "AC-3" } };

        /// <summary>
        /// Checks wheter all elements in the sourceCodecs collection are the same specified AudioEncoding
        /// </summary>
        /// <param name="sourceCodecs">Collection of AudioEncodings thha are checked</param>
        /// <param name="codec">AudioEncoded in which the function checkes for</param>
        /// <returns>True == All elements are the same AudioEncoding</returns>
        public static bool OnlyThisAudioCodec(IEnumerable<AudioEncoding> sourceCodecs, AudioEncoding codec)
        {
            foreach (AudioEncoding a in sourceCodecs)
            {
                if (a != codec)
                    return false;
            }
            return sourceCodecs.Any();
        }

        /// <summary>
        /// Determines whether the specified profile is audio pass through profile.
        /// </summary>
        /// <param name="profile">The profile.</param>
        /// <returns>
        ///     <c>true</c> if the specified profile is audio pass through profile; <c>false</c> otherwise.
        /// </returns>
        public static bool IsPassThroughAudio(this RecodeBaseProfile profile)
        {
            return profile != null && PassThroughFormats.Contains(profile.Audio.AudioFormatID.ID);
        }

        public static bool IsPassThroughAudio(this ProfileAudioAttributes profile)
        {
            return profile != null && PassThroughFormats.Contains(profile.AudioFormatID.ID);
        }

        public static string AddAudioCodec(this AudioEncoding audio, string codecList)
        {
            if (audio == AudioEncoding.Unknown || audio == AudioEncoding.PCM_HD)
                return codecList;

            string localizedEncoding = PassThroughFormats.Contains(audio) ? PassThroughStrings[audio] : audio.GetLocalizedDescription();

            if (!codecList.Contains(localizedEncoding))
                codecList += string.IsNullOrEmpty(codecList) ? localizedEncoding : ", " + localizedEncoding;

            return codecList;
        }

        /// <summary>
        /// This method is part of the AC-3-And-HD-audio-passthrough user stories and helps to avoid problems while choosing a profile.
        /// 
        /// If the profile is a passThrough profile, the whole audiosource is checked wheter all AudioStreams that are going to be encoded
        /// use the same codec as the selected profile (here: AC-3 or DTS-HD). If this is true, nothing happens. If not, another more customized
        /// profile with the selected codec is selected instead of a generic passthrough profile.
        /// 
        /// If the profile is not a passThrough profile, nothing happens.
        /// </summary>
        /// <param name="profile">The profile used for encoding -> should be the active profile for 1-pass-encoding or Ap1 for 2-pass-encoding</param>
        /// <param name="audioEncoder">The AudioEncoder of the profile that is checked -> should be Ap1 for 1-pass-encoding or Ap2 for 2-pass-encoding. The 1. Element of the pair can be found here.</param>
        /// <param name="mediaSource">File that is checked -> MasterEncoder.Source in most cases</param>
        public static void ValidateAudioPassthroughCodec(this RecodeBaseProfile profile, IAudioEncoder audioEncoder, IMediaSource mediaSource)
        {
            if (audioEncoder == null || mediaSource == null)
                return;

            if (!PassThroughFormats.Contains(profile.Audio.AudioFormatID.ID))
                return;

            IEnumerable<AudioEncoding> sourceCodecs = mediaSource.FirstChild.Descendants().Where(a => (a is IAudioStream) && a.Enabled).Select(a => (a as IAudioStream).Format);

            if (!ProfileExtensions.OnlyThisAudioCodec(sourceCodecs, profile.Audio.AudioFormatID.ID))
            {
                RecodeBaseProfile masterProfile = RecodeJobManager.GetMasterProfile(profile);

                if (masterProfile != null)
                {
                    foreach (AudioEncoding e in masterProfile.Audio.AudioFormatID.SupportedIDs)
                    {
                        if (!PassThroughFormats.Contains(e) || ProfileExtensions.OnlyThisAudioCodec(sourceCodecs, e))
                        {
                            if (audioEncoder.Encoding.SupportsValue(e))
                            {
                                profile.Audio.AudioFormatID.ID = e;
                                profile.OnPropertyChanged("AudioFormatID");
                                return;
                            }
                        }
                    }
                }
            }
        }

        public static void ValidateAudioPassthroughCodec(this IAudioEncoder audioEncoder, RecodeBaseProfile masterProfile, ProfileAudioAttributes audioAttributes, IAudioStream audioStream)
        {
            if (audioEncoder == null || audioStream == null)
                return;

            if (!PassThroughFormats.Contains(audioAttributes.AudioFormatID.ID))
                return;

            if (audioStream.Format == audioAttributes.AudioFormatID.ID)
                return;

            if (masterProfile != null)
            {
                foreach (AudioEncoding e in masterProfile.Audio.AudioFormatID.SupportedIDs)
                {
                    if (!PassThroughFormats.Contains(e))
                    {
                        if (audioEncoder.Encoding.SupportsValue(e))
                        {
                            audioAttributes.AudioFormatID.ID = e;
                            audioAttributes.OnPropertyChanged("AudioFormatID");
                            return;
                        }
                    }
                }
            }
        }
    }
}
