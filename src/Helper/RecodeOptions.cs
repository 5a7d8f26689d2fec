/*
 * Holds every option group of the application and persists them together as one XML document at
 * Utils.UserSettingsPath. The constructor creates each group with its defaults. Load reads the
 * file and hands each named child element to the matching group; Save writes all groups under a
 * RecodeOptions root into a temporary file that then replaces the old one. The element names in
 * XmlSerialize and XmlDeserialize must match pairwise, because a name changed on one side only
 * makes Element return null for that group when reading. CopyFrom reuses the same pair to copy
 * another instance's values.
 */
using System;
using System.IO;

namespace Ellemex.Recode.Helper
{
    using System.Xml.Linq;

    using Ellemex.Recode.Helper.SubOptions;
    using Ellemex.Recode.Utilities;
    using Ellemex.Recode.Utilities.XML;

    public class RecodeOptions : NotifyPropertyBase
    {
        // general
        public RecodeOptionsGeneral GeneralOptions { get; set; }

        // import
        public RecodeOptionsImport ImportOptions { get; set; }

        // output
        public RecodeOptionsOutput OutputOptions { get; set; }

        // devices and profiles
        public RecodeOptionsDevicesAndProfiles DevicesAndProfilesOptions { get; set; }

        // performance
        public RecodeOptionsPerformance PerformanceOptions { get; set; }

        // disc
        public RecodeOptionsDisc DiscOptions { get; set; }

        // audio
        public RecodeOptionsAudio AudioOptions { get; set; }

        // pathes
        public RecodeOptionsPathes Pathes { get; set; }

        // disc ripping
        public RecodeOptionsDiscRipping DiscRipping { get; set; }

        // transcoding
        public RecodeBaseJobTypeOptions Transcoding { get; set; }

        // BD job
        public RecodeBaseJobTypeOptions BD { get; set; }

        // audio job
        public RecodeBaseJobTypeOptions Audio { get; set; }

        // misc
        public RecodeOptionsMisc Misc { get; set; }

        // Google Analyze Engine Settings
        public GoogleAnalyzeSettings GAnalyzeSettings { get; set; }

        // Main window position
        public WindowPos MainWindowPos { get; set; }

        // Streams Selection window position
        public WindowPos StreamSelectionWindowPos { get; set; }

        // Device profile manager
        public DefaultDeviceProfileManager DeviceProfileManager { get; set; }

        public RecodeOptionsViewPrefs ViewPrefs { get; set; }

        public WarningMessages Warnings { get; set; }

        // video editing window
        public VideoEditingOptions VideoEditing { get; set; }

        // playback
        public RecodeOptionsPlayback Playback { get; set; }

        /// <summary>
        /// Every group is created here so the serialize and deserialize methods can call into them
        /// without null checks. Load deserializes into these existing objects rather than replacing
        /// them.
        /// </summary>
        public RecodeOptions()
        {
            this.ViewPrefs = new RecodeOptionsViewPrefs();
            this.GeneralOptions = new RecodeOptionsGeneral();
            this.ImportOptions = new RecodeOptionsImport();
            this.OutputOptions = new RecodeOptionsOutput();
            this.DevicesAndProfilesOptions = new RecodeOptionsDevicesAndProfiles();
            this.PerformanceOptions = new RecodeOptionsPerformance();
            this.DiscOptions = new RecodeOptionsDisc();
            this.AudioOptions = new RecodeOptionsAudio();
            this.Pathes = new RecodeOptionsPathes();
            this.DiscRipping = new RecodeOptionsDiscRipping();
            // DiscRipping, BD and Transcoding share one default device id, while Audio gets a
            // different one; Load can overwrite all of them.
            this.DiscRipping.DefaultDeviceGUID = "87FAECB3-AE94-406E-8B3E-ABD4319D81E6";
            this.BD = new RecodeBaseJobTypeOptions();
            this.BD.DefaultDeviceGUID = "87FAECB3-AE94-406E-8B3E-ABD4319D81E6";
            this.Transcoding = new RecodeBaseJobTypeOptions();
            this.Transcoding.DefaultDeviceGUID = "87FAECB3-AE94-406E-8B3E-ABD4319D81E6";
            this.Audio = new RecodeBaseJobTypeOptions();
            this.Audio.DefaultDeviceGUID = "24507F08-2D2A-4B16-A551-7DDAFF84D9EB";
            this.Misc = new RecodeOptionsMisc();
            this.GAnalyzeSettings = new GoogleAnalyzeSettings();
            this.MainWindowPos = new WindowPos();
            this.StreamSelectionWindowPos = new WindowPos();
            this.DeviceProfileManager = new DefaultDeviceProfileManager();
            this.Warnings = new WarningMessages();
            this.VideoEditing = new VideoEditingOptions();
            this.Playback = new RecodeOptionsPlayback();
        }

        /// <summary>
        /// Returns false and leaves all values untouched when no settings file exists. Otherwise
        /// doc.Xml goes to XmlDeserialize, and the result is true even if that element isn't named
        /// RecodeOptions and nothing was read.
        /// </summary>
        public bool Load()
        {
            if (File.Exists(Utils.UserSettingsPath))
            {
                XmlDoc doc = new XmlDoc(Utils.UserSettingsPath);
                if (doc != null)
                {
                    this.XmlDeserialize(doc.Xml);
                    return true;
                }
            }
            return false;
        }

