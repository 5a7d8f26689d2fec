/*
 * The Home view's model: the quick-access task groups (media files, video discs) and the entry of every
 * import started outside a job list (Home tasks, drag & drop onto Home, the command line, media handed over
 * by other programs). ImportMedia scans the given paths for the requested kinds of media; the kind found
 * chooses the job list (DVD, Blu-ray/AVCHD, audio or video files), whose view is shown and which gets the
 * found sources.
 */
using System;
using System.Collections.Generic;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Contracts;
using Ellemex.Recode.Helper;
using Ellemex.Recode.Helper.TaskGroupsForQuickAccess;

namespace Ellemex.Recode.ViewModels
{
    public class HomeVM : MainVMBase
    {
        /// <summary>
        /// Built anew on each read, so that a report of "Groups" shows the tasks the licence and the options
        /// allow now.
        /// </summary>
        public IEnumerable<IHomeViewGroup> Groups
        {
            get { return new IHomeViewGroup[] { new ConvertMediaFilesTaskGroup(), new RecodeVideoDiscsTaskGroup() }; }
        }

        /// <summary>
        /// Imports the media of the given kinds found at the paths. Sources of a web import are temporary
        /// copies, which are deleted with their jobs (as when deleteSourceWhenNotNeeded is set).
        /// </summary>
        public void ImportMedia(MediaSourceType sourceTypes, string[] paths, AddingStrategy strategy = AddingStrategy.Replace,
            bool deleteSourceWhenNotNeeded = false, bool isStartFromWeb = false)
        {
            if (paths == null || paths.Length == 0)
            {
                return;
            }

            var scanner = new ThreadedPathScanner();
            scanner.OnFinish += OnScanFinished;
            scanner.Scan(sourceTypes, paths, Dispatcher, strategy, deleteSourceWhenNotNeeded || isStartFromWeb);
        }

        private void OnScanFinished(object sender, PathScanFinishedArgs e)
        {
            var scanner = sender as ThreadedPathScanner;
            if (scanner != null)
            {
                scanner.OnFinish -= OnScanFinished;
            }

            if (e.ScanResult == FileScanResult.Success && e.FoundPaths != null && e.FoundPaths.Length > 0)
            {
                Dispatcher.BeginInvoke(new Action(() => ImportItems(e)));
            }
        }

        private static void ImportItems(PathScanFinishedArgs e)
        {
            string mode;
            JobListVMBase jobList = GetJobList(e.MediaType, out mode);
            if (jobList != null && Locator.Instance.MasterVM.TrySelectView(mode))
            {
                jobList.ImportItems(e);
            }
        }

        /// <summary>
        /// The job list for the kind of media the scanner found, and the view mode that shows it.
        /// </summary>
        private static JobListVMBase GetJobList(MediaSourceType type, out string mode)
        {
            if ((type & MediaSourceType.DVD) != MediaSourceType.None)
            {
                mode = "MainViewMode.DiscRippingJobs";
                return Locator.Instance.RipDvdJobListVM;
            }
            if ((type & (MediaSourceType.BD | MediaSourceType.AVCHD)) != MediaSourceType.None)
            {
                mode = "MainViewMode.BDDiscRippingJobs";
                return Locator.Instance.RipBDJobListVM;
            }
            if ((type & MediaSourceType.ContentVideo) != MediaSourceType.None)
            {
                mode = "MainViewMode.VideoTranscodingJobs";
                return Locator.Instance.TranscodeVideoJobListVM;
            }
            if ((type & MediaSourceType.ContentAudio) != MediaSourceType.None)
            {
                mode = "MainViewMode.AudioTranscodingJobs";
                return Locator.Instance.TranscodeAudioJobListVM;
            }
            mode = null;
            return null;
        }
    }
}
