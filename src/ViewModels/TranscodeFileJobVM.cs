/*
 * Drives a job that transcodes an imported media file. OnImportDone takes the import result: it
 * stores the source, builds media info later on the dispatcher, either applies the default audio
 * and subtitle preferences (first import) or restores the job's saved selection, and then
 * refreshes state and the list-wide quality flags. GenerateTasksList yields the ordered tasks the
 * launcher runs, splitting a progress budget of 1.0 among them. CanStart runs the base check, the
 * target-size check and a non-empty target path in that order. Profile, quality, edit and stream
 * changes all end in UpdateTotalSizesCore, which recalculates the totals of the audio or video job
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using Microsoft.Win32;
using Ellemex.Recode.ViewModels;
using Ellemex.Recode.Helper.JobProcessing;
using Ellemex.Recode.Resources;
using Ellemex.Recode.TranscodeAPI;
using Ellemex.Recode.TranscodeAPI.Helper;
using Ellemex.Recode.TranscodeAPI.Chapter;
using NMCoFoundation;
using Ellemex.Recode.TranscodeAPI.VideoCoder;
using Ellemex.Recode.Dialogs;
using Ellemex.Recode.Helper;
using Ellemex.Recode.Helper.Serializer;
using Ellemex.CommonMediaUtilities;
using Ellemex.Recode.Helper.ViewMode;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.JobManager;
using Ellemex.Recode.OSGateway;

namespace Ellemex.Recode.ViewModels
{
    /// <summary>
    /// Represents a JobVM that transcodes an input file (or files) into an output video type.
    /// </summary>
    public abstract class TranscodeFileJobVM : MediaContentJobVM
    {
        #region Construction

        public TranscodeFileJobVM(RecodeJobType jobType, RecodeJob job)
            : base(job)
        {
            // The jobType argument is kept in JobType; the job itself is handed to the base class.
            JobType = jobType;
        }

        protected override void PreviewOrEditVideo(bool edit)
        {
            // Remembers the current master view so the playback view can return to it afterwards.
            Locator.Instance.VideoPlaybackVM.ViewModeToReturnTo = Locator.Instance.MasterVM.ViewMode;
            PreviewOrEditVideo("MainViewMode.VideoPlayback", edit);
        }

        #endregion


        /// <summary>
        /// A new file has been imported for this Job
        /// </summary>
        /// <param name="fileMediaSource">the selected file</param>
        public void OnImportDone(IMediaSource fileMediaSource, string mediaId)
        {
            // Set first, because the preference calls, LoadMediaSourceSelectionFromJob and the
            // final SelectedItem assignment all read MediaSource.
            MediaSource = fileMediaSource;

            // MediaInfo is only queued on the dispatcher here, so it may not exist yet when this
            // method returns.
            Dispatcher.BeginInvoke(new Action(() => 
            {
                MediaInfo = new Ellemex.Recode.MediaInfo.MediaInfoFile(fileMediaSource);
            }));

            // An empty UniqueMediaID marks the first import of this job: the ID is recorded and
            // the preference defaults are applied. Otherwise the job already has a stream
            // selection, which is restored instead.
            if (string.IsNullOrEmpty(Job.UniqueMediaID))
            {
                Job.UniqueMediaID = mediaId;

                Title = Name;
                CurrentTargetPath = CurrentTargetPath; //Revalidate target path

                // Apply the current preferences for audio and subtitles
                SubtitlePreferences.Apply(MediaSource);
                                
                // Audio preferences are applied only to items that are stream containers, as the
                // predicate selects.
                AudioPreferences.Apply(MediaSource, item => item is IStreamContainer);
            }
            else
            {
                LoadMediaSourceSelectionFromJob();
            }

            // Must be set before UpdateState, which updates the encoder and sizes only once media
            // is imported.
            IsMediaImported = true;

            UpdateState();

            ReportPropertyChanged("VideoBitRateModes");

            // Queued on the dispatcher; the manual-quality and fit-to-target flags are copied from
            // the video job list only when that list exists.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                ReportPropertyChanged("CurrentVideoQuality");
                var transcodeJobListVM = Locator.Instance.TranscodeVideoJobListVM;
                if (transcodeJobListVM != null)
                {
                    IsManualSetQuality = transcodeJobListVM.IsManualSetQuality;
                    IsFitToTarget = transcodeJobListVM.IsFitToTarget;
                }
            }));

            ThumbnailCache.SetThumb(this);

            // Starts with the first child of the imported source selected.
            SelectedItem = MediaSource.FirstChild;
        }


        /// <summary>
        /// Called whenever the Job needs to refresh its states (e.g. an encoder is created, a selected marker gets deleted, etc.).
        /// </summary>
        public override void UpdateState()
        {
            base.UpdateState();

            // Before import there is no source to derive an encoder or sizes from, so only the
            // base refresh runs.
            if (IsMediaImported)
            {
                /// sync current video encoder from current baseprofile (important when sync profiles and jobs)
                UpdateEncoder(CurrentBaseProfileInfo);

                ReportPropertyChanged("EstimatedResolution");
                UpdateTotalSizesCore();
                ReportPropertyChanged("CurrentBaseProfileInfo");
            }
        }

        /// <summary>
        /// Generates and enqueues tasks that should be executed by the JobLauncher
        /// </summary>
        public override IEnumerable<RecodeTask> GenerateTasksList()
        {
            bool splitFile = IsSplittingEnabled;
            // The progress budget: 0.95 when splitting, leaving 0.05 for the split step. Each
            // import task's ProgressRange is subtracted, and transcoding gets whatever remains.
            double remainingProgress = splitFile ? 0.95 : 1.00;

            // This is an iterator, so each step runs only when the caller asks for the next task;
            // checks such as MediaSource == null see the job's state at that moment.
            yield return new CheckSourcePresenceTask(this, false);

            // if media source is an empty placeholder (null), this indicates task to reimport the file
            if (MediaSource == null)
            {
                // Cleared so that UpdateState skips encoder and size updates until the reimport
                // finishes.
                IsMediaImported = false;
                
                var importTask = new FileImportTask(0.01, this);
                yield return importTask;
                remainingProgress -= importTask.ProgressRange;

                //run import tasks again for linked jobs, other tasks refer to the MediaSource object of the parent job
                var linked = GetLinkedJobs(false);
                foreach (var job in linked)
                {
                    // Only linked jobs that are MediaContentJobVM get an import task; each one
                    // takes its own share of the progress budget.
                    var item = job as MediaContentJobVM;
                    if (item != null)
                    {
                        importTask = new FileImportTask(0.01, item as TranscodeFileJobVM);
                        yield return importTask;
                        remainingProgress -= importTask.ProgressRange;
                    }
                }
            }

            yield return new JobLoggingTask(this);
            // when splitting enabled the output size can be two times bigger than expected
            yield return new CheckFreeSpaceTask(this, Job.TargetPath, splitFile ? 2.0 : 1.0);

            // merge
            if (EmbeddedJobs?.Count > 0 ||
                (MediaSource.FirstChild as IMediaItem).Rotate != 0)
            {
                // The merged path is taken when there are embedded jobs or the first child is
                // rotated; a null EmbeddedJobs makes the ?. test false.
                yield return new MergedFileTranscoding(remainingProgress, this);
            }
            else
            {
                yield return new FileTranscodingTask(remainingProgress, this);
            }

            if (splitFile)
            {
                // Splitting runs last, using the 0.05 reserved at the start.
                yield return new FileSplittingTask(0.05, this);
            }
        }

        /// <summary>
        /// Nothing is cleaned up for this job type, whatever removeTargetOutput is.
        /// </summary>
        public override void CleanUp(bool removeTargetOutput)
        {}

        public override RecodeCanStart CanStart()
        {
            // Each check returns early, so a base or target-size refusal is reported before the
            // path is looked at.
            var jobState = base.CanStart();
            if (jobState != RecodeCanStart.Yes)
                return jobState;

            jobState = CheckTargetSize();
            if (jobState != RecodeCanStart.Yes)
                return jobState;

            return (!String.IsNullOrEmpty(CurrentTargetPath)) ? RecodeCanStart.Yes : RecodeCanStart.No;
        }

        protected override void OnCurrentProfileHasChanged()
        {
            base.OnCurrentProfileHasChanged();
        }

        public override void OnVideoEdited()
        {
            base.OnVideoEdited();
            UpdateTotalSizesCore();
        }

        protected override void OnQualityChanged()
        {
            base.OnQualityChanged();
            UpdateTotalSizesCore();
        }

        /// <summary>
        /// Queued on the dispatcher. Audio jobs update the audio job list's totals; every other
        /// type updates the video job list.
        /// </summary>
        private void UpdateTotalSizesCore()
        {
            this.Dispatcher.BeginInvokeAccessAction(new Action(() => 
            {
                if (this is TranscodeAudioJobVM)
                {
                    Locator.Instance.TranscodeAudioJobListVM.UpdateTotalSizes();
                }
                else
                {
                    Locator.Instance.TranscodeVideoJobListVM.UpdateTotalSizes();
                }
            }));
        }

        /// <summary>
        /// The order matters: the encoder is updated first, then the source's size estimate, and
        /// only then the list totals that read that estimate.
        /// </summary>
        public void StreamSelectionChanged()
        {
            UpdateEncoder(CurrentBaseProfileInfo);
            MediaSource.UpdateEstimatedSize();
            UpdateTotalSizesCore();
        }

        public override MasterPlaybackVM PlaybackVM
        {
            get
            {
                // Every subclass that does not override this shares the global video playback view
                // model.
                return Locator.Instance.VideoPlaybackVM;
            }
        }

    }
}
