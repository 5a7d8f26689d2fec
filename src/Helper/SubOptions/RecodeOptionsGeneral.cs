/*
 * Holds general application preferences, one of which is gated by a license limitation check.
 * AddTargetFolderToList consults LicenseHelper on every read and write, so its stored flag only
 * takes effect while the limitation state is ValidWithoutAd. A lazily created command reacts to
 * that option's checkbox by showing a modeless message when the license does not allow it. The
 * remaining preferences are plain properties that round-trip through XML attributes.
 */
using Ellemex.License;
using Ellemex.Recode;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Helper;
using Ellemex.Recode.Resources;
using Ellemex.Recode.Utilities;
using System;
using System.Windows.Input;
using System.Xml.Linq;

namespace Ellemex.Recode.Helper.SubOptions
{
    public class RecodeOptionsGeneral
    {
        private Boolean _addTargetFolderToList;
        private RelayCommand _checkBoxAddTargetFolderToList;
        /// <summary>
        /// Reads as true only when the license state is ValidWithoutAd and the backing flag is
        /// true; in any other state it reads false whatever the flag holds.
        /// </summary>
        public Boolean AddTargetFolderToList
        {
            get
            {
                return (LicenseHelper.CheckLimitationState(LicenseLimitationId.LIMITID_FREE_SW_ADD_TARGET_FOLDER_TO_LIST, true) == RecodeLimitationState.ValidWithoutAd && _addTargetFolderToList == true );
            }
            set
            {
                // Writes are dropped unless the license state is ValidWithoutAd, so the
                // constructor's true and a deserialized value only stick if the check passes at
                // that moment.
                if (LicenseHelper.CheckLimitationState(LicenseLimitationId.LIMITID_FREE_SW_ADD_TARGET_FOLDER_TO_LIST, true) == RecodeLimitationState.ValidWithoutAd)
                {
                    _addTargetFolderToList = value;
                }
            }
        }

        public string EasyPlayBackDefaultPlayer { get; set; }

        public bool ShowBalloonTipInSystemTray { get; set; }
        public bool EnableTooltips { get; set; }
        public bool PreventSleepMode { get; set; }
      
        public RecodeOptionsGeneral()
        {
            EnableTooltips = true;
            ShowBalloonTipInSystemTray = false;
            PreventSleepMode = true;
            AddTargetFolderToList = true;
            EasyPlayBackDefaultPlayer = "KwikMedia11DVDMovieOnArrival";
        }
        public ICommand CheckAddTargetFolderToList
        {
            get
            {
                // Created on first access and cached, so every binding gets the same command
                // instance.
                if (_checkBoxAddTargetFolderToList == null)
                {
                    _checkBoxAddTargetFolderToList = new RelayCommand(param =>DoCheckAddTargetFolderToList());
                }
                return _checkBoxAddTargetFolderToList;
            }
        }

        private void DoCheckAddTargetFolderToList()
        {
            // Only acts when the option is not licensed; a click while licensed does nothing here.
            if (LicenseHelper.CheckLimitationState(LicenseLimitationId.LIMITID_FREE_SW_ADD_TARGET_FOLDER_TO_LIST, true) != RecodeLimitationState.ValidWithoutAd)
            {
                CAdvertisingSessionAdapter ad = new CAdvertisingSessionAdapter(App.Current.FindActiveWindow().GetHandle(), App.Current.Name, EllemexAdverSessionMode.Enhanced);
                if (ad != null)
                {
                    var limit =
                            App.Current.License.GetLimitation(LicenseLimitationId.LIMITID_FREE_SW_ADD_TARGET_FOLDER_TO_LIST, GetLimitation_Flag.IgnoreCache);
                    var AddTargetFolderToListId = new LicenseLimitationId[] { LicenseLimitationId.LIMITID_FREE_SW_ADD_TARGET_FOLDER_TO_LIST };
                    string strTitle = StringLoader.Load("idsUnsupportedLimitationIdDlgTitle");
                    string strContent_1 = StringLoader.Load("idsUnsupportedLimitationIdDlgContent_1");
                    string strContent_2 = StringLoader.Load("idsUnsupportedLimitationIdDlgContent_2");
                    // The body is a leading newline, the first text, a blank line, then the second
                    // text.
                    string strMessage = "\n" + strContent_1 + "\n\n" + strContent_2;
                    ad.SetCustomAdvertisingText(AdvertisingType.SetModeless, AddTargetFolderToListId, null, strTitle, strMessage, WebLinkId.None);
                    ad.DisplayMessages();
                    ad.Dispose();
                }
            }
        }


        public XElement XmlSerialize(string name)
        {
            // The getter result is written, so saving while unlicensed stores false for
            // AddTargetFolderToList.
            return new XElement(name,
                new XAttribute("AddTargetFolderToList", AddTargetFolderToList),
                XmlDoc.CreateStringAttribute("EasyPlayBackDefaultPlayer", EasyPlayBackDefaultPlayer),
                new XAttribute("ShowBalloonTipInSystemTray", ShowBalloonTipInSystemTray),
                new XAttribute("EnableTooltips", EnableTooltips),
                new XAttribute("PreventSleepMode", PreventSleepMode)
                );
        }

        public void XmlDeserialize(XElement xmlElement)
        {
            if (xmlElement != null)
            {
                // Goes through the license-checked setter, so a stored value is ignored when the
                // check fails.
                AddTargetFolderToList = xmlElement.GetBoolAttribute("AddTargetFolderToList", AddTargetFolderToList);
                EasyPlayBackDefaultPlayer = xmlElement.GetAttribute("EasyPlayBackDefaultPlayer", EasyPlayBackDefaultPlayer);
                ShowBalloonTipInSystemTray = xmlElement.GetBoolAttribute("ShowBalloonTipInSystemTray", ShowBalloonTipInSystemTray);
                EnableTooltips = xmlElement.GetBoolAttribute("EnableTooltips", EnableTooltips);
                PreventSleepMode = xmlElement.GetBoolAttribute("PreventSleepMode", PreventSleepMode);
            }
        }
    }
}
