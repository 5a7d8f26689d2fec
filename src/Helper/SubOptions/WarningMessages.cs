/*
 * Holds eleven boolean flags as public fields, all false until changed, and round-trips every one
 * as a same-named attribute on one XML element. Being fields rather than properties, they raise no
 * change notifications and are accessed directly.
 */
using System.Xml.Linq;
using Ellemex.Recode.Utilities;


namespace Ellemex.Recode.Helper.SubOptions
{
    public class WarningMessages
    {
        /// <summary>
        /// No initializer means false, the same value the explicit false initializers below give.
        /// </summary>
        public bool QuietDeleteJob;
        public bool QuietStopJob;
        public bool QuietRemoveJobInQueue;
        public bool QuietRemoveJobInProgress;
        public bool QuietApplyProfileChange;
        public bool QuietDiscardJob;
        public bool QuietClearJobList;
        public bool CancelWhenSourceNotFound = false;
        public bool QuietRemoveExtraStreams;
        public bool QuietIncompatibleSettings;
        public bool DoNotShowProductAdvertisement = false;

        public WarningMessages()
        {
        }

        /// <summary>
        /// The name argument lets the caller choose the element name; XmlDeserialize expects that
        /// same element passed back.
        /// </summary>
        public XElement XmlSerialize(string name)
        {
            // Adding a flag needs a matching attribute here and a matching read in XmlDeserialize,
            // or it will not survive a save and reload.
            return new XElement(name,
                new XAttribute("QuietDeleteJob", QuietDeleteJob),
                new XAttribute("QuietStopJob", QuietStopJob),
                new XAttribute("QuietRemoveJobInQueue", QuietRemoveJobInQueue),
                new XAttribute("QuietRemoveJobInProgress", QuietRemoveJobInProgress),
                new XAttribute("QuietApplyProfileChange", QuietApplyProfileChange),
                new XAttribute("QuietDiscardJob", QuietDiscardJob),
                new XAttribute("QuietClearJobList", QuietClearJobList),
                new XAttribute("CancelWhenSourceNotFound", CancelWhenSourceNotFound),
                new XAttribute("QuietRemoveExtraStreams", QuietRemoveExtraStreams),
                new XAttribute("QuietIncompatibleSettings",QuietIncompatibleSettings),
                new XAttribute("DoNotShowProductAdvertisement",DoNotShowProductAdvertisement)
                );
        }

        public void XmlDeserialize(XElement xmlElement)
        {
            // A null element leaves every flag as it was.
            if (xmlElement != null)
            {
                // Reads happen in a different order from the writes, which is harmless because
                // attributes are looked up by name.
                QuietDeleteJob = xmlElement.GetBoolAttribute("QuietDeleteJob", QuietDeleteJob);
                QuietRemoveJobInQueue = xmlElement.GetBoolAttribute("QuietRemoveJobInQueue", QuietRemoveJobInQueue);
                QuietRemoveJobInProgress = xmlElement.GetBoolAttribute("QuietRemoveJobInProgress", QuietRemoveJobInProgress);
                QuietStopJob = xmlElement.GetBoolAttribute("QuietStopJob", QuietStopJob);
                QuietApplyProfileChange = xmlElement.GetBoolAttribute("QuietApplyProfileChange", QuietApplyProfileChange);
                QuietDiscardJob = xmlElement.GetBoolAttribute("QuietDiscardJob", QuietDiscardJob);
                QuietClearJobList = xmlElement.GetBoolAttribute("QuietClearJobList", QuietClearJobList);
                CancelWhenSourceNotFound = xmlElement.GetBoolAttribute("CancelWhenSourceNotFound", CancelWhenSourceNotFound);
                QuietRemoveExtraStreams = xmlElement.GetBoolAttribute("QuietRemoveExtraStreams", QuietRemoveExtraStreams);
                QuietIncompatibleSettings = xmlElement.GetBoolAttribute("QuietIncompatibleSettings", QuietIncompatibleSettings);
                DoNotShowProductAdvertisement = xmlElement.GetBoolAttribute("DoNotShowProductAdvertisement", DoNotShowProductAdvertisement);

            }
        }
    }
}
