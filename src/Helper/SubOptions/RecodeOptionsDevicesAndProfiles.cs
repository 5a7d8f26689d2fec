/*
 * Keeps the selected device name and a nested recent-profiles object, writing the device as an
 * attribute and the profiles as a child element named RecentProfiles, then reading both back from
 * the same shapes.
 */
using Ellemex.Recode.Utilities;
using System;
using System.Windows;
using System.Xml.Linq;

namespace Ellemex.Recode.Helper.SubOptions
{
    public class RecodeOptionsDevicesAndProfiles : DependencyObject
    {
        public RecodeOptionsRecentProfiles RecentProfiles { get; set; }
        public String SelectedDevice { get; set; }

        public RecodeOptionsDevicesAndProfiles()
        {
            // Created up front so serialization and deserialization can call into it without a
            // null check.
            RecentProfiles = new RecodeOptionsRecentProfiles();
        }

        public XElement XmlSerialize(string name)
        {
            return new XElement(name,
                XmlDoc.CreateStringAttribute("SelectedDevice" , SelectedDevice),
                RecentProfiles.XmlSerialize("RecentProfiles")
                );
        }

        public void XmlDeserialize(XElement xmlElement)
        {
            if (xmlElement != null)
            {
                SelectedDevice = xmlElement.GetAttribute("SelectedDevice", SelectedDevice);
                RecentProfiles.XmlDeserialize(xmlElement.Element("RecentProfiles"));

            }
        }
    }
}
