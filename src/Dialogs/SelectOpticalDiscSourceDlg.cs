/*
 * Lets the user pick one disc when ImportPathScanner has found several. It lists each scanned
 * PathEntry whose type shares a flag with the requested source type, and the chosen PathEntry is
 * the result, null by default.
 */
using System.Diagnostics.CodeAnalysis;
using Ellemex.Platform.UXLibrary.Controls.Dialogs;
using Ellemex.Recode.Encoding.PTT.MediaSource;
using Ellemex.Recode.Resources;
using Ellemex.Recode.Helper;
using Ellemex.Recode.CommonContracts;
using System.IO;

namespace Ellemex.Recode.Dialogs
{
    internal class SelectOpticalDiscSourceDlg : CustomTaskListDlg<PathEntry>
    {
        public SelectOpticalDiscSourceDlg(ImportPathScanner pathScanner, MediaSourceType sourceType)
            : base(null)
        {
            txtHeader.Text = StringLoader.Load("idsDlgMessageMultipleDiscs");
            Title = StringLoader.Load("idsDlgCaptionMultipleDiscs");

            foreach (PathEntry sourcePath in pathScanner)
            {
                // The test is on overlapping flags, so a sourceType with several flags accepts
                // entries of any of them.
                if ((sourcePath.Type & sourceType) == MediaSourceType.None)
                    continue;

                // The caption is the last path segment and the description its parent folder, e.g.
                // C:\Media\Disc1 gives "Disc1" and "C:\Media". Only an exact DVD type gets the DVD
                // icon; every other type gets the Blu-ray icon.
                AddTask(
                    Path.GetFileName(sourcePath.Path),
                    Path.GetDirectoryName(sourcePath.Path),
                    sourcePath,
                    sourcePath.Type == MediaSourceType.DVD ? "/RecodeCore;component/Resources/Icons/icon_dvd_video.ico" : "/RecodeCore;component/Resources/Icons/icon_bd_video.ico");
            }
        }
    }
}
