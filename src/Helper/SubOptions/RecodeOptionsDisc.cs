/*
 * Stores disc-burning options, seeds their defaults in the constructor and round-trips all six
 * through same-named attributes on one XML element.
 */
using System;
using System.Xml.Linq;
using Ellemex.Recode.Utilities;

namespace Ellemex.Recode.Helper.SubOptions
{
    public class RecodeOptionsDisc
    {
        public String DefaultDiscLabel { get; set; }
        public bool EjectDiscAfterBurning { get; set; }
        public bool OfferToSaveLogFileAfterBurning { get; set; }

        public bool Allow16BitUnicodeForDiscLabel { get; set; }
        public bool RemovePUOPs { get; set; }
        public bool RemoveLayerBreak { get; set; }

        /// <summary>
        /// Four flags start true, OfferToSaveLogFileAfterBurning is left at false, and the label
        /// starts as a fixed string.
        /// </summary>
        public RecodeOptionsDisc()
        {
            DefaultDiscLabel = "Ellemex Recode";
            Allow16BitUnicodeForDiscLabel = true;
            RemovePUOPs = true;
            RemoveLayerBreak = true;
            EjectDiscAfterBurning = true;
        }

        public XElement XmlSerialize(string name)
        {
            // Attribute names equal property names, and XmlDeserialize must look up the same six
            // names for a save and reload to give back the same values.
            return new XElement(name,
                XmlDoc.CreateStringAttribute("DefaultDiscLabel", DefaultDiscLabel),
                new XAttribute("EjectDiscAfterBurning", EjectDiscAfterBurning),
                new XAttribute("OfferToSaveLogFileAfterBurning", OfferToSaveLogFileAfterBurning),
                new XAttribute("Allow16BitUnicodeForDiscLabel", Allow16BitUnicodeForDiscLabel),
                new XAttribute("RemovePUOPs", RemovePUOPs),
                new XAttribute("RemoveLayerBreak", RemoveLayerBreak)
                );
        }

        public void XmlDeserialize(XElement xmlElement)
        {
            // A null element changes nothing; otherwise each read hands the property's current
            // value to the helper as its fallback argument, so the constructor defaults are the
            // values offered when an attribute is absent.
            if (xmlElement != null)
            {
                DefaultDiscLabel = xmlElement.GetAttribute("DefaultDiscLabel", DefaultDiscLabel);
                EjectDiscAfterBurning = xmlElement.GetBoolAttribute("EjectDiscAfterBurning", EjectDiscAfterBurning);
                OfferToSaveLogFileAfterBurning = xmlElement.GetBoolAttribute("OfferToSaveLogFileAfterBurning", OfferToSaveLogFileAfterBurning);
                Allow16BitUnicodeForDiscLabel = xmlElement.GetBoolAttribute("Allow16BitUnicodeForDiscLabel", Allow16BitUnicodeForDiscLabel);
                RemovePUOPs = xmlElement.GetBoolAttribute("RemovePUOPs", RemovePUOPs);
                RemoveLayerBreak = xmlElement.GetBoolAttribute("RemoveLayerBreak", RemoveLayerBreak);
            }
        }
    }
}
