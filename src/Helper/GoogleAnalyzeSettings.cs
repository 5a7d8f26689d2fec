/*
 * Holds a client id and a timestamp and round-trips them as two attributes of one XML element.
 * XmlSerialize writes them, and XmlDeserialize reads them back, leaving both unchanged when given
 * null.
 */
using System;
using System.Xml.Linq;
using System.Xml.Serialization;
using Ellemex.Recode.Utilities;


namespace Ellemex.Recode.Helper
{
    public class GoogleAnalyzeSettings
    {
        #region Properties

        public DateTime LastSendProductTypeTime { get; set; }

        public string ClientId { get; set; }

        #endregion

        #region Constructors

        public GoogleAnalyzeSettings()
        {
            // Keeps ClientId non-null, since XAttribute rejects a null value.
            this.ClientId = String.Empty;
        }

        #endregion

        #region XML Serialization

        public XElement XmlSerialize(string name)
        {
            return new XElement(name,
                new XAttribute("ClientId", this.ClientId),
                new XAttribute("LastSendProductTypeTime", LastSendProductTypeTime));
        }

        public void XmlDeserialize(XElement xmlElement)
        {
            if (xmlElement != null)
            {
                this.ClientId = xmlElement.GetAttribute("ClientId", this.ClientId);
                var stringTime = xmlElement.GetAttribute("LastSendProductTypeTime", DateTime.MinValue.ToString());

                try
                {
                    // Reset first so that a string DateTime.Parse rejects leaves MinValue rather
                    // than the earlier time; the empty catch swallows that parse failure.
                    this.LastSendProductTypeTime = DateTime.MinValue;
                    this.LastSendProductTypeTime = DateTime.Parse(stringTime);
                }
                catch
                {

                }
                
            }
        }

        #endregion
    }
}
