/*
 * Ranks one audio stream for trimming by pairing its position with its language rank and whether
 * its encoding matches the preferred one. Priority combines these into one number, and lower
 * values are kept first.
 */
using System;

namespace Ellemex.Recode
{
    public class OrderedStreamChecker
    {
        public int Index { get; private set; }
        public int LanguageIndex { get; private set; }
        public bool IsSameCodec { get; private set;  }

        public OrderedStreamChecker(int index, int languageIndex, bool isSameCodec)
        {
            Index = index;
            LanguageIndex = languageIndex;
            IsSameCodec = isSameCodec;
        }

        public int Priority 
        { 
            get 
            { 
                // A codec mismatch adds 1000, so a preselected language in the preferred codec
                // outranks any mismatched one. Unlisted languages start at 10000 and rank after
                // every preselected one.
                return LanguageIndex + (IsSameCodec ? 0 : MaxCodeIndex); 
            } 
        }

        public const int MaxLanguageIndex = 10000;
        public const int MaxCodeIndex = 1000;

        /// <summary>
        /// Returns the position of the first case-insensitive match of the stream's two-letter code
        /// in the list, or 10000 for a null stream or no match.
        /// </summary>
        public static int GetLanguageIndex(Ellemex.Recode.CommonContracts.IAudioStream audioStream, string[] preselectedTwoLetterCodes)
        {
            var numberOfCodes = preselectedTwoLetterCodes.Length;
            var index = -1;

            if (audioStream != null)
            {
                for (int i = 0; i < numberOfCodes; i++)
                {
                    if (String.Compare(audioStream.TwoLetterLC, preselectedTwoLetterCodes[i], StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        index = i;
                        break;
                    }
                }
            }

            return index >= 0 ? index : MaxLanguageIndex;
        }
    }
}
