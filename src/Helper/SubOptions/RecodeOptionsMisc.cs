/*
 * Holds UI settings for the default options page and the preview player width, defaulting to
 * General and 200, and round-trips them through XML attributes.
 */
using Ellemex.Recode.Utilities;
using Ellemex.Recode.ViewModels;
using System.Windows;
using System.Xml.Linq;

namespace Ellemex.Recode.Helper.SubOptions
{
    public class RecodeOptionsMisc
    {
        // UI Settings        
        public OptionsPage DefOptionsPage { get; set; }
        public GridLength PreviewPlayerWidth { get; set; }

        public RecodeOptionsMisc()
        {
            DefOptionsPage = OptionsPage.General;
            PreviewPlayerWidth = new GridLength(200);
        }

        public XElement XmlSerialize(string name)
        {
            XElement elem = new XElement(name,
                new XAttribute("DefOptionsPage", DefOptionsPage),
                new XAttribute("PreviewPlayerWidth",PreviewPlayerWidth.Value));
            return elem;
        }

        public void XmlDeserialize(XElement xmlElement)
        {
            if (xmlElement != null)
            {
                DefOptionsPage = xmlElement.GetEnumAttribute<OptionsPage>("DefOptionsPage", DefOptionsPage);
                // Only the width's numeric value is stored, so reading it back builds a pixel-unit
                // GridLength; missing attributes keep the current values.
                PreviewPlayerWidth = new GridLength(xmlElement.GetDoubleAttribute("PreviewPlayerWidth", PreviewPlayerWidth.Value));
            }
        }

    }
}
