/*
 * Drives the Blu-ray rip job editor. Importing a job view model shows the view and, when the job
 * has no media source yet, starts a background BdImportTask. Its TaskState and TaskProgress
 * changes are relayed into the list's overlay, progress and error handling. When the import ends,
 * the handler unsubscribes, drops the importer and removes the job on abort, failure or an audio
 * format problem, and returns to home on abort or failure. Starting a job consumes the BD ripping
 * limitation for physical BD discs, then checks the multiple-jobs limitation before the base
 * start.
 */
using System;
using System.ComponentModel;

using Ellemex.License;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Helper;
using Ellemex.Recode.Helper.JobProcessing;
using Ellemex.Recode.Resources;
using Ellemex.Recode.Encoding;

using JobStackMode = Ellemex.Recode.Helper.JobProcessing.JobStackMode;

namespace Ellemex.Recode.ViewModels
{
  public sealed class RipBDJobListVM : RipDiscJobListVM
  {
    public RipBDJobListVM() : base(MediaSourceType.BD, RecodeJobType.BDDiscRippingJob, "MainViewMode.BDDiscRippingJobs")
    {
      Title = StringLoader.Load("idsCreateBdJobTitle");
    }

    public override void ImportViewModel(MediaContentJobVM jobViewModel)
    {
      // Cancel stays disabled while importing. It is re-enabled right away when no import is
      // needed; otherwise RipBDJobVM.OnImportDone enables it once the import completes.
      IsCancelJobsEnabled = false;
      ImportProgress = 0;
      ImportFilesText = StringLoader.Load("idsImportingTask");

      base.ImportViewModel(jobViewModel);
      JobViewModel = jobViewModel as RipBDJobVM;

      ShowView();
      if ((jobViewModel != null) && (jobViewModel.MediaSource == null))
      {
        // This task gets the full progress range of 1, unlike the 0.01 share used inside
        // RipBDJobVM.GenerateTasksList.
        _importer = new BdImportTask(1, JobViewModel as RipBDJobVM);
        _importer.PropertyChanged += OnImporterPropertyChange;
        _importer.Start();
      }
      else
      {
        IsCancelJobsEnabled = true;
      }

      // IsAddingJobsAdvertised depends on JobViewModel, which was just replaced.
      ReportPropertyChanged("IsAddingJobsAdvertised");
    }

    public override void StartImport(string[] paths, int insertIndex)
    {
      ImportMedia(paths, CreateBDAVCHDLimitationId, MediaSourceType.BDFolder, insertIndex);
    }

    private void OnImporterPropertyChange(object sender, PropertyChangedEventArgs e)
    {
      BdImportTask task = sender as BdImportTask;
      if (task != null)
      {
        if (e.PropertyName == "TaskState")
        {
          // Non-terminal states are ignored; only the five terminal states below trigger cleanup.
          switch (task.TaskState)
          {
            default:
              return;
            case TaskState.Done:
            case TaskState.Failed:
            case TaskState.Aborted:
            case TaskState.DoneWithUnkwownAudioFormat:
            case TaskState.DoneWithUnsupportAudioFormat:
              // Cleanup is queued to the dispatcher and runs on the UI thread after this handler
              // returns, so IsImporting below is cleared before it.
              this.Dispatcher.BeginInvoke(new Action(() =>
              {
                OverlayIsActive = false;
                OverlayType = string.Empty;

                // A second queued cleanup finds _importer already null and does nothing.
                if (_importer != null)
                {
                  _importer.PropertyChanged -= OnImporterPropertyChange;
                  _importer = null;

									// For audio format problems, the source path is added to the
									// message and the job is deleted, but the view stays open;
									// only the abort and failure branch below also switches to
									// home.
									if (task.TaskState == TaskState.DoneWithUnsupportAudioFormat)
									{
										RecodeMessageBox.Show(StringLoader.Load("idsUnsupportedAudioFormat") + "      \n" + task.SourcePath, StringLoader.Load("idsDlgCaptionError"), null);
										JobStack.DeleteStackItem(task.JobViewModel, false, true);
									}
                  else if (task.TaskState == TaskState.DoneWithUnkwownAudioFormat)
                  {
                    RecodeMessageBox.Show(StringLoader.Load("idsUnknownAudioFormat") + "      \n" + task.SourcePath, StringLoader.Load("idsDlgCaptionError"), null);
                    JobStack.DeleteStackItem(task.JobViewModel, false, true);
                  }
                  else if (task.TaskState != TaskState.Done)
                  {
                    if (task.TaskState == TaskState.Aborted)
                    {
                      JobStack.DeleteStackItem(task.JobViewModel, false, true);
                    }
                    else
                    {
                      // An error message supplied by the task takes precedence over the generic
                      // import-failed message.
                      if (!string.IsNullOrEmpty(task.ErrorMessage))
                      {
                        RecodeMessageBox.ShowLocalized(task.ErrorMessage, "idsDlgCaptionError");
                      }
                      else
                      {
                        RecodeMessageBox.ShowLocalized("idsDlgMessageBDAVCHDImportFailed", "idsDlgCaptionError");
                      }

                      JobStack.DeleteStackItem(task.JobViewModel, false, true);
                    }

                    OverlayIsActive = false;
                    Locator.Instance.MasterVM.TrySelectView("MainViewMode.Home");
                  }
                }
              }));

              IsImporting = false;
              return;
          }
        }
        else if (e.PropertyName == "TaskProgress")
        {
          if (task != null)
          {
            ImportProgress = task.TaskProgress;
          }
        }
      }
    }

    /// <summary>
    /// Cancelling only goes ahead when the base allows it. A running import is stopped before the
    /// view model is cleared.
    /// </summary>
    public override bool Cancel()
    {
      if (base.Cancel())
      {
        if (_importer != null)
        {
          _importer.Stop();
        }

        Uninitialize();
        OverlayIsActive = false;
        Locator.Instance.MasterVM.TrySelectView("MainViewMode.Home");

        return true;
      }

      return false;
    }

    private bool IsBDDisc
    {
      get
      {
        return JobViewModel != null && JobViewModel.Job != null && JobViewModel.Job.MediaType == MediaSourceType.BD;
      }
    }

    public override bool IsAddingJobsAdvertised
    {
      get
      {
        // For physical BD discs, adding jobs is advertised while the BD ripping limitation is not
        // yet exceeded.
        return base.IsAddingJobsAdvertised || (IsBDDisc && LicenseHelper.CheckLimitationState(BDJobRipping, true) != RecodeLimitationState.Exceeded);
      }
    }

    public override bool StartJob()
    {
      // For a BD disc, the ripping limitation is consumed first, and a false result stops the
      // start.
      if (IsBDDisc && !LicenseHelper.ConsumeLicenseLimitation(BDJobRipping))
      {
        return false;
      }

      // IsBDDisc picks the BD/AVCHD limitation id; every other media type, including a BD folder,
      // uses the DVD/VCD id.
      return RespectMultipleJobsLimitation(IsBDDisc ? CreateBDAVCHDLimitationId : CreateDVDVCDJobLimitationId) && base.StartJob();
    }

    private BdImportTask _importer;
  }
}
