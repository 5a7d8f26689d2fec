/*
 * Wraps the application license object from App.Current.License for checks on variants and
 * limitations. A limitation is granted when the license reports a count above zero for it.
 * HandleLicenseLimitation and ActivateLicenseLimitation open a modal AdvertisingSessionWrapper and
 * display its messages when the count is not positive; only ActivateLicenseLimitation rechecks the
 * count afterwards. CheckLimitationState turns count and visibility into a RecodeLimitationState
 * and stores the first result per id in a static dictionary that later calls read. Without a
 * license object most methods return false, zero, empty or Disabled.
 */
using Ellemex.Framework.Toolkit;
using Ellemex.License;
using Ellemex.Recode.CommonContracts;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Ellemex.Recode.Helper
{
    public static class LicenseHelper
    {
        /// <summary>
        /// Raw state value that IsLimitationDisabled compares against the integer form of
        /// GetLimitationState.
        /// </summary>
        private const int DisabledLimitationState = -1000;

        //
        // Summary:
        //     Check license variant.
        //
        // Parameters:
        //   variant:
        //     variant.
        //
        // Returns:
        //     Boolean indicating if variant is available.
        internal static bool CheckLicenseVariant(EllemexApplicationVariant variant)
        {
            // The pattern match also rejects a null license, giving false without a license call.
            if (App.Current.License is IApplicationLicense Lic)
            {
                return Lic.GetApplicationState(App.EllemexAppId, variant);
            }

            return false;
        }

        /// <summary>
        /// Checks a given limitation according to number > 0.
        /// When CheckLimitation returns false then the AdvertisingSessionWrapper might change the value by a successful ad webview sesssion.
        ///
        /// This method shows an ad dialog, so should be called only on the UI thread
        /// </summary>
        private static bool HandleLicenseLimitation(LicenseLimitationId id, GetLimitation_Flag flag)
        {
            try
            {
                // The modal session is created and disposed on every call, even when the license
                // is missing or the count is positive; a TimeoutException raised inside is handled
                // by the catch below.
                using (AdvertisingSessionWrapper adSession = new AdvertisingSessionWrapper(EllemexAdverSessionMode.e_Modal))
                {
                    IApplicationLicense Lic = App.Current.License;
                    if (Lic == null)
                    {
                        return false;
                    }

                    // A positive count grants; zero or below shows the session's messages and
                    // returns false whatever DisplayMessages reports.
                    if (Lic.GetLimitation(id, flag) > 0)
                    {
                        return true;
                    }
                    adSession.DisplayMessages(string.Empty);
                    return false;
                }
            }
            catch (System.TimeoutException ex)
            {
                // In case InvokeExecute timesout we still want to prevent the action
                Logger.Error("Timeout in AdvertisingSessionWrapper: {0}", ex.ToString());
                // A timeout counts as denial, so the guarded action is not carried out.
                return false;
            }
        }


        /// <summary>
        /// Differs from AdvertiseButDontConsume only in the flag handed to GetLimitation.
        /// </summary>
        internal static bool ConsumeLicenseLimitation(LicenseLimitationId id)
        {
            return HandleLicenseLimitation(id, GetLimitation_Flag.advanceUsage_dontAdvertise);
        }

        internal static bool AdvertiseButDontConsume(LicenseLimitationId id)
        {
            // Same session and result handling as ConsumeLicenseLimitation, with the
            // advertiseButDontConsume flag instead.
            return HandleLicenseLimitation(id, GetLimitation_Flag.advertiseButDontConsume);
        }

        /// <summary>
        /// This methos tries to change the usage number according to limitations by showing an ad dialog
        ///
        /// This method shows an ad dialog, so should be called only on the UI thread
        /// </summary>
        internal static bool ActivateLicenseLimitation(LicenseLimitationId id)
        {
            // Like HandleLicenseLimitation with the usage-advancing flag, but it also gives the
            // messages shown a chance to grant the limitation.
            try
            {
                using (AdvertisingSessionWrapper adSession = new AdvertisingSessionWrapper(EllemexAdverSessionMode.e_Modal))
                {
                    IApplicationLicense Lic = App.Current.License;
                    if (Lic == null)
                    {
                        return false;
                    }

                    if (Lic.GetLimitation(id, GetLimitation_Flag.advanceUsage_dontAdvertise) > 0)
                    {
                        return true;
                    }

                    // The result is kept so the count is rechecked only when the messages changed.
                    DisplayMessagesResult Res = adSession.DisplayMessages(string.Empty);

                    // Example: the count is 0, messages are shown and report messagesChanged, the
                    // second GetLimitation returns 1, so the call returns true. Any other result
                    // returns false without a recheck.
                    if (Res == DisplayMessagesResult.messagesChanged)
                    {
                        // user viewed one ad, so check if the relevant functionality is available now
                        if (Lic.GetLimitation(id, GetLimitation_Flag.advanceUsage_dontAdvertise) > 0)
                        {
                            return true;
                        }
                    }

                    return false;
                }
            }
            catch (System.TimeoutException ex)
            {
                // In case InvokeExecute timesout we still want to prevent the action
                Logger.Error("Timeout in AdvertisingSessionWrapper: {0}", ex.ToString());
                // Timeouts deny the action, as in HandleLicenseLimitation.
                return false;
            }
        }

        /// <summary>
        /// Per-id state filled on the first CheckLimitationState call for each id and never updated
        /// or removed in this class. Once an entry exists, cached reads return it even if the
        /// license changes later.
        /// </summary>
        private static Dictionary<LicenseLimitationId, RecodeLimitationState> _licenseLimitationStateCache = new Dictionary<LicenseLimitationId, RecodeLimitationState>();

        // only used for debugging
        private static LicenseLimitationId[] LimitationsToCheck = new LicenseLimitationId[]
            {
                LicenseLimitationId.BasicProEditions,
                LicenseLimitationId.BasicProEditions_TrialOffer,
                LicenseLimitationId.BasicProEditions_UpgradeOffer,
                LicenseLimitationId.BasicProEditions_TrialExpired,
                LicenseLimitationId.ReBurn,
                LicenseLimitationId.DiscMediaType,
                LicenseLimitationId.MediaLoad,
                LicenseLimitationId.MediaBurn,
                LicenseLimitationId.BurnVerify,
                LicenseLimitationId.STACISO_MaxNumFiles,
                LicenseLimitationId.STACISO_MaxNumBytes,
                LicenseLimitationId.STACISO_AvoidMultiframes,
                LicenseLimitationId.AudioCD_NumTracks,
                LicenseLimitationId.AudioCD_NumAudiobookPlaylists,
                LicenseLimitationId.DVDVCD_NumVideoPlaylists,
                LicenseLimitationId.AudioCD_NumEditPoints,
                LicenseLimitationId.AudioCD_NumTransitions,
                LicenseLimitationId.DVDVCD_NumPrechapters,
                LicenseLimitationId.AudioCD_NumPausesMin,
                LicenseLimitationId.AudioCD_NumPausesSec,
                LicenseLimitationId.AudioCD_NumPausesFrame,
                LicenseLimitationId.AudioCD_IndividualPauses,
                LicenseLimitationId.AudioCD_NumLinNormalizationRepetitions,
                LicenseLimitationId.AudioCD_NumLinNormalizationRepeated,
                LicenseLimitationId.AudioCD_PreviewWithoutSource,
                LicenseLimitationId.AudioCD_PreviewWarning,
                LicenseLimitationId.AudioCD_ProlongedPreview,
                LicenseLimitationId.AudioCD_CopyProtectFadeoutOnBorder,
                LicenseLimitationId.AudioCD_TrackImport_MP3,
                LicenseLimitationId.AudioCD_TrackImport_OGG,
                LicenseLimitationId.AudioCD_TrackImport_FLV,
                LicenseLimitationId.AudioCD_TrackImport_AAC,
                LicenseLimitationId.AudioCD_TrackImport_AIF,
                LicenseLimitationId.AudioCD_TrackImport_W64,
                LicenseLimitationId.AudioCD_SweetSpotNormalization,
                LicenseLimitationId.AudioCD_PlaylistExport,
                LicenseLimitationId.Rip_Music_RipAudioCD,
                LicenseLimitationId.Rip_Music_MusicRipper,
                LicenseLimitationId.Rip_Music_RipStabilityProb,
                LicenseLimitationId.Rip_Music_LibraryOptions,
                LicenseLimitationId.Rip_Music_MetadataOptions,
                LicenseLimitationId.Rip_Music_MetadataAutomatic,
                LicenseLimitationId.Copy_Inhibit_SettingOptions,
                LicenseLimitationId.Copy_Inhibit_Protection,
                LicenseLimitationId.Copy_Inhibit_ProtectionWarning,
                LicenseLimitationId.Copy_GamingCD_CopyGamingCD,
                LicenseLimitationId.Copy_GamingCD_GamingCDCopier,
                LicenseLimitationId.Copy_GamingCD_CopyStabilityProb,
                LicenseLimitationId.Copy_Options,
                LicenseLimitationId.ImageSettingsOptions,
                LicenseLimitationId.ImageVerify,
                LicenseLimitationId.ImageRip,
                LicenseLimitationId.TracksImport,
                LicenseLimitationId.Copy_InhibitOptions,
                LicenseLimitationId.Copy_InhibitWarning,
                LicenseLimitationId.Copy_MusicSettingsOps,
                LicenseLimitationId.Copy_SpeedTestWarning,
                LicenseLimitationId.Burn_MusicSettingsOptions,
                LicenseLimitationId.Burn_SpeedTestWarning,
                LicenseLimitationId.Burn_VerifyOption,
                LicenseLimitationId.Burn_VerificationWarning,
                LicenseLimitationId.Music_EnableSweetSpotNormalization,
                LicenseLimitationId.Music_SweetSpotNormalizationWarning,
                LicenseLimitationId.Burn_WriteComment,
                LicenseLimitationId.Burn_CommentText,
                LicenseLimitationId.Burn_CommentImage,
                LicenseLimitationId.Burn_CommentImageWarning,
                LicenseLimitationId.Burn_CoverArtData,
                LicenseLimitationId.Burn_CoverArtFilePath,
                LicenseLimitationId.Burn_MetadataTrackNumbers,
                LicenseLimitationId.Burn_MetadataTrackNumberWarning,
                LicenseLimitationId.Burn_CDInfoOption,
                LicenseLimitationId.DVDVCD_SessionPreserveWarning,
                LicenseLimitationId.TracksImport_UseFormatDialog,
                LicenseLimitationId.DataCD_BootUpImage,
                LicenseLimitationId.DataCD_BootUpFile,
                LicenseLimitationId.DataCD_BootUpImage_X86,
                LicenseLimitationId.DataCD_BootUpImage_AMD64,
                LicenseLimitationId.DataCD_BootUpImage_IA64,
            };

        /// <summary>
        /// Checks if the given limitation is available
        /// </summary>
        /// <param name="limitationID">Limitation ID to look up</param>
        /// <returns>true if license allows otherwise false</returns>
        internal static bool CheckLimitation(LicenseLimitationId limitationID, bool useCache = true)
        {
            // Only Available maps to true; Visible and Disabled both give false.
            return CheckLimitationState(limitationID, useCache) == RecodeLimitationState.Available;
        }

        /// <summary>
        /// Writes one line per entry of LimitationsToCheck whose count is not 1; nothing happens
        /// without a license or when func is null.
        /// </summary>
        internal static void DumpLimitations(Action<string> func)
        {
            if (!(App.Current.License is IApplicationLicense Lic) || func == null)
            {
                return;
            }

            foreach (LicenseLimitationId Id in LimitationsToCheck)
            {
                // The single-argument overload leaves the flag to the license's default.
                int GetLimit = Lic.GetLimitation(Id);
                if (GetLimit != 1)
                {
                    // The line holds the id after Strip, padded to 40 characters, then the count,
                    // a tab and the stripped state.
                    func(string.Format("{0} {1}\t{2}", Strip(Id).PadRight(40), GetLimit, Strip(Lic.GetLimitationState(Id))));
                }
            }
        }

        /// <summary>
        /// Returns the text after the first underscore, or the whole text when there is none, since
        /// IndexOf gives -1 and the substring then starts at 0. Example: AudioCD_TrackImport_MP3
        /// becomes TrackImport_MP3, ReBurn stays ReBurn. item must not be null because ToString is
        /// called on it.
        /// </summary>
        public static string Strip(object item)
        {
            string CompleteString = item.ToString();
            return CompleteString.Substring(CompleteString.IndexOf('_') + 1);
        }

        /// <summary>
        /// The integer flag is cast to GetLimitation_Flag, so callers may pass combined flag bits;
        /// without a license the count is 0.
        /// </summary>
        public static int GetLimitation(LicenseLimitationId id, int flag = (int)GetLimitation_Flag.getOnly_dontAdvertise_dontConsume)
        {
            if (App.Current.License is IApplicationLicense Lic)
            {
                GetLimitation_Flag Flag = (GetLimitation_Flag)flag;
                return Lic.GetLimitation(id, Flag);
            }

            return 0;
        }

        public static string GetProductName()
        {
            // Without a license the product name is an empty string.
            if (App.Current.License is IApplicationLicense Lic)
            {
                return Lic.GetProductName();
            }

            return string.Empty;
        }

        /// <summary>
        /// Check a given limitation and returns its state of visibility and accessiblity in one enum.
        /// </summary>
        /// <returns>RecodeLimitationState depending if limitation is Available, just Visible or Disabled</returns>
        internal static RecodeLimitationState CheckLimitationState(LicenseLimitationId limitationID, bool useCache = true)
        {
            // Starts as Available and stays so when the count is positive or the id is None.
            RecodeLimitationState state = RecodeLimitationState.Available;

            if (useCache && _licenseLimitationStateCache.ContainsKey(limitationID))
            {
                state = _licenseLimitationStateCache[limitationID];
            }
            else
            {
                // A missing license returns Disabled before the cache step, so nothing is stored
                // and a later call computes again.
                IApplicationLicense Lic = App.Current.License;
                if (Lic == null)
                {
                    Logger.Error("No License object found!");
                    return RecodeLimitationState.Disabled;
                }

                // The three flags are OR-ed into one request, so the count is read under their
                // combined bits.
                int lim = Lic.GetLimitation(limitationID, GetLimitation_Flag.getOnly_dontAdvertise_dontConsume | GetLimitation_Flag.dontConsume | GetLimitation_Flag.advertiseButDontConsume);

                // None is Available whatever its count; any other id with a count of zero or below
                // is Visible if the license shows it, else Disabled.
                if (limitationID != LicenseLimitationId.None && lim <= 0)
                {
                    state = Lic.IsLimitationVisible(limitationID) ? RecodeLimitationState.Visible : RecodeLimitationState.Disabled;
                }
            }

            // Adds only when absent, so a useCache false call returns its fresh state without
            // replacing an older cached one.
            if (!_licenseLimitationStateCache.ContainsKey(limitationID))
            {
                _licenseLimitationStateCache.Add(limitationID, state);
            }

            return state;
        }

        /// <summary>
        /// Utility method to quickly access ApplicationLicense.GetLimitationState
        /// </summary>
        /// <param name="limitationID">Limitation ID to look up</param>
        /// <returns>true if the limitation state is disabled</returns>
        internal static bool IsLimitationDisabled(LicenseLimitationId limitationID)
        {
            // Reads the license directly and skips the state cache used by CheckLimitationState.
            IApplicationLicense Lic = App.Current.License;
            if (Lic == null)
            {
                Logger.Error("No License object found!");
                // A missing license yields false here, meaning not disabled, unlike
                // CheckLimitationState, which answers Disabled.
                return false;
            }

            return (int)Lic.GetLimitationState(limitationID) == DisabledLimitationState;
        }
    }
}
