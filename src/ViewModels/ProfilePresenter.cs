/*
 * Wraps one base profile for the profile picker and decides at construction which video and audio
 * codecs the license allows for it. When the profile's own codec is locked, it falls back to the
 * first unlocked codec listed in the master profile's supported items. Select then hands out
 * either the profile itself or a copy carrying the substituted codecs, and switches the display
 * name to its customized form. CheckIfProfileIsSelectable only queues license-state queries on the
 * given dispatcher, and only for profiles found not allowed. The display name is derived from
 * ProfileInfo, so ProfileInfo must be set before CustomMode is used.
 */
using System;
using System.Windows.Threading;

using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.CommonContracts.Encoding;
using Ellemex.Recode.Encoding;
using Ellemex.Recode.Helper;
using Ellemex.Recode.JobManager;
using Ellemex.Recode.Resources;

namespace Ellemex.Recode.ViewModels
{
    /// <summary>
    /// Wraps profiles so that they can be used by profile selection UI in RecodeCore.
    /// </summary>
    public class ProfilePresenter : NotifyPropertyBase
    {
        /// <summary>
        /// Loaded once for all instances and used as a format string, with the localized profile
        /// name as its single argument.
        /// </summary>
        private static string CustomizedProfileName = StringLoader.Load("idsCustomizedProfileName");

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                // Change notification is raised on every assignment, even when the value is
                // unchanged.
                ReportPropertyChanged("Name");
            }
        }
        public RecodeBaseProfile ProfileInfo { get; private set; }

        /// <summary>
        /// When no profile is wrapped this returns an empty string, so CustomMode then compares the
        /// name against "".
        /// </summary>
        private string MakeCustomizedName()
        {
            if (ProfileInfo == null)
            {
                return "";
            }
            return String.Format(CustomizedProfileName, ProfileInfo.LocalizedProfileName);
        }

        public bool CustomMode
        {
            get
            {
                // Nothing is stored for this flag; it is true only while the current name equals
                // the customized form, so assigning Name directly also changes it.
                return _name == MakeCustomizedName();
            }

            set
            {
                // Clearing the flag restores the plain localized name, which dereferences
                // ProfileInfo, so the profile must be set first.
                Name = value
                    ? MakeCustomizedName()
                    : ProfileInfo.LocalizedProfileName;
            }
        }
        public bool AllowedByLicense { get; set; }
        public bool IsVisible { get; set; }

        /// <summary>
        /// Does nothing for allowed profiles. Otherwise it queues work on the dispatcher without
        /// waiting: the video license state is queried with the flag set to true, and audio is
        /// queried only when video is not Full. Neither result is kept.
        /// </summary>
        public void CheckIfProfileIsSelectable(Dispatcher dispatcher)
        {
            if (AllowedByLicense == false)
            {
                dispatcher.BeginInvoke(new Action(
                    () =>
                    {
                        RecodeLimitationState videoState = EncoderLicenseHandling.GetVideoEncoderLicenseState(_allowedVideoCodec, true);
                        if (videoState != RecodeLimitationState.Full)
                        {
                            EncoderLicenseHandling.GetAudioEncoderLicenseState(_allowedAudioCodec, 0, true);
                        }
                    }
                    )
                );
            }
        }

        public RecodeBaseProfile Select()
        {
            if (AllowedByLicense)
            {
                // A copy is made only when the license check chose a different codec than the
                // profile's own. The wrapped ProfileInfo stays untouched. Setting CustomMode
                // renames this presenter to the customized form, so the list shows that the
                // selection differs from the stock profile.
                if (ProfileInfo.VideoFormatID.ID != _allowedVideoCodec || ProfileInfo.Audio.AudioFormatID.ID != _allowedAudioCodec)
                {
                    RecodeBaseProfile copy = new RecodeBaseProfile();
                    copy.CopyFrom(ProfileInfo, true, false);
                    copy.VideoFormatID.ID = _allowedVideoCodec;
                    copy.Audio.AudioFormatID.ID = _allowedAudioCodec;
                    CustomMode = true;
                    return copy;
                }
            }
            return ProfileInfo;
        }

        private string _name;
        private VideoEncoding _allowedVideoCodec;
        private AudioEncoding _allowedAudioCodec;

        /// <summary>
        /// ProfileInfo is assigned before CustomMode because the name is built from it. The license
        /// check runs last; it also fills the allowed-codec fields and may overwrite the IsVisible
        /// default set just above.
        /// </summary>
        public ProfilePresenter(RecodeBaseProfile profileInfo, RecodeBaseProfile masterProfileInfo, bool customMode)
        {
            ProfileInfo = profileInfo;
            CustomMode = customMode;
            IsVisible = false;
            AllowedByLicense = ProfileIsAllowedByLicense(profileInfo, masterProfileInfo);
        }

        /// <summary>
        /// The allowed codecs start as the profile's own and are assigned before the null check, so
        /// Select still has values when no master exists. In that case the profile is not allowed
        /// and IsVisible keeps its earlier value. For each locked codec, the master's supported
        /// items are scanned in order and the first item whose LicenseLim is not Lock is taken. For
        /// example, with items [A: locked and blocked, B: unlocked], A is skipped and B becomes the
        /// allowed codec. The next… flags become true if any item scanned up to the break is not
        /// blocked, and they drive IsVisible.
        /// </summary>
        private bool ProfileIsAllowedByLicense(RecodeBaseProfile profileInfo, RecodeBaseProfile masterProfile)
        {
            bool profileIsAllowed;
            bool nextProfileAllowed;

            _allowedAudioCodec = profileInfo.Audio.AudioFormatID.ID;
            _allowedVideoCodec = profileInfo.VideoFormatID.ID;

            if (masterProfile == null)
            {
                return false;
            }

            RecodeLimitationState state = EncoderLicenseHandling.GetVideoEncoderLicenseState(_allowedVideoCodec, false);
            profileIsAllowed = state != RecodeLimitationState.Lock;
            nextProfileAllowed = profileIsAllowed;
            if (!profileIsAllowed)
            {
                foreach (var codecItem in masterProfile.VideoFormatID.SupportedItems)
                {
                    nextProfileAllowed |= !codecItem.IsBlocked;
                    if (codecItem.LicenseLim != RecodeLimitationState.Lock)
                    {
                        profileIsAllowed = true;
                        _allowedVideoCodec = codecItem.ID;
                        break;
                    }
                }
            }

            state = EncoderLicenseHandling.GetAudioEncoderLicenseState(_allowedAudioCodec, 0, false);
            bool audioIsAllowed = state != RecodeLimitationState.Lock;
            bool nextAudioAllowed = audioIsAllowed;
            if (!audioIsAllowed)
            {
                foreach (var codecItem in masterProfile.Audio.AudioFormatID.SupportedItems)
                {
                    nextAudioAllowed |= !codecItem.IsBlocked;
                    if (codecItem.LicenseLim != RecodeLimitationState.Lock)
                    {
                        audioIsAllowed = true;
                        _allowedAudioCodec = codecItem.ID;
                        break;
                    }
                }
            }

            // Visibility and selectability are separate results: a profile can be visible while
            // not allowed.
            IsVisible = nextProfileAllowed & nextAudioAllowed;
            return profileIsAllowed & audioIsAllowed;
        }
    }
}
