/*
 * Runs an ImportPathScanner on a background thread and turns its raw hits into one accepted media
 * type and a path list, which it reports through OnFinish. Scan stores the UI dispatcher, then
 * starts a progress timer and the worker thread. If the worker is still running at the first timer
 * tick, a modal wait dialog opens, and SetStatus closes it when the scan finishes or is aborted.
 * RunThread then asks the user, through dialogs invoked synchronously on the dispatcher, to choose
 * between several found media types or several disc folders. Scan status only moves forward
 * through the enum order under a lock, and OnFinish is raised on the worker thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Timers;
using Ellemex.Recode.Utilities;
using Ellemex.Recode.Dialogs;
using Ellemex.Recode.CommonContracts;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows;
using Ellemex.Recode.Factories;

namespace Ellemex.Recode.Helper
{
    /// <summary>
    /// Built only by the worker thread in Scan, which reports a thread abort as Failure.
    /// </summary>
    public class PathScanFinishedArgs : EventArgs
    {
        /// <summary>
        /// Get or sets all paths that were found by the scanner. If ScanResult is not Success
        /// this won't contain any paths. Use MediaType to determine the kind of found paths.
        /// </summary>
        public string[] FoundPaths { get; set; }
        /// <summary>
        /// Get or sets the MediaSourceType of the found paths. Whether ScanResult is Success or not, MediaType indicates
        /// the actual Media Type based on the user input and the available media in the FoundPaths.
        /// </summary>
        public MediaSourceType MediaType { get; set; }
        /// <summary>
        /// Get or sets the FileScanResult of the scan operation.
        /// </summary>
        public FileScanResult ScanResult { get; set; }

        /// <summary>
        /// Gets or sets the AddingStrategy to use when adding the FoundPaths to a JobList.
        /// </summary>
        public AddingStrategy AddingStrategy { get; set; }

        /// <summary>
        /// If true, the source path (Eg DVD Content) will be deleted after it is not needed anymore.
        /// </summary>
        public bool DeleteSourceWhenNotNeeded { get; set; }
    }

    public class ThreadedPathScanner : NotifyPropertyBase
    {
        /// <summary>
        /// SetStatus relies on this declaration order, Idle &lt; Started &lt; ProgressUndefined
        /// &lt; Aborted &lt; Finished, and only ever replaces a status with a later one.
        /// </summary>
        public enum ImportScanerStatus
        {
            Idle,
            Started,
            ProgressUndefined,
            Aborted,
            Finished
        }

        // this mutex object is used exclusively to synchronize the access to the scan status members.
        private static readonly object StatusMutex = new object();

        private ImportPathScanner _importScanner;
        private Dispatcher _dispatcher;
        private MediaSourceType _acceptedMediaType = MediaSourceType.None;
        private ProgressTimer _timer;
        private Thread _scan;
        private PathScanWaitDlg _scanProgressDlg;
        /// <summary>
        /// Guards _scanProgressDlg; the lambdas that take this lock run on the dispatcher thread.
        /// </summary>
        private object _importDlgLocker = new object();
        private RelayCommand _abortScannerCommand;

        // Mutually synchronized
        private ImportScanerStatus _importScanStatus;

        public delegate void OnFinishHandler(object sender, PathScanFinishedArgs e);
        /// <summary>
        /// Starts with an empty handler so the event can be raised without a null check.
        /// </summary>
        public event OnFinishHandler OnFinish = (a, b) => { };

        public ImportPathScanner ImportPathsScanner
        {
            get
            {
                return _importScanner;
            }
        }

        public bool Success { get; private set; }

        public ICommand AbortScannerCommand
        {
            get
            {
                if (_abortScannerCommand == null)
                {
                    // Created once and then reused, so bindings always see the same command
                    // instance.
                    _abortScannerCommand = new RelayCommand((param) => { Abort(); });
                }
                return _abortScannerCommand;
            }
        }

        public ImportScanerStatus ImportScanStatus
        {
            get { return _importScanStatus; }
        }

        /// <summary>
        /// Sets the current status of the scan to a new status. If the current status is already equal
        /// or greater than the newly set status, the status is not changed.
        /// </summary>
        private void SetStatus(ImportScanerStatus newScanStatus)
        {
            // StatusMutex is static, so this single lock serialises status changes across all
            // instances.
            lock (StatusMutex)
            {
                // Later statuses win. Once the status is Finished, an Abort is ignored; once it is
                // Aborted, a late timer tick cannot reopen the dialog.
                if (_importScanStatus >= newScanStatus)
                    return;

                _importScanStatus = newScanStatus;

                switch (_importScanStatus)
                {
                    // Started needs no UI work and must not post a dialog close.
                    case ImportScanerStatus.Started:
                        return;
                    case ImportScanerStatus.ProgressUndefined:
                        // Posted asynchronously, so the timer thread is not blocked by the modal
                        // dialog.
                        _dispatcher.BeginInvoke(DispatcherPriority.Normal,
                        new Action(() =>
                        {
                            lock (_importDlgLocker)
                            {                                                              
                                // ShowDialog runs a nested message loop while this lock is held.
                                // The close request posted later runs on the same dispatcher
                                // thread and can re-enter the lock, because Monitor locks are
                                // reentrant.
                                _scanProgressDlg = new PathScanWaitDlg();
                                _scanProgressDlg.DataContext = this;
                                _scanProgressDlg.Owner = Application.Current.MainWindow;
                                _scanProgressDlg.ShowDialog();
                            }
                        }));
                        return;
                    case ImportScanerStatus.Aborted:
                    case ImportScanerStatus.Finished:
                        if (_importScanStatus == ImportScanerStatus.Aborted)
                        {
                            // Raises ThreadAbortException on the worker, which the catch block in
                            // Scan reports as Failure.
                            _scan.Abort();
                        }
                        _timer.Stop();
                        break;
                }

                // Reached for Aborted and Finished. It posts the dialog close, which does nothing
                // if no dialog was opened.
                _dispatcher.BeginInvoke(DispatcherPriority.Normal,
                new Action(() =>
                {
                    lock (_importDlgLocker)
                    {
                        if (_scanProgressDlg != null)
                        {
                            _scanProgressDlg.Close();
                            _scanProgressDlg = null;
                        }
                    }
                })
                );
            }
        }

        private void OnTimer(Object source, ElapsedEventArgs e)
        {
            // Reads the status without the lock; a tick that arrives after the end is harmless
            // because SetStatus ignores earlier statuses.
            if (_importScanStatus >= ImportScanerStatus.Aborted)
            {
                _timer.Stop();
                return;
            }

            // Only the first tick acts: it switches the timer to progress mode and requests the
            // wait dialog, so scans that finish before that tick never show a dialog.
            if (_timer.ProgressMode == false)
            {
                _timer.SwithToProgressMode(300);
                SetStatus(ImportScanerStatus.ProgressUndefined);
            }
        }

        private FileScanResult RunThread()
        {
            PathScannerResult scannerResult = _importScanner.StartScan();
            // Set before any follow-up dialog so that the wait dialog is closed first.
            SetStatus(ImportScanerStatus.Finished);

            if (scannerResult == PathScannerResult.XPUdfAccessFailure)
            {
                // Invoke blocks the worker until the user closes the dialog, and the scan then
                // counts as a user abort.
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    var dlg = new XpUdfAccessDlg();
                    dlg.Owner = Application.Current.MainWindow;
                    dlg.ShowDialog();
                }));
                return FileScanResult.UserAbort;
            }

            _acceptedMediaType = MediaSourceType.None;

            MediaSourceType actualFoundTypes = MediaSourceType.None;
            int foundTypesCount = 0;
            foreach (KeyValuePair<MediaSourceType, int> entry in _importScanner.FoundTypes)
            {
                // Counts the kinds that were found, were requested and are not CD. For example, 3
                // ContentVideo and 2 ContentAudio files with both requested give a foundTypesCount
                // of 2, so the user must choose.
                if (entry.Value > 0 && entry.Key != MediaSourceType.CD && (_importScanner.RequestedSouceTypes & entry.Key) != MediaSourceType.None)
                {
                    foundTypesCount++;
                    actualFoundTypes |= entry.Key;
                }
            }
            // When nothing is found, the message is shown and _acceptedMediaType stays None.
            // RemoveAllButThis below then empties the list, and the result is Failure.
            if (foundTypesCount == 0)
            {
                string message;
                switch (_importScanner.RequestedSouceTypes)
                {
                    case MediaSourceType.BD:
                    case MediaSourceType.AVCHD:
                    case MediaSourceType.AVCHDBluray:
                        message = "idsDlgMessageNoBDFound";
                        break;
                    case MediaSourceType.DVD:
                        message = "idsDlgMessageNoDVDFound";
                        break;
                    case MediaSourceType.ContentVideo:
                        message = "idsDlgMessageNoVideoFound";
                        break;
                    case MediaSourceType.ContentAudio:
                        message = "idsDlgMessageNoAudioFound";
                        break;
                    default:
                        message = "idsDlgMessageNoMediaFilesFound";
                        break;
                }
                ShowLocalizedMessage(message, "idsDlgCaptionImportFailed");
            }
            else if(foundTypesCount == 1 || actualFoundTypes == MediaSourceType.AVCHDBluray)
            {
                _acceptedMediaType = actualFoundTypes;
            }
            else
            {
                // Invoke blocks the worker until the dialog closes, and a None result means the
                // user cancelled.
                _dispatcher.Invoke(DispatcherPriority.Normal,
                     (Action)(() =>
                     {
                         SelectMediaSourceDlg dlg = new SelectMediaSourceDlg(actualFoundTypes);
                         dlg.ShowDialog();
                         _acceptedMediaType = dlg.Result;
                     })
                );

                if (_acceptedMediaType == MediaSourceType.None)
                {
                    return FileScanResult.UserAbort;
                };
            }

            if (_acceptedMediaType == MediaSourceType.CD)
            {
                ShowLocalizedMessage("idsDlgMessageUnsupportedMedia", "idsDlgCaptionImportFailed");
                return FileScanResult.Failure;
            }

            // remove all not selected or unsupported media
            _importScanner.RemoveAllButThis(_acceptedMediaType);

            // Disc kinds get a second choice when several folders of the accepted kind were found.
            // The counts come from the scan and were taken before the removal above.
            if ((_acceptedMediaType & MediaSourceType.BD) != MediaSourceType.None || (_acceptedMediaType & MediaSourceType.AVCHD) != MediaSourceType.None || _acceptedMediaType == MediaSourceType.DVD || _acceptedMediaType == MediaSourceType.CD)
            {
                bool selectOpticalDrive = false;
                if (_acceptedMediaType == MediaSourceType.AVCHDBluray)
                {
                    // For the combined type, the BD and AVCHD counts are summed, so one folder of
                    // each gives 2 and the user picks one.
                    selectOpticalDrive = _importScanner.FoundTypes[MediaSourceType.BD] + _importScanner.FoundTypes[MediaSourceType.AVCHD] > 1;
                }
                else
                {
                    selectOpticalDrive = _importScanner.FoundTypes[_acceptedMediaType] > 1;
                }
                if (selectOpticalDrive)
                {
                    bool shallQuit = false;
                    _dispatcher.Invoke(DispatcherPriority.Normal,
                         (Action)(() =>
                         {
                             SelectOpticalDiscSourceDlg dlg = new SelectOpticalDiscSourceDlg(_importScanner, _acceptedMediaType);
                             dlg.ShowDialog();
                             // A null result cancels; otherwise every other entry is dropped and
                             // exactly one path remains.
                             shallQuit = dlg.Result == null;
                             if (!shallQuit)
                                 _importScanner.RemoveAllButThis(dlg.Result);
                         })
                    );

                    if (shallQuit)
                    {
                        return FileScanResult.UserAbort;
                    }
                }
                // Narrows the combined type for OnFinish listeners: BD if any Blu-ray folder was
                // counted, otherwise AVCHD.
                if (_acceptedMediaType == MediaSourceType.AVCHDBluray)
                {
                    if (_importScanner.FoundTypes[MediaSourceType.BD] > 0)
                    {
                        _acceptedMediaType = MediaSourceType.BD;
                    }
                    else
                    {
                        _acceptedMediaType = MediaSourceType.AVCHD;
                    }
                }
            }

            // Catches every route that left the list empty, including the case where no media was
            // found.
            if (_importScanner.Count <= 0)
                return FileScanResult.Failure;

            return FileScanResult.Success;
        }

        private void ShowLocalizedMessage(string message, string caption)
        {
            RecodeMessageBox.ShowLocalized(message, caption, null);
        }

        /// <summary>
        /// Returns immediately. The result arrives through OnFinish on the worker thread, so
        /// handlers must marshal to the UI themselves.
        /// </summary>
        public void Scan(MediaSourceType sourceTypes, string[] sourcePaths, Dispatcher dispatcher, AddingStrategy addingStrategy = AddingStrategy.Replace, bool deleteSourceWhenNotNeeded = false)
        {
            // Stored before SetStatus and the timer start, because both post work to this
            // dispatcher.
            _dispatcher = dispatcher;
            this.Success = false;
            SetStatus(ImportScanerStatus.Started);
            // The timer exists before the thread starts, so neither OnTimer nor SetStatus sees it
            // as null.
            _timer = new ProgressTimer(1000, OnTimer);
            _importScanner = new ImportPathScanner(sourceTypes, sourcePaths);
            _timer.Start();

            _scan = new Thread(() =>
            {
                FileScanResult scanResult;
                try
                {
                    scanResult = RunThread();

                    // FoundPaths is read after RunThread has narrowed the list, and it is empty
                    // unless the scan succeeded.
                    OnFinish(this, new PathScanFinishedArgs()
                    {
                        FoundPaths = (scanResult == FileScanResult.Success) ? _importScanner.ToStringArray() : new string[0],
                        MediaType = _acceptedMediaType,
                        ScanResult = scanResult,
                        AddingStrategy = addingStrategy,
                        DeleteSourceWhenNotNeeded = deleteSourceWhenNotNeeded
                    });
                }
                catch (ThreadAbortException)
                {
                    OnFinish(this, new PathScanFinishedArgs()
                    {
                        FoundPaths = new string[0],
                        MediaType = _acceptedMediaType,
                        ScanResult = FileScanResult.Failure,
                        AddingStrategy = addingStrategy,
                        DeleteSourceWhenNotNeeded = deleteSourceWhenNotNeeded
                    });
                }
                finally
                {
                    // Disposed on every exit of the worker, including aborts.
                    _timer.Dispose();
                }
            });
            _scan.Start();
        }

        public void Abort()
        {
            // Aborts the worker thread unless the scan has already reached Finished.
            SetStatus(ImportScanerStatus.Aborted);
        }
    }
}
