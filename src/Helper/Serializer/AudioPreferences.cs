/*
 * Enables or disables the audio streams of a media source according to the user's output options:
 * preferred languages and a preferred audio format. Apply walks every item in the source and lets
 * the callback choose which items to process. Each chosen item has its descendant audio streams
 * filtered, and if the filter enables none, all of them are enabled, so an item with audio never
 * ends up with every stream off.
 */
using System;
using System.Linq;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.CommonContracts.Encoding;
using Ellemex.Recode.Dialogs;
using Ellemex.Recode.ViewModels;

namespace Ellemex.Recode.Helper.Serializer
{
    public class AudioPreferences
    {

        #region Public methods

        /// <summary>
        /// Returns true for an item whose audio streams should be recalculated.
        /// </summary>
        public delegate bool ApplyCallback(IItem item);

        public static void Apply(IMediaSource mediaSource, ApplyCallback callback)
        {
            //Now that we have reivsed the rule decoding audio tracks,  recalculate whether audio tracks are encoded
            //correctly whenever a relevant change happens.

            foreach (var item in mediaSource.Descendants())
            {
                if (callback(item) == true)
                {
                    // ApplyIt's result is discarded here; items the callback rejects keep their
                    // current stream states.
                    ApplyIt(item);
                }
            }
        }

        #endregion

        /// <summary>
        /// Maps the preferred format to a stream encoding; any format without a case gives Unknown,
        /// which ApplyIt treats as no format filter.
        /// </summary>
        public static AudioEncoding GetAudioEncoding()
        {
            var encoding = AudioEncoding.Unknown;

            switch (Locator.Options.OutputOptions.PreferedAudioFormat)
            {
                case AudioFormat.AC3:
                    encoding = AudioEncoding.AC3;
                    break;

                case AudioFormat.MPEG2:
                    encoding = AudioEncoding.MPEG2;
                    break;

                case AudioFormat.LinearPCM:
                    encoding = AudioEncoding.Pcm;
                    break;
            }
            return encoding;
        }

        private static bool ApplyIt(IItem mediaItem)
        {
            // A deferred query, so the fallback loop below enumerates the descendants again rather
            // than reusing a list.
            var audioItems = mediaItem.Descendants().Where(a => a is IAudioStream).Select(a => a as IAudioStream);
            int aud_Count = 0;
            if (Locator.Options.OutputOptions.PreselectFollowingLanguagesForAudio == true)
            {
                AudioEncoding preferedAudioEncoding = GetAudioEncoding();                
                // An empty language list means every language qualifies, not none.
                bool noLangPreSelected = !Locator.Options.OutputOptions.ListOfPreselectedLanguagesForAudio.Any();
                String[] chosenLanguagesToPreselect = LangHelper.CreateLanguageItems(Locator.Options.OutputOptions.ListOfPreselectedLanguagesForAudio, true).Select(a => a.TwoLetterCode).ToArray();

                foreach (var item in audioItems)
                {
                    // Example: with AC3 preferred and only English chosen, streams English AC3,
                    // English PCM and German AC3 give one enabled stream. With no English stream
                    // at all, none pass, the count stays zero and the fallback enables all three.
                    if (noLangPreSelected == true || chosenLanguagesToPreselect.Contains(item.TwoLetterLC))
                    {
                        //Compare with the preselected values first
                        if (preferedAudioEncoding == AudioEncoding.Unknown || (item is IAudioStream && item.Format == preferedAudioEncoding))
                        {
                            item.Enabled = true;
                            aud_Count ++;
                        }
                        else
                        {
                            item.Enabled = false;
                        }                        
                    }
                    else
                    {
                        item.Enabled = false;
                    }
                }

            }

            // The count is also zero when preselection is off, so in that case every audio stream
            // is enabled.
            if (aud_Count == 0)
            {
                foreach (IAudioStream item in audioItems)
                {
                    item.Enabled = true;
                    aud_Count++;
                }
            }

            // False only when the item has no audio streams at all.
            return (aud_Count > 0);
        }
    }
}
