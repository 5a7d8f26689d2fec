using Ellemex.Recode.Utilities;
using Ellemex.Recode.ViewModels;
using System.Xml.Linq;

namespace Ellemex.Recode.Helper.SubOptions
{
    /// <summary>
    /// Per Job type options base settings with sub accessors
    /// </summary>
    public class RecodeBaseJobTypeOptions : IStorableJobOptions
    {
        /// <summary>
        /// Last import folder for this job type
        /// </summary>
        public string LastImportFolder { get; set; }

        /// <summary>
        /// Last selected device for this job type
        /// </summary>
        public string LastSelectedDeviceName { get; set; }

        /// <summary>
        /// Last selected profile for this job type
        /// </summary>
        public string LastSelectedProfileGUID { get; set; }

        /// <summary>
        /// Default device ID for this job type
        /// </summary>
        public string DefaultDeviceGUID { get; set; }

        public RecodeBaseJobTypeOptions()
        {
        }

        public virtual XElement XmlSerialize(string name)
        {
            return new XElement(name,
                                XmlDoc.CreateStringAttribute("LastImportFolder", LastImportFolder),
                                XmlDoc.CreateStringAttribute("LastSelectedDeviceName", LastSelectedDeviceName),
                                XmlDoc.CreateStringAttribute("LastSelectedProfileGUID", LastSelectedProfileGUID),
                                XmlDoc.CreateStringAttribute("DefaultDeviceGUID", DefaultDeviceGUID));
        }

        public virtual void XmlDeserialize(XElement xmlElement)
        {
            if (xmlElement != null)
            {
                LastImportFolder = xmlElement.GetAttribute("LastImportFolder", LastImportFolder);
                LastSelectedDeviceName = xmlElement.GetAttribute("LastSelectedDeviceName", LastSelectedDeviceName);
                LastSelectedProfileGUID = xmlElement.GetAttribute("LastSelectedProfileGUID", LastSelectedProfileGUID);
                DefaultDeviceGUID = xmlElement.GetAttribute("DefaultDeviceGUID", DefaultDeviceGUID);
            }
        }
    }
}
