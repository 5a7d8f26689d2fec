// Splits the M2TS files a job produced into parts of the profile's split size (OutputSplitSizeID, in MB):
// "name_1.m2ts", "name_2.m2ts", ... Cuts fall on whole 192-byte transport packets, so every part plays on
// its own. The parts replace the file in the job's produced files; a stopped split leaves the file as it was.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ellemex.Recode.Resources;
using Ellemex.Recode.ViewModels;

namespace Ellemex.Recode.Helper.JobProcessing
{
    /// <summary>
    /// Start does all the work on the calling thread. A Stop from another thread is seen at the
    /// next read through the volatile flag.
    /// </summary>
    public class FileSplittingTask : RecodeTask
    {
        /// <summary>32 M2TS packets of 192 bytes: parts are a multiple of this.</summary>
        private const int AlignedUnit = 32 * 192;
        private const int BufferSize = 1024 * 1024;

        private readonly MediaContentJobVM _jobViewModel;
        private volatile bool _isStopped;

        public FileSplittingTask(double progressRange, MediaContentJobVM jobViewModel)
            : base(progressRange)
        {
            _jobViewModel = jobViewModel;
        }

        public override void Start()
        {
            TaskState = TaskState.Running;
            TaskProgress = 0;
            // Without produced files nothing is split, and ProducedFiles ends as an empty array.
            var producedFiles = _jobViewModel.Job.ProducedFiles ?? new string[0];
            // The cast to long comes before the multiplication, and dividing then multiplying by
            // AlignedUnit rounds down to whole units. For example, 1 MB gives 1,048,576 / 6,144 =
            // 170 units, which is 1,044,480 bytes.
            long partSize = (long)_jobViewModel.CurrentBaseProfileInfo.OutputSplitSizeID.NumValue * 1024 * 1024 / AlignedUnit * AlignedUnit;
            // A split size of 0 ends the task as Done without touching any file.
            if (partSize <= 0)
            {
                TaskState = TaskState.Done;
                return;
            }

            // Only existing files strictly larger than one part are split; a file of exactly
            // partSize is kept as it is.
            var toSplit = producedFiles.Where(f => File.Exists(f) && new FileInfo(f).Length > partSize).ToList();
            // Progress is measured over all files to split together. When none qualifies, the copy
            // loop never runs, so there is no division by zero.
            long total = toSplit.Sum(f => new FileInfo(f).Length);
            long done = 0;
            var result = new List<string>();
            try
            {
                // Walking producedFiles keeps their order, with the parts taking the place of
                // their file.
                foreach (string file in producedFiles)
                {
                    if (!toSplit.Contains(file))
                    {
                        result.Add(file);
                        continue;
                    }

                    var parts = Split(file, partSize, total, ref done);
                    if (parts == null)
                    {
                        TaskState = TaskState.Aborted;
                        return;
                    }
                    // The original is deleted only after all its parts are written.
                    File.Delete(file);
                    result.AddRange(parts);
                }
            }
            catch (Exception ex)
            {
                // A failed write or delete fails the task, and ProducedFiles is left unchanged.
                ErrorMessage = StringLoader.Load("idsNMT_Error_General") + '\n' + ex.Message;
                TaskState = TaskState.Failed;
                return;
            }

            _jobViewModel.Job.ProducedFiles = result.ToArray();
            TaskProgress = 1.0;
            TaskState = TaskState.Done;
        }

        public override void Stop()
        {
            _isStopped = true;
        }

        /// <summary>
        /// Writes the parts of one file; returns their paths, or null (and no parts) when stopped.
        /// </summary>
        private List<string> Split(string file, long partSize, long total, ref long done)
        {
            var parts = new List<string>();
            string directory = Path.GetDirectoryName(file) ?? string.Empty;
            string name = Path.GetFileNameWithoutExtension(file);
            string extension = Path.GetExtension(file);
            var buffer = new byte[BufferSize];
            try
            {
                using (var input = new FileStream(file, FileMode.Open, FileAccess.Read))
                {
                    // Each pass writes one part, and the last takes the remainder. For example,
                    // with parts of 1,044,480 bytes, a 2,500,000-byte file gives two full parts
                    // and one of 411,040.
                    while (input.Position < input.Length)
                    {
                        string partPath;
                        // Parts are numbered from 1 by the count written so far; if no free path
                        // is found, the split fails with an IOException.
                        if (!DefaultPaths.GetUniqueFilePath(Path.Combine(directory, string.Format("{0}_{1}{2}", name, parts.Count + 1, extension)), out partPath, 200))
                        {
                            throw new IOException(file);
                        }
                        // Listed before the file is created, so the cleanup also removes a part
                        // that was only partly written.
                        parts.Add(partPath);
                        using (var output = new FileStream(partPath, FileMode.CreateNew, FileAccess.Write))
                        {
                            long left = partSize;
                            int read;
                            // The int cast is safe because the Min is never larger than
                            // BufferSize.
                            while (left > 0 && (read = input.Read(buffer, 0, (int)Math.Min(buffer.Length, left))) > 0)
                            {
                                // Checked after every read, before the data is written.
                                if (_isStopped)
                                {
                                    throw new OperationCanceledException();
                                }
                                output.Write(buffer, 0, read);
                                left -= read;
                                done += read;
                                // done keeps counting across files, so progress covers the whole
                                // split.
                                TaskProgress = (double)done / total;
                            }
                        }
                    }
                }
                return parts;
            }
            catch (Exception ex)
            {
                // On any failure or stop, this file's parts are removed and the original stays the
                // only copy.
                foreach (string part in parts)
                {
                    File.Delete(part);
                }
                if (ex is OperationCanceledException)
                {
                    // Null tells Start that the split was stopped; other exceptions go on to
                    // Start's handler.
                    return null;
                }
                throw;
            }
        }
    }
}
