/*
 * Drives preview playback of a disc, keeping a flat list of playable titles and the one currently
 * playing. Changing the media source rebuilds the title list and picks the first stream container;
 * changing the current title stops and may resume the controller, updates its skip flags and
 * mirrors the choice into the job view model's SelectedItem, while a handler on that job mirrors
 * selections back.
 */
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Encoding;
using Ellemex.Recode.Helper;
using Ellemex.Recode.JobManager;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Ellemex.Recode.ViewModels
{
    public sealed class BDPlaybackVM : MasterPlaybackVM
    {
        public BDPlaybackVM()
            : base()
        {
        }
        /// <summary>
        /// Null when no media source is loaded.
        /// </summary>
        public string DiscPath { get { return MediaSource == null ? null : MediaSource.Uri.LocalPath; } }

        public override bool CanSelectTitles
        {
            get { return Titles != null && Titles.Count > 0; }
        }

        public override GenericPlaybackController CreateVideoPlaybackController(RenderingTargetType renderingType)
        {
            return new BDPlaybackController(this, renderingType);
        }
        protected override void CurrentlyPlayingTitleChanged()
        {
            var controller = Controller as BDPlaybackController;
            if (controller != null && CurrentlyPlayingTitle != null)
            {
                bool playing = false;
                // Playback is stopped while switching titles, but only an active play is resumed
                // afterwards; a paused title stays stopped.
                if (controller.IsPaused || controller.IsPlaying)
                {
                    playing = controller.IsPlaying;
                    controller.Stop();
                }
                UpdateCurrentTitle(controller);
                if (_currentJobViewModel != null)
                {
                    var mi = ((MediaContentJobVM)_currentJobViewModel).SelectedItem as IMediaItem;
                    // The inequality checks here and in CurrentJobPropertyChangedHandler keep the
                    // two-way sync from bouncing between job selection and current title.
                    if (mi != null && CurrentlyPlayingTitle != mi)
                    {
                        ((MediaContentJobVM)_currentJobViewModel).SelectedItem = CurrentlyPlayingTitle;
                    }
                    if (playing)
                    {
                        controller.Play();
                    }
                }
            }
            ReportPropertyChanged("Title");
        }

        protected override void UpdateCurrentTitle(GenericPlaybackController controller)
        {
            // Skipping forward is disabled on the last title and backward on the first.
            controller.CanSkipToNextTitle = Titles.LastOrDefault() != CurrentlyPlayingTitle;
            controller.CanSkipToPreviousTitle = Titles.FirstOrDefault() != CurrentlyPlayingTitle;
            controller.CurrentlyPlayingTitle = CurrentlyPlayingTitle;
        }
        protected override void CurrentJobPropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedItem")
            {
                var accept = ((MediaContentJobVM)_currentJobViewModel).SelectedItem as IMediaItem;
                if (accept != null && CurrentlyPlayingTitle != accept)
                {
                    CurrentlyPlayingTitle = accept;
                }
            }
        }
        protected override void OnPlaybackDone(bool accept)
        {
            base.OnPlaybackDone(accept);
            // After the base handling, the UI switches to the disc ripping job view.
            Locator.Instance.MasterVM.TrySelectView("MainViewMode.BDDiscRippingJobs");
        }
        public void ShiftTitle(bool shiftToNext)
        {
            // Walks the list remembering the previous item: backward moves to it when the current
            // title is found and stays put on the first title; forward moves to the item after the
            // current one, so on the last title nothing changes. With no current title, forward
            // picks the first item because the remembered item starts as null.
            PttItem last = null;
            foreach (var item in Titles)
            {
                if (!shiftToNext)
                {
                    if (item == CurrentlyPlayingTitle)
                    {
                        if (last != null)
                        {
                            CurrentlyPlayingTitle = last;
                        }
                        break;
                    }
                }
                else if (last == CurrentlyPlayingTitle)
                {
                    CurrentlyPlayingTitle = item;
                    break;
                }
                last = item;
            }
        }

        protected override void MediaSourceChanged()
        {
            Titles.Clear();
            if (MediaSource != null)
            {
                // Keeps descendants that are stream containers or multi-angle titles; the as-cast
                // yields null for any of them that is not a PttItem.
                Titles = new ObservableCollection<PttItem>(MediaSource.Descendants().Where(a => a is IStreamContainer || a is IMultiAngleTitle).Select(a => a as PttItem));
                CurrentlyPlayingTitle = Titles.FirstOrDefault(o => o is IStreamContainer) as IStreamContainer;
            }
            ReportPropertyChanged("Title");
            ReportPropertyChanged("Titles");
            ReportPropertyChanged("CanSelectTitles");
        }
    }
}
