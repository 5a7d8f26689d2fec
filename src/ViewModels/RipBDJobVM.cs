/*
 * Represents one Blu-ray rip job. Once a BdImportTask finishes, OnImportDone stores the imported
 * source and builds its media info on the UI thread. It then either sets up a new job's ID, title,
 * target path and audio preferences, or restores a saved selection. GenerateTasksList yields the
 * job's task sequence, adding an import step when no source is loaded and a splitting step when
 * splitting is enabled.
 */
using System.Collections.Generic;

using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Helper;
using Ellemex.Recode.Helper.JobProcessing;
using Ellemex.Recode.JobManager;
using Ellemex.Recode.MediaInfo;
using Ellemex.Recode.Encoding;

namespace Ellemex.Recode.ViewModels
{
  public sealed class RipBDJobVM : MediaContentJobVM
  {
    public RipBDJobVM(RecodeJob job) : base(job)
    {
			JobType = RecodeJobType.BDDiscRippingJob;
    }

    public void OnImportDone(IMediaSource bdMediaSource, string mediaId)
    {
      MediaSource = bdMediaSource;
      Dispatcher.Invoke(new System.Action(() => { MediaInfo = new MediaInfoBD(bdMediaSource); }));

      // An empty UniqueMediaID marks a first import. A job that already has one reloads its saved
      // stream selection instead of applying default audio preferences.
      if (string.IsNullOrEmpty(Job.UniqueMediaID))
      {
        Job.UniqueMediaID = mediaId;
        Title = Name;
        // Assigning the property to itself runs its setter again, so whatever it derives is
        // refreshed now that the media ID and title are set.
        CurrentTargetPath = CurrentTargetPath;
        Helper.Serializer.AudioPreferences.Apply(MediaSource, item => item is PttBdTitle && item.Enabled);
      }
      else
      {
        LoadMediaSourceSelectionFromJob();
      }

      IsMediaImported = true;
      UpdateState();

      // The list view model's quality settings are copied into the job and cancel is re-enabled,
      // queued on the UI thread.
      this.Dispatcher.BeginInvoke(new System.Action(
        () =>
        {
          RipBDJobListVM listVM = Locator.Instance.RipBDJobListVM;
          if (listVM != null)
          {
            IsManualSetQuality = listVM.IsManualSetQuality;
            IsFitToTarget = listVM.IsFitToTarget;
            listVM.IsCancelJobsEnabled = true;
          }
        }));
      this.SetThumb();
    }

    public override void UpdateState()
    {
      base.UpdateState();
      if (IsMediaImported)
      {
        UpdateEncoder(CurrentBaseProfileInfo);
      }

      ReportPropertyChanged("EstimatedResolution");
      ReportPropertyChanged("CurrentBaseProfileInfo");
    }

    public override void UpdateEncoder(RecodeBaseProfile baseProfile)
    {
      base.UpdateEncoder(baseProfile);
      this.MediaSource.IsAudioOnly = this.IsAudioOnlyProfile;
    }

    public override IEnumerable<RecodeTask> GenerateTasksList()
    {
      bool splitFile = IsSplittingEnabled;
      // Progress shares add up to 1. Without splitting, ripping gets 1 minus any import share;
      // with splitting, it gets 0.95 minus that share and splitting gets 0.05. For example, with
      // splitting and an import whose ProgressRange is 0.01, ripping gets 0.94.
      double remainingProgress = splitFile ? 0.95 : 1;

      yield return new CheckSourcePresenceTask(this, true);

      if (MediaSource == null)
      {
        IsMediaImported = false;
        BdImportTask importTask = new BdImportTask(0.01, this);
        yield return importTask;
        remainingProgress -= importTask.ProgressRange;
      }

      yield return new JobLoggingTask(this);
      yield return new CheckFreeSpaceTask(this, Job.TargetPath, 1);
      yield return new BdRipTask(remainingProgress, this);

      if (splitFile)
      {
        yield return new FileSplittingTask(0.05, this);
      }
    }

    public override void CleanUp(bool removeTargetOutput)
    {
    }

    public override RecodeCanStart CanStart()
    {
      // Checks run in order and the first non-Yes result is returned; the target size check runs
      // only after the base checks pass.
      RecodeCanStart basicResult = base.CanStart();
      if (basicResult != RecodeCanStart.Yes)
      {
        return basicResult;
      }

      RecodeCanStart sizeCheckResult = CheckTargetSize();

      if (sizeCheckResult != RecodeCanStart.Yes)
      {
        return sizeCheckResult;
      }

      return RecodeCanStart.Yes;
    }

    protected override void PreviewOrEditVideo(bool edit)
    {
      PreviewOrEditVideo("MainViewMode.BDPlayback", edit);
    }

    public override MasterPlaybackVM PlaybackVM { get { return Locator.Instance.BDPlaybackVM; } }
  }
}
