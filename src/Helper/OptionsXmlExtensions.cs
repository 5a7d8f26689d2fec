/*
 * Reads and writes small option values as XML: string lists become repeated Item children and
 * points become X and Y attributes. Reads fall back to defaults when the data is absent.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Linq;

namespace Ellemex.Recode.Helper
{
    using Ellemex.Recode.Utilities;

    internal static class OptionsXmlExtensions
    {
        public static IEnumerable<string> ReadItemsList(this XElement xElement, String name)
        {
            XElement recent = xElement.Element(name);
            // A missing list element yields an empty sequence, not null. The Select is lazy, so
            // values are read only when enumerated.
            if (recent == null)
                return Enumerable.Empty<string>();

            return recent.Elements("Item").Select(o => o.Value);
        }

        public static XElement WriteItemsList(this IEnumerable<string> items, String name)
        {
            return new XElement(name, items.Select(o => new XElement("Item", new XText(o))));
        }

        public static Point ReadPoint(this XElement xElement, String name)
        {
            XElement point = xElement.Element(name);
            // A missing element gives (0,0), and a missing attribute falls back to 0 through
            // GetIntAttribute.
            if (point == null)
                return new Point(0, 0);

            return new Point(XMLExtensions.GetIntAttribute(point, "X", 0), XMLExtensions.GetIntAttribute(point, "Y", 0));
        }

        public static XElement WritePoint(this Point point, String name)
        {
            return new XElement(name, new XAttribute("X", point.X), new XAttribute("Y", point.Y));
        }
    }
}
