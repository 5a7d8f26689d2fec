/*
 * Runs a DVD analysis job on a COM transcoder and saves or restores its results in a per-source
 * file under the roaming application data folder. It also copies chapter marks from the analysis
 * item tree onto the media source's item tree. The constructor creates the analysis transcoder and
 * points its DVD source at the media source's disc. Run then blocks while polling the job, and
 * Stop, Pause and Resume act on it depending on its current job state. Save serializes the
 * analysis transcoder, while Load deserializes the file into the media source's own transcoder.
 * Every COM interface fetched here is released with Marshal.ReleaseComObject after use.
 */
using System;
using System.IO;
using System.Text;
using Ellemex.Recode.Helper;
using Ellemex.Recode.Helper.JobProcessing;
using Ellemex.Recode.Utilities;
using System.Runtime.InteropServices;

namespace Ellemex.Recode.Encoding.PTT.Helpers
{
    public class DvdAnalysis
    {
        #region Private Members
        /// <summary>
        /// This is the disc being analyzed. Its UniqueId names the results file, and its transcoder
        /// and PTT configurator receive the restored data and chapters.
        /// </summary>
        PttDvdMediaSource _mediaSource;
        /// <summary>
        /// This is the analysis transcoder created in the constructor. Every other member queries
        /// it for progress, options or item configurators.
        /// </summary>
        NMTTranscoderLib.INMTranscoder _transcoder;
        #endregion

        #region Public Properties

        public bool Aborted { get; private set; }

