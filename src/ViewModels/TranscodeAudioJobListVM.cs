/*
 * Job list for audio file transcoding. Imports use the audio transcoding job limitation and the
 * Audio source type, and the add-files command, always enabled, starts an audio import in add
 * mode.
 */
using System.Windows.Input;

using Ellemex.License;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Encoding;
using Ellemex.Recode.Helper;
using Ellemex.Recode.Helper.Logs;
using Ellemex.Recode.JobManager;
using Ellemex.Recode.Resources;

namespace Ellemex.Recode.ViewModels
{
  public sealed class TranscodeAudioJobListVM : TranscodeFileJobListVM
  {
    public TranscodeAudioJobListVM() : base(RecodeJobType.AudioFileTranscodingJob, MediaSourceType.Audio, "MainViewMode.AudioTranscodingJobs")
    {
      Title = StringLoader.Load("idsCreateAudioJobTitle");
    }

    public override void StartImport(string[] paths, int insertIndex)
    {
      ImportMedia(paths, CreateAudioTranscodingJobLimitationId, MediaSourceType.Audio, insertIndex);
    }

    public override ICommand AddFilesCommand
    {
      get
      {
        // The command is created on first read and reused afterwards.
        if (_addFilesCommand == null)
        {
          _addFilesCommand = new RelayCommand(a =>
          {
            ImportHelper.ImportAudio(AddingStrategy.Add);
          },
          a => { return true; });
        }

        return _addFilesCommand;
      }
    }

    private RelayCommand _addFilesCommand;
  }
}
