/*
 * Builds the audio, subtitle and title choice lists for a playback menu from the master playback
 * view model's currently playing title and its player controller. Each entry is a SelectionItem
 * whose check callback writes the choice back to the controller or the master view model, and the
 * entry matching the controller's current track starts checked. Audio streams are searched among
 * all descendants of the title, while subtitles come only from its direct children. Titles are
 * built only when currentTitleOnly is false; otherwise Titles stays null.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Encoding;
using Ellemex.Recode.Resources;

namespace Ellemex.Recode.ViewModels
{
  public class PlaybackSelectionVM
  {
    public PlaybackSelectionVM(MasterPlaybackVM masterVM, bool currentTitleOnly)
    {
      _masterVM = masterVM;

      // Audio streams whose format is Unknown or zero are left out, so only streams with a
      // recognised format are offered.
      var audioItems = _masterVM.CurrentlyPlayingTitle != null
        ? _masterVM.CurrentlyPlayingTitle.Descendants().Where(o => o is IAudioStream && ((IAudioStream)o).Format != CommonContracts.Encoding.AudioEncoding.Unknown && (int)((IAudioStream)o).Format != 0)
        : Enumerable.Empty<IItem>();

      IAudioStream currentAudio = _masterVM.Controller.CurrentAudioTrack;
      this.Audio = new ObservableCollection<SelectionItem<IAudioStream>>(audioItems.Select(o => new SelectionItem<IAudioStream>(o.Name, o as IAudioStream, OnAudioSelected, currentAudio == o)));

      // These intermediate items only carry the name and stream; the collection below rebuilds
      // them with the checked state compared against the controller's current subtitle.
      var subs =
        from item in _masterVM.CurrentlyPlayingTitle != null
           ? _masterVM.CurrentlyPlayingTitle.Children.Where(o => o is ISubtitleStream)
           : Enumerable.Empty<IItem>()
        select new SelectionItem<ISubtitleStream>(item.Name, item as ISubtitleStream, OnSubtitleSelected);

      ISubtitleStream currentSubtitle = _masterVM.Controller.CurrentSubtitle;
      this.Subtitles = new ObservableCollection<SelectionItem<ISubtitleStream>>(subs.Select(o => new SelectionItem<ISubtitleStream>(o.Name, o.Data, OnSubtitleSelected, currentSubtitle == o.Data)));

      // The "no subtitle" entry is added at the top only when the title has subtitles, and it is
      // checked when the controller has no current subtitle.
      if (this.Subtitles.Count > 0)
      {
        this.Subtitles.Insert(0, new SelectionItem<ISubtitleStream>(StringLoader.Load("idsNoSubtitle"), null, OnSubtitleSelected, currentSubtitle == null));
      }

      if (!currentTitleOnly)
      {
        // Angle entries are excluded at the top level, because SelectionTitle nests them under
        // their multi-angle title.
        this.Titles = new ObservableCollection<SelectionItem<PttItem>>(
          from item in masterVM.Titles.Where(o => !(o is PttBdAngle) && !(o is PttDvdAngle))
          select new SelectionTitle(GetTitleName(item), item, OnTitleSelected, _masterVM.CurrentlyPlayingTitle));
      }
    }

    /// <summary>
    /// Titles under a DVD category are shown as the category name, then ": ", then the title name;
    /// all other titles use their own name.
    /// </summary>
    private string GetTitleName(PttItem item)
    {
      if (!(item.Parent is IDvdCategory))
      {
        return item.Name;
      }

      return item.Parent.Name + ": " + item.Name;
    }

    public ObservableCollection<SelectionItem<IAudioStream>> Audio { get; set; }

    public ObservableCollection<SelectionItem<ISubtitleStream>> Subtitles { get; set; }

    public ObservableCollection<SelectionItem<PttItem>> Titles { get; set; }

    private void OnAudioSelected(IAudioStream selectedAudio)
    {
      _masterVM.Controller.CurrentAudioTrack = selectedAudio;
    }

    /// <summary>
    /// If playback was paused before the switch, the controller is unpaused, StartPaused is set,
    /// and Play is called, so the new title is started in the controller's start-paused mode.
    /// </summary>
    private void OnTitleSelected(PttItem selectedTitle)
    {
      bool playRunning = !_masterVM.Controller.IsPaused;
      _masterVM.CurrentlyPlayingTitle = selectedTitle;

      if (!playRunning)
      {
        _masterVM.Controller.IsPaused = false;
        _masterVM.Controller.StartPaused = true;
        _masterVM.Controller.Play();
      }
    }

    private void OnSubtitleSelected(ISubtitleStream selectedSubtitle)
    {
      _masterVM.Controller.CurrentSubtitle = selectedSubtitle;
    }

    private MasterPlaybackVM _masterVM;
  }
}
