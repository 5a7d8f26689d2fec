/*
 * Holds output preferences: audio and subtitle language preselection, the preferred audio format,
 * quality handling and a quality distribution mode. The constructor seeds both language lists with
 * the display name of the Windows UI language when LanguageHelper recognises its two-letter code.
 * Serialization writes scalar options as attributes and each list as a named items list;
 * deserialization reads them back and replaces both lists outright. Only QualityOption raises a
 * change notification.
 */
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Encoding.PTT.Helpers;
using Ellemex.Recode.Helper;
using Ellemex.Recode.Utilities;
using Ellemex.Recode.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Ellemex.Recode.Helper.SubOptions
{
    public class RecodeOptionsOutput : NotifyPropertyBase
    {
        public Boolean PreselectFollowingLanguagesForAudio { get; set; }
        public AudioFormat PreferedAudioFormat { get; set; }
        public Boolean PreselectFollowingLanguagesForSubtitle { get; set; }
        public Boolean KeepOriginalQuality { get; set; }
        public ObservableCollection<StringListItemWithDeleteButton> ListOfPreselectedLanguagesForSubtitle { get; set; }
        public ObservableCollection<StringListItemWithDeleteButton> ListOfPreselectedLanguagesForAudio { get; set; }

        /// <summary>
        /// Starts as ExactSize; the setter notifies only when the value actually changes.
        /// </summary>
        private QualityDistribution _qualityOption = QualityDistribution.ExactSize;
        public QualityDistribution QualityOption
        {
            get { return _qualityOption; }
            set
            {
                if (_qualityOption != value)
                {
                    _qualityOption = value;
                    ReportPropertyChanged("QualityOption");
                }

            }
        }
        public RecodeOptionsOutput()
        {
            // AC3 is the default audio format, and original quality is not kept unless chosen.
            this.PreferedAudioFormat = AudioFormat.AC3;
            this.ListOfPreselectedLanguagesForAudio = new ObservableCollection<StringListItemWithDeleteButton>();
            this.ListOfPreselectedLanguagesForSubtitle = new ObservableCollection<StringListItemWithDeleteButton>();
            this.KeepOriginalQuality = false;

            //Note: InstalledUICulture means the UI Language of Windows
            var uiLang = (LanguageHelper.LanguageFromTwoLetterCode(CultureInfo.InstalledUICulture.TwoLetterISOLanguageName));
            // If the UI language is not recognised, both lists stay empty and both preselect flags
            // keep their default false. Example: with a German UI the two-letter code is de, and
            // if it resolves, its display name is added to both lists and both flags turn on.
            if (uiLang != null)
            {
                PreselectFollowingLanguagesForAudio = true;
                if (!ListOfPreselectedLanguagesForAudio.Any(o => o.Name == uiLang.DisplayName))
                {
                    ListOfPreselectedLanguagesForAudio.Add(new StringListItemWithDeleteButton() { Name = uiLang.DisplayName });
                }
                PreselectFollowingLanguagesForSubtitle = true;
                if (!ListOfPreselectedLanguagesForSubtitle.Any(o => o.Name == uiLang.DisplayName))
                {
                    ListOfPreselectedLanguagesForSubtitle.Add(new StringListItemWithDeleteButton() { Name = uiLang.DisplayName });
                }

            }
        }

        public XElement XmlSerialize(string name)
        {
            // Enum values are written through XAttribute, which stores their names, and
            // GetEnumAttribute reads them back; for the lists only each item's Name is written.
            return new XElement(name,
                                new XAttribute("PreselectFollowingLanguagesForAudio", this.PreselectFollowingLanguagesForAudio),
                                new XAttribute("PreselectFollowingLanguagesForSubtitle", this.PreselectFollowingLanguagesForSubtitle),
                                new XAttribute("KeepOriginalQuality", this.KeepOriginalQuality),
                                new XAttribute("PreferedAudioFormat", this.PreferedAudioFormat),
                                new XAttribute("QualityOption", this.QualityOption),
                                this.ListOfPreselectedLanguagesForAudio.Select(o => o.Name).WriteItemsList("ListOfPreselectedLanguagesForAudio"),
                                this.ListOfPreselectedLanguagesForSubtitle.Select(o => o.Name).WriteItemsList("ListOfPreselectedLanguagesForSubtitle")
                                );
        }

        public void XmlDeserialize(XElement xmlElement)
        {
            if (xmlElement != null)
            {
                this.PreselectFollowingLanguagesForAudio = xmlElement.GetBoolAttribute("PreselectFollowingLanguagesForAudio", this.PreselectFollowingLanguagesForAudio);
                this.PreselectFollowingLanguagesForSubtitle = xmlElement.GetBoolAttribute("PreselectFollowingLanguagesForSubtitle", this.PreselectFollowingLanguagesForSubtitle);
                this.KeepOriginalQuality = xmlElement.GetBoolAttribute("KeepOriginalQuality", this.KeepOriginalQuality);
                this.PreferedAudioFormat = xmlElement.GetEnumAttribute<AudioFormat>("PreferedAudioFormat", this.PreferedAudioFormat);
                // QualityOption goes through its setter, so a differing stored value raises a
                // notification.
                this.QualityOption = xmlElement.GetEnumAttribute<QualityDistribution>("QualityOption", this.QualityOption);
                // Both lists are rebuilt as new collections from the stored names, so
                // constructor-seeded languages are replaced rather than merged, and no change
                // notification is raised for these two properties.
                this.ListOfPreselectedLanguagesForAudio = new ObservableCollection<StringListItemWithDeleteButton>(xmlElement.ReadItemsList("ListOfPreselectedLanguagesForAudio").Select(o => new StringListItemWithDeleteButton() { Name = o }));
                this.ListOfPreselectedLanguagesForSubtitle = new ObservableCollection<StringListItemWithDeleteButton>(xmlElement.ReadItemsList("ListOfPreselectedLanguagesForSubtitle").Select(o => new StringListItemWithDeleteButton() { Name = o }));

            }
        }
    }
}
