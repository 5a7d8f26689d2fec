/*
 * Runs one transcoding job on its own worker thread by driving the NMTTranscoderLib COM
 * transcoder. Start launches the thread and blocks until StartTranscoding has checked the license,
 * chosen the target path and given each item from the derived class a unique output file name.
 * StartTranscoding then registers this object for target-file-error callbacks and repeats
 * StartAndWaitTranscoder inside an advertising session and an optical-drive lock.
 * StartAndWaitTranscoder polls progress every 500 ms and maps the transcoder's job state onto
 * TaskState, TaskProgress and ErrorMessage. Stop, Pause and Resume act on the shared _transcoder
 * from other threads, and _addedFiles carries output paths from preparation through callback
 * renames to completion or cleanup.
 */
using Ellemex.License;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.CommonContracts.Encoding;
using Ellemex.Recode.Encoding;
using Ellemex.Recode.Helper.GoogleAnalytics;
using Ellemex.Recode.Helper.Logs;
using Ellemex.Recode.Helper.SubOptions;
using Ellemex.Recode.JobManager;
using Ellemex.Recode.ViewModels;
using NMTTranscoderLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace Ellemex.Recode.Helper.JobProcessing
{
    /// <summary>
    /// Base for tasks that transcode through INMTranscoder; derived classes supply the items to
    /// encode and the transcoder, and this class also serves as the COM callback target that
    /// resolves output-path collisions.
    /// </summary>
    public abstract class PttTranscodingBase : RecodeTask, INMTCallbackTargetFileError
    {
        /// <summary>
        /// Created once in the constructor, so Start may be called only once per instance; a second
        /// Thread.Start throws ThreadStateException.
        /// </summary>
        Thread _workerThread;
        /// <summary>
        /// Not assigned in this class; StartTranscoding fails the task if it is still null once
        /// items are prepared, and Stop, Pause and Resume do nothing while it is null.
        /// </summary>
        protected INMTranscoder _transcoder;
        /// <summary>
        /// Set only by Stop under the sync lock; read before the transcoder is started and when a
        /// failure or completion is reported, so a user stop ends as Aborted rather than Failed or
        /// Done.
        /// </summary>
        protected bool _isStopped = false;
        protected MediaContentJobVM _jobViewModel;
        /// <summary>
        /// Cached result of CanPauseTranscoder, refreshed on every poll so the CanPause property
        /// can be read without a COM call.
        /// </summary>
        bool _canPause;
        /// <summary>
        /// When true, codec license limitations are queried and advertising-session messages are
        /// shown once before the transcode starts.
        /// </summary>
        protected bool _oop;
        /// <summary>
        /// Output paths in item order as prepared; index 0 becomes the cleanup path on abort or
        /// failure and the metadata target for audio-only output, and OnTargetFileError replaces
        /// entries in place when it renames a file.
        /// </summary>
        protected List<String> _addedFiles = new List<string>();
        /// <summary>
        /// Serves two roles: a Wait/Pulse handshake that lets Start return once output paths are
        /// prepared, and a lock that keeps Stop from interleaving with the start of the transcoder.
        /// </summary>
        private Object _transcoderCreatedSyncObject = new Object();

        public PttTranscodingBase(double progressRange, MediaContentJobVM jobViewModel)
            : base(progressRange)
        {
            // Bound to the virtual StartTranscoding, so an override in a derived class is the
            // method that runs on the worker thread.
            _workerThread = new Thread(StartTranscoding);
            this.Description = Ellemex.Recode.Resources.StringLoader.Load("idsEncodingTask");
            _jobViewModel = jobViewModel;
        }

        /// <summary>
        /// Builds the output file path from the job's target path. Example: TargetPath "C:\Out\"
        /// with title "Movie" and container extension "mp4" becomes "C:\Out\Movie.mp4";
        /// "C:\Out\clip.MP4" stays as it is because the comparison ignores case; "C:\Out\clip.avi"
        /// becomes "C:\Out\clip.avi.mp4" because the extension is appended, not replaced.
        /// </summary>
        protected virtual String GetTargetPath()
        {
            //If target directory is assigned and in existence then perform encoding, else skip it.
            String targetPath = _jobViewModel.Job.TargetPath;
            // A path that ends in a directory separator has no file name, so the job title becomes
            // the file name.
            if (String.IsNullOrEmpty(Path.GetFileName(targetPath)))
                targetPath = Path.Combine(targetPath, _jobViewModel.Title);
            // Compared below against the path's extension with its leading dot removed.
            String extention = DeviceHelper.Ext(_jobViewModel.CurrentBaseProfileInfo.ContainerID.ID);
            // A path ending in a bare dot such as "clip." has no extension; TrimEnd removes the
            // dot so the result is "clip.mp4" and not "clip..mp4".
            if (String.Compare(Path.GetExtension(targetPath).TrimStart('.'), extention, StringComparison.InvariantCultureIgnoreCase) != 0)
                targetPath = targetPath.TrimEnd('.') + "." + extention;

            return targetPath;
        }

        /// <summary>
        /// Gives every item its own unique output path and records it in _addedFiles. The items
        /// sequence is enumerated twice, once by Count and once by foreach, so it must yield the
        /// same items both times.
        /// </summary>
        protected virtual void PrepareItemsForTranscoding(IEnumerable<IPttConfigurableItem> items, String path)
        {
            // With one item the target path is used unchanged; with several, each gets a numeric
            // suffix so the outputs do not overwrite each other.
            bool notSingleItem = items.Count() > 1;
            int execIndex = 1;

            foreach (IPttConfigurableItem item in items)
            {
                String newFilePath = path;
                if (notSingleItem)
                {
                    // Example: path "C:\Out\Movie.mp4" with three items yields
                    // "C:\Out\Movie_1.mp4", "C:\Out\Movie_2.mp4" and "C:\Out\Movie_3.mp4",
                    // numbered from 1 in enumeration order.
                    newFilePath = DefaultPaths.AddTrailingSlash(Path.GetDirectoryName(path)) +
                                  Path.GetFileNameWithoutExtension(path) + "_" + execIndex.ToString() + Path.GetExtension(path);
                    execIndex++;
                }

                String newTargetPath;
                // When no unique path is found the item is skipped: it gets no output name and
                // nothing is added to _addedFiles.
                if (DefaultPaths.GetUniqueFilePath(newFilePath, out newTargetPath, 200))
                {
                    // Recorded before the options are set, so the path is listed even if the item
                    // returns no options.
                    _addedFiles.Add(newTargetPath);

                    //Get options interface and set output file name.
                    NMTTranscoderLib.INMTranscoderOptions opts = item.PttConfigurator.GetItemOptions();
                    if (opts != null)
                    {
                        // The options object is a COM reference obtained per item and is released
                        // right after use so the COM server is not kept alive by this wrapper.
                        OptionsHelper.SetOutputFileName(opts, newTargetPath, false);
                        Marshal.ReleaseComObject(opts);
                    }
                }
            }
        }

        /// <summary>
        /// Implemented by derived classes to return the items to transcode and, through the out
        /// parameter, the root configurator; a null configurator makes StartTranscoding fail the
        /// task.
        /// </summary>
        protected abstract IEnumerable<IPttConfigurableItem> GetItemsForTranscoding(out INMTranscoderItemConfigurator pttRootConfigurator);

        /// <summary>
        /// Worker-thread body. It pulses the sync object once paths are prepared so Start can
        /// return, and pulses again in finally so Start also returns when the method exits early or
        /// throws before that point.
        /// </summary>
        protected virtual void StartTranscoding()
        {
            // Start tick for the elapsed time logged in automated runs; int subtraction of
            // TickCount values still gives the right difference after the counter wraps.
            int timeStart = System.Environment.TickCount;
            // EsContinuous with EsSystemRequired asks Windows to keep the system awake while this
            // setting stays in effect.
            if (Locator.Options.GeneralOptions.PreventSleepMode)
                Utilities.NativeMethods.SetThreadExecutionState(Utilities.NativeMethods.ExecutionState.EsSystemRequired
                                                              | Utilities.NativeMethods.ExecutionState.EsContinuous);

            TaskState = TaskState.Running;
            // -1 means no callback registration was made, so finally skips unregistering.
            int cookie = -1;
            INMTranscoderOptions transcoderOptions = null;
            try
            {
                // Cleared so a cleanup path left by an earlier run of this job is not reused; it
                // is set again only on abort or failure.
                this._jobViewModel.Job.CleanUpTargetPath = String.Empty;
                // Returning here still runs finally, which pulses the monitor so Start does not
                // wait forever.
                if (!_jobViewModel.CodecsAcceptedByLicense(false))
                {
                    Locator.Instance.SimpleLogger.WriteLine("== Target video or audio is not allowed by license!", true);
                    ErrorMessage = Ellemex.Recode.Resources.StringLoader.Load("idsUnsupportedCodec");
                    TaskState = TaskState.Failed;
                    return;
                }
                String targetPath = GetTargetPath();

                INMTranscoderItemConfigurator pttRugConfigurator;
                IEnumerable<IPttConfigurableItem> items = GetItemsForTranscoding(out pttRugConfigurator);
                PrepareItemsForTranscoding(items, targetPath);
                // Wakes the thread blocked in Start; from here on the caller continues while this
                // thread goes on to run the transcode.
                lock (_transcoderCreatedSyncObject)
                    Monitor.Pulse(_transcoderCreatedSyncObject);

                String directory = Path.GetDirectoryName(targetPath);
                TranscodeHelper.SetTargetFolder(_transcoder, directory);
                // CreateDirectory creates any missing parent folders and does nothing if the
                // folder already exists.
                Directory.CreateDirectory(directory);

                if (_transcoder == null || pttRugConfigurator == null)
                {
                    TaskState = TaskState.Failed;
                    return;
                }

                // Failures while getting options or registering the callback are ignored; the
                // transcode then runs without OnTargetFileError handling path collisions.
                try
                {
                    // DVD and Blu-ray rip tasks register on the transcoder-wide options; other
                    // tasks register on the root configurator's item options.
                    transcoderOptions = (this is DVDRipTask || this is BdRipTask) ? _transcoder.GetTranscoderOptions() : pttRugConfigurator.GetItemOptions();

                    if (transcoderOptions != null)
                        cookie = OptionsHelper.RegisterForCallbackRegistry(transcoderOptions, this);
                }
                catch (Exception)
                {
                }

                // For each limitation other than LicLimit_None, GetLimitation is read with
                // selector 2; when that returns 0 and selector 34 returns a positive value, it is
                // called again with selector 1 and the result discarded. The session then shows
                // its messages.
                if (_oop)
                {
                    using (AdvertisingSessionWrapper advSession = new AdvertisingSessionWrapper(EllemexAdverSessionMode.EllemexAdverSessionMode_Blocking))
                    {
                        foreach (LicenseLimitationId id in _jobViewModel.GetCodecLimitations())
                        {

                            if (id != LicenseLimitationId.LicLimit_None)
                            {
                                if (LicenseHelper.GetLimitation(id, 2) == 0)
                                {
                                    if (LicenseHelper.GetLimitation(id, 34) > 0)
                                    {
                                        LicenseHelper.GetLimitation(id, 1);
                                    }
                                }
                            }
                        }
                        advSession.DisplayMessages("");
                    }
                }


                // The blocking session is passed to StartAndWaitTranscoder, which uses it to show
                // messages after completion or failure, and the optical drive named by the source
                // path stays locked for every attempt.
                using (AdvertisingSessionWrapper advSession = new AdvertisingSessionWrapper(EllemexAdverSessionMode.EllemexAdverSessionMode_Blocking))
                {
                    using (new Utilities.LockOpticalDrive(this._jobViewModel.Job.MediaSourcePath))
                    {
                        // Repeats only while StartAndWaitTranscoder returns true, which happens
                        // when the failure dialog asks to restart; each attempt reuses the same
                        // prepared items and output paths.
                        while (StartAndWaitTranscoder(advSession))
                        {
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including ones thrown from StartAndWaitTranscoder, ends the task
                // as Failed with the exception's message.
                ErrorMessage = ex.Message;
                TaskState = TaskState.Failed;
            }
            finally
            {
                // Writes a timing record for automated test runs; missing job or profile data is
                // logged as empty strings instead of throwing inside finally.
                if (Locator.Instance.IsAutomatedRun)
                {
                    int elapsed = System.Environment.TickCount - timeStart;
                    String filePath = String.Empty, profileName = String.Empty, hardwareAcceleration = String.Empty;
                    if (_jobViewModel != null && _jobViewModel.Job != null)
                    {
                        filePath = _jobViewModel.Job.MediaSourcePath;
                        if (_jobViewModel.Job.BaseProfile != null)
                        {
                            profileName = _jobViewModel.Job.BaseProfile.ProfileName;
                            hardwareAcceleration = _jobViewModel.Job.BaseProfile.HardwareAcceleration.ToString();
                        }
                    }
                    Logs.AutomaticTestingToolLog.Instanse.AppendLog(filePath, profileName, hardwareAcceleration, elapsed);
                }

                // Unregisters with the cookie returned by the registration; errors are ignored so
                // the options object below is still released.
                if (cookie != -1 && transcoderOptions != null)
                    try
                    {
                        OptionsHelper.UnregisterFromCallbackRegistry(transcoderOptions, cookie);
                    }
                    catch
                    {
                    }
                if (transcoderOptions != null)
                {
                    Marshal.ReleaseComObject(transcoderOptions);
                    transcoderOptions = null;
                }

                // Pulses again for the early-exit case; if Start already woke at the first pulse
                // there is no waiter and this has no effect.
                lock (_transcoderCreatedSyncObject)
                    Monitor.Pulse(_transcoderCreatedSyncObject);
            }
        }

        /// <summary>
        /// Turns the transcoder's error code into a user message. Example: NMT_Error_NotEnoughSpace
        /// yields the main text and its supplement joined by '\n'; code 0 yields an empty string,
        /// and so does any exception raised while reading the progress.
        /// </summary>
        public static String GetTranscoderError(INMTranscoderProgress progress)
        {
            try
            {
                NMTTranscoderLib.NMT_ErrorCode error = 0;

                // With child progresses only the first child's error code is read; otherwise the
                // root progress supplies it.
                if (progress.GetChildProgressCount() > 0)
                {
                    INMTranscoderProgress childProgress = progress.GetChildProgress(0);
                    if (childProgress != null)
                    {
                        INMTranscoderOptions opts = childProgress.GetProgressOptions();
                        if (opts != null)
                        {
                            error = OptionsHelper.GetErrorCode(opts);
                            Marshal.ReleaseComObject(opts);
                        }
                        Marshal.ReleaseComObject(childProgress);
                    }
                }
                else
                {
                    INMTranscoderOptions opts = progress.GetProgressOptions();
                    if (opts != null)
                    {
                        error = OptionsHelper.GetErrorCode(opts);
                        Marshal.ReleaseComObject(opts);
                    }
                }

                // Several codes share one message, for example every generic, reader and runtime
                // error maps to the general error text.
                switch (error)
                {
                    case 0:
                        return String.Empty;
                    case NMT_ErrorCode.NMT_Error_TranscoderHasFailedInChildProcess:
                        return Ellemex.Recode.Resources.StringLoader.Load("idsNMT_Error_BuildEncoderGraph") + '\n' + Ellemex.Recode.Resources.StringLoader.Load("idsNMT_Error_BuildEncoderGraph_Supplement");
                    case NMT_ErrorCode.NMT_Error_EncoderBuildGraph:
                    case NMT_ErrorCode.NMT_Error_EncoderRuntime:
                        return Ellemex.Recode.Resources.StringLoader.Load("idsNMT_Error_BuildEncoderGraph");
                    case NMT_ErrorCode.NMT_Error_Generic:
                    case NMT_ErrorCode.NMT_Error_SourceInvalidReader:
                    case NMT_ErrorCode.NMT_Error_TranscoderRuntime:
                    case NMT_ErrorCode.NMT_Error_TranscoderTargetPathAlreadyExists:
                        return Ellemex.Recode.Resources.StringLoader.Load("idsNMT_Error_General");
                    case NMT_ErrorCode.NMT_Error_LicenseLimitationDetected:
                        return Ellemex.Recode.Resources.StringLoader.Load("idsNMT_Error_LicenseLimitation");
                    case NMT_ErrorCode.NMT_Error_Mp3HDFormatLimitation:
                        return Ellemex.Recode.Resources.StringLoader.Load("idsNMT_Error_Mp3HDFormatLimit") + '\n' + Ellemex.Recode.Resources.StringLoader.Load("idsNMT_Error_Mp3HDFormatLimit_Supplement");
                    case NMT_ErrorCode.NMT_Error_NotEnoughSpace:
                        return Ellemex.Recode.Resources.StringLoader.Load("idsNMT_Error_NotEnoughSpace") + '\n' + Ellemex.Recode.Resources.StringLoader.Load("idsNMT_Error_NotEnoughSpace_Supplement");
                    case NMT_ErrorCode.NMT_Error_NotValidCDDevice:
                        return Ellemex.Recode.Resources.StringLoader.Load("idsNMT_Error_NotValidCD") + '\n' + Ellemex.Recode.Resources.StringLoader.Load("idsNMT_Error_NotValidCD_Supplement");
                    case NMT_ErrorCode.NMT_Error_NotValidDevice:
                        return Ellemex.Recode.Resources.StringLoader.Load("idsNMT_Error_NotValidDriver") + '\n' + Ellemex.Recode.Resources.StringLoader.Load("idsNMT_Error_NotValidDriver_Supplement");
                    case NMT_ErrorCode.NMT_Error_NotValidProfileXML:
                        return Ellemex.Recode.Resources.StringLoader.Load("idsNMT_Error_NotValidProfile") + '\n' + Ellemex.Recode.Resources.StringLoader.Load("idsNMT_Error_NotValidProfile_Supplement");
                    case NMT_ErrorCode.NMT_Error_NotValidSourceFile:
                    case NMT_ErrorCode.NMT_Error_SourceTextTrackNoCharsetSpecified:
                        return Ellemex.Recode.Resources.StringLoader.Load("idsNMT_Error_NotValidSource");
                    case NMT_ErrorCode.NMT_Error_NotValidTarget:
                        return Ellemex.Recode.Resources.StringLoader.Load("idsNMT_Error_NotValidTarget") + '\n' + Ellemex.Recode.Resources.StringLoader.Load("idsNMT_Error_NotValidTarget_Supplement");
                    case NMT_ErrorCode.NMT_Error_UserAbort:
                        return Ellemex.Recode.Resources.StringLoader.Load("idsNMT_Error_UserAbort") + '\n' + Ellemex.Recode.Resources.StringLoader.Load("idsNMT_Error_UserAbort_Supplement");
                    case NMT_ErrorCode.NMT_Error_InsufficientMemory:
                        return Ellemex.Recode.Resources.StringLoader.Load("idsNMT_Error_InsufficientMemory") + '\n' + Ellemex.Recode.Resources.StringLoader.Load("idsNMT_Error_InsufficientMemory_Supplement");
                    // Codes without their own message are shown by their enum name, or by the
                    // number if the value is not defined in the enum.
                    default:
                        return error.ToString();
                }
            }
            catch (Exception)
            {
            }
            return String.Empty;
        }

        /// <summary>
        /// Sends analytics, starts the transcoder and polls it until it ends. Returns true only
        /// when the failure dialog asks for a restart, which makes StartTranscoding call it again;
        /// _transcoder must be non-null, as StartTranscoding ensures before calling.
        /// </summary>
        private bool StartAndWaitTranscoder(AdvertisingSessionWrapper session = null)
        {
            // Taken before starting so errors from a failed start can still be read from it;
            // released at the end of the method.
            INMTranscoderProgress progress = _transcoder.GetTranscoderProgress();
            bool result;

            // Analytics only: events depend on the media type, target device name and profile
            // name, and none of them change how transcoding runs.
            if (_jobViewModel.Job != null)
            {
                // Any exception here, for example from a missing profile or device, is swallowed
                // so tracking never stops the transcode.
                try
                {
                    string profileName = this._jobViewModel.Job.BaseProfile.ProfileName;
                    string targetDevice = this._jobViewModel.Job.Device.Name;

                    // Disc and video-definition sources report under the "Rip video disc"
                    // category; the Audio only profile is excluded from the device events.
                    if (this._jobViewModel.Job.MediaType == (MediaSourceType)MediaSourceType.BluRayAV ||
                        this._jobViewModel.Job.MediaType == (MediaSourceType)MediaSourceType.DVDVideo ||
                        this._jobViewModel.Job.MediaType == (MediaSourceType)MediaSourceType.StandardDefinition ||
                        this._jobViewModel.Job.MediaType == (MediaSourceType)MediaSourceType.HighDefinition)
                    {
                        if (String.Compare(profileName, "MPEG-4", StringComparison.CurrentCultureIgnoreCase) == 0)
                        {
                            GAnalyticsHelper.Instance.TrackEvent("Level 1", "Rip video disc to video file", "General", "Global Output Settings screen");
                            GAnalyticsHelper.Instance.TrackEvent("Level 2", "Rip video disc to MPEG-4", "Rip video disc to video file", "Global Output Settings screen");
                        }

                        if (String.Compare(targetDevice, "Tablet", StringComparison.CurrentCultureIgnoreCase) == 0 && String.Compare(profileName, "Audio only", StringComparison.CurrentCultureIgnoreCase) != 0)
                        {
                            GAnalyticsHelper.Instance.TrackEvent("Level 1", "Rip video disc to video file", "General", "Global Output Settings screen");
                            GAnalyticsHelper.Instance.TrackEvent("Level 2", "Rip video disc to tablet", "Rip video disc to video file", "Global Output Settings screen");
                            String l3 = String.Format("Rip video disc to tablet {0}", profileName);
                            GAnalyticsHelper.Instance.TrackEvent("Level 3", l3, "Rip video disc to tablet", "Global Output Settings screen");
                        }

                        if (String.Compare(targetDevice, "SmartPhone", StringComparison.CurrentCultureIgnoreCase) == 0 && String.Compare(profileName, "Audio only", StringComparison.CurrentCultureIgnoreCase) != 0)
                        {
                            GAnalyticsHelper.Instance.TrackEvent("Level 1", "Rip video disc to video file", "General", "Global Output Settings screen");
                            GAnalyticsHelper.Instance.TrackEvent("Level 2", "Rip video disc to smartphone", "Rip video disc to video file", "Global Output Settings screen");
                            String l3 = String.Format("Rip video disc to smartphone {0}", profileName);
                            GAnalyticsHelper.Instance.TrackEvent("Level 3", l3, "Rip video disc to smartphone", "Global Output Settings screen");
                        }

                        if (String.Compare(targetDevice, "Game console", StringComparison.CurrentCultureIgnoreCase) == 0 && String.Compare(profileName, "Audio only", StringComparison.CurrentCultureIgnoreCase) != 0)
                        {
                            GAnalyticsHelper.Instance.TrackEvent("Level 1", "Rip video disc to video file", "General", "Global Output Settings screen");
                            GAnalyticsHelper.Instance.TrackEvent("Level 2", "Rip video disc to home entertainment", "Rip video disc to video file", "Global Output Settings screen");
                            String l3 = String.Format("Rip video disc to home entertainment {0}", profileName);
                            GAnalyticsHelper.Instance.TrackEvent("Level 3", l3, "Rip video disc to home entertainment", "Global Output Settings screen");
                        }

                        if (String.Compare(targetDevice, "Audio player", StringComparison.CurrentCultureIgnoreCase) == 0 && String.Compare(profileName, "Audio only", StringComparison.CurrentCultureIgnoreCase) != 0)
                        {
                            GAnalyticsHelper.Instance.TrackEvent("Level 1", "Rip video disc to video file", "General", "Global Output Settings screen");
                            GAnalyticsHelper.Instance.TrackEvent("Level 2", "Rip video disc to iPod", "Rip video disc to video file", "Global Output Settings screen");
                            String l3 = String.Format("Rip video disc to iPod {0}", profileName);
                            GAnalyticsHelper.Instance.TrackEvent("Level 3", l3, "Rip video disc to iPod", "Global Output Settings screen");
                        }
                    }

                    // Video file sources report under the "Convert video file" category, again
                    // skipping the Audio only profile.
                    if (this._jobViewModel.Job.MediaType == (MediaSourceType)MediaSourceType.Video)
                    {
                        if (String.Compare(targetDevice, "Video for PC", StringComparison.CurrentCultureIgnoreCase) == 0 && String.Compare(profileName, "Audio only", StringComparison.CurrentCultureIgnoreCase) != 0)
                        {
                            GAnalyticsHelper.Instance.TrackEvent("Level 1", "Convert video file to", "General", "Global Output Settings screen");
                            GAnalyticsHelper.Instance.TrackEvent("Level 2", "Convert video file to file format", "Convert video file to", "Global Output Settings screen");
                            String l3 = String.Format("Convert video file to {0}", profileName);
                            GAnalyticsHelper.Instance.TrackEvent("Level 3", l3, "Convert video file to file format", "Global Output Settings screen");
                        }

                        if (String.Compare(targetDevice, "Tablet", StringComparison.CurrentCultureIgnoreCase) == 0 && String.Compare(profileName, "Audio only", StringComparison.CurrentCultureIgnoreCase) != 0)
                        {
                            GAnalyticsHelper.Instance.TrackEvent("Level 1", "Convert video file to", "General", "Global Output Settings screen");
                            GAnalyticsHelper.Instance.TrackEvent("Level 2", "Convert video file to tablet", "Convert video file to", "Global Output Settings screen");
                            String l3 = String.Format("Convert video file to tablet {0}", profileName);
                            GAnalyticsHelper.Instance.TrackEvent("Level 3", l3, "Convert video file to tablet", "Global Output Settings screen");
                        }

                        if (String.Compare(targetDevice, "SmartPhone", StringComparison.CurrentCultureIgnoreCase) == 0 && String.Compare(profileName, "Audio only", StringComparison.CurrentCultureIgnoreCase) != 0)
                        {
                            GAnalyticsHelper.Instance.TrackEvent("Level 1", "Convert video file to", "General", "Global Output Settings screen");
                            GAnalyticsHelper.Instance.TrackEvent("Level 2", "Convert video file to smartphone", "Convert video file to", "Global Output Settings screen");
                            String l3 = String.Format("Convert video file to smartphone {0}", profileName);
                            GAnalyticsHelper.Instance.TrackEvent("Level 3", l3, "Convert video file to smartphone", "Global Output Settings screen");
                        }

                        if (String.Compare(targetDevice, "Game console", StringComparison.CurrentCultureIgnoreCase) == 0 && String.Compare(profileName, "Audio only", StringComparison.CurrentCultureIgnoreCase) != 0)
                        {
                            GAnalyticsHelper.Instance.TrackEvent("Level 1", "Convert video file to", "General", "Global Output Settings screen");
                            GAnalyticsHelper.Instance.TrackEvent("Level 2", "Convert video file to home entertainment", "Convert video file to", "Global Output Settings screen");
                            String l3 = String.Format("Convert video file to home entertainment {0}", profileName);
                            GAnalyticsHelper.Instance.TrackEvent("Level 3", l3, "Convert video file to home entertainment", "Global Output Settings screen");
                        }

                        if (String.Compare(targetDevice, "Audio player", StringComparison.CurrentCultureIgnoreCase) == 0 && String.Compare(profileName, "Audio only", StringComparison.CurrentCultureIgnoreCase) != 0)
                        {
                            GAnalyticsHelper.Instance.TrackEvent("Level 1", "Convert video file to", "General", "Global Output Settings screen");
                            GAnalyticsHelper.Instance.TrackEvent("Level 2", "Convert video file to iPod", "Convert video file to", "Global Output Settings screen");
                            String l3 = String.Format("Convert video file to iPod {0}", profileName);
                            GAnalyticsHelper.Instance.TrackEvent("Level 3", l3, "Convert video file to iPod", "Global Output Settings screen");
                        }
                    }

                    // Audio sources send a Level 3 event with the profile name only for the Audio
                    // for PC device; the other devices send Levels 1 and 2.
                    if (this._jobViewModel.Job.MediaType == (MediaSourceType)MediaSourceType.Audio)
                    {
                        if (String.Compare(targetDevice, "Audio for PC", StringComparison.CurrentCultureIgnoreCase) == 0)
                        {
                            GAnalyticsHelper.Instance.TrackEvent("Level 1", "Convert audio to", "General", "Global Output Settings screen");
                            GAnalyticsHelper.Instance.TrackEvent("Level 2", "Convert audio to file format", "Convert audio to", "Global Output Settings screen");
                            String l3 = String.Format("Convert audio to file format {0}", profileName);
                            GAnalyticsHelper.Instance.TrackEvent("Level 3", l3, "Convert audio to file format", "Global Output Settings screen");
                        }

                        if (String.Compare(targetDevice, "Tablet", StringComparison.CurrentCultureIgnoreCase) == 0)
                        {
                            GAnalyticsHelper.Instance.TrackEvent("Level 1", "Convert audio to", "General", "Global Output Settings screen");
                            GAnalyticsHelper.Instance.TrackEvent("Level 2", "Convert audio to tablet", "Convert audio to", "Global Output Settings screen");
                        }

                        if (String.Compare(targetDevice, "SmartPhone", StringComparison.CurrentCultureIgnoreCase) == 0)
                        {
                            GAnalyticsHelper.Instance.TrackEvent("Level 1", "Convert audio to", "General", "Global Output Settings screen");
                            GAnalyticsHelper.Instance.TrackEvent("Level 2", "Convert audio to smartphone", "Convert audio to", "Global Output Settings screen");
                        }

                        if (String.Compare(targetDevice, "Game console", StringComparison.CurrentCultureIgnoreCase) == 0)
                        {
                            GAnalyticsHelper.Instance.TrackEvent("Level 1", "Convert audio to", "General", "Global Output Settings screen");
                            GAnalyticsHelper.Instance.TrackEvent("Level 2", "Convert audio to home entertainment", "Convert audio to", "Global Output Settings screen");
                        }

                        if (String.Compare(targetDevice, "Audio player", StringComparison.CurrentCultureIgnoreCase) == 0)
                        {
                            GAnalyticsHelper.Instance.TrackEvent("Level 1", "Convert audio to", "General", "Global Output Settings screen");
                            GAnalyticsHelper.Instance.TrackEvent("Level 2", "Convert audio to audio player", "Convert audio to", "Global Output Settings screen");
                        }
                    }

                    // DVD-to-DVD jobs are reported by target type; for a disc target, FitTo9_2GB
                    // reports "DVD 9" and any other fit size reports "DVD 5".
                    if (this._jobViewModel.Job.MediaType == (MediaSourceType)MediaSourceType.DVDVideo && String.Compare(profileName, "DVD", StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        TargetType tt = this._jobViewModel.Job.BaseProfile.TargetTypeID.ID;

                        if (tt == TargetType.DISC)
                        {
                            GAnalyticsHelper.Instance.TrackEvent("Level 1", "Rip DVD to DVD", "General", "Global Output Settings screen");
                            GAnalyticsHelper.Instance.TrackEvent("Level 2", "Rip DVD to DVD disc", "Rip DVD to DVD", "Global Output Settings screen");

                            if ((OutputFitToTargetSize)this._jobViewModel.Job.BaseProfile.OutputFitToTargetSizeID.ID == OutputFitToTargetSize.FitTo9_2GB)
                            {
                                GAnalyticsHelper.Instance.TrackEvent("Level 3", "Rip DVD to DVD 9", "Rip DVD to DVD disc", "Global Output Settings screen");
                            }
                            else
                                GAnalyticsHelper.Instance.TrackEvent("Level 3", "Rip DVD to DVD 5", "Rip DVD to DVD disc", "Global Output Settings screen");
                        }
                        else if (tt == TargetType.LocalDrive)
                        {
                            GAnalyticsHelper.Instance.TrackEvent("Level 1", "Rip DVD to DVD", "General", "Global Output Settings screen");
                            GAnalyticsHelper.Instance.TrackEvent("Level 2", "Rip DVD to hard drive structure", "Rip DVD to DVD", "Global Output Settings screen");
                        }
                        else if (tt == TargetType.ISO)
                        {
                            GAnalyticsHelper.Instance.TrackEvent("Level 1", "Rip DVD to DVD", "General", "Global Output Settings screen");
                            GAnalyticsHelper.Instance.TrackEvent("Level 2", "Rip DVD to disc image", "Rip DVD to DVD", "Global Output Settings screen");
                        }

                    }
                }
                catch
                {
                    // In case the logging can't be run
                }
            }
            // True keeps the polling loop running; it is cleared when the job stops, fails or
            // finishes, or when the start is refused.
            result = true;
            bool doExit = false;

            try
            {
                // Checking _isStopped and starting under the same lock as Stop means either Stop
                // runs first and the transcoder is never started, or the start happens first and
                // Stop's cancel reaches a running transcoder.
                lock (_transcoderCreatedSyncObject)
                {
                    if (_isStopped)
                    {
                        TaskState = TaskState.Aborted;
                        result = false;
                    }
                    else
                        _transcoder.StartTranscoder();
                }
            }
            catch (Exception)
            {
                // A start failure reads the error from the progress object taken before the start
                // and skips the polling loop.
                ErrorMessage = GetTranscoderError(progress);
                TaskState = TaskState.Failed;
                result = false;
            }

            // Compared against on each poll so CanPause change notifications are raised only when
            // the value actually changes.
            bool lastCanPause = _canPause; //get default possibility of pausing
            Locator.Instance.SimpleLogger.WriteLine("  Transcoding started for job: " + EncodingJobsLog.GetJobBriefInfo(_jobViewModel.Job), true);
            DateTime timeStart = DateTime.Now;
            bool isCPUUpdated = false;
            while (result)
            {
                // Fixed 500 ms poll interval; progress, pause ability and state changes are seen
                // at most this often.
                Thread.Sleep(500);
                _canPause = _transcoder.CanPauseTranscoder();
                if (_canPause != lastCanPause)
                {
                    lastCanPause = _canPause;
                    ReportPropertyChanged("CanPause");
                }

                double progressValue = progress.GetProgress();
                NMT_PROGRESS_JOBSTATE progressState = progress.GetJobState();
                // States not listed here leave result true, so the loop keeps polling.
                switch (progressState)
                {
                    // CPU performance values are applied once, on the first poll that is running
                    // with progress above 0.
                    case NMT_PROGRESS_JOBSTATE.NMT_PROGS_Running:
                        //CPU option must be applied after Encoding is running
                        if (!isCPUUpdated && progressValue > 0)
                        {
                            RecodeOptionsPerformance.ApplyCPUPerformanceValues();
                            isCPUUpdated = true;
                        }
                        TaskProgress = progressValue;
                        break;
                    // Aborts end without an error message; _addedFiles[0] is used as the cleanup
                    // path, and if the list is empty the indexer throws, which StartTranscoding's
                    // catch reports as Failed.
                    case NMT_PROGRESS_JOBSTATE.NMT_PROGS_UserAbort:
                        Locator.Instance.SimpleLogger.WriteLine(String.Format("    Transcoding aborted at {0}%", progressValue), true);
                        ReportChildItemsProgress(progress);
                        this._jobViewModel.Job.CleanUpTargetPath = _addedFiles[0];
                        TaskState = TaskState.Aborted;
                        result = false;
                        break;
                    // The transcoder is cancelled before the error is read; a failure caused by
                    // Stop (_isStopped set) is reported as Aborted and shows no dialog.
                    case NMT_PROGRESS_JOBSTATE.NMT_PROGS_Failure:
                        _transcoder.CancelTranscoder();
                        Locator.Instance.SimpleLogger.WriteLine(String.Format("    Transcoding failed in {0} at {1}%", DateTime.Now.Subtract(timeStart).ToString(), progressValue), true);
                        ReportChildItemsProgress(progress);
                        String message = GetTranscoderError(progress);
                        TaskState taskState = _isStopped ? TaskState.Aborted : TaskState.Failed;
                        if (session != null && taskState == TaskState.Failed)
                        {
                            DisplayMessagesResult dialogResult = session.DisplayMessages("");
                            // A restart returns before the cleanup path and error message are set,
                            // and doExit makes the caller run the transcode again.
                            if (dialogResult == DisplayMessagesResult.DisplayMessagesResult_RestartTask)
                            {
                                doExit = true;
                                result = false;
                                break;
                            }

                            // If the dialog aborts the job, the unsupported-codec message replaces
                            // the transcoder's error text.
                            if (dialogResult == DisplayMessagesResult.DisplayMessagesResult_Abort)
                            {
                                message = Ellemex.Recode.Resources.StringLoader.Load("idsUnsupportedCodec");
                            }
                        }
                        this._jobViewModel.Job.CleanUpTargetPath = _addedFiles[0];
                        ErrorMessage = message;
                        TaskState = taskState;
                        result = false;
                        break;
                    // ProducedFiles is a copy of _addedFiles taken here, so it includes any
                    // renames made by OnTargetFileError during the run.
                    case NMT_PROGRESS_JOBSTATE.NMT_PROGS_Completed:
                        Locator.Instance.SimpleLogger.WriteLine("    Transcoding finished in " + DateTime.Now.Subtract(timeStart).ToString(), true);
                        this._jobViewModel.Job.ProducedFiles = this._addedFiles.ToArray();
                        // Metadata read from the source file is written only into the first output
                        // file.
                        if (_jobViewModel.IsAudioOnlyProfile && _jobViewModel.MediaSource is PttFileMediaSource)
                        {
                            MetadataHelper.StoreFileMetaData(_addedFiles[0], (_jobViewModel.MediaSource as PttFileMediaSource).RetrievedMetaData);
                        }

                        //dialog should be shown after jobs finish
                        if (session != null && !_isStopped)
                        {
                            session.DisplayMessages("");
                        }
                        // A Stop that arrives after completion still marks the task Aborted.
                        this.TaskState = _isStopped ? TaskState.Aborted : TaskState.Done;
                        result = false;
                        break;
                }
            }

            //9 Release transcoder progress COM server
            if (progress != null)
                Marshal.ReleaseComObject(progress);
            // False for every end except a restart requested from the failure dialog.
            return doExit;
        }


        /// <summary>
        /// Logs each child item's progress percentage after an abort or failure; a single child is
        /// skipped, and any COM error is swallowed because this is logging only.
        /// </summary>
        static void ReportChildItemsProgress(INMTranscoderProgress progress)
        {
            try
            {
                int count = progress.GetChildProgressCount();
                if (count == 1)
                    return;
                for (int pttIndex = 0; pttIndex < count; pttIndex++)
                {
                    INMTranscoderProgress childProgress = progress.GetChildProgress(pttIndex);
                    if (childProgress != null)
                    {
                        Locator.Instance.SimpleLogger.WriteLine(String.Format("      Item{0} = {1}%", pttIndex, childProgress.GetProgress()), true);
                        Marshal.ReleaseComObject(childProgress);
                    }

                }
            }
            catch
            {
            }
        }



        #region INMTCallbackTargetFileError Members

        /// <summary>
        /// Called by the transcoder when it cannot write a target file. The default answer is
        /// abort; only a target that already exists, and for which a unique path is found, is
        /// redirected with NMT_TA_ChangePath to the new path.
        /// </summary>
        public void OnTargetFileError(NMT_ErrorCode eErrorCode, string bstrSourceFile, string bstrCurrTargetFile, out NMT_TranscoderAction peAction, out string pbstrNewTargetFile)
        {
            pbstrNewTargetFile = String.Empty;
            peAction = NMT_TranscoderAction.NMT_TA_Abort;

            //If an unique path can be found:
            if (eErrorCode == NMT_ErrorCode.NMT_Error_TranscoderTargetPathAlreadyExists &&
                DefaultPaths.GetUniqueFilePath(bstrCurrTargetFile, out pbstrNewTargetFile, 200))
            {
                // Replaces the entry in place so its index, and with it cleanup and ProducedFiles,
                // follow the renamed file; an unlisted path is still redirected, but the list is
                // left unchanged.
                int fileId = _addedFiles.IndexOf(bstrCurrTargetFile);
                if (fileId >= 0)
                    _addedFiles[fileId] = pbstrNewTargetFile;

                //Proceed with transcoding:
                peAction = NMT_TranscoderAction.NMT_TA_ChangePath;
            }
        }
        #endregion

        #region RecodeTask overrides
        /// <summary>
        /// Starts the worker and blocks the caller until StartTranscoding pulses, after paths are
        /// prepared or when it ends early.
        /// </summary>
        public override void Start()
        {
            lock (_transcoderCreatedSyncObject)
            {
                // Starting the thread while holding the lock means the worker cannot reach its
                // Pulse before Wait below releases the lock, so the pulse cannot be lost.
                _workerThread.Start();
                Monitor.Wait(_transcoderCreatedSyncObject);
            }
        }

        /// <summary>
        /// Sets the stop flag and cancels under the sync lock so it cannot interleave with the
        /// start in StartAndWaitTranscoder; the poll loop then reports the result as Aborted.
        /// </summary>
        public override void Stop()
        {
            lock (_transcoderCreatedSyncObject)
            {
                _isStopped = true;
                if (_transcoder != null)
                    _transcoder.CancelTranscoder();
            }
        }

        /// <summary>
        /// Marks the task Paused only if the transcoder reports that it can pause at this moment;
        /// otherwise the call does nothing.
        /// </summary>
        public override void Pause()
        {
            if (_transcoder != null && _transcoder.CanPauseTranscoder())
            {
                _transcoder.PauseTranscoder();
                this.TaskState = Ellemex.Recode.Helper.JobProcessing.TaskState.Paused;
            }
        }

        /// <summary>
        /// Returns the value cached by the poll loop, so it can be up to one 500 ms poll out of
        /// date.
        /// </summary>
        public override bool CanPause
        {
            get { return _canPause; }
        }

        /// <summary>
        /// Sets Running whenever a transcoder exists, without checking that the task was paused.
        /// </summary>
        public override void Resume()
        {
            if (_transcoder != null)
            {
                _transcoder.ResumeTranscoder();
                this.TaskState = Ellemex.Recode.Helper.JobProcessing.TaskState.Running;
            }
        }
        #endregion
    }
}
