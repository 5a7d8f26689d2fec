/*
 * Builds, once per process, a table of languages keyed by lowercase two-letter code. The table
 * joins the transcoder's language enumerator with the machine's neutral .NET cultures. Only codes
 * known to both sources are kept, with codes from the enumerator and the display name from the
 * culture. Lookups by two-letter or three-letter code return UndefinedLanguage when nothing
 * matches. If the COM enumeration throws, the error is swallowed and the table keeps whatever was
 * added so far.
 */
using Ellemex.Recode.Resources;
using NMTTranscoderLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ellemex.Recode.Encoding.PTT.Helpers
{
    class LanguageHelper
    {
        /// <summary>
        /// This is an immutable record holding a language's two-letter code, its bibliographic and
        /// terminology three-letter codes, and its display name.
        /// </summary>
        public class Language
        {
            public Language(string iso639Alpha2, string iso639Alpha3B, string iso639Alpha3T, string displayName)
            {
                Iso639Alpha2 = iso639Alpha2;
                Iso639Alpha3B = iso639Alpha3B;
                Iso639Alpha3T = iso639Alpha3T;
                DisplayName = displayName;
            }

            public string Iso639Alpha2
            {
                get;
                private set;
            }

            public string Iso639Alpha3B
            {
                get;
                private set;
            }

            public string Iso639Alpha3T
            {
                get;
                private set;
            }

            public string DisplayName
            {
                get;
                private set;
            }
        }

        static LanguageHelper()
        {
            // This placeholder has dummy codes and a localized name. It is returned for empty or
            // unknown codes.
            UndefinedLanguage = new Language("??", "???", "???", StringLoader.Load("idsUnspecified"));

            _availableLanguages = new Dictionary<string, Language>();

            // create a lookup table containing language codes and culture information
            Dictionary<string, System.Globalization.CultureInfo> cultureTable = new Dictionary<string, System.Globalization.CultureInfo>();

            // get all neutral cultures of the current machine
            foreach (System.Globalization.CultureInfo ci in System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.NeutralCultures))
            {
                if (ci.IsNeutralCulture)
                {
                    // and add those
                    string twoLetterISOLanguageName = ci.TwoLetterISOLanguageName.ToLower();
                    // When several neutral cultures share a two-letter name, the first one
                    // enumerated wins.
                    if (!cultureTable.ContainsKey(twoLetterISOLanguageName))
                    {
                        cultureTable[twoLetterISOLanguageName] = ci;
                    }
                }
            }

            try
            {
                // get the language support from the backend encoder
                NMTTranscoderLib.INMLanguageEnumerator languages = new NMTTranscoderLib.NMLanguageEnumeratorClass() as NMTTranscoderLib.INMLanguageEnumerator;
                for (int i = 0; i < languages.Count; i++)
                {
                    string twoLetterISOLanguageName, threeLetterISOLanguageNameBoth, threeLetterISOLanguageNameEnglish, threeLetterWindowsLanguageName, threeLetterWindowsRegionName;

                    // get the languages long and short description
                    languages.GetLanguageByIndex(i, out twoLetterISOLanguageName, out threeLetterISOLanguageNameBoth, out threeLetterISOLanguageNameEnglish, out threeLetterWindowsLanguageName, out threeLetterWindowsRegionName);

                    // get culture information from the lookup table
                    System.Globalization.CultureInfo ci;
                    string twoLetterIsoLanguageNameLowerCase = twoLetterISOLanguageName.ToLower();
                    // A language is added only if .NET knows its code and it is not already
                    // present, so duplicate entries from the enumerator keep the first one.
                    if (cultureTable.TryGetValue(twoLetterIsoLanguageNameLowerCase, out ci) && !_availableLanguages.ContainsKey(twoLetterIsoLanguageNameLowerCase))
                    {
                        // The B code comes from the enumerator's English three-letter name, and
                        // the T code from .NET's ThreeLetterISOLanguageName. For German, .NET
                        // gives "deu". The display name follows the culture's current UI language.
                        _availableLanguages.Add(twoLetterIsoLanguageNameLowerCase, new Language(twoLetterIsoLanguageNameLowerCase, threeLetterISOLanguageNameEnglish.ToLower(), ci.ThreeLetterISOLanguageName.ToLower(), ci.DisplayName));
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }
        /// <summary>
        /// Entries are yielded lazily in dictionary order, which is not guaranteed to be sorted.
        /// </summary>
        public static IEnumerable<Language> AvailableLanguages()
        {
            foreach (Language language in _availableLanguages.Values)
            {
                yield return language;
            }
        }

        /// <summary>
        /// Matching is case-insensitive against either three-letter code. For example, "DEU" finds
        /// German through its T code. The first matching entry in dictionary order is returned, and
        /// an empty string gives UndefinedLanguage.
        /// </summary>
        public static Language LanguageFromThreeLetterCode(string code)
        {
            if (code == string.Empty)
            {
                return UndefinedLanguage;
            }

            IEnumerable<KeyValuePair<string, Language>> languages = _availableLanguages.Where(i => i.Value.Iso639Alpha3B.Equals(code, StringComparison.InvariantCultureIgnoreCase) ||
                                                                                                   i.Value.Iso639Alpha3T.Equals(code, StringComparison.InvariantCultureIgnoreCase));

            return (languages != null && languages.Any()) ? languages.FirstOrDefault().Value : UndefinedLanguage;
        }

        public static Language LanguageFromTwoLetterCode(string code)
        {
            Language lang = UndefinedLanguage;

            if (code != string.Empty)
            {
                // The lookup uses the dictionary's default case-sensitive comparer and the keys
                // are lowercase, so "DE" returns UndefinedLanguage while "de" matches.
                if (!_availableLanguages.TryGetValue(code, out lang))
                {
                    // TryGetValue sets the out value to null on a miss, so the fallback must be
                    // assigned again here.
                    lang = UndefinedLanguage;
                }
            }
            return lang;
        }

        #region Public members

        public static Language UndefinedLanguage;

        #endregion

        #region Private members

        /// <summary>
        /// The keys are lowercase two-letter codes. The table is filled only by the static
        /// constructor.
        /// </summary>
        internal static Dictionary<string, Language> _availableLanguages;

        #endregion
    }
}