        public string AnalysisPath
        {
            get
            {
                // The path is the roaming AppData folder plus a fixed subfolder, with the source's
                // UniqueId plus ".dat" as the file name. Save and Load therefore share one file
                // per source.
                return System.IO.Path.Combine(Environment.GetEnvironmentVariable("AppData"), @"Ellemex\Ellemex 2017\Ellemex Recode\", @"AnalysisData", _mediaSource.UniqueId + ".dat");
            }
        }

        public bool IsPaused
        {
            get
            {
                bool isPaused = false;
                // A fresh progress interface is fetched and released on each read. When none is
                // returned, the property reports false.
                NMTTranscoderLib.INMTranscoderProgress transcoderProgress = _transcoder.GetTranscoderProgress();
                if (transcoderProgress != null)
                {
                    isPaused = transcoderProgress.GetJobState() == NMTTranscoderLib.NMT_PROGRESS_JOBSTATE.NMT_PROGRESS_JOBSTATE_PAUSED;
                    Marshal.ReleaseComObject(transcoderProgress);
                }
                return isPaused;
            }
        }

        public bool IsRunning
        {
            get
            {
                bool isRunning = false;
                NMTTranscoderLib.INMTranscoderProgress transcoderProgress = _transcoder.GetTranscoderProgress();
                if (transcoderProgress != null)
                {
                    isRunning = transcoderProgress.GetJobState() == NMTTranscoderLib.NMT_PROGRESS_JOBSTATE.NMT_PROGRESS_JOBSTATE_PROCESSING;
                    Marshal.ReleaseComObject(transcoderProgress);
                }
                return isRunning;
            }
        }
        #endregion

        public DvdAnalysis(PttDvdMediaSource mediaSource)
        {
            _mediaSource = mediaSource;

            NMTTranscoderLib.INMTranscoderManager transcoderManager = new NMTTranscoderLib.NMTranscoderManagerClass();
            // The transcoder kind is chosen by this identifier string.
            _transcoder = transcoderManager.CreateTranscoder("NMT.TranscoderId.DvdAnalysis..{49364807-0457-46DE-93DF-045790C8A070}");

            NMTTranscoderLib.INMTranscoderSource source = _transcoder.GetTranscoderSource();
            if (source != null)
            {
                // The media source's disc is handed to the transcoder's DVD source configurator,
                // so the job analyzes that disc.
                NMTTranscoderLib.INMTranscoderConfiguratorSourceVideoDvd dvdconfigurator = (source.GetSourceConfigurator("NMT.Configurator.Source.VideoDvd..{CF02FBBE-4D0C-49D1-B0F6-63B54D4CA390}") as NMTTranscoderLib.INMTranscoderConfiguratorSourceVideoDvd);
                dvdconfigurator.VideoDvd = mediaSource.VideoDvd;
                Marshal.ReleaseComObject(dvdconfigurator);
                Marshal.ReleaseComObject(source);
            }
        }

        public bool Run(RecodeTask task)
        {
            // Aborted is reset here so that a Stop from an earlier run does not carry over. Only
            // Stop sets it back to true.
            Aborted = false;
            bool result = false;
            // A value of -1 means no registration was made. It is only passed to unregister when
            // options were obtained.
            int callbackRegistrationId = -1;

            NMTTranscoderLib.INMTranscoderOptions options = null;
            NMTTranscoderLib.INMTranscoderProgress progress = null;
            try
            {
                options = _transcoder.GetTranscoderOptions();
                if( options != null)
                {
                    // This registers the task with the transcoder options for callbacks. The
                    // returned id is needed to unregister in the finally block.
                    callbackRegistrationId = OptionsHelper.RegisterForCallbackRegistry(options, task);
                }

                _transcoder.StartTranscoder();
                progress = _transcoder.GetTranscoderProgress();

                bool loop = true;
                // The job state is polled every 250 ms. Processing copies the progress into the
                // task, finished returns true, and failed or canceled returns false. A paused job
                // matches no case, so Run keeps waiting until the job is resumed or canceled.
                while (loop)
                {
                    // wait 250 ms
                    System.Threading.Thread.Sleep(250);

                    // update progress
                    switch (progress.GetJobState())
                    {
                        case NMTTranscoderLib.NMT_PROGRESS_JOBSTATE.NMT_PROGRESS_JOBSTATE_PROCESSING:
                            task.TaskProgress = progress.GetProgress();
                            break;

                        case NMTTranscoderLib.NMT_PROGRESS_JOBSTATE.NMT_PROGRESS_JOBSTATE_FINISHED:
                            result = true;
                            loop = false;
                            break;

                        case NMTTranscoderLib.NMT_PROGRESS_JOBSTATE.NMT_PROGRESS_JOBSTATE_FAILED:
                        case NMTTranscoderLib.NMT_PROGRESS_JOBSTATE.NMT_PROGRESS_JOBSTATE_CANCELED:
                            loop = false;
                            break;
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Cleanup runs whether the job finished, failed or threw; any exception caught
                // above leaves the result false. Unregistering comes before releasing the options
                // it uses.
                if (options != null)
                {
                    OptionsHelper.UnregisterFromCallbackRegistry(options, callbackRegistrationId);
                    Marshal.ReleaseComObject(options);
                }

                if (progress != null)
                {
                    Marshal.ReleaseComObject(progress);
                }
            }

            return result;
        }

        public void Stop()
        {
            // Only a processing or paused job is canceled, and only then is Aborted set. Callers
            // can use it to tell a user stop apart from a failure, since Run returns false in both
            // cases.
            NMTTranscoderLib.INMTranscoderProgress progress = _transcoder.GetTranscoderProgress();
            if (progress != null)
            {
                NMTTranscoderLib.NMT_PROGRESS_JOBSTATE jobState = progress.GetJobState();
                if ((jobState == NMTTranscoderLib.NMT_PROGRESS_JOBSTATE.NMT_PROGRESS_JOBSTATE_PROCESSING) ||
                    (jobState == NMTTranscoderLib.NMT_PROGRESS_JOBSTATE.NMT_PROGRESS_JOBSTATE_PAUSED))
                {
                    // stop transcoder
                    _transcoder.CancelTranscoder();
                    Aborted = true;
                }
                Marshal.ReleaseComObject(progress);
            }
        }

        public void Pause()
        {
            // Pausing is only requested while the job is processing; any other state is left
            // untouched.
            NMTTranscoderLib.INMTranscoderProgress progress = _transcoder.GetTranscoderProgress();
            if (progress != null)
            {
                if (progress.GetJobState() == NMTTranscoderLib.NMT_PROGRESS_JOBSTATE.NMT_PROGRESS_JOBSTATE_PROCESSING)
                {
                    // pause transcoder
                    _transcoder.PauseTranscoder();
                }
                Marshal.ReleaseComObject(progress);
            }
        }

        public void Resume()
        {
            // Resuming is only requested from the paused state, so calling this on a running or
            // finished job does nothing.
            NMTTranscoderLib.INMTranscoderProgress progress = _transcoder.GetTranscoderProgress();
            if (progress != null)
            {
                if (progress.GetJobState() == NMTTranscoderLib.NMT_PROGRESS_JOBSTATE.NMT_PROGRESS_JOBSTATE_PAUSED)
                {
                    // resume transcoder
                    _transcoder.ResumeTranscoder();
                }
                Marshal.ReleaseComObject(progress);
            }
        }

        public bool Load()
        {
            bool result = false;
            // The options come from the media source's transcoder, not the analysis one, so the
            // saved analysis is restored into the transcoder that uses it.
            NMTTranscoderLib.INMTranscoderOptions options = _mediaSource.Transcoder.GetTranscoderOptions();
            if (options != null)
            {
                NMTTranscoderLib.INMTranscoderOptionSerialization serializationOption = (options.GetOption("NMT.Option.Serialization..{689DEBDB-2DDF-45E3-85B6-E3197C122BD7}") as NMTTranscoderLib.INMTranscoderOptionSerialization);
                if (serializationOption != null)
                {
                    System.Runtime.InteropServices.ComTypes.IStream stream = null;

                    // The file is opened read-only. If no stream comes back, nothing is read and
                    // the method returns false.
                    NativeMethods.SHCreateStreamOnFile(AnalysisPath, NativeMethods.STGM_READ, ref stream);
                    if (stream != null)
                    {
                        try
                        {
                            // If deserialization throws, the stream is still released by the
                            // finally block and the exception reaches the caller.
                            serializationOption.Deserialize(stream, NMTTranscoderLib.NMT_SerializationType.NMT_SerializationType_DVDAnalysis);
                            result = true;
                        }
                        finally
                        {
                            Marshal.ReleaseComObject(stream);
                        }
                    }

                    Marshal.ReleaseComObject(serializationOption);
                }

                Marshal.ReleaseComObject(options);
            }

            return result;
        }

        public bool Save()
        {
            bool result = false;
            NMTTranscoderLib.INMTranscoderOptions options = _transcoder.GetTranscoderOptions();
            if (options != null)
            {
                NMTTranscoderLib.INMTranscoderOptionSerialization serializationOption = (options.GetOption("NMT.Option.Serialization..{689DEBDB-2DDF-45E3-85B6-E3197C122BD7}") as NMTTranscoderLib.INMTranscoderOptionSerialization);
                if (serializationOption != null)
                {
                    // The folder is created before the file is opened, so the first save also
                    // works. It has no effect if the folder already exists.
                    Directory.CreateDirectory(Path.GetDirectoryName(AnalysisPath));

                    System.Runtime.InteropServices.ComTypes.IStream stream = null;

                    // STGM_CREATE with write access creates the file or replaces an existing one,
                    // so each save overwrites the previous results.
                    NativeMethods.SHCreateStreamOnFile(AnalysisPath, NativeMethods.STGM_CREATE | NativeMethods.STGM_WRITE, ref stream);
                    if (stream != null)
                    {
                        try
                        {
                            serializationOption.Serialize(stream, NMTTranscoderLib.NMT_SerializationType.NMT_SerializationType_DVDAnalysis);
                            result = true;
                        }
                        finally
                        {
                            Marshal.ReleaseComObject(stream);
                        }
                    }

                    Marshal.ReleaseComObject(serializationOption);
                }

                Marshal.ReleaseComObject(options);
            }

            return result;
        }

        /// <summary>
        /// This walks the analysis transcoder's root item tree and the media source's PTT
        /// configurator tree in parallel, copying chapters along the way.
        /// </summary>
        public void ApplyChapters(PttDvdMediaSource mediaSource)
        {
            if (_transcoder != null)
            {
                NMTTranscoderLib.INMTranscoderItemConfigurator sourceItemConfigurator = _transcoder.GetRootItemConfigurator();
                if (sourceItemConfigurator != null)
                {
                    ApplyChaptersInternal(sourceItemConfigurator, mediaSource.PttConfigurator);
                    Marshal.ReleaseComObject(sourceItemConfigurator);
                }
            }
        }

        /// <summary>
        /// Children are paired by index, not by id, and only when both nodes have the same child
        /// count. A mismatched node is skipped with its whole subtree, while its siblings are still
        /// processed. For example, two source titles against two target titles pair title 0 with
        /// title 0 and title 1 with title 1, and the walk continues into each pair.
        /// </summary>
        private void ApplyChaptersInternal(NMTTranscoderLib.INMTranscoderItemConfigurator sourceConfigurator,
                                           NMTTranscoderLib.INMTranscoderItemConfigurator targetConfigurator)
        {
            // check child items
            if (sourceConfigurator.GetChildItemCount() == targetConfigurator.GetChildItemCount())
            {
                // go through all child items
                for (int i = 0; i < sourceConfigurator.GetChildItemCount(); ++i)
                {
                    string sourceChildItemId = sourceConfigurator.GetChildItemId(i);
                    string targetChildItemId = targetConfigurator.GetChildItemId(i);

                    NMTTranscoderLib.INMTranscoderItemConfigurator sourceChildItemConfigurator = sourceConfigurator.GetChildItemConfigurator(sourceChildItemId);
                    NMTTranscoderLib.INMTranscoderItemConfigurator targetChildItemConfigurator = targetConfigurator.GetChildItemConfigurator(targetChildItemId);

                    if ((sourceChildItemConfigurator != null) && (targetChildItemConfigurator != null))
                    {
                        try
                        {
                            var sourceItemOptions = sourceChildItemConfigurator.GetItemOptions();
                            var targetItemOptions = targetChildItemConfigurator.GetItemOptions();
                            try
                            {
                                NMTTranscoderLib.INMTranscoderOptionChapters chaptersOption = OptionsHelper.GetSafeOption<NMTTranscoderLib.INMTranscoderOptionChapters>(sourceItemOptions, "NMT.Option.Chapters..{C6394028-4D19-4B1B-9CBA-46DFA0923CEE}");
                                NMTTranscoderLib.INMTranscoderOptionChapters targetChapterOption = OptionsHelper.GetSafeOption<NMTTranscoderLib.INMTranscoderOptionChapters>(targetItemOptions, "NMT.Option.Chapters..{C6394028-4D19-4B1B-9CBA-46DFA0923CEE}");

                                if ((chaptersOption != null) && (targetChapterOption != null))
                                {
                                    // The chapter list is read from the analysis item and written
                                    // onto the matching target item. This happens only when both
                                    // items expose a chapters option.
                                    ChaptersHelper.SetChapters(targetChapterOption, ChaptersHelper.GetChapters(chaptersOption));
                                }

                                if (chaptersOption != null)
                                {
                                    Marshal.ReleaseComObject(chaptersOption);
                                }
                                if (targetChapterOption != null)
                                {
                                    Marshal.ReleaseComObject(targetChapterOption);
                                }
                            }
                            finally
                            {
                                if (sourceItemOptions != null)
                                {
                                    Marshal.ReleaseComObject(sourceItemOptions);
                                }
                                if (targetItemOptions != null)
                                {
                                    Marshal.ReleaseComObject(targetItemOptions);
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }

                        // recursiv call
                        ApplyChaptersInternal(sourceChildItemConfigurator, targetChildItemConfigurator);

                        // The child configurators are released only after the recursive call,
                        // because the deeper levels still use them.
                        Marshal.ReleaseComObject(sourceChildItemConfigurator);
                        Marshal.ReleaseComObject(targetChildItemConfigurator);
                    }
                }
            }
        }
    }
}
