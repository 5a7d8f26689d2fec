/*
 * Wraps the Win32 OpenFileDialog so the user can pick media files. The Filter flags decide which
 * of three filter sections go into the dialog: all files, audio and video, always in that order.
 * FilterIndex names the flag whose section starts selected. Show builds the filter string, applies
 * the other options and returns true with Files set only when the user confirms; Files stays null
 * until then.
 */
namespace Ellemex.Recode.Dialogs
{
    using Microsoft.Win32;
    using Ellemex.Recode.Helper;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using Ellemex.Recode.Resources;
    using Ellemex.Framework.UXLibrary.Controls;
    using System.Windows.Controls;


    /// <summary>
    /// Dialog to select and import files.
    /// </summary>
    internal class ImportFilesDialog
    {
        /// <summary>
        /// The values are separate bits so Filter can combine them, for example AudioFiles |
        /// VideoFiles.
        /// </summary>
        [Flags]
        public enum FileFilter
        {
            Any = 1,

            AudioFiles = 2,

            VideoFiles = 4,
        }

        public IEnumerable<string> Files { get; protected set; }                

        public string InitialDirectory { get; set; }

        public FileFilter Filter { get; set; }

        /// <summary>
        /// Holds a single flag naming the section to preselect, not a numeric index.
        /// </summary>
        public FileFilter FilterIndex { get; set; }

        public bool IsMultiselect { get; set; }

        public string SourceFileName { get; set; }

        public ImportFilesDialog()
        {
            Filter = FileFilter.Any;
            FilterIndex = 0;
            IsMultiselect = true;
        }

        public bool Show()
        {
            int        resultIndex  = 1;
            Dictionary<FileFilter, int> filterIndex = new Dictionary<FileFilter, int>();
            int        nextIndex    = 0;
            // This logic assumes that the enum values appear in the file filter in the order they are declared in the enumeration.
            foreach ( FileFilter ff in Enum.GetValues(typeof(FileFilter)) )
            {
                // Enum.GetValues returns the values sorted as 1, 2, 4, so positions count up in
                // declaration order. For example, Filter AudioFiles | VideoFiles gives AudioFiles
                // 1 and VideoFiles 2, and FilterIndex VideoFiles makes resultIndex 2, the 1-based
                // index OpenFileDialog expects.
                if ( (Filter & ff) != 0 )
                {
                    filterIndex[ff] = ++nextIndex;
                }
            }
            filterIndex.TryGetValue(FilterIndex, out resultIndex);

            var openFileDialog       = new OpenFileDialog();
            openFileDialog.DefaultExt = ".*";
            

            string fileFilter        = string.Empty;
            if ( (Filter & FileFilter.Any) != 0 )
            {
                fileFilter           = StringLoader.Load("idsAllFilesFilter");
            }
            if ( (Filter & FileFilter.AudioFiles) != 0 )
            {
                // A bar is added only after an earlier section, so no leading separator appears
                // when Any is off.
                fileFilter = fileFilter 
                           + (string.IsNullOrEmpty(fileFilter) ? ""  : "|")
                           + MakeFilterString("idsAudioFilesFilter", ImportPathScanner.SupportedAudioExtensions);
            }
            if ( (Filter & FileFilter.VideoFiles) != 0 )
            {
                fileFilter = fileFilter 
                           + (string.IsNullOrEmpty(fileFilter) ? ""  : "|")
                           + MakeFilterString("idsVideoFilesFilter", ImportPathScanner.SupportedVideoExtensions);
            }
            // An unset or missing folder leaves the dialog's own default folder.
            if ( (!string.IsNullOrEmpty(InitialDirectory)) 
              && Directory.Exists(InitialDirectory)    )
            {
                openFileDialog.InitialDirectory = InitialDirectory;
            }
            openFileDialog.Filter            = fileFilter;
            openFileDialog.FilterIndex       = resultIndex;
            openFileDialog.CheckPathExists   = true;
            openFileDialog.CheckFileExists   = true;
            openFileDialog.FileName          = SourceFileName;
            openFileDialog.Multiselect       = IsMultiselect;
            if ( openFileDialog.ShowDialog() == true )
            {
                // FileNames holds every picked path, or a single one when multiselect is off.
                this.Files = openFileDialog.FileNames;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Builds one filter section from a localized format string whose two placeholders receive
        /// the display patterns and the match patterns.
        /// </summary>
        static string MakeFilterString(string filterString, IEnumerable<string> extensions)
        {
            string        localizedString = StringLoader.Load(filterString);
            StringBuilder patternDescr    = new StringBuilder();
            StringBuilder patternList     = new StringBuilder();
            foreach (string ext in extensions)
            {
                if ( patternDescr.Length > 0 )
                {
                    patternDescr.Append(" ");
                }            
                // Example: extensions .mp3 and .wav give "*.mp3 *.wav" for display and
                // "*.mp3;*.wav" for matching.
                patternDescr.Append("*");
                patternDescr.Append(ext);
                if ( patternList.Length > 0 )
                {
                    patternList.Append(";");
                }            
                patternList.Append("*");
                patternList.Append(ext);
            }
            return string.Format(localizedString, patternDescr.ToString(), patternList.ToString());
        }
    }
}
