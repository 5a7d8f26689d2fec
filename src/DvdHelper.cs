/*
 * Disables streams in a title so that only a limited number stay enabled. Subtitle trimming keeps
 * the first enabled subtitle streams in tree order. Audio trimming first disables every DvdMlp and
 * DolbyDigital stream. It then ranks the remaining enabled audio streams with
 * OrderedStreamChecker, using the preselected audio languages and the preferred encoding, and
 * disables every stream ranked beyond the kept count.
 */
#region Using Directives

using System;
using System.Linq;
using System.Collections.Generic;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Encoding;
using Ellemex.Recode.Utilities;
using Ellemex.Recode.Helper;
using Ellemex.Recode.Dialogs;

#endregion

namespace Ellemex.Recode
{
    public class DvdHelper
    {
        /// <summary>
        /// Counts enabled subtitle streams in the order Descendants yields them. The first
        /// maxItemsToKeep stay enabled and every later one is disabled. Zero disables them all, and
        /// a negative value never reaches zero, so none are disabled.
        /// </summary>
        public static void RemoveSubtitlesAutomatically(PttItem mediaTitle, int maxItemsToKeep)
        {
            foreach (IItem itm in mediaTitle.Descendants())
            {
                if (itm is ISubtitleStream && itm.Enabled)
                {
                    if (maxItemsToKeep == 0)
                    {
                        itm.Enabled = false;
                    }
                    else
                    {
                        maxItemsToKeep--;
                    }
                }
            }
        }

        public static void RemoveAudiostreamsAutomatically(PttItem mediaTitle, int maxItemsToKeep)
        {
            foreach (var item in mediaTitle.Descendants().Where(item => item is IAudioStream && (((IAudioStream)item).Format == Recode.CommonContracts.Encoding.AudioEncoding.DvdMlp || ((IAudioStream)item).Format == Recode.CommonContracts.Encoding.AudioEncoding.DolbyDigital)))
            {
                item.Enabled = false;
            }

            // Only enabled items that are both IAudioStream and PttItem are kept, sorted by
            // PttItem.Index. The checkers store positions in this sorted list.
            var items =
                from x in mediaTitle.Descendants()
                where x.Enabled && x as IAudioStream != null
                      && x as PttItem != null
                orderby ((PttItem)x).Index
                select x;

            if (items != null)
            {
                var l = items.ToList();
                var stackSize = l.Count;

                if (stackSize > maxItemsToKeep)
                {
                    var orderedStreamCheckerList = new List<OrderedStreamChecker>();

                    var preSelectedTwoLetterCodes = LangHelper.CreateLanguageItems(Helper.Locator.Options.OutputOptions.ListOfPreselectedLanguagesForAudio, true).Select(a => a.TwoLetterCode).ToArray();

                    var preferedAudioEncoding = Helper.Serializer.AudioPreferences.GetAudioEncoding();

                    for (int i = 0; i < stackSize; i++)
                    {

                        int index = OrderedStreamChecker.GetLanguageIndex(l[i] as IAudioStream, preSelectedTwoLetterCodes);
                        
                        var isSameEncoding = (l[i] as IAudioStream).Format == preferedAudioEncoding; 

                        var orderedStreamChecker = new OrderedStreamChecker(i, index, isSameEncoding);
                        orderedStreamCheckerList.Add(orderedStreamChecker);
                    }
                    // OrderBy is stable, so equal priorities keep index order. Example with
                    // preselected languages en, de and two streams kept: an en stream in the
                    // preferred encoding gets 0, a de stream in another encoding 1001, and an
                    // unlisted stream 10000. The unlisted one sorts to position 2 and is disabled.
                    orderedStreamCheckerList = orderedStreamCheckerList.OrderBy(item => item.Priority).ToList();
                    for (int itemsToDisable = maxItemsToKeep; itemsToDisable < stackSize; ++itemsToDisable)
                    {
                        ((PttItem)l[orderedStreamCheckerList[itemsToDisable].Index]).Enabled = false;
                    }
                }
            }
        }

    }

}
