/*
 * Checks that a job's source file or folder still exists before the job runs. When it is missing,
 * a dialog on the job's dispatcher lets the user browse for a replacement. A replacement that
 * exists is written back to the job and the task ends Done; otherwise it ends Failed with an error
 * message.
 */
using System.IO;
using System.Linq;

using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Dialogs;
using Ellemex.Recode.ViewModels;

namespace Ellemex.Recode.Helper.JobProcessing
{
    public class CheckSourcePresenceTask : RecodeTask
    {
        MediaContentJobVM _jobItem;
        bool _isFolder;
        /// <summary>
        /// Passes 0 as the base progress range; isFolder decides whether paths are tested as
        /// directories or as files.
        /// </summary>
        public CheckSourcePresenceTask(MediaContentJobVM jobItem, bool isFolder):base(0)
        {
            _jobItem = jobItem;
            _isFolder = isFolder;
        }

        bool SourceExists(string path)
        {
            return (_isFolder) ? Directory.Exists(path) : File.Exists(path);
        }
        /// <summary>
        /// Starts task execution.
        /// </summary>
        public override void Start()
        {
            TaskState = TaskState.Running;
            if (!SourceExists(_jobItem.Job.MediaSourcePath))
            {
                DispatcherHelper.InvokeAccessAction(_jobItem.Dispatcher, () =>
                {
                    SourceNotFoundDlg dlg = new SourceNotFoundDlg(_jobItem.Job);
                    dlg.ShowDialog();
                    // Only the Browse result offers a new location; any other result leaves the
                    // state at Running, so the check after the dispatcher call fails the task.
                    if (dlg.Result == InteractionResult.Browse)
                    {
                        string path = string.Empty;
                        if (_isFolder)
                        {
                            path = RecodePickerDialog.SelectFolder(_jobItem.Job.MediaSourcePath);
                        }
                        else
                        {
                            ImportFilesDialog fDlg = new ImportFilesDialog();
                            fDlg.SourceFileName = _jobItem.Job.MediaSourcePath;
                            fDlg.IsMultiselect = false;
                            fDlg.Filter = ImportFilesDialog.FileFilter.Any;
                            // The file picker opens in the missing file's folder and allows one
                            // file; the first selected file is taken.
                            fDlg.InitialDirectory = Path.GetDirectoryName(_jobItem.Job.MediaSourcePath);
                            if (fDlg.Show())
                            {
                                path = fDlg.Files.FirstOrDefault();
                            }
                        }
                        if (!string.IsNullOrEmpty(path) && SourceExists(path))
                        {
                            _jobItem.Job.MediaSourcePath = path;
                            // The view model's media source was built for the old path, so it is
                            // cleared along with the path change.
                            _jobItem.MediaSource = null;
                            TaskState = TaskState.Done;
                        }

                    }
                });
                // TaskState is read after the dispatcher call returns; only the Done set inside
                // the action avoids failure.
                if (this.TaskState != TaskState.Done)
                {
                    ErrorMessage = Resources.StringLoader.Load("idsSourceNotFoundDlgTitle") + ".";
                    TaskState = TaskState.Failed;
                    return;
                }
            }
            this.TaskState = TaskState.Done;
        }

        /// <summary>
        /// Stops task execution.
        /// </summary>
        public override void Stop()
        {

        }

    }
}
