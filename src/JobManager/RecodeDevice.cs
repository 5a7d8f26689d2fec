// A target device of the catalogue with the profiles offered for it.
using System.Collections.ObjectModel;

namespace Ellemex.Recode.JobManager
{
    public class RecodeDevice
    {
        private string _localizedName;

        public RecodeDevice()
        {
            GUID = string.Empty;
            Name = string.Empty;
            DefaultProfileGUID = string.Empty;
            UserSelectedProfileGUID = string.Empty;
            BaseProfiles = new ObservableCollection<RecodeBaseProfile>();
        }

        public string GUID { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Display name; the name until the job stack sets the translation.
        /// </summary>
        public string LocalizedName
        {
            get { return string.IsNullOrEmpty(_localizedName) ? Name : _localizedName; }
            set { _localizedName = value; }
        }

        public bool IsUserDefined { get; set; }

        public ObservableCollection<RecodeBaseProfile> BaseProfiles { get; private set; }

        /// <summary>
        /// Profile the user picked last for this device; stored with the user profiles.
        /// </summary>
        public string UserSelectedProfileGUID { get; set; }

        /// <summary>
        /// Profile to select first: the user's last choice, otherwise the catalogue's default.
        /// </summary>
        public string PreselectedProfileGUID
        {
            get { return string.IsNullOrEmpty(UserSelectedProfileGUID) ? DefaultProfileGUID : UserSelectedProfileGUID; }
        }

        internal string DefaultProfileGUID { get; set; }

        public override string ToString()
        {
            return LocalizedName;
        }
    }
}
