/*
 * Holds the crop selection colour and saves it as a single XML attribute; XAttribute writes the
 * enum through ToString, so the member name is stored.
 */
using System.Xml.Linq;
using Ellemex.Recode.ViewModels;
using Ellemex.Recode.Utilities;

namespace Ellemex.Recode.Helper.SubOptions
{
    public class VideoEditingOptions
    {
        public CropSelectionColor CropSelectionColor;

        public VideoEditingOptions()
        {
        }

        public XElement XmlSerialize(string name)
        {
            return new XElement(name,
                new XAttribute("CropSelectionColor", this.CropSelectionColor));
        }

        public void XmlDeserialize(XElement xmlElement)
        {
            if (xmlElement != null)
            {
                // A null element keeps the current colour, which is also passed as the fallback.
                this.CropSelectionColor = xmlElement.GetEnumAttribute<CropSelectionColor>("CropSelectionColor", this.CropSelectionColor);
            }
        }
    }
}