        public void Save()
        {
            // The folder is created on first save so the temp file can be written into it.
            String dirName = System.IO.Path.GetDirectoryName(Utils.UserSettingsPath);
            if (!Directory.Exists(dirName))
                Directory.CreateDirectory(dirName);

            // Writing to a side file first keeps the existing settings intact if writing fails. A
            // stale temp file left from an earlier run is deleted beforehand.
            String tempPath = Utils.UserSettingsPath + ".tmp";
            if (File.Exists(tempPath))
                File.Delete(tempPath);

            XmlDoc doc = new XmlDoc(this.XmlSerialize());
            if (doc != null)
            {
                // On a failed write the method returns without touching the real settings file.
                // The temp file may remain, and the next Save deletes it.
                if (!doc.Save(tempPath, false))
                    return;
                // File.Replace swaps the temp file in for the existing one, keeping no backup
                // since the backup path is null. File.Move covers the first save, because Replace
                // needs an existing destination.
                if (File.Exists(Utils.UserSettingsPath))
                    File.Replace(tempPath, Utils.UserSettingsPath, null);
                else
                    File.Move(tempPath, Utils.UserSettingsPath);
            }
        }

        private XElement XmlSerialize()
        {   
            
            // Each group writes itself into a child element named here. GAnalyzeSettings is stored
            // under an element name that differs from its property name, and XmlDeserialize reads
            // it back by that same name.
            return new XElement("RecodeOptions", 
                     this.GeneralOptions.XmlSerialize("GeneralOptions"),
                     this.ImportOptions.XmlSerialize("ImportOptions"),
                     this.OutputOptions.XmlSerialize("OutputOptions"),
                     this.DevicesAndProfilesOptions.XmlSerialize("DevicesAndProfilesOptions"),
                     this.PerformanceOptions.XmlSerialize("PerformanceOptions"),
                     this.DiscOptions.XmlSerialize("DiscOptions"),
                     this.AudioOptions.XmlSerialize("AudioOptions"),
                     this.Pathes.XmlSerialize("Pathes"),
                     this.DiscRipping.XmlSerialize("DiscRipping"),
                     this.Transcoding.XmlSerialize("Transcoding"),
                     this.BD.XmlSerialize("BD"),
                     this.Audio.XmlSerialize("Audio"),
                     this.Misc.XmlSerialize("Misc"),
                     this.GAnalyzeSettings.XmlSerialize("GoogleAnalyze"),
                     this.MainWindowPos.XmlSerialize("MainWindowPos"),
                     this.StreamSelectionWindowPos.XmlSerialize("StreamSelectionWindowPos"),
                     this.DeviceProfileManager.XmlSerialize("DeviceProfileManager"),
                     this.ViewPrefs.XmlSerialize("ViewPrefs"),
                     this.Warnings.XmlSerialize("Warnings"),
                     this.VideoEditing.XmlSerialize("VideoEditing"),
                     this.Playback.XmlSerialize("Playback"));
                   
         }

        private void XmlDeserialize(XElement xmlElement)
        {
            // A null element or any other root name leaves every group unchanged. Otherwise each
            // group receives its child element, which is null when that element is absent.
            if (xmlElement != null && xmlElement.Name == "RecodeOptions")
            {
                this.GeneralOptions.XmlDeserialize(xmlElement.Element("GeneralOptions"));
                this.ImportOptions.XmlDeserialize(xmlElement.Element("ImportOptions"));
                this.OutputOptions.XmlDeserialize(xmlElement.Element("OutputOptions"));
                this.DevicesAndProfilesOptions.XmlDeserialize(xmlElement.Element("DevicesAndProfilesOptions"));
                this.PerformanceOptions.XmlDeserialize(xmlElement.Element("PerformanceOptions"));
                this.DiscOptions.XmlDeserialize(xmlElement.Element("DiscOptions"));
                this.AudioOptions.XmlDeserialize(xmlElement.Element("AudioOptions"));
                this.Pathes.XmlDeserialize(xmlElement.Element("Pathes"));
                this.DiscRipping.XmlDeserialize(xmlElement.Element("DiscRipping"));
                this.Transcoding.XmlDeserialize(xmlElement.Element("Transcoding"));
                this.BD.XmlDeserialize(xmlElement.Element("BD"));
                this.Audio.XmlDeserialize(xmlElement.Element("Audio"));
                this.Misc.XmlDeserialize(xmlElement.Element("Misc"));
                this.GAnalyzeSettings.XmlDeserialize(xmlElement.Element("GoogleAnalyze"));
                this.MainWindowPos.XmlDeserialize(xmlElement.Element("MainWindowPos"));
                this.StreamSelectionWindowPos.XmlDeserialize(xmlElement.Element("StreamSelectionWindowPos"));
                this.DeviceProfileManager.XmlDeserialize(xmlElement.Element("DeviceProfileManager"));
                this.ViewPrefs.XmlDeserialize(xmlElement.Element("ViewPrefs"));
                this.Warnings.XmlDeserialize(xmlElement.Element("Warnings"));
                this.VideoEditing.XmlDeserialize(xmlElement.Element("VideoEditing"));
                this.Playback.XmlDeserialize(xmlElement.Element("Playback"));
            }
        }

        /// <summary>
        /// Copies by serializing source to XML and reading it back into this instance. Only what
        /// the groups write out is copied, and this instance keeps its own group objects. A null
        /// source is ignored.
        /// </summary>
        public void CopyFrom(RecodeOptions source)
        {
            if (source != null)
            {
                this.XmlDeserialize(source.XmlSerialize());
            }
        }
    }
}
