/*
 * Burns a DVD-Video compilation built from a source folder to a chosen recorder, one or more
 * copies in a row. Start imports the folder tree, sets the volume label, opens the recorder and
 * measures the compilation, then hands off to a worker thread running BurnBabyBurn. For each copy
 * that thread polls the drive until a usable disc is present. It shows a waiting dialog and, for a
 * disc with content, a confirmation dialog on the job item's UI dispatcher. It then activates the
 * license limitation, applies the write speed, burns and reports progress. Stop flags the worker,
 * aborts any burn, closes the waiting dialog and joins the thread.
 */
using System;
using BurnAPILib;
using System.Threading;
using Ellemex.Framework.Burn.Presentation.Watchdog;
using Ellemex.Recode.Helper;
using Ellemex.Recode.JobManager;
using Ellemex.Recode.Dialogs;
using Ellemex.Recode.Transcoding;
using Ellemex.Recode.ViewModels;
using Ellemex.Recode.Resources;
using System.Windows.Controls;
using Ellemex.Framework.Burn.ViewModel;
using Ellemex.Recode.UtilityClasses;

namespace Ellemex.Recode.Helper.JobProcessing
{
    class DVDBurnTask : RecodeTask
    {
        private DVDVideoCompilation videocompilation = new DVDVideoCompilationClass();
        private IBurnProgress _burnProgress = null;
        private string _sourcePath;
        private RecodeJob _job;
        private JobVMBase _jobItem;
        private WaitForDiscDialog _dlgWaitForTargetDisc = null;
        /// <summary>
        /// Compilation size in 2048-byte sectors, as used by the waiting dialog's byte conversion
        /// and by the capacity check in GetDiscStatus.
        /// </summary>
        private uint _compilationSize = 0;
        private IOpticalDevice _targetDevice = null;
        private Thread _newThread = null;

        public DVDBurnTask(JobVMBase stackItem, double progressRange, string sourcePath, int copies, RecodeJob Job)
            : base(progressRange)
        {
            _sourcePath = sourcePath;
            _job = Job;
            _jobItem = stackItem;
            Description = StringLoader.Load("idsBurningTask");
        }

        /// <summary>
        /// A disc passes the first gate only if it is empty, or finalized with a closed session and
        /// one of four rewritable media types; otherwise the result is eNoDisc, eUnusableDisc or
        /// eWrongDisc. A passing disc is then compared by total sectors per side, not free sectors,
        /// against compilationSize.
        /// </summary>
        private BurningDiscState GetDiscStatus(IOpticalDevice device, uint compilationSize)
        {
            BurningDiscState status = BurningDiscState.eDiscOk;

            BurnAPIDiscStatus bas;
            BurnAPISessionStatus bss;
            device.GetDiscStatus(out bas, out bss);

            BurnAPIMediaType mediaType = device.GetDiscType();
            bool bDiscOk = false;

            if (bas == BurnAPIDiscStatus.BAS_EMPTY)
            {
                bDiscOk = true;
            }

            // If this is finalized disc, only rewritable media still work.
            if ((bas == BurnAPIDiscStatus.BAS_COMPLETE) && (bss == BurnAPISessionStatus.BSS_FINISHED))
            {
                if (mediaType == BurnAPIMediaType.BMT_DVD_MINUS_RAM || mediaType == BurnAPIMediaType.BMT_DVD_PLUS_RW || 
                    mediaType == BurnAPIMediaType.BMT_DVD_MINUS_RW_OVER || mediaType == BurnAPIMediaType.BMT_DVD_MINUS_RAM_DL)
                {
                    bDiscOk = true;
                }
            }

            if (!bDiscOk)
            {
                if (bas == BurnAPIDiscStatus.BAS_NO_MEDIUM)
                {
                    status = BurningDiscState.eNoDisc;
                }
                else
                {
                    // Unsupported media reads as unusable; any other failing status, such as a
                    // finalized non-rewritable disc, reads as the wrong disc.
                    status = (bas == BurnAPIDiscStatus.BAS_UNSUPPORTED) ? BurningDiscState.eUnusableDisc : BurningDiscState.eWrongDisc;
                }
                return status;
            }

            uint secPerSide, freeSecPerSide;
            uint usedSecPerSide;
            device.GetDiscCapacity(out secPerSide, out freeSecPerSide, out usedSecPerSide);

            if (secPerSide >= compilationSize)
            {
                // An incomplete session yields the non-empty OK variant, which BurnBabyBurn turns
                // into a confirmation prompt.
                status = (bss == BurnAPISessionStatus.BSS_INCOMPLETE) ? BurningDiscState.eDiscOkRandomAccessNonEmpty : BurningDiscState.eDiscOk;
            }
            else
            {
                status = BurningDiscState.eDiscTooSmall;
            }

            return status;
        }

