// Keeps the device and profile catalogue and the job list. The catalogue that ships with the program
// (embedded resource Catalogue.xml: master profiles, devices and their profiles) is read on creation
// and joined with the user's own profiles; those and the job list are XML files in the folder of the
// options file.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Ellemex.Recode.Helper.JobProcessing;
using Ellemex.Recode.Utilities;

namespace Ellemex.Recode.JobManager
{
    public class RecodeJobManager
    {
        private const string CatalogueResourceName = "Ellemex.Recode.JobManager.Catalogue.xml";
        private const string UserProfilesFileName = "RecodeBaseProfileUser.xml";
        private const string JobsFileName = "RecodeJobs.xml";

        private static readonly object CatalogueSync = new object();
        private static XElement _catalogue;
        private static List<RecodeBaseProfile> _masterProfiles;
        private static RecodeBaseProfile _masterCustomProfile;
        private static RecodeJobManager _current;

        private readonly object _sync = new object();

        public RecodeJobManager()
        {
            AllDevices = new ObservableCollection<RecodeDevice>();
            AllBaseProfiles = new ObservableCollection<RecodeBaseProfile>();

            XElement catalogue = LoadCatalogue();
            if (catalogue != null)
            {
                foreach (var deviceNode in catalogue.Elements("Device"))
                {
                    AllDevices.Add(ReadDevice(deviceNode));
                }
                LoadUserProfiles();
                IsLoaded = true;
            }
            _current = this;
        }

        /// <summary>
        /// True once the catalogue has been read.
        /// </summary>
        public bool IsLoaded { get; private set; }

        /// <summary>
        /// What to do with the computer when the job list is done (a RecodeShutDown value); kept with the jobs.
        /// </summary>
        public int ShutDown { get; set; }

        public ObservableCollection<RecodeDevice> AllDevices { get; private set; }

        /// <summary>
        /// The profiles of all devices, the user's own included.
        /// </summary>
        public ObservableCollection<RecodeBaseProfile> AllBaseProfiles { get; private set; }

        /// <summary>
        /// The master profile new custom profiles start from.
        /// </summary>
        public static RecodeBaseProfile MasterCustomProfile
        {
            get
            {
                LoadCatalogue();
                return _masterCustomProfile;
            }
        }

        /// <summary>
        /// The master profile that tells which values the settings of <paramref name="profile"/> may take:
        /// the profile itself if it is a master, else the master it names, else the master of the profile it
        /// was made from.
        /// </summary>
        public static RecodeBaseProfile GetMasterProfile(RecodeBaseProfile profile)
        {
            LoadCatalogue();
            if (_masterProfiles == null)
            {
                return null;
            }
            for (int depth = 0; profile != null && depth < 8; depth++)
            {
                var master = FindMaster(profile.GUID) ?? FindMaster(profile.MasterGUID);
                if (master != null || string.IsNullOrEmpty(profile.ParentGUID) || _current == null)
                {
                    return master;
                }
                profile = _current.GetProfileByGUID(profile.ParentGUID);
            }
            return null;
        }

        public RecodeDevice GetDeviceByName(string name)
        {
            return AllDevices.FirstOrDefault(d => d.Name == name);
        }

        /// <summary>
        /// A device profile or master profile by GUID.
        /// </summary>
        public RecodeBaseProfile GetProfileByGUID(string guid)
        {
            if (string.IsNullOrEmpty(guid))
            {
                return null;
            }
            return AllBaseProfiles.FirstOrDefault(p => SameGuid(p.GUID, guid)) ?? FindMaster(guid);
        }

