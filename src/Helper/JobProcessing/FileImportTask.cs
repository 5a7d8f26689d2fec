// Imports the source file of a file transcoding job: analyses it (interlacing, crop, chapters), opens it
// in a file transcoder as PttFileMediaSource, refuses sources without usable audio or with source codecs
// the licence does not allow, and hands the source to the job (TranscodeFileJobVM.OnImportDone).
// A codec limitation that could not be activated stays blocked for the rest of an import batch.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Ellemex.License;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Encoding;
using Ellemex.Recode.Encoding.PTT.Helpers;
using Ellemex.Recode.Resources;
using Ellemex.Recode.ViewModels;
using NMTTranscoderLib;

namespace Ellemex.Recode.Helper.JobProcessing
{
    /// <summary>
    /// Start runs StartBlocking on a background thread, and StartBlocking can also be called
    /// directly to wait for the result. The task ends as Aborted, Failed or the result of
    /// CheckAudio.
    /// </summary>
    public class FileImportTask : RecodeTask
    {
        /// <summary>
        /// Identifier given to CreateTranscoder to get the file transcoder.
        /// </summary>
        private const string FileTranscoderId = "NMT.TranscoderId.File..{3E857FFE-9C32-4BC5-A1A7-016B2C4926EB}";

        /// <summary>Share of the task's progress taken by the analysis; the rest is opening the file.</summary>
        private const double AnalysisShare = 0.9;

        /// <summary>
        /// Shared by all import tasks and touched only under a lock on itself, since imports run on
        /// separate threads.
        /// </summary>
        private static readonly HashSet<LicenseLimitationId> _blockedLimitations = new HashSet<LicenseLimitationId>();

        private FileAnalysis _analysis;
        /// <summary>
        /// Volatile so that an Abort from another thread is seen between the import steps.
        /// </summary>
        private volatile bool _aborted;

        public FileImportTask(double progressRange, TranscodeFileJobVM jobViewModel)
            : base(progressRange)
        {
            JobViewModel = jobViewModel;
            TaskID = Guid.NewGuid().ToString();
            Description = StringLoader.Load("idsImportingTask");
        }

        public string TaskID { get; private set; }

        public TranscodeFileJobVM JobViewModel { get; private set; }

        /// <summary>
        /// Forgets the limitations blocked by earlier imports; called when a new import batch starts or ends.
        /// </summary>
        public static void ClearBlockedLimitations()
        {
            lock (_blockedLimitations)
            {
                _blockedLimitations.Clear();
            }
        }

        public override void Start()
        {
            TaskState = TaskState.Running;
            new Thread(StartBlocking) { IsBackground = true, Name = "FileImportTask" }.Start();
        }

        public override void Stop()
        {
            Abort();
        }

        public void Abort()
        {
            // The flag is set before the analysis is aborted, so the import thread's check after
            // the analysis sees it.
            _aborted = true;
            FileAnalysis analysis = _analysis;
            if (analysis != null)
            {
                analysis.Abort();
            }
        }

        /// <summary>
        /// Runs the whole import on the calling thread; the result is in TaskState.
        /// </summary>
        public void StartBlocking()
        {
            TaskState = TaskState.Running;
            TaskProgress = 0;
            INMTranscoder transcoder = null;
            PttFileMediaSource source = null;
            try
            {
                string path = JobViewModel.Job.MediaSourcePath;
                // A missing source file fails the task before any analysis or transcoder is
                // created.
                if (!System.IO.File.Exists(path))
                {
                    Fail(StringLoader.Load("idsFailedToImport"));
                    return;
                }

                _analysis = new FileAnalysis(path);
                _analysis.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == "Progress")
                    {
                        // Analysis progress fills the first 90 percent of the task; for example,
                        // 0.5 becomes 0.45. The rest is reached at once when the import ends.
                        TaskProgress = _analysis.Progress * AnalysisShare;
                    }
                };
                if (!_aborted)
                {
                    _analysis.Start();
                }
                // Checked again so that an Abort arriving by now ends the task before a transcoder
                // is created.
                if (_aborted)
                {
                    TaskState = TaskState.Aborted;
                    return;
                }