        private void InstantiateDiscNotEmptyDialog()
        {
        }

        /// <summary>
        /// Queues the waiting dialog on the job item's dispatcher without blocking the worker.
        /// ShowDialog is modal, so bWaitForDiscFinished becomes true only when the dialog closes,
        /// whether the user closes it or CloseWaitForDiscDialog does, and that ends the wait loop.
        /// The field is assigned only once the queued action runs.
        /// </summary>
        private void InstantiateWaitDialog()
        {
            if (_jobItem != null)
            {
                if (_dlgWaitForTargetDisc == null)
                {
                    _jobItem.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        _dlgWaitForTargetDisc = new WaitForDiscDialog();
                        _dlgWaitForTargetDisc.Recorder = _targetDevice.GetProductName();
                        // Long arithmetic matters here: 2,300,000 sectors times 2048 gives
                        // 4,710,400,000 bytes, which does not fit in a uint.
                        _dlgWaitForTargetDisc.CompilationSize = (long)_compilationSize * 2048;
                        _dlgWaitForTargetDisc.RequiredDisc = "DVD R/RW; DVD DL; DVD-RAM";
                        _dlgWaitForTargetDisc.Owner = System.Windows.Application.Current.MainWindow;
                        _dlgWaitForTargetDisc.ShowDialog();
                        bWaitForDiscFinished = true;
                    }));
                }
            }
        }

        private void CloseWaitForDiscDialog()
        {
            if (_dlgWaitForTargetDisc != null)
            {
                // Close goes through the dialog's own dispatcher because callers include the
                // worker thread; clearing the field makes later calls do nothing.
                _dlgWaitForTargetDisc.Dispatcher.Invoke(new Action(() => _dlgWaitForTargetDisc.Close()));
            }
            _dlgWaitForTargetDisc = null;
        }


        public override void Start()
        {
            INodeFactory factory = new NodeFactoryClass();
            IDataImportProgress dataProgress = factory.CreateTreeFromPath(_sourcePath);
            // Blocks until the tree import finishes, so the root node is complete before it is
            // attached.
            dataProgress.WaitForThreadEnd(uint.MaxValue);
            ((IDVDVideoCompilation)videocompilation).RootNode = dataProgress.RootNode;

            string discName = _job.DiscName;
            if (string.IsNullOrEmpty(discName))
                discName = Locator.Options.DiscOptions.DefaultDiscLabel;

            bool bAllow16BitVolName = Locator.Options.DiscOptions.Allow16BitUnicodeForDiscLabel;
            // Unless 16-bit Unicode labels are allowed, the name is converted with
            // BurnHelper.IsoFromJolietName.
            if (bAllow16BitVolName)
                ((IDVDVideoCompilation)videocompilation).FSSettings.VolumeName = discName;
            else
                ((IDVDVideoCompilation)videocompilation).FSSettings.VolumeName = BurnHelper.IsoFromJolietName(discName);

            string targetRecorder = _job.RecoderID;
            // Strips trailing backslashes from the recorder id, so E:\ becomes E:, before the
            // drive is opened.
            while (targetRecorder.Length > 0 && targetRecorder[targetRecorder.Length - 1] == '\\')
            {
                targetRecorder = targetRecorder.Substring(0, targetRecorder.Length - 1);
            }
            IOpticalDeviceEnumerator enumerator = new OpticalDeviceEnumeratorClass();
            _targetDevice = enumerator.CreateOpticalDrive(targetRecorder);
            if (_targetDevice == null)
            {
                this.ErrorMessage = "Recorder Not Found";
                this.TaskState = TaskState.Failed;
                return;
            }

            _compilationSize = ((IDVDVideoCompilation)videocompilation).GetSize();

            // Cleared before the thread starts, so a flag left by an earlier Stop does not end
            // this run at once.
            _stopRequested = false;
            _newThread = new Thread(BurnBabyBurn);
            TaskState = TaskState.Running;
            _newThread.Start();
            
            
        }

        /// <summary>
        /// Set when the waiting dialog closes or by the non-empty disc prompt; while true, the disc
        /// wait ends even without an OK disc.
        /// </summary>
        private bool bWaitForDiscFinished = false;
        /// <summary>
        /// Volatile because Stop writes it from another thread while the worker polls it.
        /// </summary>
        private volatile bool _stopRequested = false;

        /// <summary>
        /// nCopies counts the copies still to burn and drives both the outer loop and the progress
        /// fraction. Each exit sets TaskState. It is Done after the last copy. It is Aborted on
        /// stop, on a wait that ended without an OK disc, or on a user abort of the burn. It is
        /// Failed otherwise.
        /// </summary>
        private void BurnBabyBurn()
        {
            int nCopies;

            //We want burn discs for this job, multiple copies
            nCopies = _job.Copies;
            if (nCopies < 1)
            {
                this.ErrorMessage = StringLoader.Load("idsNumCopiesNull"); 
                this.TaskState = TaskState.Failed;
                return;
            }

            do
            {
                BurningDiscState dsStatus = BurningDiscState.eDiscOk;

                BurningDiscState dsStatusPre = BurningDiscState.eDiscOk;
                // Reset for each copy, so a dialog closed during the previous copy's wait does not
                // skip this one.
                bWaitForDiscFinished = false;
                do
                {
                    dsStatus = GetDiscStatus(_targetDevice, _compilationSize);

                    // We want proceed with the burning.
                    if (dsStatus == BurningDiscState.eDiscOk || dsStatus == BurningDiscState.eDiscOkRandomAccessNonEmpty)
                    {
                        // only when not empty
                        if (dsStatus == BurningDiscState.eDiscOkRandomAccessNonEmpty)
                        {
                            DiscNotEmptyDlg dlgNonEmpty = null;


                            // Invoke blocks the worker until the user answers; the waiting dialog
                            // is closed first.
                            _jobItem.Dispatcher.Invoke(new Action(() =>
                                { 
                                    CloseWaitForDiscDialog();
                                    dlgNonEmpty = new DiscNotEmptyDlg(_job);
                                    dlgNonEmpty.Owner = System.Windows.Application.Current.MainWindow;
                                    dlgNonEmpty.ShowDialog(); }));
                            
                            // OK treats the disc as usable. Cancel opens the tray and keeps
                            // polling. Any other answer sets the finished flag, so the wait ends
                            // with eDiscNotEmpty and the copy is aborted.
                            if (dlgNonEmpty.Result != InteractionResult.OK) 
                            {
                                dsStatus = BurningDiscState.eDiscNotEmpty;
                                if (dlgNonEmpty.Result == InteractionResult.cancel)
                                {
                                    _targetDevice.TrayMove(true);
                                    bWaitForDiscFinished = false;
                                }
                                else
                                {
                                    bWaitForDiscFinished = true;
                                }
                            }
                            else
                            {
                                dsStatus = BurningDiscState.eDiscOk;
                                bWaitForDiscFinished = true;
                            }
                        }
                    }


                    else
                    {
                        // Target disc not found or too small.
                        if (dsStatus != dsStatusPre)
                            _targetDevice.TrayMove(true);

                        // Instantiate the dialog if not.
                        InstantiateWaitDialog();
                        // Polls every two seconds. The tray is opened only when the status differs
                        // from the previous poll, which starts as eDiscOk, so an unchanged bad
                        // disc is not ejected on every poll.
                        System.Threading.Thread.Sleep(2000);
                    }

                    dsStatusPre = dsStatus;
                }
                while ((dsStatus != BurningDiscState.eDiscOk) && (!bWaitForDiscFinished) && !_stopRequested);

                // Checked first, so a stop reports Aborted without setting an error message.
                if (_stopRequested)
                {
                    this.TaskState = TaskState.Aborted;
                    return;
                }

                CloseWaitForDiscDialog();


                // The wait ended through the finished flag without an OK disc, for instance
                // because the user closed the waiting dialog.
                if (dsStatus != BurningDiscState.eDiscOk)
                {
                    _jobItem.Dispatcher.Invoke(new Action(() =>
                                { this.ErrorMessage = StringLoader.Load("idsWaitingForTargetAborted");
                    this.TaskState = TaskState.Aborted;
                                      }));
                    return;
                }

                // Activated once per copy, right before burning; failure ends the task as a burn
                // failure.
                if (!LicenseHelper.ActivateLicenseLimitation(Ellemex.License.LicenseLimitationId.eCoreRecode))
                {
                    this.ErrorMessage = StringLoader.Load("idsBurningToDiscFailed");
                    this.TaskState = TaskState.Failed;
                    return;
                }
                
                RecorderSpeed burningSpeed = (RecorderSpeed) _job.RecorderSpeed;

                // Speed is applied only when the drive reports more than one. After the ascending
                // sort, the last entry is the fastest and the first the slowest. eDomainSetting
                // uses the fixed value shown, and any setting not listed leaves the drive
                // unchanged.
                uint[] speed = _targetDevice.GetCurrentWriteSpeeds();
                if (speed.Length > 1)
                {
                    Array.Sort(speed);

                    switch (burningSpeed)
                    {
                        case RecorderSpeed.eMax:
                            _targetDevice.SetWriteSpeed(speed[speed.Length - 1]);
                            break;
                        case RecorderSpeed.eSlowestAvailable:
                            _targetDevice.SetWriteSpeed(speed[0]);
                            break;
                        case RecorderSpeed.eDomainSetting:
                            _targetDevice.SetWriteSpeed(11080u);
                            break;
                    }
                }

                _burnProgress = ((IDVDVideoCompilation)videocompilation).Burn(_targetDevice, true, false);

                TaskState = TaskState.Running;
                BurnAPILib_BurnPhase burnPhase;
                do
                {
                    // Only the burn phase feeds progress. Example with Copies 3 on the second copy
                    // (nCopies 2) and doneNow 0.5: (0.5 + 3 - 2) / 3 = 0.5.
                    double doneNow = _burnProgress.GetCurrentBurnPhase(out burnPhase);

                    if (burnPhase == BurnAPILib_BurnPhase.BURN_PHASE_BURN)
                    {
                        TaskProgress = (doneNow + _job.Copies - nCopies) / _job.Copies;
                    }
                } while (!_burnProgress.WaitForThreadEnd(1000));


                // Completes this copy's share: after the first of three copies this is (1 + 3 - 3)
                // / 3, one third.
                TaskProgress = (1.0 + _job.Copies - nCopies) / _job.Copies;
                BurnAPILib_BurnError burnError = _burnProgress.GetFinalError();

                if (burnError == BurnAPILib_BurnError.BURN_ERROR_NONE)
                {
                    // Burn successful, decrement num remaining copies and loop around for more
                    --nCopies;
                    if (nCopies >= 1)
                    {                        
                        // Opens the tray and pauses before the outer loop waits for the next
                        // copy's disc.
                        _targetDevice.TrayMove(true);
                        System.Threading.Thread.Sleep(4000);
                    }
                    else
                    {
                        // No more copies remaining, job finished!
                        this.TaskState = TaskState.Done;
                        if (Locator.Options.DiscOptions.EjectDiscAfterBurning)
                        {
                            _targetDevice.TrayMove(true);
                        }
                        if (Locator.Options.DiscOptions.OfferToSaveLogFileAfterBurning)
                        {
                            SaveLogFile();
                        }
                        return;
                    }
                }
                else
                {
                    // The eject and log-file options apply on failure just as after the last
                    // successful copy.
                    if (burnError == BurnAPILib_BurnError.BURN_ERROR_USERABORT)
                    {
                        this.ErrorMessage = StringLoader.Load("idsUserAbort");
                        this.TaskState = TaskState.Aborted;
                    }
                    else
                    {
                        this.ErrorMessage = StringLoader.Load("idsBurningToDiscFailed");
                        this.TaskState = TaskState.Failed;
                    }
                    if (Locator.Options.DiscOptions.EjectDiscAfterBurning)
                    {
                        _targetDevice.TrayMove(true);
                    }
                    if (Locator.Options.DiscOptions.OfferToSaveLogFileAfterBurning)
                    {
                        SaveLogFile();
                    }
                    return;
                }
            }
            while (nCopies > 0);
        }

        private void SaveLogFile()
        {
            _jobItem.Dispatcher.Invoke(new Action(() =>
            {
                BurnHelper.SaveBurnLog(_burnProgress, _job.Title);
            }));
        }

        /// <summary>
        /// Order: abort any running burn, raise the stop flag, close the waiting dialog, then block
        /// until the worker returns. The worker sees the flag only when a disc-wait iteration ends,
        /// and the burn progress is dropped afterwards.
        /// </summary>
        public override void Stop()
        {
            // The burn progress is sometimes null here, so we jump out of here in this case.
            if (_burnProgress != null)
            {
            _burnProgress.Abort();
            }
            // The task needs to wait for its burn progress thread to end, otherwise it can be
            // disposed of before the thread has finished, leading to crashes if it still needs to access the task. (i.e. for preview data)

            _stopRequested = true;
            CloseWaitForDiscDialog();

            if (_newThread != null)
                _newThread.Join();


            _burnProgress = null;
        }
    }
}