        /// <summary>
        /// Stores the settings of <paramref name="source"/> as the user profile <paramref name="profileName"/> of
        /// <paramref name="device"/>; a user profile of that name on the device is overwritten.
        /// </summary>
        public RecodeBaseProfile GetNewProfile(string profileName, RecodeBaseProfile source, RecodeDevice device)
        {
            if (string.IsNullOrWhiteSpace(profileName) || source == null || device == null)
            {
                return null;
            }

            lock (_sync)
            {
                var profile = device.BaseProfiles.FirstOrDefault(p => p.IsUserDefined && string.Equals(p.ProfileName, profileName, StringComparison.CurrentCultureIgnoreCase));
                string guid = profile != null ? profile.GUID : Guid.NewGuid().ToString().ToUpper();
                string parentGuid = string.IsNullOrEmpty(source.ParentGUID) ? source.GUID : source.ParentGUID;
                var master = GetMasterProfile(source);
                if (profile == null)
                {
                    profile = new RecodeBaseProfile();
                    device.BaseProfiles.Add(profile);
                    AllBaseProfiles.Add(profile);
                }

                profile.CopyFrom(source);
                profile.GUID = guid;
                profile.ParentGUID = parentGuid;
                profile.DeviceGUID = device.GUID;
                profile.MasterGUID = master != null ? master.GUID : profile.MasterGUID;
                profile.ProfileName = profileName;
                profile.LocalizedProfileName = profileName;
                profile.MenuItemPath = string.Empty;
                profile.IsUserDefined = true;
                profile.IsNew = false;
                profile.IsAvailable = true;
                return profile;
            }
        }

