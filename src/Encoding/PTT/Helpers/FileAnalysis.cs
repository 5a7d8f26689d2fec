/*
 * Analyzes a single media file with a COM transcoder and exposes whether its video is interlaced,
 * telecined or top field first, along with its crop rectangle and chapters. Start runs the
 * analysis synchronously, polling every 250 ms and publishing progress through the Progress
 * property. State moves from NotYetStarted to Succeeded or Failed. Abort, called from another
 * thread, sets State to Aborted, which the polling loop checks before each read and answers by
 * canceling the transcoder. The results are filled in only when the job finishes.
 */
using CommonContracts;
using NMTTranscoderLib;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Helper;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace Ellemex.Recode.Encoding.PTT.Helpers
{
    public class FileAnalysis : NotifyPropertyBase, IProgressedOperation
    {
        #region Private members

        private string _path;
        private double _progress;
        /// <summary>
        /// This list is null until an analysis finishes, so Chapters returns null before that.
        /// </summary>
        private List<ChaptersHelper.Chapter> _chapters;

        #endregion

        #region Public properties

        public bool IsInterlaced { get; private set; }

        public bool IsTelecined { get; private set; }

        public bool IsTopFieldFirst { get; private set; }

        public CropRect CropRectangle { get; private set; }

        public ProgressedOperationResult State { get; private set; }

        public double Progress
        {
            get
            {
                return _progress;
            }
            private set
            {
                this.UpdateNotifyableProperty<double>(ref _progress, value, "Progress");
            }
        }

        public IEnumerable<ChaptersHelper.Chapter> Chapters
        {
            get
            {
                return _chapters;
            }
        }
        #endregion

        /// <summary>
        /// Starts the analysis
        /// </summary>
        public void Start()
        {
            // This call blocks until the job finishes, fails or is aborted. Exceptions from the
            // transcoder reach the caller.
            DoAnalysis(_path);
        }

        /// <summary>
        /// Aborts the analysis
        /// </summary>
        public void Abort()
        {
            // This only sets a flag, which DoAnalysis reads on its next poll. If it is called
            // before Start, Start still launches the job and then cancels it on the first loop
            // pass.
            State = ProgressedOperationResult.ProgressedOperationResult_Aborted;
        }

        public FileAnalysis(string filePath)
        {
            _path = filePath;
            _progress = 0.0;
            State = ProgressedOperationResult.ProgressedOperationResult_NotYetStarted;
        }

        private void GetAnalysisResults(NMTTranscoderLib.INMTranscoder transcoder)
        {
            NMTTranscoderLib.INMTranscoderItemConfigurator rootConfigurator = transcoder.GetRootItemConfigurator();
            if (rootConfigurator != null)
            {
                // Only the first child item is read, which holds the one source file added in
                // DoAnalysis.
                string childId = rootConfigurator.GetChildItemId(0);
                NMTTranscoderLib.INMTranscoderItemConfigurator childConfigurator = rootConfigurator.GetChildItemConfigurator(childId);
                if (childConfigurator != null)
                {
                    NMTTranscoderLib.INMTranscoderOptions options = childConfigurator.GetItemOptions();
                    if (options != null)
                    {
                        NMTTranscoderLib.INMTranscoderOptionVideoAnalysisResult optionVideoAnalysisResult = OptionsHelper.GetVideoAnalysisResult(options);
                        if (optionVideoAnalysisResult != null)
                        {
                            IsInterlaced = optionVideoAnalysisResult.IsInterlaced;
                            IsTelecined = optionVideoAnalysisResult.IsTelecined;
                            IsTopFieldFirst = optionVideoAnalysisResult.IsTopFieldFirst;
                            CropRectangle = new CropRect(optionVideoAnalysisResult.CropLeft, optionVideoAnalysisResult.CropTop,
                                                         optionVideoAnalysisResult.CropRight, optionVideoAnalysisResult.CropBottom);
                            Marshal.ReleaseComObject(optionVideoAnalysisResult);
                        }

                        Marshal.ReleaseComObject(options);
                    }
                    Marshal.ReleaseComObject(childConfigurator);
                }
                Marshal.ReleaseComObject(rootConfigurator);
            }

            // Chapters are gathered from the transcoder even when the root configurator was
            // missing.
            _chapters = new List<ChaptersHelper.Chapter>(TranscodeHelper.GetAllChapters(transcoder));
        }

        private void DoAnalysis(string filePath)
        {
            NMTTranscoderLib.INMTranscoderManager transcoderManager = new NMTTranscoderLib.NMTranscoderManagerClass();
            NMTTranscoderLib.INMTranscoder transcoder = null;
            NMTTranscoderLib.INMTranscoderProgress progress = null;

            try
            {
                transcoder = transcoderManager.CreateTranscoder("NMT.TranscoderId.FileAnalysis..{B9FACCA1-63F9-4AAD-9808-193F49CBAC85}");

                TranscodeHelper.AddSourceFile(transcoder, filePath);
                transcoder.StartTranscoder();

                progress = transcoder.GetTranscoderProgress();
                bool loop = true;

                while (loop)
                {
                    // The abort check comes first in each pass. Breaking here leaves State as
                    // Aborted, without reading progress or results.
                    if (State == ProgressedOperationResult.ProgressedOperationResult_Aborted)
                    {
                        transcoder.CancelTranscoder();
                        break;
                    }

                    // update progress
                    Progress = progress.GetProgress();

                    // check for transcoding end
                    switch (progress.GetJobState())
                    {
                        case NMTTranscoderLib.NMT_PROGRESS_JOBSTATE.NMT_PROGRESS_JOBSTATE_FINISHED:
                            GetAnalysisResults(transcoder);
                            State = ProgressedOperationResult.ProgressedOperationResult_Succeeded;
                            loop = false;
                            break;

                        case NMTTranscoderLib.NMT_PROGRESS_JOBSTATE.NMT_PROGRESS_JOBSTATE_FAILED:
                            State = ProgressedOperationResult.ProgressedOperationResult_Failed;
                            loop = false;
                            break;
                    }

                    // The sleep comes at the end of the pass, so the first progress and state
                    // reads happen straight after the job starts.
                    System.Threading.Thread.Sleep(250);
                }
            }
            finally
            {
                // Everything created here is released, including the manager, whether the loop
                // ended normally or an exception is propagating.
                if (progress != null)
                    Marshal.ReleaseComObject(progress);
                if (transcoder != null)
                    Marshal.ReleaseComObject(transcoder);
                Marshal.ReleaseComObject(transcoderManager);
            }
        }

    }
}
