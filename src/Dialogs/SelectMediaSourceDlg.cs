/*
 * Asks the user which kind of media to import when a selection holds more than one. It offers one
 * task per type whose flag is set in the given mask, and the chosen task's MediaSourceType is the
 * dialog's result.
 */
using System.Diagnostics.CodeAnalysis;
using Ellemex.Platform.UXLibrary.Controls.Dialogs;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Resources;

namespace Ellemex.Recode.Dialogs
{
    internal class SelectMediaSourceDlg : CustomTaskListDlg<MediaSourceType>
    {
        public SelectMediaSourceDlg(MediaSourceType mediaSourceTypes)
            : base (MediaSourceType.None) // The default result is MediaSourceType.None.
        {
            // Header text and caption are set before any tasks are added.
            txtHeader.Text = StringLoader.Load("idsDlgMessageMixedContent");
            Title = StringLoader.Load("idsDlgCaptionMixedContent");

            // Each check is a bit test, so a mask holding none of these flags produces a dialog
            // with no tasks.
            if ((mediaSourceTypes & MediaSourceType.Video) != 0)
            {
                AddTaskLocalized("idsCaptionImportVideo", "idsDescImportVideo", MediaSourceType.Video, "/RecodeCore;component/Resources/Icons/icon_Audio_Video_48x48.png");
            }
            if ((mediaSourceTypes & MediaSourceType.Audio) != 0)
            {
                AddTaskLocalized("idsCaptionImportAudio", "idsDescImportAudio", MediaSourceType.Audio, "/RecodeCore;component/Resources/Icons/icon_audio.ico");
            }
            // BluRay and InstantBluRay share one task whose result carries both flags, so callers
            // must test flags rather than compare for equality.
            if ((mediaSourceTypes & MediaSourceType.BluRay) != 0 || (mediaSourceTypes & MediaSourceType.InstantBluRay) != 0)
            {
                AddTaskLocalized("idsCaptionImportBD", "idsDescImportBD", MediaSourceType.BluRay | MediaSourceType.InstantBluRay, "/RecodeCore;component/Resources/Icons/icon_bd_video.ico");
            }
            if ((mediaSourceTypes & MediaSourceType.DVD) != 0)
            {
                AddTaskLocalized("idsCaptionImportDVD", "idsDescImportDVD", MediaSourceType.DVD, "/RecodeCore;component/Resources/Icons/icon_dvd_video.ico");
            }
        }
    }
}