        public bool IsUniqueProfileName(string profileName)
        {
            return !string.IsNullOrWhiteSpace(profileName)
                && !AllBaseProfiles.Any(p => string.Equals(p.ProfileName, profileName, StringComparison.CurrentCultureIgnoreCase)
                    || string.Equals(p.LocalizedProfileName, profileName, StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// Removes a user profile from its device and from the user profile file; catalogue profiles stay.
        /// </summary>
        public bool DeleteProfile(RecodeBaseProfile profile)
        {
            if (profile == null || !profile.IsUserDefined)
            {
                return false;
            }

            lock (_sync)
            {
                bool removed = AllBaseProfiles.Remove(profile);
                foreach (var device in AllDevices)
                {
                    removed |= device.BaseProfiles.Remove(profile);
                    if (SameGuid(device.UserSelectedProfileGUID, profile.GUID))
                    {
                        device.UserSelectedProfileGUID = string.Empty;
                    }
                }
                if (removed)
                {
                    SaveProfiles();
                }
                return removed;
            }
        }

        /// <summary>
        /// Writes the user profiles and each device's last chosen profile.
        /// </summary>
        public void SaveProfiles()
        {
            lock (_sync)
            {
                var document = new XElement("RecodeBaseProfileUser",
                    new XElement("BaseProfiles", AllBaseProfiles.Where(p => p.IsUserDefined).Select(p => p.SaveToNode())),
                    new XElement("Devices", AllDevices.Where(d => !string.IsNullOrEmpty(d.UserSelectedProfileGUID)).Select(d =>
                        new XElement("Device", new XAttribute("GUID", d.GUID), new XAttribute("UserSelectedProfileGUID", d.UserSelectedProfileGUID)))));
                Save(document, UserProfilesFileName);
            }
        }

        /// <summary>
        /// Reads the saved job list: one container per entry of the list, a group container for a group.
        /// </summary>
        public IEnumerable<RecodeSingleJobContainer> LoadJobs()
        {
            var containers = new List<RecodeSingleJobContainer>();
            XElement document = Read(JobsFileName);
            if (document == null)
            {
                return containers;
            }

            ShutDown = document.GetIntAttribute("ShutDown", ShutDown);
            foreach (var node in document.Elements("JobContainer"))
            {
                var embeddedJobs = node.Elements("EmbeddedJobs").Elements("Job").Select(e => RecodeJob.Load(e, AllDevices)).ToList();
                var jobNode = node.Element("Job");
                RecodeSingleJobContainer container;
                if (node.GetBoolAttribute("Group", false))
                {
                    container = new RecodeJobGroupContainer(embeddedJobs);
                }
                else if (jobNode != null)
                {
                    container = new RecodeSingleJobContainer(RecodeJob.Load(jobNode, AllDevices), embeddedJobs);
                }
                else
                {
                    continue;
                }
                container.GlobalVideoQuality = node.GetDoubleAttribute("GlobalVideoQuality", 0);
                containers.Add(container);
            }
            return containers;
        }

        public void SaveJobs(IEnumerable<RecodeSingleJobContainer> containers)
        {
            var document = new XElement("RecodeJobs", new XAttribute("ShutDown", ShutDown));
            foreach (var container in containers ?? Enumerable.Empty<RecodeSingleJobContainer>())
            {
                var node = new XElement("JobContainer",
                    new XAttribute("Group", container is RecodeJobGroupContainer),
                    new XAttribute("GlobalVideoQuality", container.GlobalVideoQuality));
                if (container.Job != null && !(container is RecodeJobGroupContainer))
                {
                    node.Add(container.Job.SaveToNode());
                }
                var embedded = new XElement("EmbeddedJobs");
                if (container.EmbeddedJobs != null)
                {
                    foreach (RecodeJob job in container.EmbeddedJobs)
                    {
                        embedded.Add(job.SaveToNode());
                    }
                }
                node.Add(embedded);
                document.Add(node);
            }

            lock (_sync)
            {
                Save(document, JobsFileName);
            }
        }

        private void LoadUserProfiles()
        {
            XElement document = Read(UserProfilesFileName);
            if (document == null)
            {
                return;
            }
            foreach (var node in document.Elements("BaseProfiles").Elements("BaseProfile"))
            {
                var profile = new RecodeBaseProfile(node);
                profile.IsUserDefined = true;
                if (string.IsNullOrEmpty(profile.GUID) || GetProfileByGUID(profile.GUID) != null)
                {
                    continue;
                }
                AllBaseProfiles.Add(profile);
                var device = AllDevices.FirstOrDefault(d => SameGuid(d.GUID, profile.DeviceGUID));
                if (device != null)
                {
                    device.BaseProfiles.Add(profile);
                }
            }
            foreach (var node in document.Elements("Devices").Elements("Device"))
            {
                var device = AllDevices.FirstOrDefault(d => SameGuid(d.GUID, (string)node.Attribute("GUID")));
                if (device != null)
                {
                    device.UserSelectedProfileGUID = node.GetAttribute("UserSelectedProfileGUID", string.Empty);
                }
            }
        }

        private RecodeDevice ReadDevice(XElement node)
        {
            var device = new RecodeDevice
            {
                GUID = node.GetAttribute("GUID", string.Empty),
                Name = node.GetAttribute("Name", string.Empty),
                DefaultProfileGUID = node.GetAttribute("DefaultProfile", string.Empty),
            };
            foreach (var profileNode in node.Elements("BaseProfile"))
            {
                var profile = new RecodeBaseProfile();
                profile.CopyFrom(FindMaster(profileNode.GetAttribute("Master", string.Empty)));
                profile.Load(profileNode);
                profile.DeviceGUID = device.GUID;
                device.BaseProfiles.Add(profile);
                AllBaseProfiles.Add(profile);
            }
            return device;
        }

        /// <summary>
        /// Reads the catalogue resource once per process and builds the master profiles from it.
        /// </summary>
        private static XElement LoadCatalogue()
        {
            lock (CatalogueSync)
            {
                if (_catalogue == null)
                {
                    using (var stream = typeof(RecodeJobManager).Assembly.GetManifestResourceStream(CatalogueResourceName))
                    {
                        if (stream == null)
                        {
                            return null;
                        }
                        _catalogue = XElement.Load(stream);
                    }

                    _masterProfiles = new List<RecodeBaseProfile>();
                    foreach (var node in _catalogue.Elements("MasterProfile"))
                    {
                        var master = new RecodeBaseProfile(node);
                        master.MasterGUID = master.GUID;
                        _masterProfiles.Add(master);
                    }
                    _masterCustomProfile = FindMaster(_catalogue.GetAttribute("MasterCustomProfile", string.Empty));
                }
                return _catalogue;
            }
        }

        private static RecodeBaseProfile FindMaster(string guid)
        {
            if (string.IsNullOrEmpty(guid) || _masterProfiles == null)
            {
                return null;
            }
            return _masterProfiles.FirstOrDefault(m => SameGuid(m.GUID, guid));
        }

        private static bool SameGuid(string left, string right)
        {
            return string.Equals(left, right, StringComparison.OrdinalIgnoreCase);
        }

        private static string GetFilePath(string fileName)
        {
            return Path.Combine(Path.GetDirectoryName(Utils.UserSettingsPath), fileName);
        }

        private static XElement Read(string fileName)
        {
            return new XmlDoc(GetFilePath(fileName)).Xml;
        }

        private static void Save(XElement document, string fileName)
        {
            string path = GetFilePath(fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            document.Save(path);
        }
    }
}
