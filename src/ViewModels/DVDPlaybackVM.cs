namespace Ellemex.Recode.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using Ellemex.Recode.Helper;
    using NMDataServices.Interop.E2;
    using PttItem = Ellemex.Recode.Encoding.PttItem;
    using PttDvdCategory = Ellemex.Recode.Encoding.PttDvdCategory;
    using PttDvdMenu = Ellemex.Recode.Encoding.PttDvdMenu;
    using PttDvdMenuLanguage = Ellemex.Recode.Encoding.PttDvdMenuLanguage;
    using IMediaItem = Ellemex.Recode.CommonContracts.IMediaItem;
    using IStreamContainer = Ellemex.Recode.CommonContracts.IStreamContainer;
    using IEnumerableItem = Ellemex.Recode.CommonContracts.IEnumerableItem;
    using IDvdCategory = Ellemex.Recode.CommonContracts.IDvdCategory;
    using IDvdMediaSource = Ellemex.Recode.CommonContracts.IDvdMediaSource;
    using IDirectoryDependency = Ellemex.Recode.CommonContracts.IDirectoryDependency;
    using IMultiAngleTitle = Ellemex.Recode.CommonContracts.IMultiAngleTitle;
    using IItem = Ellemex.Recode.CommonContracts.IItem;
    using DvdCategoryType = Ellemex.Recode.CommonContracts.DvdCategoryType;

    /// <summary>
    /// Playback view model subclass for DVD videos.
    /// It supports title shifting along the selected disc, i.e.
    /// Update the PlaybackController based on successful shifting.
    /// </summary>
    public sealed class DVDPlaybackVM : MasterPlaybackVM
    {
        /// <summary>
        /// Creates a new instance of DVDPlaybackVM with a
        /// DVDPlaybackController
        /// </summary>
        public DVDPlaybackVM() : base()
        {
        }
        /// <summary>
        /// Returns the path of the currently played disc.
        /// </summary>
        public string DiscPath
        {
            get
            {
                if (MediaSource == null)
                {
                    return null;
                }

                return MediaSource.Uri.LocalPath;
            }
        }

        /// <summary>
        /// True when titles are available for selection.
        /// </summary>
        public override bool CanSelectTitles
        {
            get { return this.Titles != null && this.Titles.Count > 0; }
        }

        /// <summary>
        /// Creates the DVDPlaybackController
        /// </summary>
        /// <returns></returns>
        public override GenericPlaybackController CreateVideoPlaybackController(RenderingTargetType renderingType)
        {
            return new DVDPlaybackController(this, renderingType);
        }

        public void ShiftTitle(bool shiftToNext)
        {
            PttItem prev = null;
            IEnumerable<PttItem> titles = Titles.Where(o => o is IStreamContainer);

            foreach (var t in titles)
            {
                if (!shiftToNext)
                {
                    if (t == CurrentlyPlayingTitle)
                    {
                        if (prev != null)
                        {
                            CurrentlyPlayingTitle = prev;
                        }

                        return;
                    }
                }
                else if (prev == CurrentlyPlayingTitle)
                {
                    CurrentlyPlayingTitle = t;
                    return;
                }

                prev = t;
            }
        }

        /// <summary>
        /// Called by MasterPlaybackVM.Title property setter
        /// Encapsulates the PlaybackController's handling for a title change, e.g. button event handlings on DVD etc.
        /// Furthermore it sets the playback job's SelectedItem.
        /// </summary>
        protected override void CurrentlyPlayingTitleChanged()
        {
            DVDPlaybackController controller = this.Controller as DVDPlaybackController;
            if (controller != null)
            {
                if (CurrentlyPlayingTitle != null)
                {
                    bool isPlaying = false;

                    if (controller.IsPaused || controller.IsPlaying)
                    {
                        isPlaying = controller.IsPlaying;
                        controller.Stop(true);
                    }

                    UpdateCurrentTitle(controller);

                    // Filter for titles when differences between IStreamContainter and IMultiangleTitle exists.
                    if (CurrentlyPlayingTitle is IDvdCategory)
                    {
                        CurrentlyPlayingTitle = ((IItem)CurrentlyPlayingTitle).FirstChild as IMediaItem;
                        if (isPlaying && !IsMenuTitleSelected)
                        {
                            controller.Play();
                        }
                        return;
                    }
                    else if (CurrentlyPlayingTitle is IMultiAngleTitle)
                    {
                        CurrentlyPlayingTitle = (CurrentlyPlayingTitle as IMultiAngleTitle).FirstChild as IMediaItem;
                        if (isPlaying && !IsMenuTitleSelected)
                        {
                            controller.Play();
                        }
                        return;
                    }
                    else if(_currentJobViewModel != null)
                    {
                        (_currentJobViewModel as MediaContentJobVM).SelectedItem = CurrentlyPlayingTitle;
                        if (isPlaying && !IsMenuTitleSelected)
                        {
                            controller.Play();
                        }
                    }
                }
            }

            this.ReportPropertyChanged("Title");
        }

        /// <summary>
        /// Called by CurrentlyPlayingTitleChanged when CurrentPlayingTitle changed.
        /// Refreshes Properties of PlaybackController.
        /// </summary>
        /// <param name="controller"></param>
        protected override void UpdateCurrentTitle(GenericPlaybackController controller)
        {
            PttItem[] titles = this.Titles.Where(o => o is IStreamContainer).ToArray();
            //either none or two items of first and last the same
            controller.CanSkipToNextTitle = !(titles.LastOrDefault() == this.CurrentlyPlayingTitle);
            controller.CanSkipToPreviousTitle = !(titles.FirstOrDefault() == this.CurrentlyPlayingTitle);

            controller.CurrentlyPlayingTitle = this.CurrentlyPlayingTitle;
            this.IsMenuTitleSelected = false;
            if (this.CurrentlyPlayingTitle is PttDvdMenuLanguage || this.CurrentlyPlayingTitle is PttDvdMenu)
            {
                this.IsMenuTitleSelected = true;
            }

            if (this.CurrentlyPlayingTitle is PttDvdCategory &&
                (this.CurrentlyPlayingTitle as PttDvdCategory).Type == DvdCategoryType.DvdMenu)
            {
                this.IsMenuTitleSelected = true;
            }
            
        }

        /// <summary>
        /// Job's PropertyChangedHandler of property "SelectedItem".
        /// </summary>
        protected override void CurrentJobPropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedItem")
            {
                IMediaItem item = ((this._currentJobViewModel as MediaContentJobVM).SelectedItem as IMediaItem);
                if (item != null && this.CurrentlyPlayingTitle != item)
                {
                    this.CurrentlyPlayingTitle = item;
                }
            }
        }

        /// <summary>
        /// Ensures that the rip main view is shown when playback is done.
        /// </summary>
        /// <param name="accept">Indicator if operation should be touched.</param>
        protected override void OnPlaybackDone(bool accept)
        {
            base.OnPlaybackDone(accept);

            Locator.Instance.MasterVM.TrySelectView("MainViewMode.DiscRippingJobs");
        }

        /// <summary>
        /// Called after MediaSource has changed. Fills Titles with all titles from primary and extras directory and
        /// selects first by default.
        /// </summary>
        protected override void MediaSourceChanged()
        {
            Titles.Clear();
            if (MediaSource == null)
            {
                return;
            }

            IDvdMediaSource dvdDisc = this.MediaSource as IDvdMediaSource;
            if (dvdDisc == null)
            {
                return;
            }
            IDirectoryDependency obj = dvdDisc.MainMovies;

            //add all main movie titles
            foreach (IItem item in IEnumerableItem.Descendants((IItem)obj))
            {
                if (item is IStreamContainer || item is IMultiAngleTitle)
                {
                    Titles.Add(item as PttItem);
                }
            }

            //add extra titles
            foreach (IItem item in IEnumerableItem.ImmediateChildren((IItem)dvdDisc.Extras))
            {
                if (item is IStreamContainer || item is IMultiAngleTitle)
                {
                    Titles.Add(item as PttItem);
                }
            }

            CurrentlyPlayingTitle = Titles.FirstOrDefault(o => o is IStreamContainer) as IStreamContainer;

            ReportPropertyChanged("Title");
            ReportPropertyChanged("Titles");
            ReportPropertyChanged("CanSelectTitles");
        }
    }
}
