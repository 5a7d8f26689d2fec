/*
 * Restores the current user's autoplay choices for DVD, Blu-ray and audio CD media to prompting
 * each time. Reset writes the prompt handler as the default value of each event's subkey under
 * both registry paths. It then clears the values stored directly on the user-chosen key. Each
 * registry step swallows its own exceptions, so Reset never throws and a failed step still lets
 * the other settings be tried.
 */
using System;
using Microsoft.Win32;

namespace Ellemex.Recode.Helper
{
    /// <summary>
    /// Implementation of registry structures to change the execution behavior
    /// of the different autoplay handlers associated to each AutoplayEventArgs.
    /// </summary>
    public static class AutoplayHandlersDefaults
    {
        //--Registry definitions for the handlers
        //- For altering the default selection for each event
        private static readonly string EventHandlersDefaultSelection =
            @"Software\Microsoft\Windows\CurrentVersion\Explorer\AutoplayHandlers\EventHandlersDefaultSelection\";

        //- For altering for each media/event and each volume, the default action to execute
        private static readonly string UserChosenExecuteHandlers =
            @"Software\Microsoft\Windows\CurrentVersion\Explorer\AutoplayHandlers\UserChosenExecuteHandlers\";

        //- The action handler for nothing
        private static readonly string AlwaysAskHandler = "MSPromptEachTime";

        //- The array that holds all autoplay handlers that can decide whether an autoplay event is triggered
        //  when the media is inserted in a CD Drive.
        private static readonly string[] AutoplayHandlers = 
		{
			"PlayDVDMovieOnArrival",
			"PlayBluRayOnArrival",
			"PlayCDAudioOnArrival"
		};

        /// <summary>
        /// Revert back to Windows default settings.
        /// </summary>
        public static void Reset()
        {
            //
            // We need to modify these settings
            // => HKCU\Software\Microsoft\Windows\CurrentVersion\Explorer\AutoplayHandlers\
            //    => EventHandlersDefaultSelection
            //       => PlayDVDMovieOnArrival = "MSPromptEachTime"
            //       => PlayCDAudioOnArrival = "MSPromptEachTime"
            //       => PlayBluRayOnArrival = "MSPromptEachTime"
            //    => UserChosenExecuteHandlers
            //       => PlayDVDMovieOnArrival = "MSPromptEachTime"
            //       => PlayCDAudioOnArrival = "MSPromptEachTime"
            //       => PlayBluRayOnArrival = "MSPromptEachTime"

            foreach (string autoplayHandler in AutoplayHandlers)
            {
                // Revert back to asking each AutoplayEvent what to do with the storage device (Decision of Windows)
                SetDefaultKeyValue(EventHandlersDefaultSelection + autoplayHandler, AlwaysAskHandler);

                // The same handler name is also written under the user-chosen path, so both
                // subkeys for this event end up holding the prompt handler.
                SetDefaultKeyValue(UserChosenExecuteHandlers + autoplayHandler, AlwaysAskHandler);

                // Remove any saved per-drive settings
                RemovePerDriveSettings();
            }
        }

        /// <summary>
        /// Opens the subkey under HKEY_CURRENT_USER, creating it and any missing parents when
        /// absent, and writes the value into its unnamed default entry; any failure is ignored.
        /// </summary>
        private static void SetDefaultKeyValue(string keyName, string value)
        {
            try
            {
                // Open current user key and modify the specified key
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyName))
                {
                    // Change the value into the Windows MSProcess - means ask the user
                    key.SetValue("", value);
                }
            }
            catch (Exception)
            {
                // No real error handling at the moment
            }
        }

        /// <summary>
        /// Deletes every named value stored directly on the user-chosen key, while its subkeys,
        /// including those just written by SetDefaultKeyValue, stay untouched. Reset calls this
        /// once per handler, so the first call does the work and later calls find no named values
        /// left unless a deletion failed.
        /// </summary>
        private static void RemovePerDriveSettings()
        {
            try
            {
                // Open current user key and modify the specified key
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(UserChosenExecuteHandlers))
                {
                    // The names are read into an array before the loop, so values can be deleted
                    // while iterating. The unnamed default value is listed with an empty name and
                    // is skipped, so it survives. If one deletion throws, the remaining values
                    // stay in place.
                    foreach (string azValueName in key.GetValueNames())
                    {
                        // Check if empty or not
                        if (!string.IsNullOrEmpty(azValueName))
                        {
                            // Delete each value which has been saved for a specific drive per-user basis
                            key.DeleteValue(azValueName);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // No real error handling at the moment
            }
        }
    }
}