                INMTranscoderManager manager = new NMTranscoderManagerOutProcClass();
                transcoder = manager.CreateTranscoder(FileTranscoderId);
                // The manager is released right after use; only the transcoder is kept.
                Release(manager);
                TranscodeHelper.AddSourceFile(transcoder, path);

                // An analysis that did not succeed is not fatal, and the source is then created
                // without it.
                bool analysed = _analysis.State == global::CommonContracts.ProgressedOperationResult.ProgressedOperationResult_Succeeded;
                source = PttFileMediaSource.Create(transcoder, path, analysed ? _analysis : null);
                if (source == null)
                {
                    Fail(StringLoader.Load("idsFailedToImport"));
                    return;
                }
                // The source was made from the transcoder and exposes it as Transcoder, so the
                // finally block must not release it. If Create returned null, the transcoder is
                // still released there.
                transcoder = null;

                TaskState result = CheckAudio(source);
                // The licence is checked only when the audio passed; a refused audio result skips
                // it and ends with that state.
                if (result == TaskState.Done && !IsAllowedByLicense(source))
                {
                    Fail(StringLoader.Load("idsUnsupportedCodec"));
                    return;
                }
                // A late Abort wins over a good result, so the source is never handed to the job.
                if (_aborted)
                {
                    TaskState = TaskState.Aborted;
                    return;
                }
                if (result == TaskState.Done)
                {
                    PttFileMediaSource imported = source;
                    // Cleared so that ownership passes to the job and the finally block leaves the
                    // source alone.
                    source = null;
                    JobViewModel.OnImportDone(imported, FileIdHelper.MakeUniqueFileId(path));
                }

                TaskProgress = 1.0;
                TaskState = result;
            }
            catch (Exception ex)
            {
                // The exception message becomes the error text, unless Abort was called, in which
                // case Fail reports Aborted.
                Fail(ex.Message);
            }
            finally
            {
                if (source != null)
                {
                    source.Dispose();
                }
                Release(transcoder);
            }
        }

        /// <summary>
        /// A source whose audio streams are all of a kind that cannot be converted is refused.
        /// </summary>
        internal static TaskState CheckAudio(IMediaSource source)
        {
            // A source with no audio stream at all is accepted. DVDImportTask calls this check as
            // well.
            if (!source.Descendants().OfType<IAudioStream>().Any())
            {
                return TaskState.Done;
            }
            // The HD-audio test comes first, so a source failing both tests gets
            // DoneWithUnsupportAudioFormat.
            if (!source.HasOtherAudioCodecExceptHDAudio())
            {
                return TaskState.DoneWithUnsupportAudioFormat;
            }
            if (!source.HasOtherAudioCodecExceptUNKNOWNAudio())
            {
                return TaskState.DoneWithUnkwownAudioFormat;
            }
            return TaskState.Done;
        }

        private static bool IsAllowedByLicense(IMediaSource source)
        {
            if (source.IsAllowedByLicense())
            {
                return true;
            }

            // Limitation ids of every audio and video stream, without NMLI_UNKNOWN. Duplicates are
            // harmless because they end up in a set.
            var codecs = source.Descendants().OfType<IAudioStream>().Select(a => a.LicenseLimitation)
                .Concat(source.Descendants().OfType<IVideoStream>().Select(v => v.LicenseLimitation))
                .Where(id => id != LicenseLimitationId.NMLI_UNKNOWN).ToList();
            lock (_blockedLimitations)
            {
                // Activation is tried only when none of these ids was blocked before. The lock is
                // held across it, so a concurrent import waits and then sees a failed id as
                // blocked. For example, if a file fails to activate id X, a later file with X is
                // refused without a new attempt until ClearBlockedLimitations runs.
                if (!codecs.Any(_blockedLimitations.Contains) && source.ConsumeActivateLimitations())
                {
                    return true;
                }
                // Reached when an id was already blocked or activation failed; every id of this
                // source is then blocked.
                _blockedLimitations.UnionWith(codecs);
            }
            return false;
        }

        private void Fail(string message)
        {
            ErrorMessage = message;
            TaskState = _aborted ? TaskState.Aborted : TaskState.Failed;
        }

        private static void Release(object comObject)
        {
            // Null and non-COM objects are ignored.
            if (comObject != null && Marshal.IsComObject(comObject))
            {
                Marshal.ReleaseComObject(comObject);
            }
        }
    }
}
