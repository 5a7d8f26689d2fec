/*
 * Checks that option pages written through XmlSerialize and XmlDoc.Save come back unchanged
 * through XmlDoc and XmlDeserialize. It also checks that a stored device-profile pair goes only to
 * the device whose GUID it names, and that unreadable values or files leave the defaults in place.
 * Every test writes to the same file name inside the fresh folder that TempFolderTestBase creates,
 * so tests never see each other's files. Each page is serialized under its own element name and
 * read back by looking up that name on the loaded root, so the two names must match.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml.Linq;
using Ellemex.Recode.Helper.SubOptions;
using Ellemex.Recode.JobManager;
using Ellemex.Recode.Utilities;
using Ellemex.Recode.ViewModels;
using Xunit;

namespace Ellemex.Recode.Tests
{
    // Option pages written to the options file and read back the way RecodeOptions.Save/Load do it
    // (XmlDoc.Save of the serialized pages, new XmlDoc(path) and XmlDeserialize of each page's element).
    // RecodeOptions itself cannot be built under Mono (RecodeOptionsMisc holds a GridLength; RecodeOptionsGeneral,
    // RecodeOptionsImport and RecodeOptionsOutput reach App or Locator), so pages that load are joined as it joins them.
    public class OptionsTests : TempFolderTestBase
    {
        /// <summary>
        /// Options file path inside this test instance's own temp folder; it is the only file the
        /// save-and-load tests write and read.
        /// </summary>
        private readonly string _file;

        public OptionsTests()
        {
            _file = Path.Combine(Folder, "RecodeOptions.xml");
        }

        [Fact]
        public void ChangedOptionsSurviveSaveAndLoadInAnyCulture()
        {
            // Kept so the finally block puts the thread's culture back as it was, even when an
            // assertion fails.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // German formatting uses a comma as the decimal separator, so culture-dependent
            // formatting would write Volume 0.35 as "0,35"; the assertions expect every value to
            // come back exactly.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // The label holds a non-ASCII dash, so this also checks that the text survives the
                // file's encoding.
                var disc = new RecodeOptionsDisc { DefaultDiscLabel = "Ferien 2024 – Teil 1", EjectDiscAfterBurning = false };
                var performance = new RecodeOptionsPerformance { CPUPriority = CPUPriorityOption.High, ProcessorAffinityMask = 5 };
                var playback = new RecodeOptionsPlayback { Volume = 0.35, Mute = true };
                var root = new XElement("RecodeOptions", disc.XmlSerialize("DiscOptions"),
                                        performance.XmlSerialize("PerformanceOptions"), playback.XmlSerialize("Playback"));
                // Save returns a success flag, so asserting it makes a write problem fail here
                // rather than in the reads below.
                Assert.True(new XmlDoc(root).Save(_file, false));

                // Loading by path parses the saved file again, so the checks below see only what
                // reached the disk, not the in-memory tree.
                var doc = new XmlDoc(_file);
                var loadedDisc = new RecodeOptionsDisc();
                var loadedPerformance = new RecodeOptionsPerformance();
                var loadedPlayback = new RecodeOptionsPlayback();
                loadedDisc.XmlDeserialize(doc.Xml.Element("DiscOptions"));
                loadedPerformance.XmlDeserialize(doc.Xml.Element("PerformanceOptions"));
                loadedPlayback.XmlDeserialize(doc.Xml.Element("Playback"));

                Assert.Equal("Ferien 2024 – Teil 1", loadedDisc.DefaultDiscLabel);
                Assert.False(loadedDisc.EjectDiscAfterBurning);
                Assert.Equal(CPUPriorityOption.High, loadedPerformance.CPUPriority);
                Assert.Equal(5, loadedPerformance.ProcessorAffinityMask);
                // Exact double equality: the test expects 0.35 to be written with enough precision
                // to round-trip.
                Assert.Equal(0.35, loadedPlayback.Volume);
                Assert.True(loadedPlayback.Mute);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ExpandedAudioOptionsSurviveSaveAndLoad()
        {
            var viewPrefs = new RecodeOptionsViewPrefs { AudioTabMoreOptionsExpanded = true };
            // One page under its own root is enough; the load below looks it up by the same
            // ViewPrefs name.
            Assert.True(new XmlDoc(new XElement("RecodeOptions", viewPrefs.XmlSerialize("ViewPrefs"))).Save(_file, false));

            var loaded = new RecodeOptionsViewPrefs();
            loaded.XmlDeserialize(new XmlDoc(_file).Xml.Element("ViewPrefs"));

            Assert.True(loaded.AudioTabMoreOptionsExpanded);
        }

        [Fact]
        public void StoredDeviceProfilesReachOnlyTheirDevices()
        {
            var manager = new DefaultDeviceProfileManager();
            // An entry without the " - " separator; the device with no GUID below must not receive
            // it.
            manager.DeviceAndProfileList.Add("87FAECB3");
            // Device GUID and profile GUID joined by " - "; InitializeDeviceArray is expected to
            // give this profile only to the device with that GUID.
            manager.DeviceAndProfileList.Add("24507F08-2D2A-4B16-A551-7DDAFF84D9EB - 5C2F1D3E-0A4B-4C5D-8E6F-7A8B9C0D1E2F");
            // No GUID is set on this device.
            var userDevice = new RecodeDevice();
            var device = new RecodeDevice { GUID = "24507F08-2D2A-4B16-A551-7DDAFF84D9EB" };

            manager.InitializeDeviceArray(new ObservableCollection<RecodeDevice> { userDevice, device });

            // An empty string, not null, is expected for a device that matches no entry.
            Assert.Equal(string.Empty, userDevice.UserSelectedProfileGUID);
            Assert.Equal("5C2F1D3E-0A4B-4C5D-8E6F-7A8B9C0D1E2F", device.UserSelectedProfileGUID);
        }

        [Fact]
        public void DamagedOptionsFileKeepsTheDefaults()
        {
            // Every attribute holds text that cannot be parsed as its type: an unknown enum name,
            // a word for an integer mask, a word for a double and a word for a bool.
            File.WriteAllText(_file, "<RecodeOptions><PerformanceOptions CPUPriority=\"Turbo\" ProcessorAffinityMask=\"all\" />"
                                     + "<Playback Volume=\"loud\" Mute=\"maybe\" /></RecodeOptions>");
            var doc = new XmlDoc(_file);
            var performance = new RecodeOptionsPerformance();
            var playback = new RecodeOptionsPlayback();
            performance.XmlDeserialize(doc.Xml.Element("PerformanceOptions"));
            playback.XmlDeserialize(doc.Xml.Element("Playback"));

            // Each property is expected to keep the value a new instance starts with, so a bad
            // attribute is skipped instead of throwing or overwriting the default.
            Assert.Equal(CPUPriorityOption.Low, performance.CPUPriority);
            Assert.Equal(RecodeOptionsPerformance.MaxAffinityMask, performance.ProcessorAffinityMask);
            Assert.Equal(1.0, playback.Volume);
            Assert.False(playback.Mute);

            // The XML is cut off inside an attribute and is not well formed; XmlDoc is expected to
            // report this through IsLoaded without throwing, and the same for a file that does not
            // exist.
            File.WriteAllText(_file, "<RecodeOptions><Playback Volume=");
            Assert.False(new XmlDoc(_file).IsLoaded);
            Assert.False(new XmlDoc(Path.Combine(Folder, "missing.xml")).IsLoaded);
        }
    }
}
