/*
 * Holds one audio preference flag and round-trips it through an XML attribute on an element whose
 * name the caller chooses.
 */
using System.Xml.Linq;
using Ellemex.Recode.Utilities;

namespace Ellemex.Recode.Helper.SubOptions
{
    public class RecodeOptionsAudio
    {
        public bool UseGracenoteMusicDatabase { get; set; }

        public RecodeOptionsAudio()
        {
        }

        public XElement XmlSerialize(string name)
        {
            return new XElement(name,
                                new XAttribute("UseGracenoteMusicDatabase", UseGracenoteMusicDatabase));
        }

        public void XmlDeserialize(XElement xmlElement)
        {
            // A null element leaves the flag as it was, so a missing section keeps the default
            // false.
            if (xmlElement != null)
            {
                UseGracenoteMusicDatabase = xmlElement.GetBoolAttribute("UseGracenoteMusicDatabase", UseGracenoteMusicDatabase);
            }
        }
    }
}
