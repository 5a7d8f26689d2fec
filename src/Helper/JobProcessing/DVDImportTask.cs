// Imports the DVD of a disc job on a worker thread: opens the DVD-Video as a DvdToDvd (shrinking) source,
// takes the DVD analysis from the cache or runs it (IsAnalysisRunning meanwhile; this enlarges the task's
// progress range by AnalysisProgressRange), and hands the source to the job (RipDvdJobVM.OnImportDone).
using System;
using System.Threading;
using Ellemex.Recode.Encoding;
using Ellemex.Recode.Encoding.PTT.Helpers;
using Ellemex.Recode.Resources;
using Ellemex.Recode.ViewModels;

namespace Ellemex.Recode.Helper.JobProcessing
{
    /// <summary>
    /// Start returns at once and the import runs on a thread of its own. The outcome shows only in
    /// TaskState, which ends as Aborted, Failed or the result of FileImportTask.CheckAudio.
    /// </summary>
    public class DVDImportTask : RecodeTask
    {
        /// <summary>
        /// Assigned on the import thread and read by Stop, Pause and Resume from the caller's
        /// thread.
        /// </summary>
        private DvdAnalysis _analysis;
        /// <summary>
        /// Volatile so that a Stop from another thread is seen by the import thread at its next
        /// check.
        /// </summary>
        private volatile bool _aborted;
        private bool _isAnalysisRunning;

        public DVDImportTask(double progressRange, RipDvdJobVM jobViewModel)
            : base(progressRange)
        {
            JobViewModel = jobViewModel;
            Description = StringLoader.Load("idsImportingTask");
        }

        public RipDvdJobVM JobViewModel { get; private set; }

        /// <summary>
        /// The DVD folder or drive being imported.
        /// </summary>
        public string SourcePath
        {
            get { return JobViewModel.Job.MediaSourcePath; }
        }

        /// <summary>
        /// Progress range added to the task when the DVD has to be analysed.
        /// </summary>
        public double AnalysisProgressRange { get; set; }

        public bool IsAnalysisRunning
        {
            get { return _isAnalysisRunning; }
            private set
            {
                _isAnalysisRunning = value;
                ReportPropertyChanged("IsAnalysisRunning");
                // CanPause is derived from this flag, so both changes are reported.
                ReportPropertyChanged("CanPause");
            }
        }

        public override bool CanPause
        {
            get { return IsAnalysisRunning; }
        }

        public override void Start()
        {
            TaskState = TaskState.Running;
            new Thread(Import) { IsBackground = true, Name = "DVDImportTask" }.Start();
        }

        public override void Stop()
        {
            _aborted = true;
            // Copied to a local because the import thread assigns the field. If no analysis is
            // running, the flag alone ends the import at its next check.
            DvdAnalysis analysis = _analysis;
            if (analysis != null && IsAnalysisRunning)
            {
                analysis.Stop();
            }
        }

        public override void Pause()
        {
            if (IsAnalysisRunning)
            {
                // _analysis is set here, because Import creates it before it sets
                // IsAnalysisRunning.
                _analysis.Pause();
                TaskState = TaskState.Paused;
            }
        }

        public override void Resume()
        {
            if (TaskState == TaskState.Paused)
            {
                _analysis.Resume();
                TaskState = TaskState.Running;
            }
        }

        private void Import()
        {
            PttDvdMediaSource source = null;
            try
            {
                TaskProgress = 0;
                source = PttDvdMediaSourceFactory.Create(SourcePath, PttDvdMediaSourceType.DvdToDvd);
                if (source == null)
                {
                    Fail();
                    return;
                }

                _analysis = new DvdAnalysis(source);
                // After a Stop, Load is skipped and the abort check below ends the task. A true
                // Load means a stored analysis is used and this block is skipped.
                if (!_aborted && !_analysis.Load())
                {
                    // The range grows only when an analysis actually runs. For example, a range of
                    // 1 with an AnalysisProgressRange of 3 becomes 4.
                    ProgressRange += AnalysisProgressRange;
                    IsAnalysisRunning = true;
                    bool analysed = _analysis.Run(this);
                    IsAnalysisRunning = false;
                    // This is checked before the result of Run, so an analysis ended by Stop
                    // counts as Aborted rather than Failed.
                    if (_aborted || _analysis.Aborted)
                    {
                        TaskState = TaskState.Aborted;
                        return;
                    }
                    // Save runs only after a successful run, and Load then reads the saved
                    // analysis back. Any false step fails the import.
                    if (!analysed || !_analysis.Save() || !_analysis.Load())
                    {
                        Fail();
                        return;
                    }
                    // Chapters are applied only after a fresh analysis; the path that loads a
                    // stored analysis skips this call.
                    _analysis.ApplyChapters(source);
                }
                if (_aborted)
                {
                    TaskState = TaskState.Aborted;
                    return;
                }

                // A result other than Done ends the task with that state, and the finally block
                // disposes the source.
                TaskState result = FileImportTask.CheckAudio(source);
                if (result == TaskState.Done)
                {
                    PttDvdMediaSource imported = source;
                    // Cleared so the finally block does not dispose the source the job now holds.
                    source = null;
                    JobViewModel.OnImportDone(imported, imported.UniqueId);
                }
                TaskProgress = 1.0;
                TaskState = result;
            }
            catch (Exception)
            {
                Fail();
            }
            finally
            {
                // The flag is still set here only when Run threw; clearing it turns CanPause off
                // again.
                if (IsAnalysisRunning)
                {
                    IsAnalysisRunning = false;
                }
                if (source != null)
                {
                    source.Dispose();
                }
            }
        }

        private void Fail()
        {
            ErrorMessage = StringLoader.Load("idsDlgMessageDVDImportFailed");
            // After a Stop, a failure is reported as Aborted, though ErrorMessage is still set.
            TaskState = _aborted ? TaskState.Aborted : TaskState.Failed;
        }
    }
}
