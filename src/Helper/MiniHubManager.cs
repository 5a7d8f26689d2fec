/*
 * Opens the external MiniHub media picker owned by the main window and feeds the files the user
 * picks into the active import flow. RunMiniHub refuses to open while the library backup wizard
 * runs or its window exists, and when the picker is not installed. Picker events are queued onto
 * the WPF dispatcher rather than handled inline. On close, the handlers are detached and
 * RunMiniHubRC re-queries CanExecute. Files are checked on disk before import, and all missing
 * ones are listed in a single message.
 */
using System;
using System.IO;
using System.Linq;
using MiniHub;
using System.Windows;
using System.Windows.Forms;
using System.Diagnostics;
using System.Windows.Interop;
using System.Collections.Generic;
using Ellemex.Recode.Utilities;
using Ellemex.Recode.Resources;
using Ellemex.Recode.ViewModels;
using Ellemex.Recode.CommonContracts;
using System.Windows.Threading;

namespace Ellemex.Recode.Helper
{
    internal class MiniHubManager
    {
        private MiniHubStub _miniHubStub = new MiniHubStub();
        private const string AppTitleBackupRestore = "Ellemex MediaHome – Library Copy & Paste Wizard";
        private const string AppMediaBrowser = "Ellemex MediaBrowser";
        private const string BRWizardProgressName = "BRWizard";
        /// <summary>
        /// Assigned from outside. MiniHubClosed raises CanExecuteChanged on it, so a command bound
        /// to the picker is re-evaluated once the picker closes.
        /// </summary>
        public RelayCommand RunMiniHubRC { get; set; }

        private bool CheckCanOpenMiniHub()
        {
            
            //if BRWizard process existed, show warning dialog
            var nameArray = Process.GetProcessesByName(BRWizardProgressName);
            bool isProgressExisted = nameArray.Any();

            if (isProgressExisted)
            {
                // Both application name placeholders in the resource text are filled in before the
                // warning is shown.
                RecodeMessageBox.ShowWarningDialog(StringLoader.Load("idsLibraryIsBackup").Replace(
                "[APPLICATION_NAME_0]", AppTitleBackupRestore).Replace("[APPLICATION_NAME_1]", AppMediaBrowser), "Ellemex Recode", null);
                return false;
            }

            var handle = NativeMethods.FindWindowByCaption(IntPtr.Zero, AppTitleBackupRestore);

            if (handle != IntPtr.Zero)
            {
                RecodeMessageBox.ShowWarningDialog(StringLoader.Load("idsLibraryIsBackup").Replace(
                    "[APPLICATION_NAME_0]", AppTitleBackupRestore).Replace("[APPLICATION_NAME_1]", AppMediaBrowser), "Ellemex Recode", null);
                return false;
            }

            return true;
        }

        public void RunMiniHub()
        {
            if (!CheckCanOpenMiniHub())
            {
                return;
            }
            string miniHubPath = Utils.GetEllemexMiniHubFullPath();

            if (!System.IO.File.Exists(miniHubPath))
            {
                RecodeMessageBox.Show(string.Format(StringLoader.Load("idsMiniHubIsNotInstalled"), AppMediaBrowser), AppMediaBrowser, null);
                return;
            }
            
            try
            {
                _miniHubStub.Folder = miniHubPath;
                // The main window's native handle becomes the picker's owner.
                _miniHubStub.Owner = (new WindowInteropHelper(App.Current.MainWindow)).Handle;
                // All three categories are offered, with Video preselected.
                _miniHubStub.Categories = MediaCategories.Picture | MediaCategories.Audio | MediaCategories.Video;
                _miniHubStub.Selected = MediaCategories.Video;
                _miniHubStub.ApplicationName = "Ellemex Recode";
                _miniHubStub.ApplicationToken = "EllemexRecodeToken";
                // Handlers are added on every run and removed in OnMiniHubClosed, so repeated
                // opens do not stack handlers.
                _miniHubStub.Closed += OnMiniHubClosed;
                _miniHubStub.FilesAdded += OnFilesFromMiniHubAdded;
                _miniHubStub.KeysAdded += OnKeysFromMiniHubAdded;
                try
                {
                    _miniHubStub.OpenMiniHub();
                }
                catch (Exception)
                {
                    _miniHubStub.Closed -= OnMiniHubClosed;
                    _miniHubStub.FilesAdded -= OnFilesFromMiniHubAdded;
                    _miniHubStub.KeysAdded -= OnKeysFromMiniHubAdded;
                    throw;
                }
                
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }

        private void OnMiniHubClosed(object sender, EventArgs e)
        {
            _miniHubStub.Closed -= OnMiniHubClosed;
            _miniHubStub.FilesAdded -= OnFilesFromMiniHubAdded;
            _miniHubStub.KeysAdded -= OnKeysFromMiniHubAdded;
            // The command refresh is queued on the application dispatcher rather than run in the
            // event handler.
            App.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => { MiniHubClosed(); }));
        }

