/*
 * Holds the temp, burn-log and output folder paths, seeding defaults in the constructor and
 * round-tripping all three as string attributes of one XML element.
 */
using Ellemex.Recode.Utilities;
using System;
using System.Xml.Linq;

namespace Ellemex.Recode.Helper.SubOptions
{
    public class RecodeOptionsPathes
    {
        public String TempPath { get; set; }
        public string BurnLogFilePath { get; set; }
        public string OutputPath { get; set; }

        public RecodeOptionsPathes()
        {
            // GetTempPath returns a path ending in a separator, so appending the folder name
            // yields a subfolder of the user's temp directory.
            TempPath = System.IO.Path.GetTempPath() + "Ellemex Recode";
            // Personal is the user's documents folder.
            BurnLogFilePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            OutputPath = DefaultPaths.UserOutputPath();
        }

        public XElement XmlSerialize(string name)
        {
            return new XElement(name,
                XmlDoc.CreateStringAttribute("TempPath", TempPath),
                XmlDoc.CreateStringAttribute("BurnLogFilePath", BurnLogFilePath),
                XmlDoc.CreateStringAttribute("OutputPath", OutputPath)
                );
        }

        public void XmlDeserialize(XElement xmlElement)
        {
            if (xmlElement != null)
            {
                // A null element keeps all three current values.
                TempPath = xmlElement.GetAttribute("TempPath", TempPath);
                BurnLogFilePath = xmlElement.GetAttribute("BurnLogFilePath", BurnLogFilePath);
                OutputPath = xmlElement.GetAttribute("OutputPath", OutputPath);
            }
        }
    }
}
