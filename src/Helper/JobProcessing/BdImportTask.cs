// Imports the Blu-ray/AVCHD structure of a BD job on a worker thread: opens it in a BdToFile transcoder
// as PttBdMediaSource, refuses it without usable audio, and hands it to the job (RipBDJobVM.OnImportDone).
using System;
using System.Threading;
using Ellemex.Recode.Encoding.PTT.MediaSource;
using Ellemex.Recode.Resources;
using Ellemex.Recode.ViewModels;

namespace Ellemex.Recode.Helper.JobProcessing
{
    public class BdImportTask : RecodeTask
    {
        private volatile bool _aborted;

        public BdImportTask(double progressRange, RipBDJobVM jobViewModel)
            : base(progressRange)
        {
            JobViewModel = jobViewModel;
            Description = StringLoader.Load("idsImportingTask");
        }

        public RipBDJobVM JobViewModel { get; private set; }

        /// <summary>
        /// The BDMV folder or drive being imported.
        /// </summary>
        public string SourcePath
        {
            get { return JobViewModel.Job.MediaSourcePath; }
        }

        public override void Start()
        {
            TaskState = TaskState.Running;
            new Thread(Import) { IsBackground = true, Name = "BdImportTask" }.Start();
        }

        /// <summary>
        /// Opening the source cannot be interrupted; a stopped import drops the source afterwards.
        /// </summary>
        public override void Stop()
        {
            _aborted = true;
        }

        private void Import()
        {
            PttBdMediaSource source = null;
            try
            {
                TaskProgress = 0;
                source = PttBdMediaSource.Create(JobViewModel);
                TaskProgress = 0.5;
                if (_aborted)
                {
                    TaskState = TaskState.Aborted;
                    return;
                }

                TaskState result = FileImportTask.CheckAudio(source);
                if (result == TaskState.Done)
                {
                    PttBdMediaSource imported = source;
                    source = null;
                    JobViewModel.OnImportDone(imported, imported.UniqueId);
                }
                TaskProgress = 1.0;
                TaskState = result;
            }
            catch (Exception)
            {
                ErrorMessage = StringLoader.Load("idsDlgMessageBDAVCHDImportFailed");
                TaskState = _aborted ? TaskState.Aborted : TaskState.Failed;
            }
            finally
            {
                if (source != null)
                {
                    source.Dispose();
                }
            }
        }
    }
}
