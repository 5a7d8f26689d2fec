/*
 * Creates a directory at FolderName, appending "(1)", "(2)" and so on to the last path segment
 * until it finds a name that does not yet exist. On success FolderName is replaced by the path
 * actually created and the task is Done. A creation exception, or running past 10000 numbered
 * attempts, marks the task Failed with an error message.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using Ellemex.Recode.Encoding;
using Ellemex.Recode.JobManager;
using Ellemex.Recode.Resources;
using Ellemex.Recode.UtilityClasses;
using Ellemex.Recode.ViewModels;
using Ellemex.Archan.UXToolkit.Core;
using Ellemex.Recode.Transcoding;
using BurnAPILib;

namespace Ellemex.Recode.Helper.JobProcessing
{
    internal class CreateFolderTask : RecodeTask
    {
        /// <summary>
        /// Holds the requested path until Start succeeds, and after that the created path, which
        /// may carry a numeric suffix.
        /// </summary>
        public string FolderName { get; private set; }

        public CreateFolderTask(string folderName)
            : base(0)
        {
            this.FolderName = folderName;
        }

        public override void Start()
        {
            int counter = 0;
            string newFolderName = null;
            String fileName = Path.GetFileName(FolderName);
            String directoryName = Path.GetDirectoryName(FolderName);

            do
            {
                // Example: if C:\Out\Videos exists, counter 0 tries Videos and counter 1 tries
                // Videos(1); if that name is free, it is created.
                newFolderName = fileName;
                if (counter > 0)
                {
                    newFolderName = newFolderName + "(" + counter.ToString() + ")";
                }
                String fullName = Path.Combine(directoryName, newFolderName);
                if (!Directory.Exists(fullName))
                {
                    try
                    {
                        Directory.CreateDirectory(fullName);
                        this.FolderName = fullName;
                        this.TaskState = TaskState.Done;
                    }
                    catch (Exception ex)
                    {
                        this.ErrorMessage = ex.Message;
                        this.TaskState = TaskState.Failed;
                    }
                    // Any attempt at a free name ends the loop, whether creation worked or threw.
                    break;
                }
                counter++;

                if (counter > 10000)
                {
                    break;
                }
            }

            while (true);
            // Reached only when counters 0 through 10000 all named existing folders, which leaves
            // counter at 10001.
            if (counter > 10000)
            {
                this.ErrorMessage = StringLoader.Load("idsCreateDirectoryErrorTooMany");
                this.TaskState = TaskState.Failed;

            }
        }

        public override void Stop()
        {

        }
    }
}
