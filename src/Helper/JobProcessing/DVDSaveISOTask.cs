/*
 * Writes the DVD-Video structure from a source folder into an ISO image file. Start checks both
 * paths, picks a target name that does not exist yet, imports the folder tree, sets the volume
 * label and starts the image write. A worker thread then polls progress each second and sets Done
 * or Failed when the write ends. Stop aborts a running write and waits for it and for the worker
 * thread before dropping the progress object.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using Ellemex.Framework.Toolkit;
using Ellemex.Recode.Encoding;
using Ellemex.Recode.JobManager;
using Ellemex.Recode.Resources;
using Ellemex.Recode.UtilityClasses;
using Ellemex.Recode.ViewModels;
using BurnAPILib;
using System.Threading;

namespace Ellemex.Recode.Helper.JobProcessing
{
    class DVDSaveISOTask : RecodeTask
    {
        private IBurnProgress _burnProgress = null;
        private string _sourcePath;
        private string _targetPath;
        private string _discName;
        private Thread _newThread = null;

        /// <summary>
        /// Receives the final file name through RenamedTo whenever an existing file forces a
        /// numbered name.
        /// </summary>
        private Ellemex.Recode.ViewModels.RenameTargetArgs _args;

        public DVDSaveISOTask(double progressRange, string sourcePath, string targetPath, string discName, RenameTargetArgs args)
            : base(progressRange)
        {
            _args = args;

            _sourcePath = sourcePath;
            _targetPath = targetPath;

            _discName = discName;
            // The default label is applied at construction, not at Start.
            if (string.IsNullOrEmpty(_discName))
                _discName = Locator.Options.DiscOptions.DefaultDiscLabel;

            Description = StringLoader.Load("idsImageTask");
        }


        public override void Start()
        {
            if (string.IsNullOrEmpty(_sourcePath) || string.IsNullOrEmpty(_targetPath))
            {
                this.ErrorMessage = StringLoader.Load("idsWriteISOImageFailed");
                this.TaskState = TaskState.Failed;
                return;
            }

            // Each try rebuilds from the original path so suffixes do not stack: if
            // C:\Out\disc.iso and C:\Out\disc(1).iso exist, the result is C:\Out\disc(2).iso.
            String tempTargetPath = _targetPath;
            int index = 0;
            while(File.Exists(tempTargetPath)){
                Logger.Debug("Destination ISO file already exists, so I rename it to: ");
                index++;
                tempTargetPath = _targetPath;
                tempTargetPath = tempTargetPath.Substring(0, tempTargetPath.Length - System.IO.Path.GetExtension(_targetPath).Length);
                tempTargetPath = tempTargetPath + "(" + index.ToString() + ")" + System.IO.Path.GetExtension(_targetPath);
                Logger.Debug(tempTargetPath.ToString());
                _args.RenamedTo = tempTargetPath;
                
            }
            _targetPath = tempTargetPath;

            INodeFactory factory = new NodeFactoryClass();
            IDataImportProgress dataProgress = factory.CreateTreeFromPath(_sourcePath);
            // Blocks until the folder import completes, so the compilation gets the full tree.
            dataProgress.WaitForThreadEnd(uint.MaxValue);
            DVDVideoCompilation compilation = new DVDVideoCompilationClass();
            ((IDVDVideoCompilation)compilation).RootNode = dataProgress.RootNode;

            bool bAllow16BitVolName = Locator.Options.DiscOptions.Allow16BitUnicodeForDiscLabel;
            // Without 16-bit Unicode labels, the name is converted with
            // BurnHelper.IsoFromJolietName.
            if (bAllow16BitVolName)
                ((IDVDVideoCompilation)compilation).FSSettings.VolumeName = _discName;
            else
                ((IDVDVideoCompilation)compilation).FSSettings.VolumeName = BurnHelper.IsoFromJolietName(_discName);

            _burnProgress = ((IDVDVideoCompilation)compilation).BurnToImage(_targetPath);

            _newThread = new Thread(() =>
            {
                BurnAPILib_BurnPhase burnPhase;
                do
                {
                    double doneNow = _burnProgress.GetCurrentBurnPhase(out burnPhase);

                    if (burnPhase == BurnAPILib_BurnPhase.BURN_PHASE_BURN)
                    {
                        // Only the burn phase updates progress, using the fraction reported for
                        // that phase as it is.
                        TaskProgress = doneNow;
                    }
                } while (!_burnProgress.WaitForThreadEnd(1000));

                TaskProgress = 1.0;
                if (_burnProgress.GetFinalError() == BurnAPILib_BurnError.BURN_ERROR_NONE)
                {
                    this.TaskState = TaskState.Done;
                }
                else
                {
                    this.ErrorMessage = StringLoader.Load("idsWriteISOImageFailed");
                    this.TaskState = TaskState.Failed;
                }
                
                // The log is saved through the application dispatcher because this code runs on
                // the worker thread.
                if (Locator.Options.DiscOptions.OfferToSaveLogFileAfterBurning)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        BurnHelper.SaveBurnLog(_burnProgress, _discName);
                    }));
                }

             }
             );

            TaskState = TaskState.Running;
            _newThread.Start();
        }

        /// <summary>
        /// WaitForThreadEnd(0) tests whether the write is still running. Only then is it aborted,
        /// waited for without a time limit, and the task marked Failed. The worker thread is joined
        /// in every case where it exists.
        /// </summary>
        public override void Stop()
        {
            if (_burnProgress != null)
            {
                if (!_burnProgress.WaitForThreadEnd(0))
                {
                    _burnProgress.Abort();
                    _burnProgress.WaitForThreadEnd(uint.MaxValue);
                    // Abort burn process causes burn failure.
                    this.TaskState = TaskState.Failed;
                }
            }
            // The task needs to wait for its burn progress thread to end, otherwise it can be
            // disposed of before the thread has finished, leading to crashes if it still needs to access the task. (i.e. for preview data)

            if (_newThread != null)
                _newThread.Join();

            _burnProgress = null;
        }
    }
}
