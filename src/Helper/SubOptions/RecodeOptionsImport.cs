/*
 * Holds import preferences and serializes them as attributes of one XML element. Only
 * IfShowImportOnlineVideo raises change notifications, and setting it also reports a Groups change
 * on the home view model. The other properties are plain and notify nobody.
 */
using Ellemex.Recode.Helper;
using Ellemex.Recode.Helper.SubOptions;
using Ellemex.Recode.Utilities;
using Ellemex.Recode.ViewModels;
using System;
using System.Xml.Linq;

namespace Ellemex.Recode.Helper.SubOptions
{
    public class RecodeOptionsImport : NotifyPropertyBase
    {
        public int AmountOfImportingFiles { get; set; }
        public Boolean LimitAmountOfImportingMediaFiles { get; set; }
        public Boolean LaunchEllemexMiniHubWithRecode { get; set; }

        Boolean ifShowImportOnlineVideo = false;
        public Boolean IfShowImportOnlineVideo
        {
            get
            {
                return ifShowImportOnlineVideo;
            }
            set
            {
                // Notifies only on an actual change. Because the field already starts false, the
                // constructor's assignment is a no-op and never reaches Locator.Instance.HomeVM,
                // but deserializing a stored true does, so the home view model must exist by then.
                if (value != ifShowImportOnlineVideo)
                {
                    ifShowImportOnlineVideo = value;
                    ReportPropertyChanged("IfShowImportOnlineVideo");
                    Locator.Instance.HomeVM.ReportPropertyChanged("Groups");
                }
            }
        }

        public RecodeOptionsImport()
        {
            // Defaults: a limit of 20 files, with the limit switched on.
            AmountOfImportingFiles = 20;
            LimitAmountOfImportingMediaFiles = true;
            IfShowImportOnlineVideo = false;
        }

        public XElement XmlSerialize(string name)
        {
            return new XElement(name,
                new XAttribute("AmountOfImportingFiles", AmountOfImportingFiles),
                new XAttribute("LimitAmountOfImportingMediaFiles", LimitAmountOfImportingMediaFiles),
                new XAttribute("LaunchEllemexMiniHubWithRecode", LaunchEllemexMiniHubWithRecode),
                new XAttribute("IfShowImportOnlineVideo", IfShowImportOnlineVideo)
                );
        }

        public void XmlDeserialize(XElement xmlElement)
        {
            if (xmlElement != null)
            {
                // Read as an integer, with the current value, 20 by default, handed in as the
                // fallback argument.
                AmountOfImportingFiles = xmlElement.GetIntAttribute("AmountOfImportingFiles", AmountOfImportingFiles);
                LimitAmountOfImportingMediaFiles = xmlElement.GetBoolAttribute("LimitAmountOfImportingMediaFiles", LimitAmountOfImportingMediaFiles);
                LaunchEllemexMiniHubWithRecode = xmlElement.GetBoolAttribute("LaunchEllemexMiniHubWithRecode", LaunchEllemexMiniHubWithRecode);
                IfShowImportOnlineVideo = xmlElement.GetBoolAttribute("IfShowImportOnlineVideo", IfShowImportOnlineVideo);

            }
        }
    }
}
