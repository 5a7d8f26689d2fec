using Ellemex.Recode.CommonContracts.Encoding;
using Ellemex.Recode.Utilities;
using Ellemex.Recode.ViewModels;
using System.Xml.Linq;

namespace Ellemex.Recode.Helper.SubOptions
{
    /// <summary>
    /// Per Job type options base settings with sub accessors
    /// </summary>
    public class RecodeOptionsDiscRipping : RecodeBaseJobTypeOptions
    {
        /// <summary>
        /// The last selected burner for disc ripping
        /// </summary>
        public string LastSelectedRecorder { get; set; }

        /// <summary>
        /// The last selected source target type used for disc import
        /// </summary>
        public TargetType LastSelectedTargetType { get; set; }

        /// <summary>
        /// The last selected target burn speed of the disc
        /// </summary>
        public BurnSpeed LastSelectedBurnSpeed { get; set; }

        public RecodeOptionsDiscRipping()
            : base()
        {
            LastSelectedTargetType = TargetType.BluRay;
            LastSelectedBurnSpeed = BurnSpeed.Maximum;
            LastSelectedRecorder = "";
        }

        public override XElement XmlSerialize(string name)
        {
            XElement elem = base.XmlSerialize(name);
            if (elem != null)
            {
                elem.Add(XmlDoc.CreateStringAttribute("LastSelectedRecorder", LastSelectedRecorder));
                elem.Add(new XAttribute("LastSelectedTargetType", LastSelectedTargetType));
                elem.Add(new XAttribute("LastSelectedBurnSpeed", LastSelectedBurnSpeed));
            }
            return elem;
        }

        public override void XmlDeserialize(XElement xmlElement)
        {
            if (xmlElement != null)
            {
                base.XmlDeserialize(xmlElement);
                LastSelectedRecorder = xmlElement.GetAttribute("LastSelectedRecorder", LastSelectedRecorder);
                LastSelectedTargetType = xmlElement.GetEnumAttribute<TargetType>("LastSelectedTargetType", LastSelectedTargetType);
                LastSelectedBurnSpeed = xmlElement.GetEnumAttribute<BurnSpeed>("LastSelectedBurnSpeed", LastSelectedBurnSpeed);
            }
        }
    }
}
