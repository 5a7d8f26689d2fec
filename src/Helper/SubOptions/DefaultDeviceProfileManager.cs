/*
 * Stores each device's chosen profile as a "deviceGUID - profileGUID" string that can be written
 * to and read from XML options. RememberArraySettings builds the list from a device collection,
 * and InitializeDeviceArray applies it back. The list must therefore be filled or deserialized
 * before devices are initialized.
 */
using System;
using Ellemex.Recode.JobManager;
using Ellemex.Recode.Utilities;
using System.Xml.Linq;
using System.Linq;
using System.Collections.Generic;
using Ellemex.Recode.CommonContracts.Profiles;
using Ellemex.Recode.CommonContracts.Devices;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Logs;
using System.Collections.ObjectModel;

namespace Ellemex.Recode.Helper.SubOptions
{
    public class DefaultDeviceProfileManager
    {
        /// <summary>
        /// all the default Device and Profile per UI page from resource file. 
        /// </summary>
        public List<string> DeviceAndProfileList { get; set; }

        public DefaultDeviceProfileManager()
        {
            DeviceAndProfileList = new List<string>();
        }

        public XElement XmlSerialize(string name)
        {
            return new XElement(name, OptionsXmlExtensions.WriteItemsList(DeviceAndProfileList, "DeviceAndProfileList"));
        }

        public void XmlDeserialize(XElement xmlElement)
        {
            if (xmlElement != null)
            {
                // A null element leaves the current list unchanged.
                DeviceAndProfileList = OptionsXmlExtensions.ReadItemsList(xmlElement, "DeviceAndProfileList").ToList<string>();
            }
        }

        public void RememberArraySettings(ObservableCollection<RecodeDevice> devices)
        {
            // Remember DefualtDeviceAndProfile
            DeviceAndProfileList.Clear();
            // Devices lacking either GUID are skipped; the list was cleared just before, so a null
            // collection leaves it empty.
            if (devices != null)
            {
                // Remember the devicie info
                foreach (RecodeDevice initDevice in devices)
                {
                    // First, the initDevice must have GUID and UserSelectedProfileGUID
                    if (!string.IsNullOrEmpty(initDevice.GUID) && !string.IsNullOrEmpty(initDevice.UserSelectedProfileGUID))
                    {
                        // Second, remember the DefaultDeviceProfile as device GUID + " - " + profile GUID
                        string str = initDevice.GUID + " - " + initDevice.UserSelectedProfileGUID;
                        DeviceAndProfileList.Add(str);
                    }
                }
            }
        }

        public void InitializeDeviceArray(ObservableCollection<RecodeDevice> devices)
        {
            if (devices != null)
            {
                foreach (RecodeDevice initDevice in devices)
                {
                    // The first entry starting with the device GUID wins; devices without a
                    // matching entry keep their current profile.
                    foreach (string str in DeviceAndProfileList)
                    {
                        // The  "DeviceAndProfileList" will be some device GUID value + " - " + Some device Profile GUID value
                        string deviceGUID = initDevice.GUID;
                        if (!string.IsNullOrEmpty(deviceGUID) && str.StartsWith(deviceGUID, StringComparison.Ordinal))
                        {
                            // The three-character " - " separator is skipped: device "A1" and
                            // entry "A1 - P9" give "P9", while an entry of length 5 or less for
                            // that device has no profile part and is ignored.
                            if (str.Length <= deviceGUID.Length + 3)
                                break;
                            initDevice.UserSelectedProfileGUID = str.Substring(deviceGUID.Length + 3);
                            break;
                        }
                    }
                }
            }
        }

    }
}
