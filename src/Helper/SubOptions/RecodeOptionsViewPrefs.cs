/*
 * Remembers which optional UI panels were expanded and whether preview was disabled, storing the
 * four flags as attributes of one XML element and reading them back by the same names.
 */
using System;
using System.Xml.Linq;
using Ellemex.Recode.Utilities;

namespace Ellemex.Recode.Helper.SubOptions
{
    public class RecodeOptionsViewPrefs
    {
        public Boolean SourceInfoExpanded { get; set; }
        public Boolean EditProfileAdvancedVideoSettingsExpanded { get; set; }
        public Boolean DisablePreviewChecked { get; set; }
        public bool AudioTabMoreOptionsExpanded { get; set; }

        /// <summary>
        /// Every panel starts collapsed and preview enabled; these assignments only restate the
        /// bool default of false.
        /// </summary>
        public RecodeOptionsViewPrefs()
        {
            EditProfileAdvancedVideoSettingsExpanded = false;
            SourceInfoExpanded = false;
            DisablePreviewChecked = false;
            AudioTabMoreOptionsExpanded = false;
        }

        public XElement XmlSerialize(string name)
        {
            // Attribute names match the property names, and XmlDeserialize looks up the same four
            // names.
            return new XElement(name,
                new XAttribute("SourceInfoExpanded", SourceInfoExpanded),
                new XAttribute("EditProfileAdvancedVideoSettingsExpanded", EditProfileAdvancedVideoSettingsExpanded),
                new XAttribute("DisablePreviewChecked", DisablePreviewChecked),
                new XAttribute("AudioTabMoreOptionsExpanded", AudioTabMoreOptionsExpanded)
                );
        }

        public void XmlDeserialize(XElement xmlElement)
        {
            // A null element leaves all four flags at their current values.
            if (xmlElement != null)
            {
                // Each read passes the current value as the fallback argument.
                SourceInfoExpanded = xmlElement.GetBoolAttribute("SourceInfoExpanded", SourceInfoExpanded);
                EditProfileAdvancedVideoSettingsExpanded = xmlElement.GetBoolAttribute("EditProfileAdvancedVideoSettingsExpanded", EditProfileAdvancedVideoSettingsExpanded);
                DisablePreviewChecked = xmlElement.GetBoolAttribute("DisablePreviewChecked", DisablePreviewChecked);
                AudioTabMoreOptionsExpanded = xmlElement.GetBoolAttribute("AudioTabMoreOptionsExpanded", AudioTabMoreOptionsExpanded);
            }
        }
    }
}
