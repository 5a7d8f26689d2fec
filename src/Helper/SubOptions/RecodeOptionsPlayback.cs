/*
 * Holds the player's volume and mute settings, with defaults of full volume (1.0) and not muted,
 * and saves them as attributes on one XML element.
 */
using System.Xml.Linq;
using Ellemex.Recode.Utilities;

namespace Ellemex.Recode.Helper.SubOptions
{
    public class RecodeOptionsPlayback
    {
        //### C l a s s   P r o p e r t i e s ##################################
        /// <summary>Gets/sets Volume</summary>
        public double Volume { get; set; }

        /// <summary>Gets/sets Mute</summary>
        public bool Mute { get; set; }

        public RecodeOptionsPlayback()
        {
            Volume = 1.0;
            Mute = false;
        }

        public XElement XmlSerialize(string name)
        {
            return new XElement(name,
                new XAttribute("Volume", Volume),
                new XAttribute("Mute", Mute));
        }

        public void XmlDeserialize(XElement xmlElement)
        {
            // A null element leaves the values unchanged; each read passes the current value as
            // its fallback.
            if (xmlElement != null)
            {
                Volume = xmlElement.GetDoubleAttribute("Volume", Volume);
                Mute = xmlElement.GetBoolAttribute("Mute", Mute);
            }
        }
    }
}
