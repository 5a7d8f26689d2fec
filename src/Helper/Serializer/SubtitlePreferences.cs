/*
 * Enables the subtitle streams of a media source whose language is in the preferred subtitle list,
 * or all of them when that list is empty, and disables the rest. If preselection is off or no
 * stream qualifies, every subtitle stream is enabled. Returns true when at least one subtitle
 * stream ends up enabled.
 */
using System.Linq;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.CommonContracts.Encoding;
using Ellemex.Recode.Dialogs;
using StringListItemWithDeleteButton = Ellemex.Recode.ViewModels.StringListItemWithDeleteButton;

namespace Ellemex.Recode.Helper.Serializer
{
    public class SubtitlePreferences
    {
        #region Public methods

        public static bool Apply(IMediaSource mediaSource)
        {
            var subtitleItems = mediaSource.Descendants().Where(a => a is ISubtitleStream);
            int sub_Count = 0;
            if (Locator.Options.OutputOptions.PreselectFollowingLanguagesForSubtitle == true)
            {
                // The language list is rebuilt through LangHelper for each stream, and a stream
                // matches when its two-letter code equals one of the built items' codes.
                foreach (ISubtitleStream item in subtitleItems)
                {
                    //Compare with the preselected values first
                    bool isLangPreSelected = !Locator.Options.OutputOptions.ListOfPreselectedLanguagesForSubtitle.Any()
                        || LangHelper.CreateLanguageItems(Locator.Options.OutputOptions.ListOfPreselectedLanguagesForSubtitle, true).Where(a => a.TwoLetterCode == item.TwoLetterLC).Any();
                    if (isLangPreSelected == true)
                    {
                        item.Enabled = true;
                        sub_Count++;
                    }
                    else
                    {
                        item.Enabled = false;
                    }
                }
            }

            // The count is also zero when preselection is off, so in that case every subtitle
            // stream is enabled.
            if (sub_Count == 0)
            {
                foreach (ISubtitleStream item in subtitleItems)
                {
                    item.Enabled = true;
                    sub_Count++;
                }
            }
            // False only when the source has no subtitle streams.
            return (sub_Count > 0);
        }

        #endregion
    }
}
