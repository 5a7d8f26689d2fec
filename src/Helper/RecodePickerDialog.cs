/*
 * Lets the user pick a folder and returns its file system path, or an empty string when nothing is
 * chosen or the dialog fails. On Vista or later it creates the shell's file open dialog through
 * COM in folder-picking mode. The dialog starts at the nearest existing folder of currentPath or,
 * failing that, a default output folder. The code releases each COM object and frees the returned
 * name buffer itself. On older systems it hands the request to Utilities.BrowseForFolder and
 * returns its result.
 */
using Ellemex.Recode.Resources;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows;
using System.Windows.Interop;

namespace Ellemex.Recode.Helper
{
    class RecodePickerDialog
    {
        /// <summary>
        /// folderbrowserdialog from windows forms classes have some security issues,
        /// therefore an own folder picker is used, which also looks like the original folderbrowserdialog
        /// </summary>
        /// <returns></returns>
        public static String SelectFolder(String currentPath)
        {
            // Stays empty unless a folder path is read back from the dialog, so a cancel, a null
            // shell item or a caught exception all return String.Empty.
            var retVal = String.Empty;

            // The main window's native handle is passed as owner to whichever dialog is shown.
            var owner = new WindowInteropHelper(Application.Current.MainWindow).Handle; 

            // we use own implementation of folderPickerDialog for OsVersions lower than Vista 
            if (App.IsOSVistaOrHigher == true)
            {
                // The dialog class is looked up by CLSID and created through COM, then used only
                // through the IFileOpenDialog interface.
                var fileDialogClass = Type.GetTypeFromCLSID(Utilities.NativeMethods.Guids.FileOpenDialog);
                var fileDialogInstance = (Utilities.NativeMethods.IFileOpenDialog)Activator.CreateInstance(fileDialogClass);
                if (fileDialogInstance != null)
                {
                    // set path:
                    Utilities.NativeMethods.IShellItem defaultFolderShellItem = null;
                    // if we have a file as the current we need to use recursion and go one folder up until the directory exists
                    while (!String.IsNullOrEmpty(currentPath) && !Directory.Exists(currentPath) 
                        && currentPath.Length > 3)
                    {
                        // Climbs one level per pass, so D:\Videos\clip.mkv becomes D:\Videos when
                        // that folder exists. The Length > 3 test stops at a drive root such as
                        // C:\, and a null from GetDirectoryName ends the loop through the empty
                        // check.
                        currentPath = Path.GetDirectoryName(currentPath);
                    }
                    // When no existing folder was found, the user output path is created so the
                    // dialog has a real starting folder; if creating it throws, the user's Videos
                    // folder is used, requested with the Create option.
                    if (String.IsNullOrEmpty(currentPath) || !Directory.Exists(currentPath))
                    {
                        currentPath = DefaultPaths.UserOutputPath();
                        try
                        {
                            Directory.CreateDirectory(currentPath);
                        }
                        catch (Exception)
                        {
                            currentPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyVideos, Environment.SpecialFolderOption.Create);
                        }
                    }
                    try
                    {
                        // Turns the start path into a shell item; if that yields null, no dialog
                        // is shown and the empty result stands.
                        Utilities.NativeMethods.SHCreateItemFromParsingName(currentPath, IntPtr.Zero, Utilities.NativeMethods.Guids.ShellItem, out defaultFolderShellItem);

                        if (defaultFolderShellItem != null)
                        {
                            // set default directory for the file open dialog
                            fileDialogInstance.SetFolder(defaultFolderShellItem);

                            // set the options
                            const uint pickFoldersBit = 0x00000020;
                            const uint pathMustExistBit = 0x00000800;
                            // The two flags are combined into one FOS value so the dialog picks
                            // folders instead of files and accepts only an existing path.
                            fileDialogInstance.SetOptions((Utilities.NativeMethods.FOS)(pathMustExistBit | pickFoldersBit));

                            // set dialog title
                            fileDialogInstance.SetTitle(StringLoader.Load("idsSelectFolderCaption"));

                            // show dialog
                            if ((int)fileDialogInstance.Show(owner) == 0)
                            {
                                // get result
                                Utilities.NativeMethods.IShellItem shellItem = null;
                                // Show returns an HRESULT, and only zero (success) reaches here;
                                // cancelling returns a non-zero value and leaves retVal empty.
                                fileDialogInstance.GetResult(out shellItem);

                                if (shellItem != null)
                                {
                                    IntPtr pointerCharName = IntPtr.Zero; // pointer to string
                                    // FILESYSPATH asks for the plain file system path. The string
                                    // comes back in memory from the COM task allocator, which is
                                    // why it is freed with FreeCoTaskMem right after being copied.
                                    shellItem.GetDisplayName(Utilities.NativeMethods.SIGDN.FILESYSPATH, out pointerCharName);
                                    if (pointerCharName != IntPtr.Zero)
                                    {
                                        retVal = Marshal.PtrToStringUni(pointerCharName); // read wide unsigned string from pointer
                                        Marshal.FreeCoTaskMem(pointerCharName); // delete pointer
                                    }
                                    Marshal.ReleaseComObject(shellItem);
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        // Runs after success, cancel and exception alike, so the start-folder item
                        // and the dialog are released in every case; the result item was already
                        // released where it was read.
                        if (defaultFolderShellItem != null)
                        {
                            Marshal.ReleaseComObject(defaultFolderShellItem);
                        }
                        Marshal.ReleaseComObject(fileDialogInstance);
                    }
                }
            }
            else
            {
                // Below Vista, Utilities.BrowseForFolder chooses the folder with the same
                // localized caption, and its return value is passed through unchanged.
                var browseForFolderClass = new Utilities.BrowseForFolder();
                retVal = browseForFolderClass.SelectFolder(StringLoader.Load("idsSelectFolderCaption"), currentPath, owner);
            }

            return retVal;
        }
    }
}