        private void OnFilesFromMiniHubAdded(object sender, EventArgs e)
        {
            var addFileArgs = e as FilesAddedEventArgs;
            if (null != addFileArgs)
            {
                // Only FilesAddedEventArgs carry names; other argument types are ignored.
                App.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => { AddFilesToList(addFileArgs.FileNames);}));
            }
        }

        private void AddFilesToList(IList<string> theFileList)
        {
            // Sized to the input count, so valid paths fill it from the front and the remaining
            // slots stay null. Example: [a, missing, c] gives [a, c, null] with validFileCount 2.
            var fileArray = new string[theFileList.Count];
            var sInvalidFiles = string.Empty;
            var validFileCount = 0;

            foreach (var filePath in theFileList)
            {
                if (filePath == null)
                {
                    continue;
                }

                // validate if file really exist.
                if (!File.Exists(filePath))
                {
                    // Each missing path goes on its own line of one combined error text.
                    sInvalidFiles += "\n" + filePath;
                    continue;
                }

                if (validFileCount < theFileList.Count)
                {
                    fileArray[validFileCount++] = filePath;
                }
            }

            // show not imported files error
            if (!string.IsNullOrEmpty(sInvalidFiles))
                Ellemex.Framework.UXLibrary.MessageBox.Show(string.Format(StringLoader.Load("idsDlgFileImportFailedContent"),
                                              sInvalidFiles),
                                              StringLoader.Load("idsDlgCaptionFilesNotImported"));

            // return if no file had been appended to the list.
            if (validFileCount == 0)
                return;

            // reset the new file list
            var importedFiles = new string[validFileCount];
            // Copies the non-empty slots into an array of exactly validFileCount entries; for the
            // example above, importedFiles is [a, c].
            validFileCount = 0;
            foreach (string t in fileArray)
            {
                if (!string.IsNullOrEmpty(t))
                {
                    importedFiles[validFileCount++] = t;
                }
            }

            // The files go to whichever view is active. HomeVM imports them as media files added
            // to its list, a JobListVMBase starts its own import, and any other view model gets
            // nothing.
            var vm = Locator.Instance.MasterVM.CurrentViewModel;
            if (vm is HomeVM)
            {
                Locator.Instance.HomeVM.ImportMedia(MediaSourceType.MediaFile, importedFiles, AddingStrategy.Add, false);
            }
            else if (vm is JobListVMBase)
            {
                (vm as JobListVMBase).StartImport(importedFiles);
            }
        }

        private void OnKeysFromMiniHubAdded(object sender, EventArgs e)
        {
            var addKeysEventArgs = e as KeysAddedEventArgs;
            if (null != addKeysEventArgs)
            {
                App.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => { AddKeysToList(addKeysEventArgs.Keys); }));
            }
        }

        private void AddKeysToList(IList<long> theKeyList)
        {
        }

        private void MiniHubClosed()
        {
            try
            {
                if (RunMiniHubRC != null)
                {
                    // Any exception from the re-query is caught and ignored.
                    RunMiniHubRC.RaiseCanExecuteChanged();
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
