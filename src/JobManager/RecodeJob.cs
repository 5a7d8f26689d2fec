// A job as it is stored between sessions: what to convert (source, media type, kind of job), how
// (device, profile, the choices made on the source's items), where to (target path, recorder, disc
// name, copies), and how far it got (state, produced files).
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Utilities;

namespace Ellemex.Recode.JobManager
{
    public class RecodeJob
    {
        /// <summary>
        /// One entry per source item id, so a later item with the same id replaces the earlier one.
        /// A null id is stored under the empty string.
        /// </summary>
        private readonly Dictionary<string, JobMediaSourceItem> _mediaSourceItems = new Dictionary<string, JobMediaSourceItem>();

        public RecodeJob()
        {
            GUID = string.Empty;
            Title = string.Empty;
            DiscName = string.Empty;
            TargetPath = string.Empty;
            MediaSourcePath = string.Empty;
            UniqueMediaID = string.Empty;
            CleanUpTargetPath = string.Empty;
            RecoderID = string.Empty;
            // A new job makes one copy, and Load uses the same default when the attribute is
            // missing.
            Copies = 1;
            // Only the constructor assigns BaseProfile, while CopyFrom and Load fill it in place.
            // A reference to a job's profile therefore stays current.
            BaseProfile = new RecodeBaseProfile();
        }

        public string GUID { get; set; }

        public string Title { get; set; }

        public string DiscName { get; set; }

        public string TargetPath { get; set; }

        public string MediaSourcePath { get; set; }

        public MediaSourceType MediaType { get; set; }

        /// <summary>A ViewModels.RecodeJobType value.</summary>
        public int JobType { get; set; }

        public RecodeDevice Device { get; set; }

        public RecodeBaseProfile BaseProfile { get; private set; }

        public int Copies { get; set; }

        public bool DeleteSource { get; set; }

        /// <summary>Mount id of the recorder to burn with; empty if none was chosen.</summary>
        public string RecoderID { get; set; }

        public int RecorderSpeed { get; set; }

        public string[] ProducedFiles { get; set; }

        public RecodeJobState JobState { get; set; }

        /// <summary>Id of the imported medium; empty until the source was imported once.</summary>
        public string UniqueMediaID { get; set; }

        /// <summary>Output that has to be removed when the job is cleaned up.</summary>
        public string CleanUpTargetPath { get; set; }

        /// <summary>
        /// Counts distinct item ids, not how often AddJobMediaSourceItem was called.
        /// </summary>
        public int JobMediaSourceItemCount
        {
            get { return _mediaSourceItems.Count; }
        }

        /// <summary>
        /// Stores the choices for one source item, replacing those stored for the same item before.
        /// </summary>
        public void AddJobMediaSourceItem(JobMediaSourceItem item)
        {
            if (item != null)
            {
                // A null id and an empty id address the same entry, just as GetJobMediaSourceItem
                // looks them up.
                _mediaSourceItems[item.UniqueId ?? string.Empty] = item;
            }
        }

        public JobMediaSourceItem GetJobMediaSourceItem(string uniqueId)
        {
            JobMediaSourceItem item;
            // Returns null when no choices were stored for the id.
            return _mediaSourceItems.TryGetValue(uniqueId ?? string.Empty, out item) ? item : null;
        }

        public void CopyFrom(RecodeJob source)
        {
            if (source == null || source == this)
            {
                return;
            }
            GUID = source.GUID;
            Title = source.Title;
            DiscName = source.DiscName;
            TargetPath = source.TargetPath;
            MediaSourcePath = source.MediaSourcePath;
            MediaType = source.MediaType;
            JobType = source.JobType;
            // The device object is shared between the two jobs, not duplicated.
            Device = source.Device;
            // Uses the profile's default arguments, so job settings are copied too and no change
            // notification is raised.
            BaseProfile.CopyFrom(source.BaseProfile);
            Copies = source.Copies;
            DeleteSource = source.DeleteSource;
            RecoderID = source.RecoderID;
            RecorderSpeed = source.RecorderSpeed;
            // A new array is made, so replacing an entry in one job's list doesn't change the
            // other's. Null stays null.
            ProducedFiles = source.ProducedFiles == null ? null : (string[])source.ProducedFiles.Clone();
            JobState = source.JobState;
            UniqueMediaID = source.UniqueMediaID;
            CleanUpTargetPath = source.CleanUpTargetPath;
            // Clearing first leaves exactly the source's entries. Add can't meet a duplicate key,
            // because the source dictionary holds each key once.
            _mediaSourceItems.Clear();
            foreach (var item in source._mediaSourceItems)
            {
                _mediaSourceItems.Add(item.Key, item.Value.Clone());
            }
        }

