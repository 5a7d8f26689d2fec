/*
 * Keeps, per device, a short list of recently used profile names, capped at MaxRecentProfiles, and
 * saves it with its settings as XML. Lists keep insertion order with the oldest first, which both
 * eviction and serialization rely on; GetProfiles hands the names out sorted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Ellemex.Recode.Utilities;
using System.Windows;

namespace Ellemex.Recode.Helper.SubOptions
{
    public class RecodeOptionsRecentProfiles : DependencyObject
    {
        private Dictionary<string, List<string>> _recentProfiles = new Dictionary<string, List<string>>();

        public int MaxRecentProfiles { get; set; }

        public bool IsRecentProfilesEnabled { get; set; }

        public RecodeOptionsRecentProfiles()
        {
            MaxRecentProfiles = 3;
            IsRecentProfilesEnabled = true;
        }

        public IEnumerable<string> GetProfiles(string device)
        {
            // Unknown devices yield an empty sequence, never null.
            if (!_recentProfiles.ContainsKey(device))
            {
                return Enumerable.Empty<string>();
            }

            // Deferred query over the live list: it is sorted when enumerated, so later AddRecent
            // calls show up in it.
            var profilesList = from i in _recentProfiles[device]
                               orderby i
                               select i;
            return profilesList;
        }

        public void AddRecent(string device, string profile)
        {
            if (_recentProfiles.ContainsKey(device))
            {
                // A profile that is already listed stays where it is and is not moved to the
                // newest end.
                if (_recentProfiles[device].Contains(profile))
                {
                    return;
                }
                // At the cap the oldest entry is dropped: with a cap of 3, adding D to [A, B, C]
                // gives [B, C, D].
                if (_recentProfiles[device].Count == MaxRecentProfiles)
                {
                    _recentProfiles[device].RemoveAt(0);
                }
            }
            else
            {
                _recentProfiles.Add(device, new List<string>());
            }
            _recentProfiles[device].Add(profile);
        }

        #region Xml Serialization
        public XElement XmlSerialize(string name)
        {
            // XElement flattens the nested sequences, giving one Profile child with Device and
            // Name attributes per entry, oldest first within each device.
            XElement result = new XElement(name,
                new XAttribute("MaxRecentProfiles", MaxRecentProfiles),
                   new XAttribute("IsRecentProfilesEnabled", IsRecentProfilesEnabled),
                   from i in _recentProfiles
                   select from j in i.Value
                          select new XElement("Profile",
                                   new XAttribute("Device", i.Key),
                                   new XAttribute("Name", j)));
            return result;
        }

        public void XmlDeserialize(XElement xmlElement)
        {
            if (xmlElement != null)
            {
                // The cap is read before the profiles so that AddRecent applies the loaded value;
                // each read passes the current value as its fallback.
                MaxRecentProfiles = xmlElement.GetIntAttribute("MaxRecentProfiles", MaxRecentProfiles);
                IsRecentProfilesEnabled = xmlElement.GetBoolAttribute("IsRecentProfilesEnabled", IsRecentProfilesEnabled);
                foreach (var element in xmlElement.Elements())
                {
                    AddRecent(element.GetAttribute("Device", string.Empty), element.GetAttribute("Name", string.Empty));
                }
            }
        }

        #endregion
    }
}
