// The XML layer of the options and profile files: XmlDoc loads or wraps a root element and saves it;
// XMLExtensions read typed attributes back, falling back to the given default when an attribute is
// missing or unreadable. Values are written with XAttribute (bool as true/false, enums by name,
// numbers invariant), which is what the readers accept.
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Linq;

namespace Ellemex.Recode.Utilities
{
    public class XmlDoc
    {
        /// <summary>Loads the file; on any read or parse failure IsLoaded is false and Xml is null.</summary>
        public XmlDoc(string fileName)
        {
            try
            {
                Xml = XDocument.Load(fileName).Root;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is XmlException
                                       || ex is ArgumentException || ex is NotSupportedException)
            {
                Xml = null;
            }
        }

        public XmlDoc(XElement root)
        {
            Xml = root;
        }

        /// <summary>The root element.</summary>
        public XElement Xml { get; private set; }

        public bool IsLoaded
        {
            get { return Xml != null; }
        }

        /// <summary>The first element on a '/'-separated path of element names below the root, or null.</summary>
        public XElement GetElement(string path)
        {
            XElement element = Xml;
            foreach (string name in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (element == null)
                    break;
                element = element.Element(name);
            }
            return element;
        }

        /// <summary>Writes the root as a UTF-8 XML document. Returns false on failure unless throwOnError.</summary>
        public bool Save(string fileName, bool throwOnError = true)
        {
            try
            {
                new XDocument(new XDeclaration("1.0", "utf-8", null), Xml).Save(fileName);
                return true;
            }
            catch (Exception ex) when (!throwOnError && (ex is IOException || ex is UnauthorizedAccessException))
            {
                return false;
            }
        }

        /// <summary>An attribute for a string value; null (no attribute) when the value is null.</summary>
        public static XAttribute CreateStringAttribute(string name, string value)
        {
            return value == null ? null : new XAttribute(name, value);
        }
    }

    public static class XMLExtensions
    {
        public static string GetAttribute(this XElement element, string name, string defaultValue)
        {
            XAttribute attribute = element == null ? null : element.Attribute(name);
            return attribute == null ? defaultValue : attribute.Value;
        }

        public static bool GetBoolAttribute(this XElement element, string name, bool defaultValue)
        {
            string value = GetAttribute(element, name, null);
            bool result;
            if (value != null && bool.TryParse(value.Trim(), out result))
                return result;
            if (value == "1")
                return true;
            if (value == "0")
                return false;
            return defaultValue;
        }

        public static int GetIntAttribute(this XElement element, string name, int defaultValue)
        {
            int result;
            return int.TryParse(GetAttribute(element, name, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out result)
                ? result : defaultValue;
        }

        public static long GetLongAttribute(this XElement element, string name, long defaultValue)
        {
            long result;
            return long.TryParse(GetAttribute(element, name, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out result)
                ? result : defaultValue;
        }

        public static double GetDoubleAttribute(this XElement element, string name, double defaultValue)
        {
            string value = GetAttribute(element, name, null);
            if (value == null)
                return defaultValue;
            try
            {
                return XmlConvert.ToDouble(value);
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                return defaultValue;
            }
        }

        /// <summary>Reads an enum value by name (case-insensitive, flags as "A, B") or number.</summary>
        public static T GetEnumAttribute<T>(this XElement element, string name, T defaultValue) where T : struct
        {
            T result;
            string value = GetAttribute(element, name, null);
            return value != null && Enum.TryParse(value, true, out result) ? result : defaultValue;
        }
    }
}
