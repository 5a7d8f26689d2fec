/*
 * Lets the user tick preferred DVD languages from the full list of available languages. LangHelper
 * builds one LanguageItem per available language and matches preference entries by display name.
 * The window shows that list to its CheckBoxes through LanguageItems and rebuilds it whenever
 * PreselectedStrings is set. GetSelectionList turns the ticked items back into preference entries
 * that carry only a name. The caller sets PreselectedStrings, shows the window and reads
 * GetSelectionList when it returns true.
 */
#region using
using System.Collections.ObjectModel;
using System.Windows;
using Ellemex.Framework.UXLibrary.Controls;
using Ellemex.Recode.ViewModels;
using System.Linq;
using Ellemex.Recode.Encoding.PTT.Helpers;
#endregion

namespace Ellemex.Recode.Dialogs
{
    #region LanguageItem
    /// <summary>
    /// Row model for one CheckBox; ItemIsSelected is written back by the IsChecked binding, which
    /// is two-way by default.
    /// </summary>
    public class LanguageItem
    {
        public LanguageItem(string Name, string twoLetterCode)
        {
            LanguageName = Name;
            TwoLetterCode = twoLetterCode;
        }

        public bool ItemIsSelected { get; set; }
        public string LanguageName { get; private set; }
        public string TwoLetterCode { get; private set; }
    }
    # endregion

    public static class LangHelper
    {
        // Mark items if params containts correct language (when item is in preference list - it's maintained from old desing)
        public static ObservableCollection<LanguageItem> CreateLanguageItems
            (ObservableCollection<StringListItemWithDeleteButton> PreferenceItems, bool bFromPreferences = false)
        {
            // The result always follows the order of AvailableLanguages, not the preference list.
            // Preference names that match no available display name are dropped, and duplicate
            // names add nothing because only Any is tested.
            ObservableCollection<LanguageItem> LanguageItems = new ObservableCollection<LanguageItem>();

            // create languages list and mark some language from prefernces
            foreach (var language in LanguageHelper.AvailableLanguages())
            {
                LanguageItem newItem = new LanguageItem(language.DisplayName, language.Iso639Alpha2);

                if (!bFromPreferences)
                {
                    if (PreferenceItems != null)
                    {
                        // Example: with preferences English and Polish, every language is listed
                        // and only those two are ticked; with null preferences every language is
                        // listed unticked.
                        newItem.ItemIsSelected = PreferenceItems.Where(p => p.Name == language.DisplayName).Any();
                    }
                    LanguageItems.Add(newItem);
                }
                else
                {
                    // add only items from prefernce and ignore non from preference
                    if (PreferenceItems != null && PreferenceItems.Where(p => p.Name == language.DisplayName).Any())
                    {
                        // With bFromPreferences true, only matching languages are added, all
                        // unticked, and a null list gives an empty result.
                        LanguageItems.Add(newItem);
                    }
                }
            }

            return LanguageItems;
        }
    }
    #region Window
    /// <summary>
    /// Interaction logic for DVDLanguageSelection.xaml
    /// </summary>
    public partial class DVDLanguageSelection
    {
        /// <summary>
        /// Cleared and refilled each time PreselectedStrings is set.
        /// </summary>
        ObservableCollection<LanguageItem> _languageItems = new ObservableCollection<LanguageItem>();

        #region Constructors
        public DVDLanguageSelection()
        {
            InitializeComponent();
            DataContext = this;
            // Null builds the full language list with nothing ticked, so the window has items even
            // if the caller never sets preferences.
            PreselectedStrings = null;
        }
        #endregion

        #region Properties
        // This is how we focus checkboxes - work directly with _preselectedStrings
        // format is: i.e. "English", "Polish", "Cezch"
        ObservableCollection<StringListItemWithDeleteButton> _preselectedStrings;
        public ObservableCollection<StringListItemWithDeleteButton> PreselectedStrings
        {
            set
            {
                _preselectedStrings = value;
                // Rebuilding the list here throws away any ticks made so far.
                _languageItems.Clear();
                foreach (LanguageItem item in LangHelper.CreateLanguageItems(_preselectedStrings))
                {
                    _languageItems.Add(item);
                }
            }
        }
        #endregion
        #region Public functions
        // Create new list to be returned
        public ObservableCollection<StringListItemWithDeleteButton> GetSelectionList()
        {
            // use local range for each checked items
            ObservableCollection<StringListItemWithDeleteButton> localPreselectedStrings = new ObservableCollection<StringListItemWithDeleteButton>();
            foreach (LanguageItem lang in _languageItems)
            {
                if (lang.ItemIsSelected)
                {
                    // Only Name is filled, and Name is the field LangHelper compares, so the
                    // result can be passed back in as PreselectedStrings.
                    StringListItemWithDeleteButton tmp = new StringListItemWithDeleteButton();
                    tmp.Name = lang.LanguageName;
                    localPreselectedStrings.Add(tmp);
                }
            }
            // A new collection in available-language order; the list given to PreselectedStrings
            // is never modified.
            return localPreselectedStrings;
        }
        #endregion
        #region event handlers
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Closes the dialog with true; the Cancel button's IsCancel closes it with false.
            DialogResult = true;
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
        }
        public ObservableCollection<LanguageItem> LanguageItems
        {
            get
            {
                return _languageItems;
            }
        }
        #endregion
    }
}
#endregion
