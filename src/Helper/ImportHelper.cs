/*
 * Shows the import file dialog for video or audio and remembers the folder the files were last
 * picked from. It then passes the chosen files to the home view model for import. Both methods
 * follow the same steps. First they make sure the stored last folder exists, falling back to the
 * user's known media folder. Then they show the dialog, record each chosen path with the analytics
 * list manager, store the folder of the first file, and import with the caller's adding strategy.
 */
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Dialogs;
using Ellemex.Recode.Helper.GoogleAnalytics;
using Ellemex.Recode.Resources;
using Ellemex.Recode.Utilities;
using System;
using System.Linq;
using System.IO;

namespace Ellemex.Recode.Helper
{
    internal static class ImportHelper
    {
        public static void ImportVideo(AddingStrategy strategy)
        {
            // A stored folder that is missing or was never set is replaced before the dialog
            // opens. The known-folder lookup is tried first; the Environment fallback also creates
            // the folder if needed.
            if (!Directory.Exists(Locator.Options.Transcoding.LastImportFolder))
            {
                string videos;
                if (KnownFolderWrapper.GetKnownFolder(NativeMethods.KnownFolder.Videos, out videos))
                {
                    Locator.Options.Transcoding.LastImportFolder = videos;
                }
                else
                {
                    Locator.Options.Transcoding.LastImportFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos, Environment.SpecialFolderOption.Create);
                }
            }

            // Both "any file" and video filters are offered, with the video filter preselected.
            var dialog = new ImportFilesDialog()
            {
                Filter = ImportFilesDialog.FileFilter.Any | ImportFilesDialog.FileFilter.VideoFiles,
                FilterIndex = ImportFilesDialog.FileFilter.VideoFiles,
                InitialDirectory = Locator.Options.Transcoding.LastImportFolder,
            };


            if (dialog.Show())
            {
                foreach (var filePath in dialog.Files)
                {
                    GAnalyticsStateManager.Instance.ListManagerForLocalFile.AddFilePath(filePath);
                }
                // The next dialog opens in the folder of the first selected file, while the import
                // itself gets every selected path.
                Locator.Options.Transcoding.LastImportFolder = Path.GetDirectoryName(dialog.Files.FirstOrDefault());
                Locator.Instance.HomeVM.ImportMedia(MediaSourceType.FromFile, dialog.Files.ToArray(), strategy);
            }
        }

        public static void ImportAudio(AddingStrategy strategy)
        {   
            // Same fallback as for video, using the Music folder instead.
            if (!Directory.Exists(Locator.Options.Audio.LastImportFolder))
            {
                string music;
                if (KnownFolderWrapper.GetKnownFolder(NativeMethods.KnownFolder.Music, out music))
                {
                    Locator.Options.Audio.LastImportFolder = music;
                }
                else
                {
                    Locator.Options.Audio.LastImportFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic, Environment.SpecialFolderOption.Create);
                }
            }

            var dialog = new ImportFilesDialog()
            {
                Filter = ImportFilesDialog.FileFilter.Any | ImportFilesDialog.FileFilter.AudioFiles,
                FilterIndex = ImportFilesDialog.FileFilter.AudioFiles,
                InitialDirectory = Locator.Options.Audio.LastImportFolder
            };

            if (dialog.Show())
            {
                foreach (var filePath in dialog.Files)
                {
                    GAnalyticsStateManager.Instance.ListManagerForAudioFile.AddFilePath(filePath);
                }
                Locator.Options.Audio.LastImportFolder = Path.GetDirectoryName(dialog.Files.FirstOrDefault());
                // Audio imports pass MediaSourceType.Audio where video imports pass FromFile.
                Locator.Instance.HomeVM.ImportMedia(MediaSourceType.Audio, dialog.Files.ToArray(), strategy);
            }
        }
    }
}
