/*
 * Shared base for disc rip job list view models, parameterised by the job type to create.
 * ImportItems turns the first scanned path into a new idle job on the job stack and opens it for
 * editing. StartJob checks license codecs and start conditions, sets the job to Waiting or Paused
 * according to the stack mode, saves its stream selection and returns to the home view.
 * Uninitialize also clears the edited job view model.
 */
using System.Linq;

using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Helper;
using Ellemex.Recode.Helper.JobProcessing;
using Ellemex.Recode.Helper.Logs;
using Ellemex.Recode.JobManager;
using Ellemex.Recode.Dialogs;

namespace Ellemex.Recode.ViewModels
{
  public abstract class RipDiscJobListVM : JobListVMBase
  {
    public RipDiscJobListVM(MediaSourceType mediaSourceType, RecodeJobType jobType, string viewModeName)
      : base(mediaSourceType, viewModeName)
    {
      _jobType = jobType;
    }

    protected override void Uninitialize()
    {
      base.Uninitialize();
      JobViewModel = null;
    }

    public override void ImportItems(PathScanFinishedArgs e, int insertIndex)
    {
      // Only the first found path is used, and an empty scan does nothing.
      if (!e.FoundPaths.Any())
        return;

      string path = e.FoundPaths[0];

      ShowView();
      Locator.Instance.SimpleLogger.WriteLine("Importing a " + e.MediaType.ToString() + ": " + path, true);

      MediaContentJobVM job = JobStack.AddStackItem(_jobType, e.MediaType, e.DeleteSourceWhenNotNeeded) as MediaContentJobVM;
      JobViewModel = job;

      if (job != null)
      {
        job.State = RecodeJobState.Idle;
        job.Job.MediaSourcePath = path;

        JobStack.EditStackItem(job, insertIndex: -1);
      }
    }

    protected override EditProfileDlg CreateEditProfileDialog()
    {
      return JobViewModel == null ? null :
        new EditProfileDlg(CurrentBaseProfileInfo, CurrentDevice.RecodeDevice, JobViewModel.Encoder != null ? JobViewModel.Encoder.Default : null, MediaType, JobViewModel.MediaSource, true);
    }

    public override bool StartJob()
    {
      if (!base.StartJob())
      {
        return false;
      }

      // With no live job view model, the view is still cleared, home is selected and true is
      // returned.
      if (JobViewModel != null && !JobViewModel.IsDisposed)
      {
        if (!JobViewModel.CodecsAcceptedByLicense(true))
        {
          return false;
        }

        // Any other CanStart result, including Yes, lets the start continue.
        switch (JobViewModel.CanStart())
        {
          case RecodeCanStart.No:
            RecodeMessageBox.ShowLocalized("idsDlgMessageNotAllFieldsSet", "idsDlgCaptionError");
            return false;
          case RecodeCanStart.Cancel:
            return false;
        }

        Locator.Instance.SimpleLogger.WriteLine("Finish editing a job: " + EncodingJobsLog.GetJobInfo(JobViewModel.Job), true);
        JobViewModel.State = JobStack.CurrentMode == JobStackMode.Running ? RecodeJobState.Waiting : RecodeJobState.Paused;
        JobViewModel.SaveMediaSourceSelectionToJob();
      }

      this.Uninitialize();
      Locator.Instance.MasterVM.TrySelectView("MainViewMode.Home");

      return true;
    }

    public bool IsCancelJobsEnabled
    {
      get { return _isCancelJobsEnabled; }
      set
      {
        _isCancelJobsEnabled = value;
        ReportPropertyChanged("IsCancelJobsEnabled");
      }
    }

    public override long TotalEstimatedOutputSize
    {
      get
      {
        var job = JobViewModel;

        // The estimate is the source's compressed size, or 0 when no job or source is loaded.
        return job == null || job.MediaSource == null ? 0 : job.MediaSource.CompressedSize;
      }
    }

    protected RecodeJobType _jobType;
    private bool _isCancelJobsEnabled = true;
  }
}
