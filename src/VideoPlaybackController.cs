/*
 * Plays a file source for the UI through the base controller's MediaPlayer, with skip buttons
 * turned off. Play resumes a paused item or starts it with a setup callback that applies the
 * chosen audio track and subtitle. Later track and subtitle changes go to the running player
 * through CallThreadSafe instead of restarting it.
 */
using System;
using System.Collections.Generic;
using NMPlaybackComponentLib;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Helper;
using Ellemex.Framework.Toolkit;

namespace Ellemex.Recode
{
    /// <summary>
    /// Controller, which acts as an interface between UI and MediaPlayer
    /// </summary>
    public sealed class VideoPlaybackController
        : GenericPlaybackController
    {
        public VideoPlaybackController(RenderingTargetType renderingType = RenderingTargetType.WinHandle)
            : base(renderingType)
        {
        }

        protected override IEnumerable<double> SpeedCycle
        {
            get
            {
                return new double[] { -3d, 1d, 3d };
            }
        }

        public override bool AllowSkipButtons
        {
            get
            {
                return false;
            }
        }

        #region Controll - Methods
        /// <summary>
        /// Starts the playback or resumes it from stop.
        /// </summary>        
        public override void Play(IMediaSource item, int rotate)
        {
            if (!SetItem(item))
                return;

            // Resume only when paused on the same item; otherwise the file is started again with
            // the setup callback.
            if (IsPaused && currentSource == CurrentItem)
            {
                MediaPlayer.Play();
            }
            else
            {
                UriWithSetupCallback.OnPlayerSetup setup = delegate(NMPCAdvancedMediaPlaybackClass mediaPlayer)
                                             {
                                                 // An index of 0 or below leaves both the player's
                                                 // language and _currentAudioIndex unchanged.
                                                 if (CurrentAudioTrack != null && CurrentAudioTrack.InternalIndex > 0)
                                                 {
                                                     _currentAudioIndex = CurrentAudioTrack.InternalIndex;
                                                     mediaPlayer.TrySelectVideoLanguage(_currentAudioIndex);
                                                 }

                                                 if (CurrentSubtitle != null)
                                                 {
                                                     // Reuses ChangeSubtitle, which sends the selection
                                                     // through MediaPlayer.CallThreadSafe rather than the
                                                     // mediaPlayer argument.
                                                     ChangeSubtitle();
                                                 }
                                             };

                // The callback goes in the third constructor argument with null in the second, the
                // reverse of BDPlaybackController.
                UriWithSetupCallback uri = new UriWithSetupCallback(currentSource.Uri.LocalPath, null, setup);

                // Starts from the current Position rather than a saved offset.
                MediaPlayer.Play(uri,
                    "NMPC.SourceType.File..{33E82F21-E596-4dce-B21E-9E6E38DCE7A9}",
                    Position,
                    StartPaused,
                    rotate,
                    true);
            }
        }

        protected override void ChangeAudioTrack()
        {
            if (CurrentAudioTrack != null)
            {
                // The index is stored even though the switch itself happens asynchronously on the
                // player thread.
                _currentAudioIndex = CurrentAudioTrack.InternalIndex;

                // media player has to be started already in order to be able to use this interface.
                MediaPlayer.CallThreadSafe(thread => thread.BeginSelectVideoLanguage(_currentAudioIndex));
            }
        }


        protected override void ChangeSubtitle()
        {
            // No subtitle maps to -1. The index is copied to a local first, so the queued call
            // uses the value taken at this moment.
            int subtitleIndex = CurrentSubtitle != null ? CurrentSubtitle.InternalIndex : -1;

            MediaPlayer.CallThreadSafe(thread => thread.SelectSubtitle(subtitleIndex));
        }

        #endregion
    }
}