        internal XElement SaveToNode()
        {
            // The device's name is stored beside its GUID so Load can still match the device by
            // name when the GUID is no longer found.
            var node = new XElement("Job",
                new XAttribute("GUID", GUID ?? string.Empty),
                new XAttribute("Title", Title ?? string.Empty),
                new XAttribute("DiscName", DiscName ?? string.Empty),
                new XAttribute("TargetPath", TargetPath ?? string.Empty),
                new XAttribute("MediaSourcePath", MediaSourcePath ?? string.Empty),
                new XAttribute("MediaType", MediaType.ToString()),
                new XAttribute("JobType", JobType),
                new XAttribute("DeviceGUID", Device != null ? Device.GUID : string.Empty),
                new XAttribute("DeviceName", Device != null ? Device.Name : string.Empty),
                new XAttribute("Copies", Copies),
                new XAttribute("DeleteSource", DeleteSource),
                new XAttribute("RecoderID", RecoderID ?? string.Empty),
                new XAttribute("RecorderSpeed", RecorderSpeed),
                new XAttribute("JobState", JobState.ToString()),
                new XAttribute("UniqueMediaID", UniqueMediaID ?? string.Empty),
                new XAttribute("CleanUpTargetPath", CleanUpTargetPath ?? string.Empty),
                BaseProfile.SaveToNode());
            // A null list writes no ProducedFile elements, and Load turns zero elements back into
            // null, so an empty array comes back as null.
            if (ProducedFiles != null)
            {
                node.Add(ProducedFiles.Select(path => new XElement("ProducedFile", path ?? string.Empty)));
            }
            // Each item's own element is added as a child and read back by
            // JobMediaSourceItem.Load.
            node.Add(_mediaSourceItems.Values.Select(item => item.SaveToNode()));
            return node;
        }

        /// <summary>
        /// Reads a job written by <see cref="SaveToNode"/>; the device is looked up by GUID, then by name,
        /// among <paramref name="devices"/>, and stands on its own if the catalogue no longer has it.
        /// </summary>
        internal static RecodeJob Load(XElement node, IEnumerable<RecodeDevice> devices)
        {
            // Missing attributes take the same defaults as the constructor, including one copy and
            // empty strings rather than null.
            var job = new RecodeJob
            {
                GUID = node.GetAttribute("GUID", string.Empty),
                Title = node.GetAttribute("Title", string.Empty),
                DiscName = node.GetAttribute("DiscName", string.Empty),
                TargetPath = node.GetAttribute("TargetPath", string.Empty),
                MediaSourcePath = node.GetAttribute("MediaSourcePath", string.Empty),
                MediaType = node.GetEnumAttribute("MediaType", default(MediaSourceType)),
                JobType = node.GetIntAttribute("JobType", 0),
                Copies = node.GetIntAttribute("Copies", 1),
                DeleteSource = node.GetBoolAttribute("DeleteSource", false),
                RecoderID = node.GetAttribute("RecoderID", string.Empty),
                RecorderSpeed = node.GetIntAttribute("RecorderSpeed", 0),
                UniqueMediaID = node.GetAttribute("UniqueMediaID", string.Empty),
                CleanUpTargetPath = node.GetAttribute("CleanUpTargetPath", string.Empty),
                JobState = node.GetEnumAttribute("JobState", default(RecodeJobState)),
            };

            string deviceGuid = node.GetAttribute("DeviceGUID", string.Empty);
            string deviceName = node.GetAttribute("DeviceName", string.Empty);
            // With neither a GUID nor a name stored, the job is left without a device.
            if (deviceGuid.Length > 0 || deviceName.Length > 0)
            {
                // A GUID match wins over a name match. If neither is found, a standalone device
                // carrying the stored GUID and name is made; it is not added to devices.
                job.Device = devices.FirstOrDefault(d => d.GUID == deviceGuid)
                    ?? devices.FirstOrDefault(d => d.Name == deviceName)
                    ?? new RecodeDevice { GUID = deviceGuid, Name = deviceName };
            }

            var profile = node.Element("BaseProfile");
            if (profile != null)
            {
                // The profile is loaded into the job's existing BaseProfile, so settings the
                // element doesn't name keep the constructor defaults.
                job.BaseProfile.Load(profile);
            }
            var files = node.Elements("ProducedFile").Select(e => e.Value).ToArray();
            job.ProducedFiles = files.Length > 0 ? files : null;
            foreach (var item in node.Elements("MediaSourceItem"))
            {
                // Items go through AddJobMediaSourceItem, so a null result is skipped and a later
                // element with the same id replaces an earlier one.
                job.AddJobMediaSourceItem(JobMediaSourceItem.Load(item));
            }
            return job;
        }
    }
}
