/*
 * Playback view model for video. It builds its controller, lists a media source's direct
 * stream-container children as titles, and returns to a stored view mode when playback ends.
 */
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Encoding;
using Ellemex.Recode.Helper;

using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace Ellemex.Recode.ViewModels
{
    public sealed class VideoPlaybackVM : MasterPlaybackVM
    {
        public override GenericPlaybackController CreateVideoPlaybackController(RenderingTargetType renderingType)
        {
            return new VideoPlaybackController(renderingType);
        }

#region Properties

        public string ViewModeToReturnTo
        {
            get;
            set;
        }

#endregion

#region Callbacks

        protected override void OnPlaybackDone(bool accept)
        {
            base.OnPlaybackDone(accept);

            // Switch back to the view it came from
            Locator.Instance.MasterVM.TrySelectView(ViewModeToReturnTo);
        }

        protected override void CurrentlyPlayingTitleChanged()
        {
            Controller.CurrentlyPlayingTitle = CurrentlyPlayingTitle;
            ReportPropertyChanged("Title");
        }

        /// <summary>
        /// Property changes of the current job are ignored by this playback view.
        /// </summary>
        protected override void CurrentJobPropertyChangedHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Titles is cleared first, so a null source leaves the list empty. Otherwise only direct
        /// children that are stream containers are listed, and the first one starts playing.
        /// </summary>
        protected override void MediaSourceChanged()
        {
            Titles.Clear();

            if (MediaSource == null)
            {
                return;
            }

            this.Titles = new ObservableCollection<PttItem>(
                    from i in MediaSource.ImmediateChildren()
                    where i is IStreamContainer
                    select i as PttItem);

            CurrentlyPlayingTitle = Titles.FirstOrDefault();

            ReportPropertyChanged("Title");
        }
#endregion
    }
}
