/*
 * Builds the home screen's media-files group: a title, an icon and a task list assembled from the
 * current license state. Each feature's limitation state decides whether its task appears at all,
 * since NotAvailable hides it, and whether it is created as licensed, which only NotLimited does.
 * Any other state creates an unlicensed task whose command goes through the license helper
 * instead.
 */
using Ellemex.Recode.Contracts;
using Ellemex.Recode.Resources;
using System;
using System.Collections.Generic;
using System.Windows.Media;
using Ellemex.Recode.Helper.TaskGroupsForQuickAccess.TasksForConvertMediaFiles;
using Ellemex.License;
using Ellemex.Recode.CommonContracts;

namespace Ellemex.Recode.Helper.TaskGroupsForQuickAccess
{
    public class ConvertMediaFilesTaskGroup : IHomeViewGroup
    {
        /// <summary>
        /// Static, so only the first ImportFromMiniHub built in the process gets firstStart true
        /// and may launch the hub automatically; every later rebuild of Tasks passes false.
        /// </summary>
        private static bool _sfirstStart = true;

        public string Title { get { return StringLoader.Load("idsMediaFilesTitle"); } }
        public ImageSource Icon
        {
            get
            {
                return new System.Windows.Media.Imaging.BitmapImage(new System.Uri(@"/Resources/Icons/Icon_Audio_Video_24x24.png", UriKind.Relative));
            }
        }
        public IEnumerable<IHomeViewTask> Tasks
        {
            get
            {
                // A new list and new task objects are made on every read.
                IList<IHomeViewTask> tasks = new List<IHomeViewTask>();

                // Import Local Video Files
                RecodeLimitationState Consume = LicenseHelper.CheckLimitationState(LicenseLimitationId.ConvertMediaFiles, true);
                if (Consume != RecodeLimitationState.NotAvailable)
                {
                    tasks.Add(new ImportLocalVideoFiles(Consume == RecodeLimitationState.NotLimited));

                    // Import Local Audio Files
                    tasks.Add(new ImportLocalAudioFiles(Consume == RecodeLimitationState.NotLimited));
                }

                // Import from MiniHub
                Consume = LicenseHelper.CheckLimitationState(LicenseLimitationId.Import_from_MiniHub, true);
                if (Consume != RecodeLimitationState.NotAvailable)
                {
                    tasks.Add(new ImportFromMiniHub(Consume == RecodeLimitationState.NotLimited, _sfirstStart));
                    _sfirstStart = false;
                }

                // Import online video
                Consume = LicenseHelper.CheckLimitationState(LicenseLimitationId.ImportWebVideo, true);
                // Online import also needs the IfShowImportOnlineVideo option turned on.
                if (Consume != RecodeLimitationState.NotAvailable && Locator.Options.ImportOptions.IfShowImportOnlineVideo)
                {
                    tasks.Add(new ImportFilesFromWeb(Consume == RecodeLimitationState.NotLimited));
                }

                return tasks;
            }
        }
    }
}
