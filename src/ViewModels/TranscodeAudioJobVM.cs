/*
 * Audio file transcoding job that, once media is imported, offers an inline audio profile editor
 * when the source has exactly one audio stream and an encoder default exists. UpdateAudio runs
 * again on state updates, profile changes and target audio refreshes. It rebuilds the editor only
 * when none exists or the profile changed, and shows the bitrate combo only when the editor has
 * bitrate choices.
 */
using System.Linq;

using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Encoding;
using Ellemex.Recode.Helper;
using Ellemex.Recode.JobManager;
using Ellemex.Recode.Resources;

namespace Ellemex.Recode.ViewModels
{
  public sealed class TranscodeAudioJobVM : TranscodeFileJobVM
  {
    public TranscodeAudioJobVM(RecodeJob job) : base(RecodeJobType.AudioFileTranscodingJob, job)
    {
    }

    public AudioProfileEditVM AudioStream
    {
      get { return _audioStream; }
      set
      {
        _audioStream = value;
        ReportPropertyChanged("AudioStream");
      }
    }

    public bool IsAudioBitrateComboVisible
    {
      get
      {
        return _isAudioBitratComboVisible;
      }
      set
      {
        // Notification is raised only on an actual change.
        if (value != _isAudioBitratComboVisible)
        {
          _isAudioBitratComboVisible = value;
          ReportPropertyChanged("IsAudioBitrateComboVisible");
        }
      }
    }

    public override bool IsEditAvailable
    {
      get { return true; }
    }

    protected override void OnCurrentProfileHasChanged()
    {
      base.OnCurrentProfileHasChanged();

      UpdateAudio(true);
    }

    public override void UpdateState()
    {
      base.UpdateState();
      UpdateAudio();
    }

    public override void RefreshTargetAudioAttributes()
    {
      base.RefreshTargetAudioAttributes();
      this.UpdateAudio(true);
      // MediaSource is announced again so bindings re-read the source after its target audio
      // attributes were refreshed.
      this.ReportPropertyChanged("MediaSource");
    }

    private void UpdateAudio(bool profileHasChanged = false)
    {
      if (!IsMediaImported)
        return;
      // Show the AudioStream if we only have one audio stream.
      if (MediaSource != null && MediaSource.Descendants().Where(i => i is IAudioStream).Count() == 1
            && Encoder != null && Encoder.Default != null)
      {
        // A profile change rebuilds the editor from the new encoder default's first audio;
        // otherwise the existing editor is kept.
        if (AudioStream == null || profileHasChanged)
        {
          AudioStream = new AudioProfileEditVM(
            this,
            Encoder.Default.FirstAudio,
            MediaSource.Descendants().OfType<IAudioStream>().First());
        }

        IsAudioBitrateComboVisible = AudioStream.AudioBitRates.Items != null && !AudioStream.AudioBitRates.Items.IsEmpty;
      }
      else
      {
        // With zero or several audio streams, or no encoder default, the combo is hidden but any
        // existing AudioStream is left unchanged.
        IsAudioBitrateComboVisible = false;
      }
    }

    private AudioProfileEditVM _audioStream;
    private bool _isAudioBitratComboVisible;
  }
}
